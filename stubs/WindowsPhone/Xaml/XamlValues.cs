// Stand-in for the type converters of Silverlight's XAML parser: attribute text to the member's type
// (numbers, enums, Thickness, GridLength, brushes and colors, Duration, Uri, images, Type, ...).
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace System.Windows
{
    internal static class XamlValues
    {
        private static readonly Assembly s_standIn = typeof(DependencyObject).Assembly;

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
            switch (type.FullName)
            {
                case "System.Windows.Media.Color":
                    return Color(text);
                case "System.Windows.Media.Brush":
                case "System.Windows.Media.SolidColorBrush":
                    return Activator.CreateInstance(s_standIn.GetType("System.Windows.Media.SolidColorBrush"), Color(text));
                case "System.Windows.Media.ImageSource":
                case "System.Windows.Media.Imaging.BitmapSource":
                case "System.Windows.Media.Imaging.BitmapImage":
                    return Activator.CreateInstance(s_standIn.GetType("System.Windows.Media.Imaging.BitmapImage"), new Uri(text, UriKind.RelativeOrAbsolute));
                case "System.Windows.Duration":
                    if (text != "Automatic" && text != "Forever")
                    {
                        return Activator.CreateInstance(type, TimeSpan.Parse(text, CultureInfo.InvariantCulture));
                    }
                    break;
                case "System.Windows.GridLength":
                    if (text.EndsWith("*"))
                    {
                        ConstructorInfo star = type.GetConstructors().First(c => c.GetParameters().Length == 2);
                        double factor = text == "*" ? 1 : double.Parse(text.TrimEnd('*'), CultureInfo.InvariantCulture);
                        return star.Invoke(new[] { factor, Enum.Parse(star.GetParameters()[1].ParameterType, "Star") });
                    }
                    break;
            }
            // A named value of the type (GridLength.Auto, Duration.Forever) or of its list (FontWeights.Bold).
            foreach (Type owner in new[] { type, s_standIn.GetType(type.FullName + "s") })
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
        private static object Color(string text)
        {
            Type colorType = s_standIn.GetType("System.Windows.Media.Color");
            if (!text.StartsWith("#"))
            {
                object named = Named(s_standIn.GetType("System.Windows.Media.Colors"), text);
                if (named == null)
                {
                    throw new FormatException("unknown color " + text);
                }
                return named;
            }
            uint argb = uint.Parse(text.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            if (text.Length == 7)
            {
                argb |= 0xFF000000;
            }
            return colorType.GetMethod("FromArgb").Invoke(null, new object[] { (byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb });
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
