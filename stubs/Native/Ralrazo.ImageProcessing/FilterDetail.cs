// Stand-in for the FilterDetail of the app's native Ralrazo.ImageProcessing component: a named colour
// filter, a plain operation on one pixel's red, green and blue.
using System;
using System.Collections.Generic;

namespace Ralrazo.ImageProcessing
{
    public sealed class FilterDetail
    {
        private readonly Func<double, double, double, int> apply;

        private FilterDetail(string name, Func<double, double, double, int> apply)
        {
            Name = name;
            this.apply = apply;
        }

        public string Name { get; private set; }

        /// <summary>The filters the processor offers; the first leaves the picture as it is.</summary>
        internal static List<FilterDetail> All()
        {
            return new List<FilterDetail>
            {
                new FilterDetail("Normal", (r, g, b) => Rgb(r, g, b)),
                new FilterDetail("Mono", (r, g, b) => Gray(r, g, b)),
                new FilterDetail("Sepia", (r, g, b) => Rgb(
                    0.393 * r + 0.769 * g + 0.189 * b,
                    0.349 * r + 0.686 * g + 0.168 * b,
                    0.272 * r + 0.534 * g + 0.131 * b)),
                new FilterDetail("Warm", (r, g, b) => Rgb(r * 1.1 + 10, g * 1.02, b * 0.85)),
                new FilterDetail("Cool", (r, g, b) => Rgb(r * 0.85, g * 1.02, b * 1.1 + 10)),
                new FilterDetail("Vivid", (r, g, b) => Saturate(r, g, b, 1.5)),
                new FilterDetail("Fade", (r, g, b) => Rgb(40 + r * 0.75, 40 + g * 0.75, 45 + b * 0.7))
            };
        }

        /// <summary>The filtered pixel, as 0xRRGGBB.</summary>
        internal int Apply(int r, int g, int b)
        {
            return apply(r, g, b);
        }

        private static int Gray(double r, double g, double b)
        {
            double gray = 0.299 * r + 0.587 * g + 0.114 * b;
            return Rgb(gray, gray, gray);
        }

        private static int Saturate(double r, double g, double b, double amount)
        {
            double gray = 0.299 * r + 0.587 * g + 0.114 * b;
            return Rgb(gray + (r - gray) * amount, gray + (g - gray) * amount, gray + (b - gray) * amount);
        }

        /// <summary>The channels clamped to 0..255, as 0xRRGGBB.</summary>
        private static int Rgb(double r, double g, double b)
        {
            return (Clamp(r) << 16) | (Clamp(g) << 8) | Clamp(b);
        }

        internal static int Clamp(double value)
        {
            return value < 0 ? 0 : value > 255 ? 255 : (int)(value + 0.5);
        }
    }
}
