// Stand-in for System.Windows.FrameworkTemplate and DataTemplate: a factory of element trees kept
// from XAML; each LoadContent() builds a fresh tree.
namespace System.Windows
{
    public abstract class FrameworkTemplate : DependencyObject
    {
        /// <summary>Builds the template's tree (set by the XAML loader), or null for an empty template.</summary>
        internal Func<DependencyObject> Factory;
    }

    public class DataTemplate : FrameworkTemplate
    {
        /// <summary>Builds a new tree of the template's elements; its root has its own name scope.</summary>
        public DependencyObject LoadContent()
        {
            return Factory == null ? null : Factory();
        }
    }
}
