// Stand-in for the ImageProcessor of the app's native Ralrazo.ImageProcessing component: it decodes
// the photo (JPEG/PNG), keeps the viewport's square scaled to the render size, and renders it into a
// caller's ARGB pixel buffer (as WriteableBitmap.Pixels holds them) with plain per-pixel operations:
// rotation about the centre (by any angle, zoomed in to fill the square when it is not a quarter
// turn), "Lux" (each channel stretched between its darkest and brightest 1%), the current filter,
// the blur mask (a box blur blended in by the mask's alpha) and the frame (a white border).
// Rotate/RotatePreview of a quarter turn (a non-zero multiple of 90) add it to the quarter turns made
// so far; any other angle is the straightening angle their caller gives, applied in place of the last.
using System;
using System.Collections.Generic;
using StbImageSharp;

namespace Ralrazo.ImageProcessing
{
    public sealed class ImageProcessor : IDisposable
    {
        private readonly object sync = new object();

        private readonly int renderSize;

        private readonly int previewSize;

        private readonly List<FilterDetail> filters = FilterDetail.All();

        /// <summary>The source square, renderSize x renderSize, as 0xRRGGBB.</summary>
        private int[] source;

        private byte[][] luxTable;

        private int[] blurMask;

        private int blurMaskWidth;

        private int blurMaskHeight;

        private int rotation;

        private int previewRotation;

        private int straightening;

        private int previewStraightening;

        private FilterDetail currentFilter;

        private bool luxEnabled;

        private bool frameEnabled;

        public ImageProcessor(int renderSize, int previewSize)
        {
            this.renderSize = renderSize;
            this.previewSize = previewSize;
            currentFilter = filters[0];
        }

        public IList<FilterDetail> Filters
        {
            get { return filters; }
        }

        public FilterDetail CurrentFilter
        {
            get { lock (sync) { return currentFilter; } }
            set { lock (sync) { currentFilter = value; } }
        }

        public bool LuxEnabled
        {
            get { lock (sync) { return luxEnabled; } }
            set { lock (sync) { luxEnabled = value; } }
        }

        public bool FrameEnabled
        {
            get { lock (sync) { return frameEnabled; } }
            set { lock (sync) { frameEnabled = value; } }
        }

        public int GetRenderSize()
        {
            return renderSize;
        }

        public void ResetOptionsToDefault()
        {
            lock (sync)
            {
                currentFilter = filters[0];
                luxEnabled = false;
                frameEnabled = false;
                blurMask = null;
                rotation = 0;
                previewRotation = 0;
                straightening = 0;
                previewStraightening = 0;
            }
        }

        /// <summary>Decodes the image (bytes after its end are ignored) and keeps the viewport's square,
        /// cut to fit the image (a zero length takes the largest square at X, Y).</summary>
        public void LoadSourceImage(byte[] imageData, Viewport viewport)
        {
            ImageResult image = ImageResult.FromMemory(imageData, ColorComponents.RedGreenBlue);
            int left = (int)Math.Min(viewport.X, (uint)(image.Width - 1));
            int top = (int)Math.Min(viewport.Y, (uint)(image.Height - 1));
            int length = Math.Min(image.Width - left, image.Height - top);
            if (viewport.Length > 0 && viewport.Length < length)
            {
                length = (int)viewport.Length;
            }

            var square = new int[renderSize * renderSize];
            for (int y = 0; y < renderSize; y++)
            {
                int sy = top + (int)((long)y * length / renderSize);
                for (int x = 0; x < renderSize; x++)
                {
                    int sx = left + (int)((long)x * length / renderSize);
                    int p = (sy * image.Width + sx) * 3;
                    square[y * renderSize + x] = (image.Data[p] << 16) | (image.Data[p + 1] << 8) | image.Data[p + 2];
                }
            }

            lock (sync)
            {
                source = square;
                luxTable = null;
            }
        }

        /// <summary>Works out the Lux stretch of the loaded image ahead of its first use.</summary>
        public void PreProcessLux()
        {
            lock (sync)
            {
                if (source != null && luxTable == null)
                {
                    luxTable = BuildLuxTable(source);
                }
            }
        }

        public void RotatePreview(int amount)
        {
            lock (sync)
            {
                if (amount % 90 == 0 && amount != 0)
                {
                    previewRotation = (previewRotation + amount) % 360;
                }
                else
                {
                    previewStraightening = amount;
                }
            }
        }

        public void Rotate(int amount)
        {
            lock (sync)
            {
                if (amount % 90 == 0 && amount != 0)
                {
                    rotation = (rotation + amount) % 360;
                }
                else
                {
                    straightening = amount;
                }
            }
        }

        /// <summary>The mask's alpha tells how much each point is blurred (0 sharp, 255 fully blurred);
        /// the mask is stretched over the picture.</summary>
        public void SetBlurMask(int[] maskPixels, int width, int height)
        {
            lock (sync)
            {
                blurMask = (int[])maskPixels.Clone();
                blurMaskWidth = width;
                blurMaskHeight = height;
            }
        }

        public void ClearBlurMask()
        {
            lock (sync)
            {
                blurMask = null;
            }
        }

        /// <summary>Renders the preview into previewSize x previewSize pixels.</summary>
        public void RenderPreview(int[] pixels)
        {
            lock (sync)
            {
                Render(pixels, previewSize, previewRotation + previewStraightening);
            }
        }

        /// <summary>Renders the full-size picture into renderSize x renderSize pixels.</summary>
        public void Render(int[] pixels)
        {
            lock (sync)
            {
                Render(pixels, renderSize, rotation + straightening);
            }
        }

        public void Dispose()
        {
            lock (sync)
            {
                source = null;
                luxTable = null;
                blurMask = null;
            }
        }

        private void Render(int[] pixels, int size, int degrees)
        {
            if (source == null)
            {
                return;
            }

            if (luxEnabled && luxTable == null)
            {
                luxTable = BuildLuxTable(source);
            }

            double angle = degrees * Math.PI / 180;
            double cos = Math.Cos(angle);
            double sin = Math.Sin(angle);

            // Turned by an angle that is not a quarter turn, the picture is enlarged so its corners
            // leave the square and no empty corner shows.
            double zoom = Math.Abs(cos) + Math.Abs(sin);
            double centre = (size - 1) / 2.0;
            double scale = (double)renderSize / size;

            var rgb = new int[size * size];
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    double dx = x - centre;
                    double dy = y - centre;
                    double sx = (cos * dx + sin * dy) / zoom + centre;
                    double sy = (-sin * dx + cos * dy) / zoom + centre;
                    int ix = Clamp((int)Math.Round(sx * scale), renderSize - 1);
                    int iy = Clamp((int)Math.Round(sy * scale), renderSize - 1);
                    int pixel = source[iy * renderSize + ix];

                    int r = (pixel >> 16) & 0xFF;
                    int g = (pixel >> 8) & 0xFF;
                    int b = pixel & 0xFF;
                    if (luxEnabled)
                    {
                        r = luxTable[0][r];
                        g = luxTable[1][g];
                        b = luxTable[2][b];
                    }

                    rgb[y * size + x] = currentFilter.Apply(r, g, b);
                }
            }

            if (blurMask != null && blurMaskWidth > 0 && blurMaskHeight > 0)
            {
                int[] blurred = BoxBlur(BoxBlur(rgb, size, Math.Max(1, size / 80)), size, Math.Max(1, size / 80));
                for (int y = 0; y < size; y++)
                {
                    int my = y * blurMaskHeight / size;
                    for (int x = 0; x < size; x++)
                    {
                        int weight = (blurMask[my * blurMaskWidth + x * blurMaskWidth / size] >> 24) & 0xFF;
                        int i = y * size + x;
                        rgb[i] = Blend(rgb[i], blurred[i], weight);
                    }
                }
            }

            int border = frameEnabled ? Math.Max(1, size / 25) : 0;
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    int i = y * size + x;
                    bool inFrame = x < border || y < border || x >= size - border || y >= size - border;
                    pixels[i] = unchecked((int)0xFF000000) | (inFrame ? 0xFFFFFF : rgb[i]);
                }
            }
        }

        /// <summary>Per channel, a table that maps the darkest 1% to 0 and the brightest 1% to 255.</summary>
        private static byte[][] BuildLuxTable(int[] pixels)
        {
            var table = new byte[3][];
            for (int channel = 0; channel < 3; channel++)
            {
                int shift = 16 - channel * 8;
                var histogram = new int[256];
                foreach (int pixel in pixels)
                {
                    histogram[(pixel >> shift) & 0xFF]++;
                }

                int cut = pixels.Length / 100;
                int low = 0;
                for (int count = 0; low < 255 && count + histogram[low] <= cut; low++)
                {
                    count += histogram[low];
                }

                int high = 255;
                for (int count = 0; high > low && count + histogram[high] <= cut; high--)
                {
                    count += histogram[high];
                }

                table[channel] = new byte[256];
                for (int value = 0; value < 256; value++)
                {
                    table[channel][value] = high > low ? (byte)FilterDetail.Clamp((value - low) * 255.0 / (high - low)) : (byte)value;
                }
            }

            return table;
        }

        /// <summary>Each pixel becomes the mean of the square of side 2 * radius + 1 around it (cut at
        /// the edges): a running sum along the rows, then along the columns.</summary>
        private static int[] BoxBlur(int[] rgb, int size, int radius)
        {
            var horizontal = new int[rgb.Length];
            var result = new int[rgb.Length];
            for (int pass = 0; pass < 2; pass++)
            {
                int[] from = pass == 0 ? rgb : horizontal;
                int[] to = pass == 0 ? horizontal : result;
                int step = pass == 0 ? 1 : size;
                int lineStep = pass == 0 ? size : 1;
                for (int line = 0; line < size; line++)
                {
                    int start = line * lineStep;
                    int r = 0, g = 0, b = 0;
                    int first = 0, last = -1;
                    for (int along = 0; along < size; along++)
                    {
                        // The window is [along - radius, along + radius], cut to the line.
                        while (last < Math.Min(size - 1, along + radius))
                        {
                            last++;
                            int pixel = from[start + last * step];
                            r += (pixel >> 16) & 0xFF;
                            g += (pixel >> 8) & 0xFF;
                            b += pixel & 0xFF;
                        }

                        while (first < along - radius)
                        {
                            int pixel = from[start + first * step];
                            r -= (pixel >> 16) & 0xFF;
                            g -= (pixel >> 8) & 0xFF;
                            b -= pixel & 0xFF;
                            first++;
                        }

                        int n = last - first + 1;
                        to[start + along * step] = ((r / n) << 16) | ((g / n) << 8) | (b / n);
                    }
                }
            }

            return result;
        }

        private static int Blend(int sharp, int blurred, int weight)
        {
            int r = (((sharp >> 16) & 0xFF) * (255 - weight) + ((blurred >> 16) & 0xFF) * weight) / 255;
            int g = (((sharp >> 8) & 0xFF) * (255 - weight) + ((blurred >> 8) & 0xFF) * weight) / 255;
            int b = ((sharp & 0xFF) * (255 - weight) + (blurred & 0xFF) * weight) / 255;
            return (r << 16) | (g << 8) | b;
        }

        private static int Clamp(int value, int max)
        {
            return value < 0 ? 0 : value > max ? max : value;
        }
    }
}
