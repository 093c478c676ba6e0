// Stand-in for Silverlight's event routing: an input event goes to the element it happened on,
// then up through its parents, and stops at the first one that marks it handled.
namespace System.Windows
{
    internal static class Routing
    {
        /// <summary>Raises the event on source and each of its parents until handled() is true.</summary>
        internal static void Bubble(UIElement source, Action<UIElement> raise, Func<bool> handled = null)
        {
            for (UIElement element = source; element != null; element = (element as FrameworkElement)?.Parent as UIElement)
            {
                if (handled != null && handled())
                {
                    return;
                }
                raise(element);
            }
        }
    }
}
