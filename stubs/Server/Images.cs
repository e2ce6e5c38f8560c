// Stand-in for the app's API server: draws the photos and profile pictures it serves, as JPEG files.
using System;
using System.IO;
using StbImageWriteSharp;

namespace Ralrazo.Server
{
    public static class Images
    {
        private static readonly byte[][] Palette =
        {
            new byte[] { 214, 96, 77 },
            new byte[] { 70, 130, 180 },
            new byte[] { 95, 158, 110 },
            new byte[] { 230, 180, 60 },
            new byte[] { 140, 90, 170 },
            new byte[] { 60, 170, 170 },
            new byte[] { 200, 110, 150 },
            new byte[] { 120, 120, 120 },
        };

        /// <summary>
        /// A square picture of size x size pixels: a sky of one palette colour, a lighter sun and a
        /// darker striped ground, placed by seed so each photo looks different and each of its
        /// versions looks the same, with a fine grain over it as a photo has.
        /// </summary>
        public static byte[] Photo(long seed, int size)
        {
            byte[] sky = Palette[(int)(seed % Palette.Length)];
            byte[] ground = Palette[(int)((seed / 3 + 5) % Palette.Length)];
            double sunX = 0.2 + 0.6 * ((seed * 37) % 100) / 100.0;
            double sunY = 0.2 + 0.3 * ((seed * 53) % 100) / 100.0;
            double horizon = 0.6 + 0.2 * ((seed * 17) % 100) / 100.0;

            byte[] rgb = new byte[size * size * 3];
            for (int y = 0; y < size; y++)
            {
                double v = (double)y / size;
                for (int x = 0; x < size; x++)
                {
                    double u = (double)x / size;
                    double r, g, b;
                    double du = u - sunX;
                    double dv = v - sunY;
                    if (v >= horizon)
                    {
                        // Ground, with diagonal stripes.
                        double shade = ((int)((u + v) * 20) % 2 == 0) ? 0.55 : 0.7;
                        r = ground[0] * shade;
                        g = ground[1] * shade;
                        b = ground[2] * shade;
                    }
                    else if (du * du + dv * dv < 0.012)
                    {
                        r = 255;
                        g = 240;
                        b = 200;
                    }
                    else
                    {
                        // Sky, lighter towards the horizon.
                        double light = 0.75 + 0.25 * v / horizon;
                        r = sky[0] * light;
                        g = sky[1] * light;
                        b = sky[2] * light;
                    }

                    double grain = Grain(seed, (int)(u * 300), (int)(v * 300));
                    int i = (y * size + x) * 3;
                    rgb[i] = (byte)Math.Clamp(r + grain, 0, 255);
                    rgb[i + 1] = (byte)Math.Clamp(g + grain, 0, 255);
                    rgb[i + 2] = (byte)Math.Clamp(b + grain, 0, 255);
                }
            }

            return Jpeg(rgb, size);
        }

        /// <summary>
        /// A square profile picture: a disc of a palette colour chosen by pk on a light background.
        /// </summary>
        public static byte[] Avatar(long pk, int size)
        {
            byte[] colour = Palette[(int)(pk % Palette.Length)];
            byte[] rgb = new byte[size * size * 3];
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    double du = (double)x / size - 0.5;
                    double dv = (double)y / size - 0.5;
                    bool head = du * du + (dv + 0.1) * (dv + 0.1) < 0.035;
                    bool body = dv > 0.2 && du * du + (dv - 0.45) * (dv - 0.45) < 0.09;
                    int i = (y * size + x) * 3;
                    if (head || body)
                    {
                        rgb[i] = colour[0];
                        rgb[i + 1] = colour[1];
                        rgb[i + 2] = colour[2];
                    }
                    else
                    {
                        rgb[i] = 235;
                        rgb[i + 1] = 235;
                        rgb[i + 2] = 235;
                    }
                }
            }

            return Jpeg(rgb, size);
        }

        /// <summary>A light and dark speck between -24 and 24 for one of the picture's 300 x 300 grains.</summary>
        private static double Grain(long seed, int column, int row)
        {
            uint hash = (uint)(seed * 73856093) ^ (uint)(column * 19349663) ^ (uint)(row * 83492791);
            hash ^= hash >> 13;
            hash *= 0x5bd1e995;
            hash ^= hash >> 15;
            return (hash % 49) - 24.0;
        }

        private static byte[] Jpeg(byte[] rgb, int size)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new ImageWriter().WriteJpg(rgb, size, size, ColorComponents.RedGreenBlue, stream, 85);
                return stream.ToArray();
            }
        }
    }
}
