// Stand-in for System.Windows.Application.LoadComponent: loads a XAML file that a part embeds
// (see WindowsPhone.targets) into the object of its x:Class.
using System.Reflection;
using System.Xml.Linq;

namespace System.Windows
{
    public partial class Application
    {
        /// <summary>
        /// Reads the XAML named by resourceLocator ("/Asm;component/Path.xaml", or "/Path.xaml" in the
        /// component's assembly) and applies its root's attributes and content to component.
        /// </summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            Assembly assembly;
            XElement root = XamlResources.Open(resourceLocator, component.GetType().Assembly, out assembly);
            if (root == null)
            {
                throw new ArgumentException("No XAML resource " + resourceLocator, "resourceLocator");
            }
            XamlLoader.Load(component, root, assembly, resourceLocator.OriginalString);
        }
    }
}
