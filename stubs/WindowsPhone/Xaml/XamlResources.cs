// Stand-in for the phone's XAML resources: finding a page's class from its XAML path. (Skeleton:
// the XAML stand-in fills it.)
using System.Reflection;

namespace System.Windows
{
    internal static class XamlResources
    {
        /// <summary>
        /// The x:Class of the embedded XAML that the URI names ("/Asm;component/Page.xaml",
        /// "/Page.xaml" or "Page.xaml", the last two in defaultAssembly), or null when there is none.
        /// </summary>
        internal static Type FindClass(Uri uri, Assembly defaultAssembly)
        {
            throw new NotImplementedException();
        }
    }
}
