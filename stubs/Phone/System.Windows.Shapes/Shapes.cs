// Stand-in for Silverlight's System.Windows.Shapes: shapes as plain elements (nothing is drawn).
using System.Windows.Media;

namespace System.Windows.Shapes
{
    public abstract class Shape : FrameworkElement
    {
        /// <summary>
        /// Plain properties here, not Silverlight's dependency properties; nothing redraws.
        /// </summary>
        public Brush Fill { get; set; }

        public Brush Stroke { get; set; }

        public double StrokeThickness { get; set; }

        public Stretch Stretch { get; set; }
    }

    public sealed class Rectangle : Shape
    {
        public double RadiusX { get; set; }

        public double RadiusY { get; set; }
    }

    public sealed class Ellipse : Shape
    {
    }

    public sealed class Path : Shape
    {
        public Geometry Data { get; set; }
    }
}
