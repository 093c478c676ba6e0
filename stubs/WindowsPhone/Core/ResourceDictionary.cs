// Stand-in for System.Windows.ResourceDictionary and Style, and the lookup of resources by key:
// an element's own, its ancestors', the application's, then the phone theme's (dark theme).
using System.Collections.Generic;
using System.Windows.Media;

namespace System.Windows
{
    public class ResourceDictionary : Dictionary<object, object>
    {
        /// <summary>The element whose Resources this is, or null (the application's).</summary>
        internal FrameworkElement Owner;

        /// <summary>
        /// The resource of the key; one not kept here is looked up as ResourceLookup.Find does
        /// from the owner (code of the parts reads theme keys through an element's Resources).
        /// </summary>
        public new object this[object key]
        {
            get
            {
                object value;
                if (TryGetValue(key, out value))
                {
                    return value;
                }
                return ResourceLookup.Find(Owner == null ? null : Owner.Parent, key);
            }
            set
            {
                base[key] = value;
            }
        }
    }

    public sealed class Style
    {
        public Style()
        {
        }

        public Style(Type targetType)
        {
            TargetType = targetType;
        }

        public Type TargetType { get; set; }
    }

    internal static class ResourceLookup
    {
        /// <summary>
        /// The resource of the key: from start's Resources and its ancestors', then the
        /// application's, then the phone theme's; null when there is none.
        /// </summary>
        internal static object Find(DependencyObject start, object key)
        {
            object value;
            for (FrameworkElement element = start as FrameworkElement; element != null; element = element.Parent as FrameworkElement)
            {
                ResourceDictionary resources = element.LocalResources;
                if (resources != null && resources.TryGetValue(key, out value))
                {
                    return value;
                }
            }
            Application application = Application.Current;
            if (application != null && application.Resources != null && application.Resources.TryGetValue(key, out value))
            {
                return value;
            }
            return PhoneTheme.TryGetValue(key, out value) ? value : null;
        }

        // The phone's dark theme: the values of the theme keys the parts use.
        private static readonly Dictionary<object, object> PhoneTheme = new Dictionary<object, object>
        {
            { "PhoneAccentBrush", new SolidColorBrush(Color.FromArgb(0xFF, 0x1B, 0xA1, 0xE2)) },
            { "PhoneBackgroundBrush", new SolidColorBrush(Color.FromArgb(0xFF, 0x00, 0x00, 0x00)) },
            { "PhoneForegroundBrush", new SolidColorBrush(Color.FromArgb(0xFF, 0xFF, 0xFF, 0xFF)) },
            { "PhoneChromeBrush", new SolidColorBrush(Color.FromArgb(0xFF, 0x1F, 0x1F, 0x1F)) },
            { "PhoneFontSizeNormal", 20.0 },
            { "PhoneFontSizeExtraLarge", 32.0 },
            { "PhoneFontSizeExtraExtraLarge", 42.667 },
            { "PhoneFontFamilyNormal", new FontFamily("Segoe WP") },
            { "PhoneFontFamilySemiLight", new FontFamily("Segoe WP SemiLight") },
            { "PhoneTextNormalStyle", new Style(typeof(Controls.TextBlock)) },
            { "PhoneTextTitle1Style", new Style(typeof(Controls.TextBlock)) },
        };
    }
}
