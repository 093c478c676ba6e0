/*
 * Applies text and subtext highlight ranges from each item's ItemContext to the CompCtrlText
 * inside its list box container. The list box creates HighlightListBoxItem containers, and the
 * same update runs both when a container is prepared for an item and when its template is applied,
 * so the highlight is set whichever happens later. Exceptions from either path are logged and
 * swallowed rather than passed on.
 */
using System.Windows;
using System.Windows.Controls;
using System;
using System.Diagnostics;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using AddPage;
using BRARIBEX.Common.Controls.Utils;
using Microsoft.Phone.Controls;

namespace BRARIBEX.Common.Controls
{
    public class HighlightListBox : SListBox
    {
        public HighlightListBox()
            : base()
        {
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            try
            {
                base.PrepareContainerForItemOverride(element, item);
                ListBoxItem lbxItem = element as ListBoxItem;
                // lbxItem is null when element is not a ListBoxItem, and the update then does
                // nothing.
                UpdateListBoxItemHighlight(lbxItem);
            }
            catch (Exception ex)
            {
                DebugUtil.LogError("[AddPage] PrepareContainerForItemOverride exception raised: {0}, {1})", ex.Message, ex.StackTrace);
            }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            ListBoxItem lbxItem = new HighlightListBoxItem();
            // The container is created by hand here, so ItemContainerStyle is copied onto it only
            // when one is set.
            if (this.ItemContainerStyle != null)
            {
                lbxItem.Style = this.ItemContainerStyle;
            }
            return lbxItem;
        }

        //----------------------------------------------------------------------------------------------------
        // Static method

        public static void UpdateListBoxItemHighlight(ListBoxItem lbxItem)
        {
            try
            {
                if (lbxItem != null)
                {
                    ItemContext itemContext = lbxItem.DataContext as ItemContext;
                    // Items whose DataContext is not an ItemContext, or with neither highlight
                    // flag set, skip the visual tree search.
                    if (itemContext != null && (itemContext.IsTextHighlight || itemContext.IsSubTextHighlight))
                    {
                        // Before the container's template is applied this search can find nothing,
                        // which is why OnApplyTemplate repeats the whole update.
                        CompCtrlText lblTitle = SListBox.FindVisualChildOfType<CompCtrlText>(lbxItem);
                        if (lblTitle != null)
                        {
                            if (itemContext.IsTextHighlight)
                            {
                                // Each range is passed as start index and length; for example,
                                // BeginIndex 3 with Length 4 covers characters 3 through 6.
                                lblTitle.SetTextHighlight(itemContext.TextHighlight.BeginIndex, itemContext.TextHighlight.Length);                        
                            }
                            if (itemContext.IsSubTextHighlight)
                            {
                                lblTitle.SetSubTextHighlight(itemContext.SubTextHighlight.BeginIndex, itemContext.SubTextHighlight.Length);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugUtil.LogError("[AddPage] UpdateListBoxItemHighlight exception raised: {0}, {1})", ex.Message, ex.StackTrace);
            }
        }

        //----------------------------------------------------------------------------------------------------
        // Sub Classes

        ///  <summary>
        /// To support definition and update of highlited font, a control extenstion to SListBox to
        /// instantiate the custom container. 
        ///  </summary>
        public class HighlightListBoxItem : ListBoxItem
        {
            public override void OnApplyTemplate()
            {
                base.OnApplyTemplate();
                // The template now exists, so the CompCtrlText search can succeed.
                HighlightListBox.UpdateListBoxItemHighlight(this);
            }
        }
    }
}
