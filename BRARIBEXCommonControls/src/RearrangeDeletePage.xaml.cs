/*
 * Hosts a list editor where rows can be reordered by dragging and marked with a checkbox, and
 * reports the result through the Editing, Done and Canceled events. Items fill the nested
 * PageCollection, which keeps one ItemContext per row plus a list that maps each display position
 * to the row's original index. A press on lbx_rearrange_mask starts a drag: a floating
 * Rearrange_TAB copy follows the pointer, a 40 ms DispatcherTimer scrolls near the list edges and
 * moves the drop marker, and release shifts the row data into place. Sizes depend on
 * PageOrientation, so contentHeight is recomputed when items or orientation change, and the scroll
 * offset is saved and restored through PageStateMessenger messages.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Threading;
using Microsoft.Phone.Controls;

namespace BRARIBEX.Common.Controls
{
    public partial class RearrangeDeletePage : UserControl
    {
        /// <summary>
        /// Y at which the first row starts, in LayoutRoot coordinates; pointer positions are taken
        /// relative to LayoutRoot and have this subtracted before they are turned into a row.
        /// </summary>
        private const int LISTBOX_TOP = 170;
        /// <summary>
        /// Visible list heights for portrait (556) and landscape (310); GetListBoxHeight picks one
        /// from PageOrientation.
        /// </summary>
        private const int LISTBOX_HEIGHT_P = 556;
        private const int LISTBOX_HEIGHT_L = 310;
        /// <summary>
        /// Fixed row height; every conversion between a row index and a Y position multiplies or
        /// divides by it.
        /// </summary>
        private const int LISTBOX_ITEM_HEIGHT = 72;
        private const int REARRANGE_TAB_TOP_MIN = 0;
        /// <summary>
        /// Largest Canvas top for the floating tab so its whole row stays inside the list: 556 - 72
        /// = 484 in portrait and 310 - 72 = 238 in landscape.
        /// </summary>
        private const int REARRANGE_TAB_TOP_MAX_P = (LISTBOX_HEIGHT_P - LISTBOX_ITEM_HEIGHT);
        private const int REARRANGE_TAB_TOP_MAX_L = (LISTBOX_HEIGHT_L - LISTBOX_ITEM_HEIGHT);
        /// <summary>
        /// Opacities that show the floating tab during a drag and hide it after release.
        /// </summary>
        private const double REARRABGE_TAB_OPACITY_SHOWN = 1.0;
        private const double REARRABGE_TAB_OPACITY_HIDDEN = 0;
        /// <summary>
        /// Tick period of the drag timer, so ScrollListbox and MoveHighlight run about 25 times a
        /// second while a drag lasts.
        /// </summary>
        private const int TIMER_INTERVAL = 40; //40 ms

        public static readonly DependencyProperty AppNameProperty = DependencyProperty.Register(
            "AppName",
            typeof(string),
            typeof(RearrangeDeletePage),
            new PropertyMetadata("", new PropertyChangedCallback(OnAppNameChanged)));

        /// <summary>
        /// Editing is raised after a drag changes the order or a delete checkbox toggles; Done and
        /// Canceled come from the two buttons.
        /// </summary>
        public event EventHandler<RearrangeDeleteEventArgs> Editing;
        public event EventHandler<RearrangeDeleteEventArgs> Done;
        public event EventHandler Canceled;

        /// <summary>
        /// Source of lbx_rearrange, created in the constructor; the Items, RearrangeIndex and
        /// orientation callbacks all read or rebuild it.
        /// </summary>
        private PageCollection pageCollection;
        /// <summary>
        /// Scroll offset read from a restore message; the Loaded handler applies it once and then
        /// sets it back to 0.
        /// </summary>
        private double toRestoreScrollOffset;
        /// <summary>
        /// False until a queued callback after Loaded runs; it is passed to StartEffect, so
        /// orientation changes before that point are not animated.
        /// </summary>
        private bool isOrientationChangeAnimationEnabled;

        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            "Title",
            typeof(string),
            typeof(RearrangeDeletePage),
            new PropertyMetadata("", new PropertyChangedCallback(OnTitleChanged)));

        /// <summary>
        /// Only assigning a different collection instance rebuilds the rows; later changes inside
        /// the same collection are not observed, because nothing subscribes to it.
        /// </summary>
        public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register(
            "Items",
            typeof(ICollection<RearrangeDeletePageItemContext>),
            typeof(RearrangeDeletePage),
            new PropertyMetadata(null, new PropertyChangedCallback(OnItemsChanged)));

        /// <summary>
        /// Setting this replaces PageCollection's position-to-original-index map through
        /// SetItemIndices.
        /// </summary>
        public static readonly DependencyProperty RearrangeIndexProperty = DependencyProperty.Register(
            "RearrangeIndex",
            typeof(ICollection<int>),
            typeof(RearrangeDeletePage),
            new PropertyMetadata(null, new PropertyChangedCallback(OnRearrangeIndexChanged)));

        public static readonly DependencyProperty DeleteIndexProperty = DependencyProperty.Register(
            "DeleteIndex",
            typeof(ICollection<int>),
            typeof(RearrangeDeletePage),
            new PropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// Drives IsEnabled of btn_app_btn_l, the Done button; defaults to true.
        /// </summary>
        public static readonly DependencyProperty IsDoneEnabledProperty = DependencyProperty.Register(
            "IsDoneEnabled",
            typeof(bool),
            typeof(RearrangeDeletePage),
            new PropertyMetadata(true, new PropertyChangedCallback(OnIsDoneEnabledChanged)));

        /// <summary>
        /// Defaults to PortraitUp; a change runs ChangeOrientation and recomputes contentHeight.
        /// </summary>
        public static readonly DependencyProperty PageOrientationProperty = DependencyProperty.Register(
            "PageOrientation",
            typeof(PageOrientation),
            typeof(RearrangeDeletePage),
            new PropertyMetadata(PageOrientation.PortraitUp, new PropertyChangedCallback(OnPageOrientationChanged)));

        /// <summary>
        /// Each static change callback follows the same pattern: cast the sender to this control,
        /// skip anything else, and forward old and new values to the instance handler.
        /// </summary>
        private static void OnAppNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RearrangeDeletePage page = d as RearrangeDeletePage;
            if (page != null)
            {
                page.OnAppNameChanged(e.OldValue as string, e.NewValue as string);
            }
        }

        public string AppName
        {
            get { return this.GetValue(AppNameProperty) as string; }
            set { this.SetValue(AppNameProperty, value); }
        }

        private void OnAppNameChanged(string oldValue, string newValue)
        {
            SetAppName(newValue);
        }

        /// <summary>
        /// A null or empty name clears App_Header; any other name is shown in lower case.
        /// </summary>
        private void SetAppName(string appName)
        {
            if (!string.IsNullOrEmpty(appName))
                {
                    this.App_Header.Text = appName.ToLower();
                }
                else
                {
                    this.App_Header.Text = "";
                }
        }
        
        private static void OnTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RearrangeDeletePage page = d as RearrangeDeletePage;
            if (page != null)
            {
                page.OnTitleChanged(e.OldValue as string, e.NewValue as string);
            }
        }

        public string Title
        {
            get { return this.GetValue(TitleProperty) as string; }
            set { this.SetValue(TitleProperty, value); }
        }

        private void OnTitleChanged(string oldValue, string newValue)
        {
            SetTitle(newValue);
        }
        
        /// <summary>
        /// Public unlike SetAppName, so a caller can change the shown title without touching the
        /// Title property; text is shown upper case and null or empty clears it.
        /// </summary>
        public void SetTitle(string title)
        {
            if (!string.IsNullOrEmpty(title))
            {
                this.Title_placeholder.Text = title.ToUpper();
            }
            else
            {
                this.Title_placeholder.Text = "";
            }
        }

        private static void OnItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RearrangeDeletePage page = d as RearrangeDeletePage;
            if (page != null)
            {
                page.OnItemsChanged(e.OldValue as ICollection<RearrangeDeletePageItemContext>, e.NewValue as ICollection<RearrangeDeletePageItemContext>);
            }
        }

        public ICollection<RearrangeDeletePageItemContext> Items
        {
            get { return this.GetValue(ItemsProperty) as ICollection<RearrangeDeletePageItemContext>; }
            set { this.SetValue(ItemsProperty, value); }
        }

        private void OnItemsChanged(ICollection<RearrangeDeletePageItemContext> oldValue, ICollection<RearrangeDeletePageItemContext> newValue)
        {
            SetCollection(newValue);
        }

        private void SetCollection(ICollection<RearrangeDeletePageItemContext> collection)
        {
            DoSetCollection(collection);
        }

        private static void OnRearrangeIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RearrangeDeletePage page = d as RearrangeDeletePage;
            if (page != null)
            {
                page.OnRearrangeIndexChanged(e.OldValue as ICollection<int>, e.NewValue as ICollection<int>);
            }
        }

        public ICollection<int> RearrangeIndex
        {
            get { return this.GetValue(RearrangeIndexProperty) as ICollection<int>; }
            set { this.SetValue(RearrangeIndexProperty, value); }
        }

        /// <summary>
        /// Only the index map changes; the rows on screen keep their order, while IsItemRearranged
        /// and GetItemIndices report the new map.
        /// </summary>
        private void OnRearrangeIndexChanged(ICollection<int> oldvalue, ICollection<int> newValue)
        {
            pageCollection.SetItemIndices(newValue);
        }

        public ICollection<int> DeleteIndex
        {
            get { return this.GetValue(DeleteIndexProperty) as ICollection<int>; }
            set { this.SetValue(DeleteIndexProperty, value); }
        }

        private static void OnIsDoneEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RearrangeDeletePage page = d as RearrangeDeletePage;
            if (page != null)
            {
                page.OnIsDoneEnabledChanged((bool)e.OldValue, (bool)e.NewValue);
            }
        }

        public bool IsDoneEnabled
        {
            get { return (bool)this.GetValue(IsDoneEnabledProperty); }
            set { this.SetValue(IsDoneEnabledProperty, value); }
        }

        private void OnIsDoneEnabledChanged(bool oldValue, bool newValue)
        {
            this.btn_app_btn_l.IsEnabled = newValue;
        }

        private static void OnPageOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RearrangeDeletePage page = d as RearrangeDeletePage;
            if (page != null)
            {
                page.OnPageOrientationChanged((PageOrientation)e.OldValue, (PageOrientation)e.NewValue);
            }
        }

        public PageOrientation PageOrientation
        {
            get { return (PageOrientation)this.GetValue(PageOrientationProperty); }
            set { this.SetValue(PageOrientationProperty, value); }
        }
        
        private void OnPageOrientationChanged(PageOrientation oldValue, PageOrientation newValue)
        {
            // By the time this runs the property already holds newValue, so GetListBoxHeight uses
            // the new orientation; for example 8 rows give min(576, 310) = 310 in landscape.
            ChangeOrientation(newValue);
            // The rows' visible height follows the list's height in the new orientation.
            contentHeight = Math.Min(LISTBOX_ITEM_HEIGHT * pageCollection.Count, GetListBoxHeight());
        }
        
        public RearrangeDeletePage()
        {
            // Named elements such as lbx_rearrange and Rearrange_TAB exist only after
            // InitializeComponent, so every later step depends on this running first.
            InitializeComponent();
            // A local null DataContext stops the list and the tab from inheriting the control's
            // DataContext; the list is fed through ItemsSource and the tab gets a row only when a
            // drag starts.
            this.lbx_rearrange.DataContext = null;
            this.Rearrange_TAB.DataContext = null;
            // The left button is Done and the right one is Cancel, each with a localized label.
            this.btn_app_btn_l.Content = LocalizedStrings.GetResourceString("AutoTranslated_DONE");
            this.btn_app_btn_r.Content = LocalizedStrings.GetResourceString("AutoTranslated_CANCEL");
            pageCollection = new PageCollection();
            this.lbx_rearrange.ItemsSource = pageCollection;
            this.btn_app_btn_l.Click += new RoutedEventHandler(btn_Ok_Click);
            this.btn_app_btn_r.Click += new RoutedEventHandler(btn_Cancel_Click);

            // The timer is created stopped; it runs only between a drag press and its release.
            timer = new DispatcherTimer();
            timer.Interval = new TimeSpan(0, 0, 0, 0, TIMER_INTERVAL);
            timer.Tick += new EventHandler(timer_Tick);
            this.Loaded += new RoutedEventHandler(RearrangeDeletePage_Loaded);
            
            // Marking press, release and manipulation events handled keeps them from bubbling past
            // this control to the elements that contain it.
            this.MouseLeftButtonDown += (s, e) =>
                {
                    e.Handled = true;
                };
            this.MouseLeftButtonUp += (s, e) =>
                {
                    e.Handled = true;
                };
            this.ManipulationStarted += (s, e) =>
                {
                    e.Handled = true;
                };
            this.ManipulationDelta += (s, e) =>
                {
                    e.Handled = true;
                };
            this.ManipulationCompleted += (s, e) =>
                {
                    e.Handled = true;
                };
            
            // The save handler writes exactly one double and the restore handler reads exactly one
            // double, so the two must stay paired in type and order.
            PageStateMessenger<RearrangeDeletePageSavePageStateMessage, RearrangeDeletePageRestorePageStateMessage>.Register(this,
                (RearrangeDeletePageSavePageStateMessage msg) => OnSavePageState(msg));
            PageStateMessenger<RearrangeDeletePageSavePageStateMessage, RearrangeDeletePageRestorePageStateMessage>.Register(this,
                (RearrangeDeletePageRestorePageStateMessage msg) => {OnRestorePageState(msg);});
        }
        
        private void OnSavePageState(RearrangeDeletePageSavePageStateMessage msg)
        {
            ScrollViewer scrollViewer = GetScrollViewer();
            double scrollOffset = 0;
            // With no scroll viewer yet, 0 is written so the restore side still finds a value to
            // read.
            if(scrollViewer != null){
                scrollOffset = scrollViewer.VerticalOffset;
            }
            msg.Serializer.Serialize(scrollOffset);
        }
        
        private void OnRestorePageState(RearrangeDeletePageRestorePageStateMessage msg)
        {
            // Only stored here; the Loaded handler scrolls to it.
            toRestoreScrollOffset = msg.Deserializer.DeserializeDouble();
        }
        
        private void RearrangeDeletePage_Loaded(object sender, RoutedEventArgs e)
        {
            // An offset of 0 or less skips scrolling; clearing it afterwards keeps a later Loaded
            // from jumping back to the saved position.
            if(toRestoreScrollOffset > 0){
                ScrollViewer scrollViewer = GetScrollViewer();
                if(scrollViewer != null){
                    scrollViewer.ScrollToVerticalOffset(toRestoreScrollOffset);
                }
                toRestoreScrollOffset = 0;
            }
            
            // Queued rather than set at once, so orientation changes handled before this callback
            // runs still reach StartEffect with animation off.
            this.Dispatcher.BeginInvoke(()=>{isOrientationChangeAnimationEnabled = true;});
        }
		
        /// <summary>
        /// ChangeOrientation collapses List_BOX_rearrange; this handler and the two below make it
        /// visible again.
        /// </summary>
        private void PortraitUpSBCompleted(object sender, EventArgs e)
        {
            this.List_BOX_rearrange.Visibility = Visibility.Visible;
        }

        private void LandscapeRightSBCompleted(object sender, EventArgs e)
        {
            this.List_BOX_rearrange.Visibility = Visibility.Visible;
        }

        private void LandscapeLeftSBCompleted(object sender, EventArgs e)
        {
            this.List_BOX_rearrange.Visibility = Visibility.Visible;
        }

        private void ChangeOrientation(PageOrientation orientation)
        {
            try
            {
                // The enum name, such as "LandscapeLeft", is both the effect's orientation key and
                // the visual state name, so the states must use those names; exceptions are logged
                // and swallowed.
                OrientationChangeEffect.GetInstance().StartEffect(this.LayoutRoot, this.LayoutSubRoot, orientation.ToString(), isOrientationChangeAnimationEnabled);

                this.List_BOX_rearrange.Visibility = Visibility.Collapsed;
                VisualStateManager.GoToState(this, orientation.ToString(), true);
            }
            catch (Exception ex)
            {
                Utils.DebugUtil.LogError("[RearrangeDeletePage] ChangeOrientation exception raised: {0}, {1})", ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// targetIndex is the row being dragged and highlightIndex the row showing the drop marker;
        /// both are set to -1 when a drag ends.
        /// </summary>
        private int targetIndex;
        private int highlightIndex;
        private void lbx_rearrange_mask_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Both positions start equal, so ScrollListbox sees no direction until the pointer
            // moves vertically.
            this.currentMousePosition = e.GetPosition(this.LayoutRoot);
            this.previousMousePosition = this.currentMousePosition;

            int mouseIndex = FindItemIndexByPosition(this.currentMousePosition);
            if (mouseIndex != -1)
            {
                this.targetIndex = mouseIndex;
                this.highlightIndex = this.targetIndex;
                ItemContext item = this.pageCollection[mouseIndex];
                
                // Going through -1 forces a selection change even when the same row was already
                // selected.
                this.lbx_rearrange.SelectedIndex = -1;
                this.lbx_rearrange.SelectedIndex = this.targetIndex;

                // VerticalOffset is counted in rows here; e.g. pointer Y 350 with offset 3 gives
                // row (int)(180 / 72 + 3) = 5, and its top is (5 - 3) * 72 = 144 within the list.
                double listboxItemTop = (mouseIndex - this.lbx_rearrange.ScrollViewer.VerticalOffset) * LISTBOX_ITEM_HEIGHT;
                // The tab keeps the grab point under the pointer: with top 144 and Y 350 the
                // offset is -206, so a later Y of 400 puts the tab at 194.
                this.rearrangeTabOffset = listboxItemTop - this.currentMousePosition.Y;
                Canvas.SetTop(this.Rearrange_TAB, listboxItemTop);

                this.Rearrange_TAB.DataContext = item;
                this.Rearrange_TAB.Opacity = REARRABGE_TAB_OPACITY_SHOWN;

                // The dragged row is hidden and given its own bottom marker, so releasing without
                // moving drops it back where it was.
                this.pageCollection.SetHighlight(highlightIndex, false, true);
                this.pageCollection.ShowItem(targetIndex, false);
                this.timer.Start();

                // Capture keeps move and release events coming to the mask while the pointer is
                // outside it, so the drag always ends through the release handler.
                this.lbx_rearrange_mask.CaptureMouse();
                this.isDragging = true;
            }

            // The press is marked handled even when it hit no row.
            e.Handled = true;
        }

        private void lbx_rearrange_mask_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.isDragging)
            {
                // Markers are cleared and the hidden row shown again before any data moves,
                // because Rearrange shifts only text, selection, delete flag, icon and index,
                // never opacity or markers.
                this.pageCollection.SetHighlight(highlightIndex, false, false);
                this.pageCollection.ShowItem(targetIndex, true);

                bool isRearranged = false;
                if (highlightIndex != targetIndex)
                {
                    this.pageCollection.Rearrange(targetIndex, highlightIndex);
                    isRearranged = true;
                }

                // Resetting both indexes stops MoveHighlight from acting if a queued tick arrives
                // after release.
                this.targetIndex = -1;
                this.highlightIndex = -1;
                
                this.Rearrange_TAB.Opacity = REARRABGE_TAB_OPACITY_HIDDEN;
                this.timer.Stop();

                this.lbx_rearrange_mask.ReleaseMouseCapture();
                this.isDragging = false;

                // Editing is raised only when rows moved; dropping on the starting row raises
                // nothing.
                if (isRearranged)
                {
                    FireEditing();
                }
            }

            e.Handled = true;
        }

        private bool isDragging;
        private Point currentMousePosition;
        private Point previousMousePosition;
        private void lbx_rearrange_mask_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.isDragging)
            {
                Point position = e.GetPosition(this.LayoutRoot);
                // A move with unchanged Y leaves both stored positions alone, so the scroll
                // direction of the last vertical move stays in effect while the pointer rests.
                if (position.Y != this.currentMousePosition.Y)
                {
                    this.previousMousePosition = this.currentMousePosition;
                    this.currentMousePosition = position;

                    int rearrangeTabTopMax = GetRearrangeTabTopMax();
                    // Tab top is the grab offset plus pointer Y, clamped to the list; e.g. offset
                    // -206 and Y 800 in portrait gives 594, clamped to 484.
                    double rearrangeTabTop = this.rearrangeTabOffset + this.currentMousePosition.Y;
                    if (rearrangeTabTop > rearrangeTabTopMax)
                    {
                        rearrangeTabTop = rearrangeTabTopMax;
                    }
                    if (rearrangeTabTop < REARRANGE_TAB_TOP_MIN)
                    {
                        rearrangeTabTop = REARRANGE_TAB_TOP_MIN;
                    }
                    
                    Canvas.SetTop(this.Rearrange_TAB, rearrangeTabTop);
                }
            }
        }

        private double rearrangeTabOffset;
        private int contentHeight;
        private DispatcherTimer timer;
        /// <summary>
        /// The tick, not the move handler, scrolls and moves the marker, so both keep going while
        /// the pointer is held still near an edge.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            if (this.isDragging)
            {
                // Scrolling first lets MoveHighlight find the row under the pointer using the new
                // offset.
                ScrollListbox();
                MoveHighlight();
            }
        }
        
        private void MoveHighlight()
        {
            try
            {
                if (this.targetIndex != -1)
                {
                    // The pointer is first clamped into the rows, so dragging above or below them
                    // marks the first or last visible row instead of finding none.
                    int highlightIndex = FindItemIndexByPosition(NormalizeMousePosition(this.currentMousePosition));
                    if (highlightIndex != -1 && this.highlightIndex != highlightIndex)
                    {
                        this.pageCollection.SetHighlight(this.highlightIndex, false, false);
                        // A row above the dragged one gets a top marker and one below gets a
                        // bottom marker, matching Rearrange: moving up lands the row before the
                        // marked row, moving down lands it after.
                        if (highlightIndex < this.targetIndex)
                        {
                            this.pageCollection.SetHighlight(highlightIndex, true, false);
                        }
                        else
                        {
                            this.pageCollection.SetHighlight(highlightIndex, false, true);
                        }

                        // The local variable shadows the field; the field is updated only once the
                        // old marker has been cleared and the new one drawn.
                        this.highlightIndex = highlightIndex;
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.DebugUtil.LogError("DoItemRearrange() exception occurreed, {0}", ex);
            }
        }

        private void ScrollListbox()
        {
            // When every row fits, ScrollableHeight is 0 and no auto scroll happens.
            if (this.lbx_rearrange.ScrollViewer.ScrollableHeight > 0)
            {
                double offsetChange = 0;

                // Direction comes from the last two distinct pointer Y values; moving up scrolls
                // only near the top edge and moving down only near the bottom edge.
                if (this.previousMousePosition.Y > this.currentMousePosition.Y)
                {
                    double rearrangeTabTop = Canvas.GetTop(this.Rearrange_TAB);
                    // 72 / 2 is integer division, 36; a tab top under 36 scrolls up by 0.2 per
                    // tick, one under 72 by 0.1.
                    if (rearrangeTabTop < LISTBOX_ITEM_HEIGHT / 2)
                    {
                        offsetChange = -0.2;
                    }
                    else if (rearrangeTabTop < LISTBOX_ITEM_HEIGHT)
                    {
                        offsetChange = -0.1;
                    }
                }
                else if (this.previousMousePosition.Y < this.currentMousePosition.Y)
                {
                    int listboxHeight = GetListBoxHeight();
                    double rearrangeTabBottom = Canvas.GetTop(this.Rearrange_TAB) + LISTBOX_ITEM_HEIGHT;
                    // In portrait, tab top 450 gives bottom 522 > 520, a step of 0.2; tab top 420
                    // gives bottom 492 > 484, a step of 0.1.
                    if (rearrangeTabBottom > listboxHeight - LISTBOX_ITEM_HEIGHT / 2)
                    {
                        offsetChange = 0.2;
                    }
                    else if (rearrangeTabBottom > listboxHeight - LISTBOX_ITEM_HEIGHT)
                    {
                        offsetChange = 0.1;
                    }
                }

                if (offsetChange != 0)
                {
                    // With 40 ms ticks, steps of 0.1 and 0.2 add up to 2.5 and 5 offset units a
                    // second.
                    this.lbx_rearrange.ScrollViewer.ScrollToVerticalOffset(
                        this.lbx_rearrange.ScrollViewer.VerticalOffset + offsetChange);
                }
            }
        }

        /// <summary>
        /// Point is a struct, so clamping the parameter changes only the returned copy.
        /// </summary>
        private Point NormalizeMousePosition(Point ptMouse)
        {
            // Y at or above the list top becomes 171, inside the first row; Y at or past the rows'
            // bottom becomes one pixel above it, e.g. contentHeight 360 turns Y 600 into 529.
            if (ptMouse.Y <= LISTBOX_TOP)
            {
                ptMouse.Y = LISTBOX_TOP + 1;
            }
            else
            {
                int areaBottom = LISTBOX_TOP + contentHeight;
                if (ptMouse.Y >= areaBottom)
                {
                    ptMouse.Y = areaBottom - 1;
                }
            }

            return ptMouse;
        }

        /// <summary>
        /// Hit-tests lbx_rearrange at the point and returns the first ListBoxItem in hit-test
        /// order, or null when none is hit or the test throws.
        /// </summary>
        private ListBoxItem FindItemByPosition(Point ptTarget)
        {
            ListBoxItem item = null;
            try
            {
                List<UIElement> targets = VisualTreeHelper.FindElementsInHostCoordinates(ptTarget, this.lbx_rearrange) as List<UIElement>;
                if (targets != null && targets.Count > 0)
                {
                    foreach (UIElement target in targets)
                    {
                        if (target is ListBoxItem)
                        {
                            item = target as ListBoxItem;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.DebugUtil.LogError("[RearrangeDeletePage] FindItemByPosition exception raised: {0}, {1})", ex.Message, ex.StackTrace);
            }
            return item;
        }

        /// <summary>
        /// Finds the row by arithmetic instead of hit-testing: the distance below LISTBOX_TOP
        /// divided by the row height, plus the scroll offset counted in rows.
        /// </summary>
        private int FindItemIndexByPosition(Point ptTarget)
        {
            int index = -1;
            double targetTop = ptTarget.Y - LISTBOX_TOP;
            
            // At or below the rows' bottom the result is -1; e.g. with contentHeight 360, Y 530
            // gives targetTop 360 and no row.
            if (targetTop < contentHeight)
            {
                double verticalOffset = this.lbx_rearrange.ScrollViewer.VerticalOffset;
                // The cast truncates toward zero, so Y 350 with offset 0 gives (int)2.5 = 2.
                index = (int) (targetTop / LISTBOX_ITEM_HEIGHT + verticalOffset);
            }

            return index;
        }

        private void btn_Ok_Click(object sender, RoutedEventArgs e)
        {
            FireDone();
        }

        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            FireCanceled();
        }

        private void cbx_delete_box_Checked(object sender, RoutedEventArgs e)
        {
            FireEditing();
        }

        private void cbx_delete_box_Unchecked(object sender, RoutedEventArgs e)
        {
            FireEditing();
        }

        private void FireEditing()
        {
            if (this.Editing != null)
            {
                // The state is read when the queued callback runs, not when the event was raised,
                // so it includes any changes finished by then.
                this.Dispatcher.BeginInvoke(()=>
                {
                    bool isItemRearranged = pageCollection.IsItemRearranged();
                    // GetItemIndices returns the live list itself, so later drags change what a
                    // handler kept from this event.
                    ICollection<int> itemIndices = pageCollection.GetItemIndices();
                    bool isItemDeleted = pageCollection.IsItemDeleted();
                    ICollection<int> deleteItemIndices = pageCollection.GetDeleteItemIndices();
                    Editing(this, new RearrangeDeleteEventArgs(isItemRearranged, itemIndices, isItemDeleted, deleteItemIndices));
                });
            }
        }

        private void FireDone()
        {
            if (this.Done != null)
            {
                // Unlike Editing, Done reads the state at once, during the button's click.
                bool isItemRearranged = pageCollection.IsItemRearranged();
                ICollection<int> itemIndices = pageCollection.GetItemIndices();
                bool isItemDeleted = pageCollection.IsItemDeleted();
                ICollection<int> deleteItemIndices = pageCollection.GetDeleteItemIndices();
                Done(this, new RearrangeDeleteEventArgs(isItemRearranged, itemIndices, isItemDeleted, deleteItemIndices));
            }
        }

        private void FireCanceled()
        {
            if (this.Canceled != null)
            {
                Canceled(this, EventArgs.Empty);
            }
        }

        private int GetListBoxHeight()
        {
            // Landscape, LandscapeLeft and LandscapeRight use the landscape height; every other
            // orientation uses the portrait height.
            if (this.PageOrientation == PageOrientation.Landscape
                || this.PageOrientation == PageOrientation.LandscapeLeft
                || this.PageOrientation == PageOrientation.LandscapeRight)
            {
                return LISTBOX_HEIGHT_L;
            }
            else
            {
                return LISTBOX_HEIGHT_P;
            }
        }

        private int GetRearrangeTabTopMax()
        {
            if (this.PageOrientation == PageOrientation.Landscape
                || this.PageOrientation == PageOrientation.LandscapeLeft
                || this.PageOrientation == PageOrientation.LandscapeRight)
            {
                return REARRANGE_TAB_TOP_MAX_L;
            }
            else
            {
                return REARRANGE_TAB_TOP_MAX_P;
            }
        }

        /// <summary>
        /// contentHeight is the visible height of the rows, capped at the list's height. It is
        /// computed with the orientation current at that time and again on each rotation.
        /// </summary>
        private void DoSetCollection(ICollection<RearrangeDeletePageItemContext> collection)
        {
            pageCollection.Construct(collection);
            int listboxHeight = GetListBoxHeight();
            // For example 5 rows give 360; 10 rows give 720, capped to 556 in portrait.
            contentHeight = LISTBOX_ITEM_HEIGHT * pageCollection.Count;
            if (contentHeight > listboxHeight)
            {
                contentHeight = listboxHeight;
            }
        }

        private ScrollViewer GetScrollViewer()
        {
            return lbx_rearrange.ScrollViewer;            
        }

        /// <summary>
        /// Bindable state of one row: the four values copied from the source item, plus ItemOpacity
        /// to hide the row under the floating tab and two opacities for the drop markers.
        /// </summary>
        public class ItemContext : INotifyPropertyChanged
        {
            public ItemContext(RearrangeDeletePageItemContext item)
            {
                this.itemOpacity = 1;
                this.text = item.Text;
                this.selected = item.Selected;
                this.enableDeleted = item.EnableDeleted;
                this.iconSource = item.IconSource;
                this.topHighlightOpacity = 0;
                this.bottomHighlightOpacity = 0;
            }

            private double itemOpacity;
            public double ItemOpacity
            {
                get { return this.itemOpacity; }
                set
                {
                    // Each setter raises PropertyChanged only when the value changes, so Rearrange
                    // copying an equal value causes no UI update.
                    if (value != this.itemOpacity)
                    {
                        this.itemOpacity = value;
                        NotifyPropertyChanged("ItemOpacity");
                    }
                }
            }
            private string text;
            public string Text
            {
                get { return this.text; }
                set
                {
                    if (value != this.text)
                    {
                        this.text = value;
                        NotifyPropertyChanged("Text");
                    }
                }
            }
            private bool selected;
            public bool Selected
            {
                get { return this.selected; }
                set
                {
                    if (value != this.selected)
                    {
                        this.selected = value;
                        NotifyPropertyChanged("Selected");
                    }
                }
            }

            private bool enableDeleted;
            public bool EnableDeleted
            {
                get { return this.enableDeleted; }
                set
                {
                    if (value != this.enableDeleted)
                    {
                        this.enableDeleted = value;
                        NotifyPropertyChanged("EnableDeleted");
                    }
                }
            }
            private ImageSource iconSource;

            public ImageSource IconSource
            {
                get { return this.iconSource; }
                set
                {
                    if (value != this.iconSource)
                    {
                        this.iconSource = value;

                        // IconVisibility, TextLeft and TextWidth are computed from iconSource, so
                        // their bindings are told to refresh here as well.
                        NotifyPropertyChanged("IconSource");
                        NotifyPropertyChanged("IconVisibility");
                        NotifyPropertyChanged("TextLeft");
                        NotifyPropertyChanged("TextWidth");
                    }
                }
            }
            private double topHighlightOpacity;
            public double TopHighlightOpacity
            {
                get { return this.topHighlightOpacity; }
                set
                {
                    if (value != this.topHighlightOpacity)
                    {
                        this.topHighlightOpacity = value;
                        NotifyPropertyChanged("TopHighlightOpacity");
                    }
                }
            }
            private double bottomHighlightOpacity;
            public double BottomHighlightOpacity
            {
                get { return this.bottomHighlightOpacity; }
                set
                {
                    if (value != this.bottomHighlightOpacity)
                    {
                        this.bottomHighlightOpacity = value;
                        NotifyPropertyChanged("BottomHighlightOpacity");
                    }
                }
            }

            /// <summary>
            /// Rows without an icon collapse the icon element.
            /// </summary>
            public Visibility IconVisibility
            {
                get {
                    if (this.iconSource == null)
                    {
                        return Visibility.Collapsed;
                    }
                    else
                    {
                        return Visibility.Visible;
                    }
                }
            }

            /// <summary>
            /// 63 + 342 and 115 + 290 both equal 405, so TextLeft and TextWidth change together
            /// with the icon.
            /// </summary>
            public double TextLeft
            {
                get
                {
                    if (this.iconSource == null)
                    {
                        return 63;
                    }
                    else
                    {
                        return 115;
                    }
                }
            }
            public double TextWidth
            {
                get
                {
                    if (this.iconSource == null)
                    {
                        return 342;
                    }
                    else
                    {
                        return 290;
                    }
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            public void NotifyPropertyChanged(string property)
            {
                if(PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(property));
                }
            }
        }

        /// <summary>
        /// Rows shown in lbx_rearrange; next to them itemIndices records, for each display
        /// position, the index the row had in the collection passed to Construct.
        /// </summary>
        private class PageCollection : ObservableCollection<ItemContext>
        {
            public void Construct(ICollection<RearrangeDeletePageItemContext> collection)
            {
                try
                {
                    // Editing the protected inner list raises no per-item events; the single Reset
                    // at the end refreshes the list once for the whole rebuild.
                    IList<ItemContext> items = Items;
                    items.Clear();
                    // A null or empty collection leaves no rows and an empty index map.
                    if (collection != null && collection.Count > 0)
                    {
                        foreach (RearrangeDeletePageItemContext entry in collection)
                        {
                            items.Add(new ItemContext(entry));
                        }
                    }

                    // The map starts as identity, e.g. three rows give [0, 1, 2], so
                    // IsItemRearranged is false right after a rebuild.
                    this.itemIndices.Clear();
                    for (int i = 0; i < this.Count; i++)
                    {
                        this.itemIndices.Add(i);
                    }

                    OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                }
                catch (Exception ex)
                {
                    Utils.DebugUtil.LogError("[RearrangeDeletePage] Construct exception raised: {0}, {1})", ex.Message, ex.StackTrace);
                }
            }

            public void SetItemIndices(ICollection<int> indices)
            {
                try
                {
                    // An equal map changes nothing; a null map resets to identity over the current
                    // rows, and other values are copied as given without being checked against
                    // Count.
                    if (!PageViewModelBase.IsEqualCollection(this.itemIndices, indices))
                    {
                        this.itemIndices.Clear();
                        if (indices == null)
                        {
                            for (int i = 0; i < this.Count; i++)
                            {
                                this.itemIndices.Add(i);
                            }
                        }
                        else
                        {
                            foreach (int rearrangeIndex in indices)
                            {
                                this.itemIndices.Add(rearrangeIndex);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Utils.DebugUtil.LogError("[RearrangeDeletePage] SetItemIndices exception raised: {0}, {1})", ex.Message, ex.StackTrace);
                }
            }

            /// <summary>
            /// No try block here: an index outside the rows makes the indexer throw to the caller.
            /// </summary>
            public void ShowItem(int index, bool visible)
            {
                ItemContext item = this[index];
                item.ItemOpacity = visible ? 1 : 0;
            }

            public void SetHighlight(int index, bool topHighlight, bool bottomHighlight)
            {
                ItemContext item = this[index];
                item.TopHighlightOpacity = topHighlight ? 1 : 0;
                item.BottomHighlightOpacity = bottomHighlight ? 1 : 0;
            }

            /// <summary>
            /// Rows keep their ItemContext objects; values move field by field. With map [0, 1, 2,
            /// 3], Rearrange(0, 2) gives [1, 2, 0, 3] and Rearrange(3, 1) gives [0, 3, 1, 2]; equal
            /// indexes change nothing.
            /// </summary>
            public void Rearrange(int srcIndex, int dstIndex)
            {
                try
                {
                    IList<ItemContext> items = Items;
                    // Moving down: the source values are saved, rows between shift up by one, and
                    // the saved values land at dstIndex.
                    if (srcIndex < dstIndex)
                    {
                        string text = items[srcIndex].Text;
                        bool selected = items[srcIndex].Selected;
                        bool deleteEnable = items[srcIndex].EnableDeleted;
                        ImageSource iconSource = items[srcIndex].IconSource;
                        int itemIndex = this.itemIndices[srcIndex];

                        for (int i = srcIndex; i < dstIndex; i++)
                        {
                            items[i].Text = items[i + 1].Text;
                            items[i].Selected = items[i + 1].Selected;
                            items[i].EnableDeleted = items[i + 1].EnableDeleted;
                            items[i].IconSource = items[i + 1].IconSource;
                            this.itemIndices[i] = this.itemIndices[i + 1];
                        }

                        items[dstIndex].Text = text;
                        items[dstIndex].Selected = selected;
                        items[dstIndex].EnableDeleted = deleteEnable;
                        items[dstIndex].IconSource = iconSource;
                        this.itemIndices[dstIndex] = itemIndex;
                    }
                    else if (srcIndex > dstIndex)
                    {
                        string text = items[srcIndex].Text;
                        bool selected = items[srcIndex].Selected;
                        bool deleteEnable = items[srcIndex].EnableDeleted;
                        ImageSource iconSource = items[srcIndex].IconSource;
                        int itemIndex = this.itemIndices[srcIndex];

                        for (int i = srcIndex; i > dstIndex; i--)
                        {
                            items[i].Text = items[i - 1].Text;
                            items[i].Selected = items[i - 1].Selected;
                            items[i].EnableDeleted = items[i - 1].EnableDeleted;
                            items[i].IconSource = items[i - 1].IconSource;
                            this.itemIndices[i] = this.itemIndices[i - 1];
                        }

                        items[dstIndex].Text = text;
                        items[dstIndex].Selected = selected;
                        items[dstIndex].EnableDeleted = deleteEnable;
                        items[dstIndex].IconSource = iconSource;
                        this.itemIndices[dstIndex] = itemIndex;
                    }
                }
                catch (Exception ex)
                {
                    Utils.DebugUtil.LogError("[RearrangeDeletePage] Rearrange exception raised: {0}, {1})", ex.Message, ex.StackTrace);
                }
            }

            public ICollection<int> GetItemIndices()
            {
                return itemIndices;
            }

            /// <summary>
            /// Returns display positions, not original indexes: a selected row now shown at
            /// position 1 yields 1 whatever its original index. A new list is built on each call.
            /// </summary>
            public ICollection<int> GetDeleteItemIndices()
            {
                ICollection<int> deleteItemIndices = new List<int>();

                try
                {
                    IList<ItemContext> items = Items;
                    if (items != null)
                    {
                        int itemIndex = 0;
                        foreach (ItemContext item in items)
                        {
                            if (item.Selected)
                            {
                                deleteItemIndices.Add(itemIndex);
                            }
                            itemIndex++;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Utils.DebugUtil.LogError("[RearrangeDeletePage] GetDeleteItemIndices exception raised: {0}, {1})", ex.Message, ex.StackTrace);
                }
                return deleteItemIndices;
            }
            
            /// <summary>
            /// True when any position holds another row's original index; e.g. [1, 2, 0, 3] differs
            /// at position 0. An empty map gives false.
            /// </summary>
            public bool IsItemRearranged()
            {
                bool isRearranged = false;
                for (int i = 0; i < this.itemIndices.Count; i++)
                {
                    if (i != this.itemIndices[i])
                    {
                        isRearranged = true;
                        break;
                    }
                }
                return isRearranged;
            }

            /// <summary>
            /// True when any row is Selected; no rows give false.
            /// </summary>
            public bool IsItemDeleted()
            {
                bool isItemDeleted = false;
                IList<ItemContext> items = Items;
                foreach (ItemContext item in items)
                {
                    if (item.Selected)
                    {
                        isItemDeleted = true;
                        break;
                    }
                }
                return isItemDeleted;
            }

            /// <summary>
            /// itemIndices[i] is the original index of the row now shown at position i.
            /// </summary>
            List<int> itemIndices = new List<int>();
        }
    }
}
