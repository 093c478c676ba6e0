/*
 * Implements a collapsible pick list. A tap on the root canvas animates the list box and the
 * canvas taller, and the next tap animates them back and shows the picked item in textBlock1. Two
 * lock flags make the directions alternate: keyPop guards opening and is released when the close
 * finishes, and keyReduce guards closing and is released when the open finishes. The open heights
 * are fixed at load from the item count, so SetListBoxItems calls should come before the control
 * loads.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using BRARIBEX.Common.Controls.Utils;



namespace BRARIBEX.Common.Controls
{
    public partial class CompCtrlListBox
    {
        /// <summary>
        /// Gate values for the open and close steps; LOCK is the first member, so a field of this
        /// type left unassigned starts locked.
        /// </summary>
        enum KEY
        {
            LOCK,
            UNLOCK
        };

        /// <summary>
        /// keyReduce is left at its default LOCK, so the first tap can only open; each direction is
        /// unlocked by the other animation's Completed handler.
        /// </summary>
        private KEY keyPop = KEY.UNLOCK, keyReduce;
        private double rootPopHeight, popHeight;
        Storyboard sbPop, sbReduce;
        /// <summary>
        /// Text of the last picked item, held until the close animation finishes; it stays empty
        /// until a pick is made.
        /// </summary>
        private string strSelectedText = string.Empty;

        public CompCtrlListBox()
        {
            InitializeComponent();
            // Attached once here, so the pick made during the first opening is stored too.
            listbox1.SelectionChanged += new SelectionChangedEventHandler(listbox1_SelectionChanged);
        }

        /// <summary>
        /// Set Selectable Item
        /// </summary>
        public void SetListBoxItems(string str)
        {
            // Items added after Loaded do not change the open heights computed there.
            listbox1.Items.Add(str);
        }

        public void SetSubText(string str)
        {
            Sub_title.Text = str;
        }

        private void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
            // Item taps stay blocked until the open animation completes.
            listbox1.IsHitTestVisible = false;
            // Open heights come from the item count at load: with 4 items and a list Height of 42,
            // popHeight is 4*42-38 = 130, and with a root Height of 83, rootPopHeight is 83+130-38
            // = 175.
            popHeight = listbox1.Items.Count * listbox1.Height - 38;
            rootPopHeight = LayoutRoot.Height + popHeight - 38;
        }

        private void LayoutRoot_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Opening runs only while keyPop is unlocked; locking it first makes later taps skip
            // this branch until a close completes.
            if (keyPop == KEY.UNLOCK)
            {
                try
                {
                    keyPop = KEY.LOCK;

                    // A new Storyboard is built on each opening: the list grows from 42 to
                    // popHeight over 350 ms, while the root grows from 83 to rootPopHeight over
                    // 250 ms.
                    sbPop = new Storyboard();
                    DoubleAnimation childHeight = new DoubleAnimation()
                    {
                        From = 42,
                        To = popHeight,
                        Duration = TimeSpan.FromMilliseconds(350)
                    };
                    Storyboard.SetTarget(childHeight, listbox1);
                    Storyboard.SetTargetProperty(childHeight, new PropertyPath(ListBox.HeightProperty));
                    sbPop.Children.Add(childHeight);
                    DoubleAnimation rootHeight = new DoubleAnimation()
                    {
                        From = 83,
                        To = rootPopHeight,
                        Duration = TimeSpan.FromMilliseconds(250)
                    };
                    Storyboard.SetTarget(rootHeight, LayoutRoot);
                    Storyboard.SetTargetProperty(rootHeight, new PropertyPath(Canvas.HeightProperty));
                    sbPop.Children.Add(rootHeight);

                    sbPop.Begin();
                    sbPop.Completed += new EventHandler(sbPop_Completed);
                }
                catch (Exception ex)
                {
                    DebugUtil.LogError("[CompCtrlListBox] LayoutRoot_MouseLeftButtonUp exception raised: {0}, {1})", ex.Message, ex.StackTrace);
                }
            }

            // On the first tap keyReduce is still locked, so only one branch runs per tap;
            // sbPop_Completed unlocks it, so the next tap closes.
            if (keyReduce == KEY.UNLOCK)
            {
                try
                {
                    keyReduce = KEY.LOCK;

                    // Closing mirrors opening with the durations swapped: the list shrinks in 250
                    // ms and the root in 350 ms.
                    sbReduce = new Storyboard();
                    DoubleAnimation childHeight = new DoubleAnimation()
                    {
                        From = popHeight,
                        To = 42,
                        Duration = TimeSpan.FromMilliseconds(250)
                    };
                    Storyboard.SetTarget(childHeight, listbox1);
                    Storyboard.SetTargetProperty(childHeight, new PropertyPath(ListBox.HeightProperty));
                    sbReduce.Children.Add(childHeight);
                    DoubleAnimation rootHeight = new DoubleAnimation()
                    {
                        From = rootPopHeight,
                        To = 83,
                        Duration = TimeSpan.FromMilliseconds(350)
                    };
                    Storyboard.SetTarget(rootHeight, LayoutRoot);
                    Storyboard.SetTargetProperty(rootHeight, new PropertyPath(Canvas.HeightProperty));
                    sbReduce.Children.Add(rootHeight);

                    sbReduce.Begin();
                    // Item taps are enabled only while opened, also when it closes without a pick.
                    // The picked text is shown once the close animation completes.
                    listbox1.IsHitTestVisible = false;
                    sbReduce.Completed += new EventHandler(sbReduce_Completed);
                }
                catch (Exception ex)
                {
                    DebugUtil.LogError("[CompCtrlListBox] LayoutRoot_MouseLeftButtonUp exception raised: {0}, {1})", ex.Message, ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Ends the opening: items become tappable and the next root tap closes the list.
        /// </summary>
        void sbPop_Completed(object sender, EventArgs e)
        {
            listbox1.IsHitTestVisible = true;
            keyReduce = KEY.UNLOCK;
        }

        /// <summary>
        /// Ends the closing: shows the stored pick and lets the next tap open again.
        /// </summary>
        void sbReduce_Completed(object sender, EventArgs e)
        {
            textBlock1.Text = strSelectedText;
            keyPop = KEY.UNLOCK;
        }

        void listbox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Stores the pick for sbReduce_Completed and blocks further item taps until the list
            // is opened again.
            strSelectedText = listbox1.SelectedItem.ToString();
            listbox1.IsHitTestVisible = false;
        }
    }
}
