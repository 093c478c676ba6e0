// Stand-in for System.Windows.DataTemplate: a factory of element trees kept from XAML. (Skeleton:
// the XAML stand-in grows it.)
namespace System.Windows
{
    public abstract class FrameworkTemplate : DependencyObject
    {
    }

    public class DataTemplate : FrameworkTemplate
    {
        /// <summary>Builds a new tree of the template's elements.</summary>
        public DependencyObject LoadContent()
        {
            throw new NotImplementedException();
        }
    }
}
