using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Microsoft.Phone.Controls;

namespace BRARIBEX.Common.Controls
{
    /// <summary>
    /// RearrangePage is a user control designed for List rearrange control.
    /// 
    /// Resource Binding:
    ///     AppName: app name of the caller activity.
    ///     Title: title of Rearrange list.
    ///     Items: the collection of the items of the Rearrange list.
    /// </summary>
    public partial class RearrangePage : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the RearrangePage class.
        /// </summary>
        public RearrangePage()
        {
            InitializeComponent();

            // Cleared so the list and tab do not inherit the page's DataContext; the tab gets one
            // only during a drag.
            lbx_rearrange.DataContext = null;
            Rearrange_TAB.DataContext = null;

            btn_app_btn_l.Content = LocalizedStrings.GetResourceString("AutoTranslated_DONE");
            btn_app_btn_r.Content = LocalizedStrings.GetResourceString("AutoTranslated_CANCEL");

            pageCollection = new PageCollection();
            lbx_rearrange.ItemsSource = pageCollection;

            btn_app_btn_l.Click += new RoutedEventHandler(btn_Ok_Click);
            btn_app_btn_r.Click += new RoutedEventHandler(btn_Cancel_Click);

            // set up a timer to trace the rearrange tap in mask control
            timer = new DispatcherTimer();
            timer.Interval = new TimeSpan(0, 0, 0, 0, TIMER_INTERVAL);
            timer.Tick += new EventHandler(timer_Tick);

            // Marks the page's own pointer and manipulation events handled so they do not bubble
            // to the hosting page.
            MouseLeftButtonDown += new MouseButtonEventHandler((object s, MouseButtonEventArgs e) => { e.Handled = true; });
            MouseLeftButtonUp += new MouseButtonEventHandler((object s, MouseButtonEventArgs e) => { e.Handled = true; });
            ManipulationStarted += new EventHandler<ManipulationStartedEventArgs>((object s, ManipulationStartedEventArgs e) => { e.Handled = true; });
            ManipulationDelta += new EventHandler<ManipulationDeltaEventArgs>((object s, ManipulationDeltaEventArgs e) => { e.Handled = true; });
            ManipulationCompleted += new EventHandler<ManipulationCompletedEventArgs>((object s, ManipulationCompletedEventArgs e) => { e.Handled = true; });

            this.Loaded += new RoutedEventHandler(OnLoaded);
            // Both handlers are registered against this instance, so the page state messages reach
            // every RearrangePage that registered.
            PageStateMessenger<RearrangePageSavePageStateMessage, RearrangePageRestorePageStateMessage>.Register(this, (RearrangePageSavePageStateMessage msg) => OnSavePageState(msg));
            PageStateMessenger<RearrangePageSavePageStateMessage, RearrangePageRestorePageStateMessage>.Register(this, (RearrangePageRestorePageStateMessage msg) => OnRestorePageState(msg));
        }

        #region Public dependency properties

        public static readonly DependencyProperty AppNameProperty =
            DependencyProperty.Register("AppName", typeof(string), typeof(RearrangePage),
            new PropertyMetadata("", new PropertyChangedCallback(OnAppNameChanged)));
        public string AppName
        {
            get
            {
                return GetValue(AppNameProperty) as string;
            }

            set
            {
                SetValue(AppNameProperty, value);
            }
        }
        private static void OnAppNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RearrangePage control = d as RearrangePage;
            if (control != null)
            {
                control.OnAppNameChanged(e.OldValue as string, e.NewValue as string);
            }
        }
        private void OnAppNameChanged(string oldValue, string newValue)
        {
            SetAppName(newValue);
        }
        private void SetAppName(string appName)
        {
            // Null and empty both clear the header; otherwise it is shown in lower case.
            if (!String.IsNullOrEmpty(appName))
            {
                App_Header.Text = appName.ToLower();
            }
            else
            {
                App_Header.Text = "";
            }
        }

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(RearrangePage),
            new PropertyMetadata("", new PropertyChangedCallback(OnTitleChanged)));
        public string Title
        {
            get
            {
                return GetValue(TitleProperty) as string;
            }

            set
            {
                SetValue(TitleProperty, value);
            }
        }
        private static void OnTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RearrangePage control = d as RearrangePage;
            if (control != null)
            {
                control.OnTitleChanged(e.OldValue as string, e.NewValue as string);
            }
        }
        private void OnTitleChanged(string oldValue, string newValue)
        {
            SetTitle(newValue);
        }
        private void SetTitle(string title)
        {
            // Null and empty both clear the title; otherwise it is shown in upper case.
            if (!String.IsNullOrEmpty(title))
            {
                Title_placeholder.Text = title.ToUpper();
            }
            else
            {
                Title_placeholder.Text = "";
            }
        }

        public static readonly DependencyProperty ItemsProperty =
            DependencyProperty.Register("Items", typeof(ICollection<RearrangePageItemContext>), typeof(RearrangePage),
            new PropertyMetadata(null, new PropertyChangedCallback(OnItemsChanged)));
        public ICollection<RearrangePageItemContext> Items
        {
            get
            {
                return GetValue(ItemsProperty) as ICollection<RearrangePageItemContext>;
            }

            set
            {
                SetValue(ItemsProperty, value);
            }
        }
        private static void OnItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RearrangePage control = d as RearrangePage;
            if (control != null)
            {
                control.OnItemsChanged(e.OldValue as ICollection<RearrangePageItemContext>, e.NewValue as ICollection<RearrangePageItemContext>);
            }
        }
        private void OnItemsChanged(ICollection<RearrangePageItemContext> oldValue, ICollection<RearrangePageItemContext> newValue)
        {
            SetCollection(newValue);
        }
        private void SetCollection(ICollection<RearrangePageItemContext> collection)
        {
            DoSetCollection(collection);
        }

        public static readonly DependencyProperty RearrangeIndexProperty =
            DependencyProperty.Register("RearrangeIndex", typeof(ICollection<int>), typeof(RearrangePage),
            new PropertyMetadata(null, new PropertyChangedCallback(OnRearrangeIndexChanged)));
        public ICollection<int> RearrangeIndex
        {
            get
            {
                return GetValue(RearrangeIndexProperty) as ICollection<int>;
            }

            set
            {
                SetValue(RearrangeIndexProperty, value);
            }
        }
        private static void OnRearrangeIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RearrangePage control = d as RearrangePage;
            if (control != null)
            {
                control.OnRearrangeIndexChanged(e.OldValue as ICollection<int>, e.NewValue as ICollection<int>);
            }
        }
        private void OnRearrangeIndexChanged(ICollection<int> oldvalue, ICollection<int> newValue)
        {
            // New indices replace the order without moving any text, so they should match the
            // order the items were supplied in.
            pageCollection.SetItemIndices(newValue);
        }

        public static readonly DependencyProperty IsDoneEnabledProperty =
            DependencyProperty.Register("IsDoneEnabled", typeof(bool), typeof(RearrangePage),
            new PropertyMetadata(true, new PropertyChangedCallback(OnIsDoneEnabledChanged)));
        public bool IsDoneEnabled
        {
            get
            {
                return (bool)GetValue(IsDoneEnabledProperty);
            }

            set
            {
                SetValue(IsDoneEnabledProperty, value);
            }
        }
        private static void OnIsDoneEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RearrangePage control = d as RearrangePage;
            if (control != null)
            {
                control.OnIsDoneEnabledChanged((bool)e.OldValue, (bool)e.NewValue);
            }
        }
        private void OnIsDoneEnabledChanged(bool oldValue, bool newValue)
        {
            // The left button is Done.
            btn_app_btn_l.IsEnabled = newValue;
        }

        /// <summary>
        /// The dependency property indicating the page orientation, could be one of PageOrientation.Portrait,
        /// PageOrientation.PortraitUp, PageOrientation.PortraitDown, PageOrientation.Landscape,
        /// PageOrientation.LandscapeLeft or PageOrientation.LandscapeRight.
        /// By default, its value is PageOrientation.PortraitUp.
        /// </summary>
        public static readonly DependencyProperty PageOrientationProperty =
            DependencyProperty.Register("PageOrientation", typeof(PageOrientation), typeof(RearrangePage),
            new PropertyMetadata(PageOrientation.PortraitUp, new PropertyChangedCallback(OnPageOrientationChanged)));
        public PageOrientation PageOrientation
        {
            get
            {
                return (PageOrientation)GetValue(PageOrientationProperty);
            }

            set
            {
                SetValue(PageOrientationProperty, value);
            }
        }
        private static void OnPageOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RearrangePage control = d as RearrangePage;
            if (control != null)
            {
                control.OnPageOrientationChanged((PageOrientation)e.OldValue, (PageOrientation)e.NewValue);
            }
        }
        private void OnPageOrientationChanged(PageOrientation oldValue, PageOrientation newValue)
        {
            // NOTE: nothing to do in this page
        }
        #endregion Public dependency properties

        /// <summary>
        /// Editing event: used to indicate the item moved in the list and return the current items orders.
        /// </summary>
        /// <remarks>NOTE: this event will fire several times while moving an item.</remarks>
        public event EventHandler<RearrangeEventArgs> Editing;

        /// <summary>
        /// Done event: used to return the final items orders(if no items move, nit items orders returned.)
        /// </summary>
        public event EventHandler<RearrangeEventArgs> Done;

        /// <summary>
        /// Canceled event.
        /// </summary>
        public event EventHandler Canceled;

        /// <summary>
        /// ItemContext class maps to ListBoxItem for binding.
        /// </summary>
        public class ItemContext : INotifyPropertyChanged
        {
            private double itemOpacity;
            private string text;
            private double topHighlightOpacity;
            private double bottomHighlightOpacity;

            /// <summary>
            /// Construction.
            /// </summary>
            /// <param name="item">The item whose text is shown in the ListBoxItem</param>
            public ItemContext(RearrangePageItemContext item)
            {
                this.itemOpacity = 1;
                this.text = item.Text;
                this.topHighlightOpacity = 0;
                this.bottomHighlightOpacity = 0;
            }

            /// <summary>
            /// The opacity value of the ListBoxItem.
            /// </summary>
            public double ItemOpacity
            {
                get { return itemOpacity; }
                set
                {
                    if (value != itemOpacity)
                    {
                        itemOpacity = value;
                        NotifyPropertyChanged("ItemOpacity");
                    }
                }
            }

            /// <summary>
            /// Text value of the ListBoxItem.
            /// </summary>
            public string Text
            {
                get { return text; }
                set
                {
                    if (value != text)
                    {
                        text = value;
                        NotifyPropertyChanged("Text");
                    }
                }
            }

            /// <summary>
            /// Opacity value of the top highlight line.
            /// </summary>
            public double TopHighlightOpacity
            {
                get { return topHighlightOpacity; }
                set
                {
                    if (value != topHighlightOpacity)
                    {
                        topHighlightOpacity = value;
                        NotifyPropertyChanged("TopHighlightOpacity");
                    }
                }
            }

            /// <summary>
            /// Opacity value of the bottom highlight line.
            /// </summary>
            public double BottomHighlightOpacity
            {
                get { return bottomHighlightOpacity; }
                set
                {
                    if (value != bottomHighlightOpacity)
                    {
                        bottomHighlightOpacity = value;
                        NotifyPropertyChanged("BottomHighlightOpacity");
                    }
                }
            }

            /// <summary>
            /// NotifyPropertyChanged method to raise the PropertyChangedEvent.
            /// </summary>
            /// <param name="property">name of the property changed</param>
            public void NotifyPropertyChanged(string property)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(property));
                }
            }

            /// <summary>
            /// Occurs when a property value changes.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged;
        }

        /// <summary>
        /// Implement a collection for binding with ItemContext.
        /// </summary>
        private class PageCollection : ObservableCollection<ItemContext>
        {
            private List<int> itemIndices = new List<int>();

            /// <summary>
            /// Construction.
            /// </summary>
            public PageCollection()
                : base()
            {
            }

            /// <summary>
            /// Construct the ItemContext collection with input collection.
            /// </summary>
            /// <param name="collection">input collection of ListBoxItem context</param>
            public void Construct(ICollection<RearrangePageItemContext> collection)
            {
                try
                {
                    IList<ItemContext> items = Items;
                    // Clearing the backing list bypasses CollectionChanged; the Reset raised at
                    // the end is the only notice the ListBox gets.
                    items.Clear();

                    if (collection != null && collection.Count > 0)
                    {
                        foreach (RearrangePageItemContext item in collection)
                        {
                            items.Add(new ItemContext(item));
                        }
                    }

                    // A fresh collection starts in identity order: slot i holds original index i.
                    itemIndices.Clear();
                    for (int i = 0; i < this.Count; i++)
                    {
                        itemIndices.Add(i);
                    }

                    // notify the binded control collection changed.
                    this.OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                    // Items is written directly so no per-item notifications fire; these two calls
                    // tell the bound ListBox to rebuild from scratch once.
                    this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                }
                catch (Exception e)
                {
                    BRARIBEX.Common.Controls.Utils.DebugUtil.LogError("[RearrangePage] Construct exception raised: {0}, {1})", e.Message, e.StackTrace);
                }
            }

            public void SetItemIndices(ICollection<int> indices)
            {
                try
                {
                    // Indices are only replaced when they differ, so setting the same order again
                    // leaves the current list untouched.
                    if (!PageViewModelBase.IsEqualCollection(itemIndices, indices))
                    {
                        itemIndices.Clear();
                        // Null means identity order over the current items, matching the state
                        // after Construct.
                        if (indices == null)
                        {
                            for (int i = 0; i < this.Count; i++)
                            {
                                itemIndices.Add(i);
                            }
                        }
                        else
                        {
                            // The indices are copied in as given; their count and range are not
                            // checked against the item count here.
                            foreach (int index in indices)
                            {
                                itemIndices.Add(index);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    BRARIBEX.Common.Controls.Utils.DebugUtil.LogError("[RearrangePage] SetItemIndices exception raised: {0}, {1})", e.Message, e.StackTrace);
                }
            }

            /// <summary>
            /// Opacity 0 hides the dragged item's slot while the floating tab shows its text; the
            /// slot keeps its space in the list.
            /// </summary>
            public void ShowItem(int index, bool visible)
            {
                ItemContext item = this[index];
                item.ItemOpacity = visible ? 1 : 0;
            }

            /// <summary>
            /// Only one of the two accent lines is expected to be lit at a time, marking the side
            /// where the dragged item will drop.
            /// </summary>
            public void SetHighlight(int index, bool topHighlight, bool bottomHighlight)
            {
                ItemContext item = this[index];
                item.TopHighlightOpacity = topHighlight ? 1 : 0;
                item.BottomHighlightOpacity = bottomHighlight ? 1 : 0;
            }

            /// <summary>
            /// Moves the text at srcIndex to dstIndex and shifts the ones between by one toward
            /// srcIndex. Equal indices do nothing. Both must be valid for the collection and for
            /// itemIndices.
            /// </summary>
            public void Rearrange(int srcIndex, int dstIndex)
            {
                IList<ItemContext> items = Items;

                if (srcIndex < dstIndex)
                {
                    // move the src item to low
                    string srcItemText = items[srcIndex].Text;
                    int srcIndexValue = itemIndices[srcIndex];

                    for (int i = srcIndex; i < dstIndex; i++)
                    {
                        // Items are never moved in the collection; only Text is shifted, so every
                        // ItemContext stays bound to the same ListBoxItem slot and no container is
                        // regenerated while dragging. Example: src 1, dst 3 with texts A,B,C,D
                        // gives A,C,D,B.
                        items[i].Text = items[i + 1].Text;
                        // itemIndices moves in step with Text, so slot i always holds the original
                        // index of the text now shown there; keep both shifts together or the
                        // reported order drifts from the screen.
                        itemIndices[i] = itemIndices[i + 1];
                    }

                    items[dstIndex].Text = srcItemText;
                    itemIndices[dstIndex] = srcIndexValue;
                }
                else if (srcIndex > dstIndex)
                {
                    // move the src item to high
                    string srcItemText = items[srcIndex].Text;
                    int srcIndexValue = itemIndices[srcIndex];

                    for (int i = srcIndex; i > dstIndex; i--)
                    {
                        // Mirror of the downward case: walk from srcIndex back toward dstIndex,
                        // pulling each entry up from the one below it.
                        items[i].Text = items[i - 1].Text;
                        itemIndices[i] = itemIndices[i - 1];
                    }

                    items[dstIndex].Text = srcItemText;
                    itemIndices[dstIndex] = srcIndexValue;
                }
            }

            /// <summary>
            /// Returns the live list, not a copy, so event handlers that keep it will see later
            /// rearranges.
            /// </summary>
            public ICollection<int> GetItemIndices()
            {
                return itemIndices;
            }

            /// <summary>
            /// True once any slot holds an index other than its own position; the same order
            /// reached by moving an item away and back reports false.
            /// </summary>
            public bool IsItemRearranged()
            {
                bool rearranged = false;

                for (int i = 0; i < itemIndices.Count; i++)
                {
                    if (i != itemIndices[i])
                    {
                        rearranged = true;
                        break;
                    }
                }

                return rearranged;
            }
        }

        /// <summary>
        /// Y of the list canvas inside LayoutRoot; mouse positions are taken relative to
        /// LayoutRoot, so this converts them to list space.
        /// </summary>
        private const int LISTBOX_TOP = 170;  // 110 + 60: 110 is the template C-3c Rearrange top, 60 is the content margin top
        private const int LISTBOX_HEIGHT = 556; // the listbox height
        private const int LISTBOX_ITEM_HEIGHT = 72;     // the listbox item height
        private const int REARRANGE_TAB_TOP_MIN = 0; // the min offset(top position) of rearrange tap, 170 - 170 = 0.
        /// <summary>
        /// List height minus one item height (556 - 72 = 484), so the tab never extends below the
        /// list.
        /// </summary>
        private const int REARRANGE_TAB_TOP_MAX = 484; // the max offset(top position) of rearrange tap, 654 - 170 = 484.
        private const double REARRABGE_TAB_OPACITY_SHOWN = 1;
        private const double REARRABGE_TAB_OPACITY_HIDDEN = 0;
        /// <summary>
        /// 1000 / 40 = 25 ticks per second for scrolling and highlight updates.
        /// </summary>
        private const int TIMER_INTERVAL = 40;  // 25 fps

        private PageCollection pageCollection = null;     // page collection

        private bool isDragging = false;                // dragging or not
        private Point currentMousePosition;             // the mouse position
        private Point previousMousePosition;            // the previous mouse position
        /// <summary>
        /// Slot of the item being dragged; -1 when no drag is in progress.
        /// </summary>
        private int targetIndex = 0;                    // the rearrange tab index
        /// <summary>
        /// Slot currently showing the drop highlight; -1 when no drag is in progress.
        /// </summary>
        private int highlightIndex = 0;                 // current highlight item index
        /// <summary>
        /// Tab top minus mouse Y at press, so the tab keeps the same grip point under the finger
        /// while moving.
        /// </summary>
        private double rearrangeTabOffset = 0;          // record the rearrange tab position offset while starting rearrange
        /// <summary>
        /// Pixel height of the items actually present, capped at the visible list height; used to
        /// clamp hit tests to real items.
        /// </summary>
        private int contentHeight = 0;                  // the listbox content height
        private DispatcherTimer timer;                  // the timer to trace tap in mask

        /// <summary>
        /// Fire the editing event.
        /// </summary>
        private void FireEditing()
        {
            if (Editing != null)
            {
                bool rearranged = pageCollection.IsItemRearranged();
                ICollection<int> indices = pageCollection.GetItemIndices();
                Editing(this, new RearrangeEventArgs(rearranged, indices));
            }
        }

        /// <summary>
        /// Fire the done event.
        /// </summary>
        private void FireDone()
        {
            if (Done != null)
            {
                bool rearranged = pageCollection.IsItemRearranged();
                ICollection<int> indices = pageCollection.GetItemIndices();
                Done(this, new RearrangeEventArgs(rearranged, indices));
            }
        }

        /// <summary>
        /// Fire the Canceled event
        /// </summary>
        private void FireCanceled()
        {
            if (Canceled != null)
            {
                Canceled(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The handler of OK button click.
        /// </summary>
        /// <param name="sender">the event sender</param>
        /// <param name="e">the event arguments</param>
        private void btn_Ok_Click(object sender, RoutedEventArgs e)
        {
            FireDone();
        }

        /// <summary>
        /// The handler of Cancel button click.
        /// </summary>
        /// <param name="sender">the event sender</param>
        /// <param name="e">the event arguments</param>
        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            FireCanceled();
        }

        /// <summary>
        /// The handler of mask cotrol MouseLeftButtonDown.
        /// </summary>
        /// <param name="sender">the event sender</param>
        /// <param name="e">the event arguments</param>
        private void lbx_rearrange_mask_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The transparent mask lies over the list and takes all input, so dragging goes
            // through these handlers rather than the ListBox.
            currentMousePosition = e.GetPosition(LayoutRoot);
            previousMousePosition = currentMousePosition;

            ListBoxItem item = FindItemByPosition(currentMousePosition);
            if (item != null)
            {
                ItemContext context = item.DataContext as ItemContext;
                targetIndex = pageCollection.IndexOf(context);
                highlightIndex = targetIndex;

                // reset the selectedindex of listbox
                lbx_rearrange.SelectedIndex = -1;
                lbx_rearrange.SelectedIndex = targetIndex;

                // change the rearrange tab's text to selected/current ListBoxItem's text
                GeneralTransform transform = item.TransformToVisual(List_BOX_rearrange);
                Point offsetInListBoxCanvas = transform.Transform(new Point(0, 0));
                // Negative or zero offset from the finger to the item's top; the MouseMove handler
                // adds it back to place the tab.
                rearrangeTabOffset = offsetInListBoxCanvas.Y - currentMousePosition.Y;
                Canvas.SetTop(Rearrange_TAB, offsetInListBoxCanvas.Y);
                Rearrange_TAB.DataContext = context;
                Rearrange_TAB.Opacity = REARRABGE_TAB_OPACITY_SHOWN;

                // update the highlight and content items state
                pageCollection.SetHighlight(highlightIndex, false, true);
                pageCollection.ShowItem(targetIndex, false);

                // start the timer
                timer.Start();

                // capture the mouse
                lbx_rearrange_mask.CaptureMouse();

                isDragging = true;
            }

            // Handled even when no item is under the finger so the press does not reach the
            // ListBox.
            e.Handled = true;
        }

        /// <summary>
        /// The handler of mask cotrol MouseLeftButtonUp.
        /// </summary>
        /// <param name="sender">the event sender</param>
        /// <param name="e">the event arguments</param>
        private void lbx_rearrange_mask_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (isDragging)
            {
                // remove the highlight
                pageCollection.SetHighlight(highlightIndex, false, false);

                // restore the highlight item visibility
                pageCollection.ShowItem(targetIndex, true);

                bool rearranged = false;

                // change item Text to position target item
                if (highlightIndex != targetIndex)
                {
                    // Moves the dragged text into the highlighted slot; the slots in between shift
                    // by one.
                    pageCollection.Rearrange(targetIndex, highlightIndex);
                    rearranged = true;
                }

                targetIndex = -1;
                highlightIndex = -1;

                // hide the rearrange tab
                Rearrange_TAB.Opacity = REARRABGE_TAB_OPACITY_HIDDEN;

                // stop the timer
                timer.Stop();

                // release the mouse
                lbx_rearrange_mask.ReleaseMouseCapture();

                // Editing fires only after the drag state is fully reset, so a handler sees a
                // settled list and no drag in progress.
                isDragging = false;

                if (rearranged)
                {
                    FireEditing();
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// The MouseMove event handler in rearrange mask control.
        /// </summary>
        /// <param name="sender">the event sender, rearrange mask control</param>
        /// <param name="e">the mouse event arguments</param>
        private void lbx_rearrange_mask_MouseMove(object sender, MouseEventArgs e)
        {
            if (isDragging)
            {
                Point ptMouse = e.GetPosition(LayoutRoot);   // get root item position
                // Moves with no vertical change are ignored, so previous and current positions
                // differ only after real vertical motion; scrolling reads that difference as the
                // drag direction.
                if (ptMouse.Y != currentMousePosition.Y)
                {
                    // record mouse posiotion
                    previousMousePosition = currentMousePosition;
                    currentMousePosition = ptMouse;

                    // get ptMouse's offset to rearrange tab's top position,and use this pffset to calculate
                    // the current rearrange tab position.
                    double tabTop = rearrangeTabOffset + currentMousePosition.Y;
                    // Clamped to 0..484 so the tab stays inside the list canvas.
                    if (tabTop > REARRANGE_TAB_TOP_MAX)
                    {
                        tabTop = REARRANGE_TAB_TOP_MAX;
                    }
                    if (tabTop < REARRANGE_TAB_TOP_MIN)
                    {
                        tabTop = REARRANGE_TAB_TOP_MIN;
                    }
                    Canvas.SetTop(Rearrange_TAB, tabTop);
                }
            }
        }

        /// <summary>
        /// Handler of the timer tick(25fps) event.
        /// </summary>
        /// <param name="sender">the event sender</param>
        /// <param name="e">the event arguments</param>
        private void timer_Tick(object sender, EventArgs e)
        {
            // The timer keeps running while the finger rests, so edge scrolling goes on as long as
            // the tab sits near an edge.
            if (isDragging)
            {
                // scroll listbox if need and update target index
                ScrollListbox();

                // move hightlight to target position if the hightlight moves to next item
                MoveHighlight();
            }
        }

        /// <summary>
        /// Move the highlight to the item under the mouse.
        /// </summary>
        private void MoveHighlight()
        {
            try
            {
                // -1 means the drag already ended; a late tick then does nothing.
                if (targetIndex != -1)
                {
                    // Clamped to the item area so a finger past the list edge still maps to the
                    // first or last visible item.
                    Point ptMouse = NormalizeMousePosition(currentMousePosition);
                    ListBoxItem item = FindItemByPosition(ptMouse);
                    if (item != null)
                    {
                        ItemContext context = item.DataContext as ItemContext;
                        int index = pageCollection.IndexOf(context);
                        if (index != -1)
                        {
                            if (highlightIndex != index)
                            {
                                // remove current highlight
                                pageCollection.SetHighlight(highlightIndex, false, false);

                                // set new highlight
                                if (index < targetIndex)
                                {
                                    pageCollection.SetHighlight(index, true, false);
                                }
                                else
                                {
                                    pageCollection.SetHighlight(index, false, true);
                                }

                                highlightIndex = index;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Utils.DebugUtil.LogError("DoItemRearrange() exception occurreed, {0}", e);
            }
        }

        /// <summary>
        /// Scroll the listbox on condition.
        /// </summary>
        private void ScrollListbox()
        {
            // No scrolling when all items fit on screen.
            if (lbx_rearrange.ScrollViewer.ScrollableHeight > 0)
            {
                double newOffset = 0;
                // Scrolls only in the direction of the last finger move: up while rising, down
                // while falling.
                if (previousMousePosition.Y > currentMousePosition.Y)
                {
                    double rearrangeTop = Canvas.GetTop(Rearrange_TAB);
                    // Tab within half an item of the top scrolls faster (-0.2) than within a full
                    // item (-0.1); the step is added to the ScrollViewer offset on each tick.
                    if (rearrangeTop < LISTBOX_ITEM_HEIGHT / 2)
                    {
                        newOffset = -0.2;
                    }
                    else if (rearrangeTop < LISTBOX_ITEM_HEIGHT)
                    {
                        newOffset = -0.1;
                    }
                }
                else if (previousMousePosition.Y < currentMousePosition.Y)
                {
                    double rearrangeBottom = Canvas.GetTop(Rearrange_TAB) + LISTBOX_ITEM_HEIGHT;
                    // Tab bottom past the bottom edge band: more than 484 + 36 scrolls 0.2, more
                    // than 484 scrolls 0.1.
                    if (rearrangeBottom > (REARRANGE_TAB_TOP_MAX + LISTBOX_ITEM_HEIGHT / 2))
                    {
                        newOffset = 0.2;
                    }
                    else if (rearrangeBottom > REARRANGE_TAB_TOP_MAX)
                    {
                        newOffset = 0.1;
                    }
                }

                if (newOffset != 0)
                {
                    lbx_rearrange.ScrollViewer.ScrollToVerticalOffset(lbx_rearrange.ScrollViewer.VerticalOffset + newOffset);
                }
            }
        }

        /// <summary>
        /// Get a safty mouse position, if the mouse position is out of the Y range of the items list,
        /// change it to the nearest position.
        /// </summary>
        /// <param name="ptMouse">mouse position</param>
        /// <returns>the safty mouse position</returns>
        private Point NormalizeMousePosition(Point ptMouse)
        {
            // Example with 3 items: contentHeight is 216, so Y is kept within 171..385, always
            // inside an item row.
            if (ptMouse.Y <= LISTBOX_TOP)
            {
                ptMouse.Y = LISTBOX_TOP + 1;
            }
            else
            {
                int maxYPos = LISTBOX_TOP + contentHeight;
                if (ptMouse.Y >= maxYPos)
                {
                    ptMouse.Y = maxYPos - 1;
                }
            }
            return ptMouse;
        }

        /// <summary>
        /// Find the ListBoxItem in certern position.
        /// </summary>
        /// <param name="ptTarget">the postion to find the target controls</param>
        /// <returns>the target ItemListItem, null if nothing found.</returns>
        private ListBoxItem FindItemByPosition(Point ptTarget)
        {
            ListBoxItem item = null;
            try
            {
                // use VisualTreeHelper's FindElementsInHostCoordinates method to find the target item.
                // If the underlying ListBoxItem is found, return it directly.
                List<UIElement> uiElements = VisualTreeHelper.FindElementsInHostCoordinates(ptTarget, lbx_rearrange) as List<UIElement>;

                // The first ListBoxItem among the hit elements wins; null means the point is
                // between or outside items.
                if (uiElements != null && uiElements.Count > 0)
                {
                    foreach (UIElement uiElement in uiElements)
                    {
                        if (uiElement is ListBoxItem)
                        {
                            item = uiElement as ListBoxItem;
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                BRARIBEX.Common.Controls.Utils.DebugUtil.LogError("[RearrangePage] FindItemByPosition exception raised: {0}, {1})", e.Message, e.StackTrace);
            }
            return item;
        }

        /// <summary>
        /// Handler of the Loaded event.
        /// </summary>
        /// <param name="sender">the event sender</param>
        /// <param name="e">the event arguments</param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // A saved offset of 0 needs no restore; the value is cleared so a second Loaded does
            // not scroll again.
            if (toRestoreScrollOffset > 0)
            {
                ScrollViewer sv = GetScrollViewer();
                if (sv != null)
                {
                    sv.ScrollToVerticalOffset(toRestoreScrollOffset);
                }
                toRestoreScrollOffset = 0;
            }
        }

        /// <summary>
        /// Set new collection to the rearrange page.
        /// </summary>
        /// <param name="collection">the new collection</param>
        private void DoSetCollection(ICollection<RearrangePageItemContext> collection)
        {
            pageCollection.Construct(collection);

            // Example: 5 items give 360; 10 items give 720, capped at 556.
            contentHeight = LISTBOX_ITEM_HEIGHT * pageCollection.Count;
            if (contentHeight > LISTBOX_HEIGHT)
            {
                contentHeight = LISTBOX_HEIGHT;
            }
        }

        #region Save/Restore page state
        private double toRestoreScrollOffset = 0;

        private void OnSavePageState(RearrangePageSavePageStateMessage msg)
        {
            ScrollViewer sv = GetScrollViewer();
            double offset = 0;
            if (sv != null)
            {
                offset = sv.VerticalOffset;
            }
            // Zero is written when no ScrollViewer exists so the restore side always has one
            // double to read.
            msg.Serializer.Serialize(offset);
        }

        private void OnRestorePageState(RearrangePageRestorePageStateMessage msg)
        {
            // Only stored here; the scroll is applied in OnLoaded once the list exists.
            toRestoreScrollOffset = msg.Deserializer.DeserializeDouble();
        }

        /// <summary>
        /// Get the scroll viewer of the Listbox.
        /// </summary>
        /// <returns>the scroll viewer</returns>
        private ScrollViewer GetScrollViewer()
        {
            return lbx_rearrange.ScrollViewer;
        }
        #endregion Save/Restore page state
    }
}
