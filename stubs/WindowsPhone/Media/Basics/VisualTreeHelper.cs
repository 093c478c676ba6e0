// Stand-in for System.Windows.Media.VisualTreeHelper: the children of an element as shown (a
// list's first child is its ScrollViewer), and the elements under a point, from the places that
// Layout works out.
using System.Collections.Generic;

namespace System.Windows.Media
{
    public static class VisualTreeHelper
    {
        public static int GetChildrenCount(DependencyObject reference)
        {
            UIElement element = reference as UIElement;
            return element == null ? 0 : element.VisualChildren.Count;
        }

        public static DependencyObject GetChild(DependencyObject reference, int childIndex)
        {
            UIElement element = reference as UIElement;
            if (element == null)
            {
                throw new ArgumentOutOfRangeException("childIndex");
            }
            return element.VisualChildren[childIndex];
        }

        /// <summary>
        /// The elements of the subtree under the point (host coordinates), topmost first; the
        /// answer is a List&lt;UIElement&gt;.
        /// </summary>
        public static IEnumerable<UIElement> FindElementsInHostCoordinates(Point intersectingPoint, UIElement subtree)
        {
            return Layout.HitTest(intersectingPoint, subtree);
        }
    }
}
