// Stand-in for System.Windows.UIElement and FrameworkElement: the element tree. (Skeleton: the
// core stand-in grows it.)
namespace System.Windows
{
    public abstract class UIElement : DependencyObject
    {
    }

    public abstract class FrameworkElement : UIElement
    {
        public static readonly DependencyProperty NameProperty =
            DependencyProperty.Register("Name", typeof(string), typeof(FrameworkElement), new PropertyMetadata(""));

        public string Name
        {
            get { return (string)GetValue(NameProperty); }
            set { SetValue(NameProperty, value); }
        }

        /// <summary>The element this one is a child or content of, or null.</summary>
        public DependencyObject Parent { get; internal set; }

        /// <summary>
        /// The named object of the XAML that made this element (or, for a XAML's root, of its own
        /// XAML); else the parent's answer.
        /// </summary>
        public object FindName(string name)
        {
            for (DependencyObject current = this; current != null; current = (current as FrameworkElement)?.Parent)
            {
                object found;
                if (current.NameScope != null && current.NameScope.TryGetValue(name, out found))
                {
                    return found;
                }
                if (current.CreatorNameScope != null && current.CreatorNameScope.TryGetValue(name, out found))
                {
                    return found;
                }
                if (!(current is FrameworkElement))
                {
                    break;
                }
            }
            return null;
        }
    }
}
