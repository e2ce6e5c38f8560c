// Stand-in for Silverlight's System.Windows value types and enums (Visibility, Thickness, GridLength,
// CornerRadius, Size, Point, Rect, Duration, FontWeight...), as plain values with no layout behind them.
using System.Globalization;

namespace System.Windows
{
    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public enum FlowDirection
    {
        LeftToRight,
        RightToLeft
    }

    public enum HorizontalAlignment
    {
        Left,
        Center,
        Right,
        Stretch
    }

    public enum VerticalAlignment
    {
        Top,
        Center,
        Bottom,
        Stretch
    }

    public enum TextWrapping
    {
        Wrap = 1,
        NoWrap = 2
    }

    public enum TextAlignment
    {
        Center,
        Left,
        Right,
        Justify
    }

    public enum TextTrimming
    {
        None,
        WordEllipsis
    }

    public enum GridUnitType
    {
        Auto,
        Pixel,
        Star
    }

    internal static class Numbers
    {
        internal static double Parse(string text)
        {
            text = text.Trim();
            if (string.Equals(text, "Auto", StringComparison.OrdinalIgnoreCase))
            {
                return double.NaN;
            }

            return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        internal static double[] List(string text)
        {
            string[] parts = text.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var result = new double[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                result[i] = Parse(parts[i]);
            }

            return result;
        }

        internal static string Format(double value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }

    public struct Thickness
    {
        public Thickness(double uniformLength)
            : this(uniformLength, uniformLength, uniformLength, uniformLength)
        {
        }

        public Thickness(double left, double top, double right, double bottom)
            : this()
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; set; }

        public double Top { get; set; }

        public double Right { get; set; }

        public double Bottom { get; set; }

        internal static Thickness Parse(string text)
        {
            double[] v = Numbers.List(text);
            switch (v.Length)
            {
                case 1:
                    return new Thickness(v[0]);
                case 2:
                    return new Thickness(v[0], v[1], v[0], v[1]);
                default:
                    return new Thickness(v[0], v[1], v[2], v[3]);
            }
        }

        public override string ToString()
        {
            return string.Join(",", Numbers.Format(Left), Numbers.Format(Top), Numbers.Format(Right), Numbers.Format(Bottom));
        }
    }

    public struct CornerRadius
    {
        public CornerRadius(double uniformRadius)
            : this(uniformRadius, uniformRadius, uniformRadius, uniformRadius)
        {
        }

        public CornerRadius(double topLeft, double topRight, double bottomRight, double bottomLeft)
            : this()
        {
            TopLeft = topLeft;
            TopRight = topRight;
            BottomRight = bottomRight;
            BottomLeft = bottomLeft;
        }

        public double TopLeft { get; set; }

        public double TopRight { get; set; }

        public double BottomRight { get; set; }

        public double BottomLeft { get; set; }

        internal static CornerRadius Parse(string text)
        {
            double[] v = Numbers.List(text);
            return v.Length == 1 ? new CornerRadius(v[0]) : new CornerRadius(v[0], v[1], v[2], v[3]);
        }
    }

    public struct GridLength
    {
        private readonly double value;
        private readonly GridUnitType unitType;

        public GridLength(double pixels)
            : this(pixels, GridUnitType.Pixel)
        {
        }

        public GridLength(double value, GridUnitType type)
        {
            this.value = value;
            unitType = type;
        }

        public static GridLength Auto
        {
            get { return new GridLength(1, GridUnitType.Auto); }
        }

        public double Value
        {
            get { return unitType == GridUnitType.Auto ? 1 : value; }
        }

        public GridUnitType GridUnitType
        {
            get { return unitType; }
        }

        public bool IsAuto
        {
            get { return unitType == GridUnitType.Auto; }
        }

        public bool IsStar
        {
            get { return unitType == GridUnitType.Star; }
        }

        public bool IsAbsolute
        {
            get { return unitType == GridUnitType.Pixel; }
        }

        internal static GridLength Parse(string text)
        {
            text = text.Trim();
            if (string.Equals(text, "Auto", StringComparison.OrdinalIgnoreCase))
            {
                return Auto;
            }

            if (text.EndsWith("*", StringComparison.Ordinal))
            {
                string number = text.Substring(0, text.Length - 1);
                return new GridLength(number.Length == 0 ? 1 : Numbers.Parse(number), GridUnitType.Star);
            }

            return new GridLength(Numbers.Parse(text));
        }

        public override string ToString()
        {
            switch (unitType)
            {
                case GridUnitType.Auto:
                    return "Auto";
                case GridUnitType.Star:
                    return value == 1 ? "*" : Numbers.Format(value) + "*";
                default:
                    return Numbers.Format(value);
            }
        }
    }

    public struct Size
    {
        /// <summary>
        /// Negative sizes are stored as given, whereas Silverlight throws ArgumentException for a
        /// negative width or height. Empty is the only negative size Silverlight allows, and
        /// IsEmpty here only looks at the sign of Width.
        /// </summary>
        public Size(double width, double height)
            : this()
        {
            Width = width;
            Height = height;
        }

        public static Size Empty
        {
            get { return new Size(double.NegativeInfinity, double.NegativeInfinity); }
        }

        public double Width { get; set; }

        public double Height { get; set; }

        public bool IsEmpty
        {
            get { return Width < 0; }
        }

        public override string ToString()
        {
            return Numbers.Format(Width) + "," + Numbers.Format(Height);
        }
    }

    public struct Point
    {
        public Point(double x, double y)
            : this()
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }

        internal static Point Parse(string text)
        {
            double[] v = Numbers.List(text);
            return new Point(v[0], v[1]);
        }

        public override string ToString()
        {
            return Numbers.Format(X) + "," + Numbers.Format(Y);
        }
    }

    public struct Rect
    {
        /// <summary>
        /// Negative width and height are kept as given here, whereas Silverlight throws
        /// ArgumentException for them outside Empty.
        /// </summary>
        public Rect(double x, double y, double width, double height)
            : this()
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public Rect(Point location, Size size)
            : this(location.X, location.Y, size.Width, size.Height)
        {
        }

        public Rect(Point point1, Point point2)
            : this(Math.Min(point1.X, point2.X), Math.Min(point1.Y, point2.Y), Math.Abs(point2.X - point1.X), Math.Abs(point2.Y - point1.Y))
        {
        }

        public static Rect Empty
        {
            get { return new Rect(double.PositiveInfinity, double.PositiveInfinity, double.NegativeInfinity, double.NegativeInfinity); }
        }

        public double X { get; set; }

        public double Y { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public double Left
        {
            get { return X; }
        }

        public double Top
        {
            get { return Y; }
        }

        /// <summary>
        /// For Empty this gives NaN, because positive infinity plus negative infinity is NaN,
        /// whereas Silverlight gives negative infinity. Bottom works out the same way.
        /// </summary>
        public double Right
        {
            get { return X + Width; }
        }

        public double Bottom
        {
            get { return Y + Height; }
        }

        public bool IsEmpty
        {
            get { return Width < 0; }
        }

        public bool Contains(Point point)
        {
            return point.X >= X && point.X <= X + Width && point.Y >= Y && point.Y <= Y + Height;
        }

        internal static Rect Parse(string text)
        {
            double[] v = Numbers.List(text);
            return new Rect(v[0], v[1], v[2], v[3]);
        }
    }

    public struct Duration
    {
        private readonly TimeSpan? timeSpan;
        private readonly bool forever;

        public Duration(TimeSpan timeSpan)
        {
            this.timeSpan = timeSpan;
            forever = false;
        }

        private Duration(bool forever)
        {
            timeSpan = null;
            this.forever = forever;
        }

        public static Duration Automatic
        {
            get { return new Duration(false); }
        }

        public static Duration Forever
        {
            get { return new Duration(true); }
        }

        public bool HasTimeSpan
        {
            get { return timeSpan.HasValue; }
        }

        /// <summary>
        /// Gives TimeSpan.Zero for Automatic and Forever, whereas Silverlight throws
        /// InvalidOperationException when HasTimeSpan is false.
        /// </summary>
        public TimeSpan TimeSpan
        {
            get { return timeSpan ?? TimeSpan.Zero; }
        }

        public static implicit operator Duration(TimeSpan timeSpan)
        {
            return new Duration(timeSpan);
        }

        internal static Duration Parse(string text)
        {
            text = text.Trim();
            if (text == "Automatic")
            {
                return Automatic;
            }

            if (text == "Forever")
            {
                return Forever;
            }

            return new Duration(TimeSpan.Parse(text, CultureInfo.InvariantCulture));
        }
    }

    public struct FontWeight
    {
        internal FontWeight(int weight)
            : this()
        {
            Weight = weight;
        }

        internal int Weight { get; private set; }
    }

    public static class FontWeights
    {
        public static FontWeight Thin { get { return new FontWeight(100); } }

        public static FontWeight Light { get { return new FontWeight(300); } }

        public static FontWeight Normal { get { return new FontWeight(400); } }

        public static FontWeight Medium { get { return new FontWeight(500); } }

        public static FontWeight SemiBold { get { return new FontWeight(600); } }

        public static FontWeight Bold { get { return new FontWeight(700); } }

        public static FontWeight Black { get { return new FontWeight(900); } }
    }

    public struct FontStyle
    {
        internal FontStyle(int style)
            : this()
        {
            Style = style;
        }

        internal int Style { get; private set; }
    }

    public static class FontStyles
    {
        public static FontStyle Normal { get { return new FontStyle(0); } }

        public static FontStyle Italic { get { return new FontStyle(2); } }
    }

    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; internal set; }

        internal virtual bool IsHandled
        {
            get { return false; }
        }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class ExceptionRoutedEventArgs : RoutedEventArgs
    {
        public ExceptionRoutedEventArgs(Exception errorException)
        {
            ErrorException = errorException;
        }

        public Exception ErrorException { get; private set; }
    }

    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs
    {
        public RoutedPropertyChangedEventArgs(T oldValue, T newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public T OldValue { get; private set; }

        public T NewValue { get; private set; }
    }

    public delegate void RoutedPropertyChangedEventHandler<T>(object sender, RoutedPropertyChangedEventArgs<T> e);

    public class SizeChangedEventArgs : RoutedEventArgs
    {
        internal SizeChangedEventArgs(Size previousSize, Size newSize)
        {
            PreviousSize = previousSize;
            NewSize = newSize;
        }

        public Size PreviousSize { get; private set; }

        public Size NewSize { get; private set; }
    }

    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled)
        {
            ExceptionObject = ex;
            Handled = handled;
        }

        public Exception ExceptionObject { get; set; }

        public bool Handled { get; set; }
    }

    public class PropertyPath
    {
        public PropertyPath(string path, params object[] pathParameters)
        {
            Path = path;
        }

        /// <summary>
        /// A DependencyProperty, or any other parameter that is not a string, gives an empty path
        /// here, whereas Silverlight uses the property as the path.
        /// </summary>
        public PropertyPath(object parameter)
        {
            Path = parameter as string ?? string.Empty;
        }

        public string Path { get; private set; }
    }
}
