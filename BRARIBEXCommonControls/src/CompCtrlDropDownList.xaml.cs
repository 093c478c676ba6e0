/*
 * Implements a drop-down list that grows in height on a tap and shrinks back on a later tap,
 * showing the picked item as its caption once closed. Two lock flags take turns: keyPop gates the
 * opening animation and keyReduce the closing one, and each flag is released only by the other
 * animation's Completed handler. The opened heights are computed once at Loaded from the item
 * count, and the list takes taps only while it is fully open.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using BRARIBEX.Common.Controls.Utils;

namespace BRARIBEX.Common.Controls
{
    public partial class CompCtrlDropDownList : CompCtrlBase
    {
        //  變數 :  List Show (按下時拉長)
        double rootPopHeight = 0;
        double popHeight = 0;

        /// <summary>
        /// LOCK is 0, so keyReduce, which is never given a starting value, begins locked and the
        /// first tap can only open the list.
        /// </summary>
        enum KEY
        {
            LOCK = 0,
            UNLOCK = 1,
        };
        KEY keyPop = KEY.UNLOCK;

        //  變數 :  List Hide (選取時縮小)
        KEY keyReduce;
        string strSelectedText = string.Empty;

        // storyboard.
        Storyboard sbPop = null;
        Storyboard sbReduce = null;

        public CompCtrlDropDownList()
        {
            InitializeComponent();
            // Attached once here, so the pick made during the first opening is stored too.
            listbox1.SelectionChanged += new SelectionChangedEventHandler(listbox1_SelectionChanged);
        }

        //  Function : 設定 ListBox 內容
        public void SetListBoxItems(string str)
        {
            // Items added after Loaded are not counted in the opened heights, which are computed
            // once there.
            listbox1.Items.Add(str);
        }

        //  Function : 設定 ListBox Title 內容
        public void SetSubText(string str)
        {
            Sub_title.Text = str;
        }

        private void LayoutRoot_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            listbox1.IsHitTestVisible = false;

            // Example: 4 items with a Height of 42 give popHeight 4 × 42 − 38 = 130, and a
            // LayoutRoot Height of 83 then gives rootPopHeight 83 + 130 − 38 = 175.
            popHeight = (listbox1.Items.Count * listbox1.Height - 38);
            rootPopHeight = LayoutRoot.Height + popHeight - 38;
        }

        /// <summary>
        /// Each tap runs at most one branch: opening leaves keyReduce locked, and closing relocks
        /// keyReduce while keyPop stays locked until the shrink completes. Taps during either
        /// animation do nothing.
        /// </summary>
        private void LayoutRoot_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (keyPop == KEY.UNLOCK)
            {
                try
                {
                    keyPop = KEY.LOCK;
                    {
                        //  Total pop height
                        sbPop = new Storyboard();

                        DoubleAnimation childHeight = new DoubleAnimation();
                        childHeight.From = 42;
                        childHeight.To = popHeight;
                        childHeight.Duration = TimeSpan.FromMilliseconds(350);
                        Storyboard.SetTarget(childHeight, listbox1);
                        Storyboard.SetTargetProperty(childHeight, new PropertyPath("Height"));
                        sbPop.Children.Add(childHeight);

                        DoubleAnimation rootHeight = new DoubleAnimation();
                        rootHeight.From = 83;
                        rootHeight.To = rootPopHeight;
                        rootHeight.Duration = TimeSpan.FromMilliseconds(250);
                        Storyboard.SetTarget(rootHeight, LayoutRoot);
                        Storyboard.SetTargetProperty(rootHeight, new PropertyPath("Height"));
                        sbPop.Children.Add(rootHeight);

                        sbPop.Begin();
                        // A new storyboard is built on each opening, so this handler is attached
                        // once per storyboard.
                        sbPop.Completed += new EventHandler(sbPop_Completed);
                    }
                }
                catch (Exception ex)
                {
                    DebugUtil.LogError("[CompCtrlListBox] LayoutRoot_MouseLeftButtonUp exception raised: {0}, {1})",
                        ex.Message,
                        ex.StackTrace);
                }
            }

            if (keyReduce == KEY.UNLOCK)
            {
                try
                {
                    keyReduce = KEY.LOCK;
                    {
                        sbReduce = new Storyboard();

                        //  Hide (narrow)
                        DoubleAnimation childHeight = new DoubleAnimation();
                        // The timings are swapped relative to the opening: here the list shrinks
                        // in 250 ms and the root in 350 ms.
                        childHeight.From = popHeight;
                        childHeight.To = 42;
                        childHeight.Duration = TimeSpan.FromMilliseconds(250);
                        Storyboard.SetTarget(childHeight, listbox1);
                        Storyboard.SetTargetProperty(childHeight, new PropertyPath("Height"));
                        sbReduce.Children.Add(childHeight);

                        DoubleAnimation rootHeight = new DoubleAnimation();
                        rootHeight.From = rootPopHeight;
                        rootHeight.To = 83;
                        rootHeight.Duration = TimeSpan.FromMilliseconds(350);
                        Storyboard.SetTarget(rootHeight, LayoutRoot);
                        Storyboard.SetTargetProperty(rootHeight, new PropertyPath("Height"));
                        sbReduce.Children.Add(rootHeight);

                        sbReduce.Begin();
                        // The closed list takes no taps, also when it was closed without a pick.
                        listbox1.IsHitTestVisible = false;
                        sbReduce.Completed += new EventHandler(sbReduce_Completed);
                    }
                }
                catch (Exception ex)
                {
                    DebugUtil.LogError("[CompCtrlListBox] LayoutRoot_MouseLeftButtonUp exception raised: {0}, {1})",
                        ex.Message,
                        ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Only when the list is fully open does it take taps, and only then can the next tap close
        /// it.
        /// </summary>
        private void sbPop_Completed(object sender, EventArgs e)
        {
            listbox1.IsHitTestVisible = true;
            keyReduce = KEY.UNLOCK;
        }

        //  完成記錄
        private void sbReduce_Completed(object sender, EventArgs e)
        {
            // The caption changes only after the shrink has finished, to the most recently picked
            // text, which is kept across openings. Unlocking keyPop here allows the next tap to
            // open the list again.
            textBlock1.Text = strSelectedText;
            keyPop = KEY.UNLOCK;
        }

        //  ListBox 選定(儲存字串)
        private void listbox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Stores the pick without closing the list; the caption is updated from it in
            // sbReduce_Completed. Hit testing is turned off so no further pick can be made before
            // the closing tap.
            strSelectedText = listbox1.SelectedItem.ToString();
            listbox1.IsHitTestVisible = false;
        }
    }
}
