// Stand-in for the phone's XAML resources: the XAML files a part embeds (see WindowsPhone.targets),
// found by their URI, and a page's class found from its XAML path.
using System.Reflection;
using System.Xml.Linq;

namespace System.Windows
{
    internal static class XamlResources
    {
        internal static readonly XNamespace XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";

        /// <summary>
        /// The x:Class of the embedded XAML that the URI names ("/Asm;component/Page.xaml",
        /// "/Page.xaml" or "Page.xaml", the last two in defaultAssembly), or null when there is none.
        /// </summary>
        internal static Type FindClass(Uri uri, Assembly defaultAssembly)
        {
            Assembly assembly;
            XElement root = Open(uri, defaultAssembly, out assembly);
            string name = root == null ? null : (string)root.Attribute(XamlNamespace + "Class");
            return name == null ? null : assembly.GetType(name);
        }

        /// <summary>The root element of the XAML the URI names, or null; assembly is the one holding it.</summary>
        internal static XElement Open(Uri uri, Assembly defaultAssembly, out Assembly assembly)
        {
            string path = uri.OriginalString.TrimStart('/');
            assembly = defaultAssembly;
            int component = path.IndexOf(";component/", StringComparison.OrdinalIgnoreCase);
            if (component >= 0)
            {
                assembly = FindAssembly(path.Substring(0, component));
                path = path.Substring(component + ";component/".Length);
            }
            if (assembly == null)
            {
                return null;
            }
            foreach (string resource in assembly.GetManifestResourceNames())
            {
                if (string.Equals(resource, path, StringComparison.OrdinalIgnoreCase))
                {
                    using (IO.Stream stream = assembly.GetManifestResourceStream(resource))
                    {
                        return XDocument.Load(stream, LoadOptions.SetLineInfo).Root;
                    }
                }
            }
            return null;
        }

        /// <summary>A loaded assembly by its simple name, else loaded by name; null when there is none.</summary>
        internal static Assembly FindAssembly(string name)
        {
            foreach (Assembly loaded in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (string.Equals(loaded.GetName().Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return loaded;
                }
            }
            try
            {
                return Assembly.Load(new AssemblyName(name));
            }
            catch (IO.IOException)
            {
                return null;
            }
        }
    }
}
