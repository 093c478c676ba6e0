// Stand-in for System.Windows.Media's colors and brushes: plain values, nothing is painted.
using System.Globalization;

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

        public static bool operator ==(Color a, Color b)
        {
            return a.A == b.A && a.R == b.R && a.G == b.G && a.B == b.B;
        }

        public static bool operator !=(Color a, Color b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is Color && (Color)obj == this;
        }

        public override int GetHashCode()
        {
            return (A << 24) | (R << 16) | (G << 8) | B;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B);
        }
    }

    /// <summary>
    /// Only Black, White and Transparent are defined here; the framework Colors class also names
    /// colors such as Red, Blue and Gray.
    /// </summary>
    public static class Colors
    {
        public static Color Black
        {
            get { return Color.FromArgb(0xFF, 0x00, 0x00, 0x00); }
        }

        public static Color White
        {
            get { return Color.FromArgb(0xFF, 0xFF, 0xFF, 0xFF); }
        }

        public static Color Transparent
        {
            get { return Color.FromArgb(0x00, 0xFF, 0xFF, 0xFF); }
        }
    }

    public abstract class Brush : DependencyObject
    {
        internal Brush()
        {
        }
    }

    public sealed class SolidColorBrush : Brush
    {
        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register("Color", typeof(Color), typeof(SolidColorBrush), new PropertyMetadata(new Color()));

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

    public class FontFamily
    {
        public FontFamily(string familyName)
        {
            Source = familyName;
        }

        public string Source { get; private set; }

        public override bool Equals(object obj)
        {
            FontFamily other = obj as FontFamily;
            return other != null && other.Source == Source;
        }

        public override int GetHashCode()
        {
            return Source == null ? 0 : Source.GetHashCode();
        }

        public override string ToString()
        {
            return Source;
        }
    }
}
