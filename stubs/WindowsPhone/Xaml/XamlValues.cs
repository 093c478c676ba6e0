// Stand-in for the type converters of Silverlight's XAML parser: attribute text to the member's type
// (numbers, enums, Thickness, GridLength, brushes and colors, Duration, Uri, images, Type, ...).
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace System.Windows
{
    internal static class XamlValues
    {
        /// <summary>The text as a value of type; resolveType finds a type named in XAML.</summary>
        internal static object Convert(string text, Type type, Func<string, Type> resolveType)
        {
            if (type == typeof(string) || type == typeof(object))
            {
                return text;
            }
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsEnum)
            {
                return Enum.Parse(type, text.Replace(" ", ""), true);
            }
            if (type == typeof(double))
            {
                return text == "Auto" ? double.NaN : double.Parse(text, CultureInfo.InvariantCulture);
            }
            if (type == typeof(bool))
            {
                return bool.Parse(text);
            }
            if (type.IsPrimitive)
            {
                return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            }
            if (type == typeof(Type))
            {
                return resolveType(text);
            }
            if (type == typeof(Uri))
            {
                return new Uri(text, UriKind.RelativeOrAbsolute);
            }
            if (type == typeof(TimeSpan))
            {
                return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
            }
            if (type == typeof(Color))
            {
                return ParseColor(text);
            }
            if (type == typeof(Brush) || type == typeof(SolidColorBrush))
            {
                return new SolidColorBrush(ParseColor(text));
            }
            if (type == typeof(ImageSource) || type == typeof(BitmapSource) || type == typeof(BitmapImage))
            {
                return new BitmapImage(new Uri(text, UriKind.RelativeOrAbsolute));
            }
            if (type == typeof(Duration) && text != "Automatic" && text != "Forever")
            {
                return new Duration(TimeSpan.Parse(text, CultureInfo.InvariantCulture));
            }
            if (type == typeof(GridLength) && text.EndsWith("*"))
            {
                return new GridLength(text == "*" ? 1 : double.Parse(text.TrimEnd('*'), CultureInfo.InvariantCulture), GridUnitType.Star);
            }
            // A named value of the type (GridLength.Auto, Duration.Forever) or of its list (FontWeights.Bold).
            foreach (Type owner in new[] { type, type.Assembly.GetType(type.FullName + "s") })
            {
                object named = owner == null ? null : Named(owner, text);
                if (named != null && type.IsInstanceOfType(named))
                {
                    return named;
                }
            }
            // From the text (FontFamily, PropertyPath), else from its numbers (Thickness, CornerRadius, Point).
            foreach (ConstructorInfo constructor in type.GetConstructors())
            {
                ParameterInfo[] parameters = constructor.GetParameters();
                if (parameters.Length >= 1 && parameters[0].ParameterType == typeof(string)
                    && parameters.Skip(1).All(p => p.IsDefined(typeof(ParamArrayAttribute), false)))
                {
                    return constructor.Invoke(new object[] { text }.Concat(parameters.Skip(1).Select(p => (object)Array.CreateInstance(p.ParameterType.GetElementType(), 0))).ToArray());
                }
            }
            object[] numbers = text.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(n => (object)double.Parse(n, CultureInfo.InvariantCulture)).ToArray();
            ConstructorInfo fromNumbers = type.GetConstructors()
                .FirstOrDefault(c => c.GetParameters().Length == numbers.Length && c.GetParameters().All(p => p.ParameterType == typeof(double)));
            if (fromNumbers == null)
            {
                throw new FormatException("cannot convert \"" + text + "\" to " + type.Name);
            }
            return fromNumbers.Invoke(numbers);
        }

        // "#AARRGGBB", "#RRGGBB" or a name of Colors.
        private static Color ParseColor(string text)
        {
            if (!text.StartsWith("#"))
            {
                object named = Named(typeof(Colors), text);
                if (named == null)
                {
                    throw new FormatException("unknown color " + text);
                }
                return (Color)named;
            }
            uint argb = uint.Parse(text.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            if (text.Length == 7)
            {
                argb |= 0xFF000000;
            }
            return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
        }

        private static object Named(Type owner, string name)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase;
            PropertyInfo property = owner.GetProperty(name, flags);
            if (property != null)
            {
                return property.GetValue(null);
            }
            FieldInfo field = owner.GetField(name, flags);
            return field == null ? null : field.GetValue(null);
        }
    }
}
