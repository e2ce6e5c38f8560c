// Stand-in for Silverlight's System.Windows.Media: colors and brushes, transforms, geometries, font
// families and the visual tree helper (over the elements' children; nothing is drawn).
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Controls;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }

        public byte R { get; set; }

        public byte G { get; set; }

        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B);
        }

        internal static bool TryParse(string text, out Color color)
        {
            text = text.Trim();
            color = default(Color);
            if (text.StartsWith("#", StringComparison.Ordinal))
            {
                string hex = text.Substring(1);
                uint value;
                if (!uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
                {
                    return false;
                }

                if (hex.Length == 6)
                {
                    value |= 0xFF000000;
                }
                else if (hex.Length == 3)
                {
                    uint r = (value >> 8) & 0xF, g = (value >> 4) & 0xF, b = value & 0xF;
                    value = 0xFF000000 | (r * 17 << 16) | (g * 17 << 8) | (b * 17);
                }

                color = FromArgb((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
                return true;
            }

            return Colors.TryGetNamed(text, out color);
        }
    }

    public sealed class Colors
    {
        private static readonly Dictionary<string, uint> Named = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase)
        {
            { "Transparent", 0x00FFFFFF }, { "Black", 0xFF000000 }, { "White", 0xFFFFFFFF }, { "Red", 0xFFFF0000 },
            { "Green", 0xFF008000 }, { "Blue", 0xFF0000FF }, { "Yellow", 0xFFFFFF00 }, { "Gray", 0xFF808080 },
            { "DarkGray", 0xFFA9A9A9 }, { "LightGray", 0xFFD3D3D3 }, { "DimGray", 0xFF696969 }, { "Orange", 0xFFFFA500 },
            { "Purple", 0xFF800080 }, { "Brown", 0xFFA52A2A }, { "Cyan", 0xFF00FFFF }, { "Magenta", 0xFFFF00FF },
            { "Silver", 0xFFC0C0C0 }, { "WhiteSmoke", 0xFFF5F5F5 }, { "Gainsboro", 0xFFDCDCDC }, { "Navy", 0xFF000080 },
        };

        public static Color Transparent { get { return FromName("Transparent"); } }

        public static Color Black { get { return FromName("Black"); } }

        public static Color White { get { return FromName("White"); } }

        public static Color Red { get { return FromName("Red"); } }

        public static Color Green { get { return FromName("Green"); } }

        public static Color Blue { get { return FromName("Blue"); } }

        public static Color Gray { get { return FromName("Gray"); } }

        public static Color DarkGray { get { return FromName("DarkGray"); } }

        public static Color LightGray { get { return FromName("LightGray"); } }

        internal static bool TryGetNamed(string name, out Color color)
        {
            uint value;
            if (Named.TryGetValue(name, out value))
            {
                color = Color.FromArgb((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
                return true;
            }

            color = default(Color);
            return false;
        }

        private static Color FromName(string name)
        {
            Color color;
            TryGetNamed(name, out color);
            return color;
        }
    }

    public abstract class Brush : DependencyObject
    {
        public double Opacity { get; set; } = 1.0;

        public Transform Transform { get; set; }

        public Transform RelativeTransform { get; set; }
    }

    public sealed class SolidColorBrush : Brush
    {
        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register("Color", typeof(Color), typeof(SolidColorBrush), null);

        public SolidColorBrush()
        {
        }

        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public override string ToString()
        {
            return Color.ToString();
        }
    }

    public sealed class GradientStop : DependencyObject
    {
        public Color Color { get; set; }

        public double Offset { get; set; }
    }

    public sealed class GradientStopCollection : List<GradientStop>
    {
    }

    public abstract class GradientBrush : Brush
    {
        private GradientStopCollection stops = new GradientStopCollection();

        public GradientStopCollection GradientStops
        {
            get { return stops; }
            set { stops = value; }
        }
    }

    [Markup.ContentProperty("GradientStops")]
    public sealed class LinearGradientBrush : GradientBrush
    {
        public Point StartPoint { get; set; }

        public Point EndPoint { get; set; }
    }

    public sealed class RadialGradientBrush : GradientBrush
    {
        public Point GradientOrigin { get; set; }

        public Point Center { get; set; }

        public double RadiusX { get; set; }

        public double RadiusY { get; set; }
    }

    public enum Stretch
    {
        None,
        Fill,
        Uniform,
        UniformToFill
    }

    public enum AlignmentX
    {
        Left,
        Center,
        Right
    }

    public enum AlignmentY
    {
        Top,
        Center,
        Bottom
    }

    public abstract class TileBrush : Brush
    {
        public Stretch Stretch { get; set; } = Stretch.Fill;

        public AlignmentX AlignmentX { get; set; } = AlignmentX.Center;

        public AlignmentY AlignmentY { get; set; } = AlignmentY.Center;
    }

    public sealed class ImageBrush : TileBrush
    {
        public ImageSource ImageSource { get; set; }
    }

    public class FontFamily
    {
        public FontFamily(string familyName)
        {
            Source = familyName;
        }

        public string Source { get; private set; }

        public override string ToString()
        {
            return Source;
        }
    }

    public abstract class GeneralTransform : DependencyObject
    {
        public Point Transform(Point point)
        {
            Point result;
            TryTransform(point, out result);
            return result;
        }

        /// <summary>
        /// Every transform here returns the point unchanged and reports success, so Transform gives
        /// back its input whatever the translation, scale, rotation or matrix; Silverlight maps the
        /// point through the transform.
        /// </summary>
        public virtual bool TryTransform(Point inPoint, out Point outPoint)
        {
            outPoint = inPoint;
            return true;
        }

        /// <summary>
        /// This is always a new TranslateTransform with zero offsets, which leaves points as they
        /// are; Silverlight returns the actual inverse of the transform.
        /// </summary>
        public virtual GeneralTransform Inverse
        {
            get { return new TranslateTransform(); }
        }
    }

    public abstract class Transform : GeneralTransform
    {
    }

    public sealed class TranslateTransform : Transform
    {
        public double X { get; set; }

        public double Y { get; set; }
    }

    public sealed class ScaleTransform : Transform
    {
        public double ScaleX { get; set; } = 1.0;

        public double ScaleY { get; set; } = 1.0;

        public double CenterX { get; set; }

        public double CenterY { get; set; }
    }

    public sealed class RotateTransform : Transform
    {
        public double Angle { get; set; }

        public double CenterX { get; set; }

        public double CenterY { get; set; }
    }

    public sealed class CompositeTransform : Transform
    {
        public double TranslateX { get; set; }

        public double TranslateY { get; set; }

        public double ScaleX { get; set; } = 1.0;

        public double ScaleY { get; set; } = 1.0;

        public double Rotation { get; set; }

        public double SkewX { get; set; }

        public double SkewY { get; set; }

        public double CenterX { get; set; }

        public double CenterY { get; set; }
    }

    public struct Matrix
    {
        public static Matrix Identity
        {
            get { return new Matrix { M11 = 1, M22 = 1 }; }
        }

        public double M11 { get; set; }

        public double M12 { get; set; }

        public double M21 { get; set; }

        public double M22 { get; set; }

        public double OffsetX { get; set; }

        public double OffsetY { get; set; }
    }

    public sealed class MatrixTransform : Transform
    {
        public MatrixTransform()
        {
            Matrix = Matrix.Identity;
        }

        public Matrix Matrix { get; set; }
    }

    [Markup.ContentProperty("Children")]
    public sealed class TransformGroup : Transform
    {
        private readonly List<Transform> children = new List<Transform>();

        public IList<Transform> Children
        {
            get { return children; }
        }
    }

    public abstract class Geometry : DependencyObject
    {
    }

    public sealed class RectangleGeometry : Geometry
    {
        public Rect Rect { get; set; }

        public double RadiusX { get; set; }

        public double RadiusY { get; set; }
    }

    public sealed class EllipseGeometry : Geometry
    {
        public Point Center { get; set; }

        public double RadiusX { get; set; }

        public double RadiusY { get; set; }
    }

    public abstract class CacheMode : DependencyObject
    {
    }

    public sealed class BitmapCache : CacheMode
    {
    }

    public abstract class Projection : DependencyObject
    {
    }

    public sealed class PlaneProjection : Projection
    {
        public double RotationX { get; set; }

        public double RotationY { get; set; }

        public double RotationZ { get; set; }
    }

    public static class VisualTreeHelper
    {
        public static int GetChildrenCount(DependencyObject reference)
        {
            var element = reference as FrameworkElement;
            return element != null ? element.VisualChildren.Count : 0;
        }

        public static DependencyObject GetChild(DependencyObject reference, int childIndex)
        {
            return ((FrameworkElement)reference).VisualChildren[childIndex];
        }

        public static DependencyObject GetParent(DependencyObject reference)
        {
            var element = reference as UIElement;
            return element != null ? element.visualParent : null;
        }

        /// <summary>
        /// Nothing is hit-tested, so the result is always empty, whereas Silverlight returns the
        /// elements of the subtree that lie under the point.
        /// </summary>
        public static IEnumerable<UIElement> FindElementsInHostCoordinates(Point intersectingPoint, UIElement subtree)
        {
            return new UIElement[0];
        }
    }
}
