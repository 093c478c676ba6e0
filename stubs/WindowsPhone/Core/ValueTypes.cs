// Stand-in for the value types and enumerations of System.Windows (Silverlight for Windows Phone 7):
// plain values, compared by value.
using System.Globalization;

namespace System.Windows
{
    /// <summary>
    /// Value types and enumerations that the element stubs keep in their properties; the structs
    /// that declare == compare their fields by value.
    /// </summary>
    public enum Visibility
    {
        Visible = 0,
        Collapsed = 1,
    }

    public enum TextWrapping
    {
        Wrap = 2,
        NoWrap = 1,
    }

    public enum HorizontalAlignment
    {
        Left = 0,
        Center = 1,
        Right = 2,
        Stretch = 3,
    }

    public enum VerticalAlignment
    {
        Top = 0,
        Center = 1,
        Bottom = 2,
        Stretch = 3,
    }

    public enum TextAlignment
    {
        Center = 0,
        Left = 1,
        Right = 2,
        Justify = 3,
    }

    public enum TextTrimming
    {
        None = 0,
        WordEllipsis = 2,
    }

    public enum LineStackingStrategy
    {
        MaxHeight = 0,
        BlockLineHeight = 1,
    }

    public enum GridUnitType
    {
        Auto = 0,
        Pixel = 1,
        Star = 2,
    }

    public struct Thickness
    {
        public Thickness(double uniformLength)
            : this(uniformLength, uniformLength, uniformLength, uniformLength)
        {
        }

        public Thickness(double left, double top, double right, double bottom)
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

        public static bool operator ==(Thickness a, Thickness b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(Thickness a, Thickness b)
        {
            return !a.Equals(b);
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Thickness))
            {
                return false;
            }
            Thickness other = (Thickness)obj;
            return Left == other.Left && Top == other.Top && Right == other.Right && Bottom == other.Bottom;
        }

        public override int GetHashCode()
        {
            return Left.GetHashCode() ^ Top.GetHashCode() ^ Right.GetHashCode() ^ Bottom.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", Left, Top, Right, Bottom);
        }
    }

    /// <summary>
    /// This CornerRadius declares no == or !=, unlike Silverlight's, so only Equals, through the
    /// field-by-field ValueType comparison, tells two apart.
    /// </summary>
    public struct CornerRadius
    {
        public CornerRadius(double uniformRadius)
            : this(uniformRadius, uniformRadius, uniformRadius, uniformRadius)
        {
        }

        public CornerRadius(double topLeft, double topRight, double bottomRight, double bottomLeft)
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
    }

    public struct GridLength
    {
        private readonly double m_value;
        private readonly GridUnitType m_unitType;

        public GridLength(double pixels)
            : this(pixels, GridUnitType.Pixel)
        {
        }

        public GridLength(double value, GridUnitType type)
        {
            m_value = type == GridUnitType.Auto ? 1.0 : value;
            m_unitType = type;
        }

        public static GridLength Auto
        {
            get { return new GridLength(1.0, GridUnitType.Auto); }
        }

        public double Value
        {
            get { return m_value; }
        }

        public GridUnitType GridUnitType
        {
            get { return m_unitType; }
        }

        public bool IsAbsolute
        {
            get { return m_unitType == GridUnitType.Pixel; }
        }

        public bool IsAuto
        {
            get { return m_unitType == GridUnitType.Auto; }
        }

        public bool IsStar
        {
            get { return m_unitType == GridUnitType.Star; }
        }
    }

    public struct Point
    {
        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public static bool operator ==(Point a, Point b)
        {
            return a.X == b.X && a.Y == b.Y;
        }

        public static bool operator !=(Point a, Point b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is Point && (Point)obj == this;
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() ^ Y.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1}", X, Y);
        }
    }

    /// <summary>
    /// There is no check on the sizes here, whereas Silverlight's Size throws ArgumentException for
    /// a negative Width or Height.
    /// </summary>
    public struct Size
    {
        public Size(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; set; }

        public double Height { get; set; }
    }

    public struct Rect
    {
        public Rect(double x, double y, double width, double height)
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

        public double Right
        {
            get { return X + Width; }
        }

        public double Bottom
        {
            get { return Y + Height; }
        }

        /// <summary>
        /// A point on the right or bottom edge counts as outside here (X 0, Width 10: x = 10
        /// misses), whereas Silverlight's Rect.Contains takes the edges in.
        /// </summary>
        public bool Contains(Point point)
        {
            return point.X >= X && point.X < X + Width && point.Y >= Y && point.Y < Y + Height;
        }
    }

    public struct FontWeight
    {
        internal FontWeight(int weight)
        {
            Weight = weight;
        }

        internal int Weight { get; private set; }

        public static bool operator ==(FontWeight a, FontWeight b)
        {
            return a.Weight == b.Weight;
        }

        public static bool operator !=(FontWeight a, FontWeight b)
        {
            return a.Weight != b.Weight;
        }

        public override bool Equals(object obj)
        {
            return obj is FontWeight && ((FontWeight)obj).Weight == Weight;
        }

        public override int GetHashCode()
        {
            return Weight;
        }
    }

    /// <summary>
    /// Only Normal is given here; Silverlight's FontWeights also has Bold, Light and the other
    /// named weights.
    /// </summary>
    public static class FontWeights
    {
        public static FontWeight Normal
        {
            get { return new FontWeight(400); }
        }
    }

    public struct FontStyle
    {
        internal FontStyle(int style)
        {
            Style = style;
        }

        internal int Style { get; private set; }

        public static bool operator ==(FontStyle a, FontStyle b)
        {
            return a.Style == b.Style;
        }

        public static bool operator !=(FontStyle a, FontStyle b)
        {
            return a.Style != b.Style;
        }

        public override bool Equals(object obj)
        {
            return obj is FontStyle && ((FontStyle)obj).Style == Style;
        }

        public override int GetHashCode()
        {
            return Style;
        }
    }

    public static class FontStyles
    {
        public static FontStyle Normal
        {
            get { return new FontStyle(0); }
        }
    }

    public struct FontStretch
    {
        internal FontStretch(int stretch)
        {
            Stretch = stretch;
        }

        internal int Stretch { get; private set; }

        public static bool operator ==(FontStretch a, FontStretch b)
        {
            return a.Stretch == b.Stretch;
        }

        public static bool operator !=(FontStretch a, FontStretch b)
        {
            return a.Stretch != b.Stretch;
        }

        public override bool Equals(object obj)
        {
            return obj is FontStretch && ((FontStretch)obj).Stretch == Stretch;
        }

        public override int GetHashCode()
        {
            return Stretch;
        }
    }

    public static class FontStretches
    {
        public static FontStretch Normal
        {
            get { return new FontStretch(5); }
        }
    }

    public sealed class TextDecorationCollection
    {
        internal TextDecorationCollection()
        {
        }
    }
}

namespace System.Windows.Controls
{
    public enum Orientation
    {
        Vertical = 0,
        Horizontal = 1,
    }
}

namespace System.Windows.Media
{
    public enum Stretch
    {
        None = 0,
        Fill = 1,
        Uniform = 2,
        UniformToFill = 3,
    }
}
