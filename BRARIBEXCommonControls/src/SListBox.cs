/*
 * ListBox subclass that keeps the plain ListBox look and adds a cached ScrollViewer from its
 * template, found by a depth-first search of the visual tree.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BRARIBEX.Common.Controls
{
    /// <summary>
    /// Summary description for SListBox
    /// </summary>
    public class SListBox : ListBox
    {
        #region Private Variable
        private ScrollViewer m_svHost = null;
        #endregion

        #region Constructor
        public SListBox()
        {
            // Points the default style at ListBox, so the standard ListBox template is used rather
            // than one keyed to SListBox.
            DefaultStyleKey = typeof(ListBox);
        }
        #endregion

        #region Override Function
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }
        #endregion

        #region Property
        public ScrollViewer ScrollViewer
        {
            get
            {
                // Before the template is applied the search returns null, which is not cached, so
                // a later call searches again.
                if (null == m_svHost)
                {
                    m_svHost = FindVisualChildOfType<ScrollViewer>(this);
                }
                return m_svHost;
            }
        }
        #endregion

        #region Private Function
        //http://www.msdn1.com/silverlightv2/cs/article.aspx?articleid=103812
        //http://stackoverflow.com/questions/1600958/accessing-scrollviewer-in-a-listbox-template
        public static childItemType FindVisualChildOfType<childItemType>
            (DependencyObject obj) where childItemType : DependencyObject
        {
            // Depth first: each child is tested, then its whole subtree, before the next sibling,
            // so the first match in that order wins; null means no element of the type lies below
            // obj.
            int count = VisualTreeHelper.GetChildrenCount(obj);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(obj, i);

                if (null != child && child is childItemType)
                {
                    return (childItemType)child;
                }

                childItemType retChild = FindVisualChildOfType<childItemType>(child);
                if (null != retChild)
                {
                    return retChild;
                }
            }
            return null;
        }
        #endregion

    }
}
