/*
 * Shows SelectPageItemContext items in a list box and reports taps as Selected events for a whole
 * item, or IconSelected events for an icon tap without a drag. Dependency properties push their
 * new values into named XAML elements: header and title text, the backing PageCollection, the list
 * selection, the orientation visual state, and the list position and height. The constructor
 * registers with PageStateMessenger so the vertical scroll offset is written on save, held on
 * restore and applied in the Loaded handler. An orientation change collapses the list and starts
 * an effect and a visual state; the storyboard-completed handlers show the list again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using GalaSoft.MvvmLight;
using Microsoft.Phone.Controls;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using BRARIBEX.Common.Controls.Utils;

namespace BRARIBEX.Common.Controls
{
    public partial class SelectPage : UserControl
    {
        #region Members
        /// <summary>
        /// Vertical distance in pixels, read through GetPosition(null), that a press on an item
        /// icon may travel and still count as a tap; 20 or more cancels it.
        /// </summary>
        private const Int32 MouseMoveThreshold = 20;
        /// <summary>
        /// Fixed per-item height in pixels, used by ScrollToItem to convert item indices and
        /// item-counted scroll offsets into pixel positions.
        /// </summary>
        private const Int32 LISTITEM_HEIGHT = 95;

        /// <summary>
        /// Amount the list moves and resizes when the app name header is shown or hidden; computed
        /// once in the constructor from the XAML layout.
        /// </summary>
        private double appNameShowHideShift;
        /// <summary>
        /// Offset read from restored page state, held until SelectPage_Loaded applies it and resets
        /// it to 0.
        /// </summary>
        private double toRestoreScrollOffset;
        /// <summary>
        /// Icon-tap tracking: set on press together with mousePosY, and cleared on release or once
        /// movement reaches MouseMoveThreshold.
        /// </summary>
        private bool isMouseDown;
        private double mousePosY;
        /// <summary>
        /// Stays false until the call queued in SelectPage_Loaded runs, so orientation changes made
        /// before then pass false to StartEffect.
        /// </summary>
        private bool isOrientationChangeAnimationEnabled;
        /// <summary>
        /// Backing delegates for the Selected and IconSelected events; the custom accessors below
        /// update them with compare-and-swap loops.
        /// </summary>
        private EventHandler<SelectEventArgs> _selected;
        private EventHandler<SelectEventArgs> _iconSelected;
        /// <summary>
        /// Bound once as the list box ItemsSource and refilled in place whenever Items changes, so
        /// the binding never has to be replaced.
        /// </summary>
        private PageCollection pageCollection;
        #endregion


        #region Events
        public event EventHandler<SelectEventArgs> Selected
        {
            add
            {
                // Lock-free subscribe: the handler is combined into a snapshot and published with
                // CompareExchange. If another thread changed _selected in the meantime, the
                // returned value differs from the snapshot and the loop retries with that newer
                // value.
                EventHandler<SelectEventArgs> eventHandler = _selected;
                EventHandler<SelectEventArgs> eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler<SelectEventArgs> value2 = (EventHandler<SelectEventArgs>)System.Delegate.Combine(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler<SelectEventArgs>>(ref _selected, value2, eventHandler2);
                }
                while ((object)eventHandler != eventHandler2);
            }
            remove
            {
                // Same retry loop as add, but removing the handler; Delegate.Remove returns the
                // snapshot unchanged when the handler was never subscribed.
                EventHandler<SelectEventArgs> eventHandler = _selected;
                EventHandler<SelectEventArgs> eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler<SelectEventArgs> value2 = (EventHandler<SelectEventArgs>)System.Delegate.Remove(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler<SelectEventArgs>>(ref _selected, value2, eventHandler2);
                }
                while ((object)eventHandler != eventHandler2);
            }
        }

        public event EventHandler<SelectEventArgs> IconSelected
        {
            add
            {
                // Mirrors the Selected accessors, working on _iconSelected instead.
                EventHandler<SelectEventArgs> eventHandler = _iconSelected;
                EventHandler<SelectEventArgs> eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler<SelectEventArgs> value2 = (EventHandler<SelectEventArgs>)System.Delegate.Combine(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler<SelectEventArgs>>(ref _iconSelected, value2, eventHandler2);
                }
                while ((object)eventHandler != eventHandler2);
            }
            remove
            {
                EventHandler<SelectEventArgs> eventHandler = _iconSelected;
                EventHandler<SelectEventArgs> eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler<SelectEventArgs> value2 = (EventHandler<SelectEventArgs>)System.Delegate.Remove(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler<SelectEventArgs>>(ref _iconSelected, value2, eventHandler2);
                }
                while ((object)eventHandler != eventHandler2);
            }
        }
        #endregion


        #region Dependency Properties
        // VM_NAME
        public static readonly DependencyProperty AppNameProperty =
            DependencyProperty.Register("AppName", typeof(string), typeof(SelectPage), new PropertyMetadata("", OnAppNameChanged));

        private static void OnAppNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Each static callback in this region follows this pattern: it casts the owner to
            // SelectPage and forwards the old and new values to an instance method of the same
            // name.
            var selectPage = d as SelectPage;
            if (selectPage != null)
            {
                selectPage.OnAppNameChanged(e.OldValue as string, e.NewValue as string);
            }
        }

        public string AppName
        {
            get { return GetValue(AppNameProperty) as string; }
            set { SetValue(AppNameProperty, value); }
        }

        private void OnAppNameChanged(string oldValue, string newValue)
        {
            SetAppName(newValue);
        }

        private void SetAppName(string appName)
        {
            // A null or empty name clears the header; otherwise the name is shown in lower case,
            // so "My App" becomes "my app".
            if (!String.IsNullOrEmpty(appName))
            {
                App_Header.Text = appName.ToLower();
            }
            else
            {
                App_Header.Text = "";
            }
        }

        // PAGE_TITLE
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(SelectPage), new PropertyMetadata("", OnTitleChanged));

        private static void OnTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var selectPage = d as SelectPage;
            if (selectPage != null)
            {
                selectPage.OnTitleChanged(e.OldValue as string, e.NewValue as string);
            }
        }

        public string Title
        {
            get { return GetValue(TitleProperty) as string; }
            set { SetValue(TitleProperty, value); }
        }

        private void OnTitleChanged(string oldValue, string newValue)
        {
            SetTitle(newValue);
        }

        private void SetTitle(string title)
        {
            // The title is shown in upper case, so "settings" becomes "SETTINGS"; null or empty
            // clears it.
            if (!String.IsNullOrEmpty(title))
            {
                Title_placeholder.Text = title.ToUpper();
            }
            else
            {
                Title_placeholder.Text = "";
            }
        }

        // SELECTPAGE_ITEM_LIST
        public static readonly DependencyProperty ItemsProperty =
            DependencyProperty.Register("Items", typeof(ICollection<SelectPageItemContext>), typeof(SelectPage), new PropertyMetadata(null, OnItemsChanged));

        private static void OnItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var selectPage = d as SelectPage;
            if (selectPage != null)
            {
                selectPage.OnItemsChanged(e.OldValue as ICollection<SelectPageItemContext>, e.NewValue as ICollection<SelectPageItemContext>);
            }
        }

        public ICollection<SelectPageItemContext> Items
        {
            get { return GetValue(ItemsProperty) as ICollection<SelectPageItemContext>; }
            set { SetValue(ItemsProperty, value); }
        }

        private void OnItemsChanged(ICollection<SelectPageItemContext> oldValue, ICollection<SelectPageItemContext> newValue)
        {
            SetCollection(newValue);
        }

        private void SetCollection(ICollection<SelectPageItemContext> collection)
        {
            // Copies the items into the existing pageCollection. A null or empty collection leaves
            // the list empty, and later changes to the passed collection are not picked up.
            this.pageCollection.Construct(collection);
        }

        // SELECTED_INDEX
        public static readonly DependencyProperty SelectedIndexProperty =
            DependencyProperty.Register("SelectedIndex", typeof(Int32), typeof(SelectPage), new PropertyMetadata(-1, OnSelectedIndexChanged));

        private static void OnSelectedIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var selectPage = d as SelectPage;
            if (selectPage != null)
            {
                selectPage.OnSelectedIndexChanged((Int32)e.OldValue, (Int32)e.NewValue);
            }
        }

        public Int32 SelectedIndex
        {
            get { return (Int32)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        private void OnSelectedIndexChanged(Int32 oldValue, Int32 newValue)
        {
            SetSelectedIndex(newValue);
        }

        private void SetSelectedIndex(Int32 index)
        {
            // Only values from -1 (no selection) up to Count - 1 reach the list. Other values
            // leave the list unchanged, although the property keeps the new value. With 5 items, 5
            // is ignored and 4 selects the last item.
            if (-1 <= index && index < this.pageCollection.Count())
            {
                // The handler is detached while the index is set, so this programmatic change
                // neither raises Selected nor writes back to SelectedIndex.
                lbx_select.SelectionChanged -= new SelectionChangedEventHandler(lbx_select_SelectionChanged);
                lbx_select.SelectedIndex = index;
                lbx_select.SelectionChanged += new SelectionChangedEventHandler(lbx_select_SelectionChanged);
            }
        }

        // PAGE_ORIENTATION
        public static readonly DependencyProperty PageOrientationProperty =
            DependencyProperty.Register("PageOrientation", typeof(PageOrientation), typeof(SelectPage), new PropertyMetadata(PageOrientation.PortraitUp, OnPageOrientationChanged));

        private static void OnPageOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var selectPage = d as SelectPage;
            if (selectPage != null)
            {
                selectPage.OnPageOrientationChanged((PageOrientation)e.OldValue, (PageOrientation)e.NewValue);
            }
        }

        public PageOrientation PageOrientation
        {
            get { return (PageOrientation)GetValue(PageOrientationProperty); }
            set { SetValue(PageOrientationProperty, value); }
        }

        private void OnPageOrientationChanged(PageOrientation oldValue, PageOrientation newValue)
        {
            ChangeOrientation(newValue);
        }

        // SHOW_HIDE_APP_NAME
        public static readonly DependencyProperty IsAppNameVisibleProperty =
            DependencyProperty.Register("IsAppNameVisible", typeof(Boolean), typeof(SelectPage), new PropertyMetadata(true, OnIsAppNameVisibleChanged));
        
        private static void OnIsAppNameVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var selectPage = d as SelectPage;
            if (selectPage != null)
            {
                selectPage.OnIsAppNameVisibleChanged((Boolean)e.OldValue, (Boolean)e.NewValue);
            }
        }

        public Boolean IsAppNameVisible
        {
            get { return (Boolean)GetValue(IsAppNameVisibleProperty); }
            set { SetValue(IsAppNameVisibleProperty, value); }
        }

        private void OnIsAppNameVisibleChanged(Boolean oldValue, Boolean newValue)
        {
            ShowAppName(newValue);
        }

        private void ShowAppName(Boolean toShow)
        {
            // Checking the current Visibility means the list only moves on a real change, so
            // repeated calls with the same value never shift it twice. Showing the header pushes
            // the list down by appNameShowHideShift and shortens both list containers by the same
            // amount; hiding undoes exactly that.
            if (toShow && App_Header.Visibility == Visibility.Collapsed)
            {
                App_Header.Visibility = Visibility.Visible;
                Canvas.SetTop(List_BOX_select, Canvas.GetTop(List_BOX_select) + appNameShowHideShift);
                List_BOX_select.Height -= appNameShowHideShift;
                lbx_select.Height -= appNameShowHideShift;
            }
            else if (!toShow && App_Header.Visibility == Visibility.Visible)
            {
                App_Header.Visibility = Visibility.Collapsed;
                Canvas.SetTop(List_BOX_select, Canvas.GetTop(List_BOX_select) - appNameShowHideShift);
                List_BOX_select.Height += appNameShowHideShift;
                lbx_select.Height += appNameShowHideShift;
            }
        }

        // THEME_BACKGROUND
        public static readonly DependencyProperty ThemeBackgroundProperty =
            DependencyProperty.Register("ThemeBackground", typeof(ThemeBackground), typeof(SelectPage), new PropertyMetadata(ThemeBackground.LIGHT, OnThemeBackgroundChanged));
                
        private static void OnThemeBackgroundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var selectPage = d as SelectPage;
            if (selectPage != null)
            {
                selectPage.OnThemeBackgroundChanged((ThemeBackground)e.OldValue, (ThemeBackground)e.NewValue);
            }
        }

        public ThemeBackground ThemeBackground
        {
            get { return (ThemeBackground)GetValue(ThemeBackgroundProperty); }
            set { SetValue(ThemeBackgroundProperty, value); }
        }

        private void OnThemeBackgroundChanged(ThemeBackground oldValue, ThemeBackground newValue)
        {
            SetThemeBackground(newValue);
        }

        private void SetThemeBackground(ThemeBackground background)
        {
            // Only DARK changes colours, giving a black background with white title and header.
            // Any other value leaves the current brushes, including the theme-based background set
            // in the constructor.
            if (background == ThemeBackground.DARK)
            {
                LayoutRoot.Background = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
                Title_placeholder.Foreground = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
                App_Header.Foreground = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
            }
        }

        // RESERVE_SPACE_FOR_APP_BAR
        public static readonly DependencyProperty ReserveSpaceForApplicationBarProperty =
            DependencyProperty.Register("ReserveSpaceForApplicationBar", typeof(Boolean), typeof(SelectPage), new PropertyMetadata(false, OnReserveSpaceForApplicationBarChanged));

        private static void OnReserveSpaceForApplicationBarChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var selectPage = d as SelectPage;
            if (selectPage != null)
            {
                selectPage.OnReserveSpaceForApplicationBarChanged((Boolean)e.OldValue, (Boolean)e.NewValue);
            }
        }

        public Boolean ReserveSpaceForApplicationBar
        {
            get { return (Boolean)GetValue(ReserveSpaceForApplicationBarProperty); }
            set { SetValue(ReserveSpaceForApplicationBarProperty, value); }
        }

        private void OnReserveSpaceForApplicationBarChanged(Boolean oldValue, Boolean newValue)
        {
            SetReserveSpaceForApplicationBar(newValue);
        }

        private void SetReserveSpaceForApplicationBar(Boolean reserveSpaceForApplicationBar)
        {
            // Heights change relative to their current values by 72. The callback runs only when
            // the value actually changes, so true and false alternate and the shifts cancel out.
            // If the property is never set, the XAML heights stand.
            if (reserveSpaceForApplicationBar)
            {
                List_BOX_select.Height -= 72;
                lbx_select.Height -= 72;
            }
            else
            {
                List_BOX_select.Height += 72;
                lbx_select.Height += 72;
            }
        }
        #endregion



        /// <summary>
        /// Constructor
        /// </summary>
        public SelectPage()
        {
            // Must run first, because the rest of the constructor reads and wires the named
            // elements that InitializeComponent creates from the XAML.
            InitializeComponent();

            // CONTENT_CONFIGS
            lbx_select.DataContext = null;
            this.pageCollection = new PageCollection();
            // Gap between the header and the list Canvas tops, less 40; for example, a header at
            // 20 and a list at 120 give a shift of 60.
            this.appNameShowHideShift = Canvas.GetTop(List_BOX_select) - Canvas.GetTop(App_Header) - 40.0;
            lbx_select.ItemsSource = this.pageCollection;
            this.lbx_select.SelectionChanged += new SelectionChangedEventHandler(lbx_select_SelectionChanged);
            this.Loaded += new RoutedEventHandler(SelectPage_Loaded);

            // SWALLOW_ALL_THE_TOUCH_EVENTS
            this.MouseLeftButtonDown += delegate(object s, MouseButtonEventArgs e) { e.Handled = true; };
            // Together with the press handler above, every press, release and manipulation that
            // reaches this control is marked handled, so none of them bubble further up to its
            // parents.
            this.MouseLeftButtonUp += delegate(object s, MouseButtonEventArgs e) { e.Handled = true; };
            this.ManipulationStarted += delegate(object s, ManipulationStartedEventArgs e) { e.Handled = true; };
            this.ManipulationDelta += delegate(object s, ManipulationDeltaEventArgs e) { e.Handled = true; };
            this.ManipulationCompleted += delegate(object s, ManipulationCompletedEventArgs e) { e.Handled = true; };
            
            // REGISTER MESSENGER
            PageStateMessenger<SelectPageSavePageStateMessage, SelectPageRestorePageStateMessage>.Register(
                this, msg => OnSavePageState(msg));
            // Both registrations use this page as recipient. OnSavePageState writes exactly one
            // double and OnRestorePageState reads exactly one, so the two must stay in step.
            PageStateMessenger<SelectPageSavePageStateMessage, SelectPageRestorePageStateMessage>.Register(
                this, msg => OnRestorePageState(msg));

            // DETERMINE_THEME_COLOR
            var themeBrush = (SolidColorBrush)base.Resources["PhoneBackgroundBrush"];
            // The average of the phone background's RGB channels picks the theme: 127.5, half of
            // 255, or more counts as light. White averages 255 and is light; black averages 0 and
            // is dark.
            Boolean isLightTheme = ((themeBrush.Color.R + themeBrush.Color.G + themeBrush.Color.B) / 3.0 >= 127.5);
            // Set through the type name, so the choice applies to every SelectPageItemContext, not
            // only this page's items.
            SelectPageItemContext.PhoneTheme = (isLightTheme) ? PhoneTheme.PT_LIGHT : PhoneTheme.PT_DARK;
            LayoutRoot.Background = (isLightTheme) ? 
                new SolidColorBrush(Color.FromArgb(255, 222, 223, 222)) :
                new SolidColorBrush(Color.FromArgb(255, 24, 28, 24));
        }

        private void OnSavePageState(SelectPageSavePageStateMessage msg)
        {
            // VERTICAL_SCROLLBAR_OFFSET
            var scrollViewer = GetScrollViewer();
            // 0 is written when no scroll viewer exists yet, and SelectPage_Loaded treats 0 as
            // nothing to restore.
            Double vertcalScrollBarOffset = 0;
            if (scrollViewer != null)
            {
                vertcalScrollBarOffset = scrollViewer.VerticalOffset;
            }
            msg.Serializer.Serialize(vertcalScrollBarOffset);
        }

        /// <summary>
        /// Only stores the offset OnSavePageState wrote; the scroll itself happens later, in
        /// SelectPage_Loaded.
        /// </summary>
        private void OnRestorePageState(SelectPageRestorePageStateMessage msg)
        {
            // VERTICAL_SCROLLBAR_OFFSET
            this.toRestoreScrollOffset = msg.Deserializer.DeserializeDouble();
        }
        
        /// <summary>
        /// Scrolls once to a restored offset greater than 0, then clears it so later Loaded events
        /// do not scroll again. The animation flag is set through Dispatcher.BeginInvoke, so it
        /// only turns on after the current dispatcher work finishes.
        /// </summary>
        private void SelectPage_Loaded(object sender, RoutedEventArgs e)
        {
            // SCROLL_TO_RESTORED_VERTICAL_SCROLLBAR_OFFSET
            if (toRestoreScrollOffset > 0.0f)
            {
                var scrollViewer = GetScrollViewer();
                if (scrollViewer != null)
                {
                    scrollViewer.ScrollToVerticalOffset(toRestoreScrollOffset);
                }
                toRestoreScrollOffset = 0.0f;
            }

            // SET_UP_FOR_ORIENTATION_TRANSITION_ANIMATIONS
            Dispatcher.BeginInvoke(() => { isOrientationChangeAnimationEnabled = true; });
        }
        
        // STORYBOARD_COMPLETED
        private void PortraitUpSBCompleted(object sender, EventArgs e)
        {
            // Each storyboard-completed handler shows the list again after ChangeOrientation
            // collapsed it.
            List_BOX_select.Visibility = Visibility.Visible;
        }

        private void LandscapeRightSBCompleted(object sender, EventArgs e)
        {
            List_BOX_select.Visibility = Visibility.Visible;
        }

        private void LandscapeLeftSBCompleted(object sender, EventArgs e)
        {
            List_BOX_select.Visibility = Visibility.Visible;
        }
        
        // ORIENTATION_CHANGE_HANDLER
        private void ChangeOrientation(PageOrientation orientation)
        {
            // The orientation's enum name is the key for both the effect and the visual state, so
            // the XAML visual states must use the same names.
            OrientationChangeEffect.GetInstance().StartEffect(LayoutRoot, LayoutSubRoot, orientation.ToString(), isOrientationChangeAnimationEnabled);
            
            // Hidden during the transition; one of the SBCompleted handlers makes it visible
            // again.
            List_BOX_select.Visibility = Visibility.Collapsed;
            bool isPortrait = orientation == PageOrientation.Portrait ||
                                      orientation == PageOrientation.PortraitUp || 
                                      orientation == PageOrientation.PortraitDown;
            if (isPortrait)
            {
                VisualStateManager.GoToState(this, orientation.ToString(), true);
            }
            else
            {
                // Landscape has separate states for a hidden app name, so LandscapeLeft with
                // IsAppNameVisible false goes to "LandscapeLeft_HideAppName". Portrait uses one
                // state either way.
                if (IsAppNameVisible)
                {
                    VisualStateManager.GoToState(this, orientation.ToString(), true);
                }
                else
                {
                    VisualStateManager.GoToState(this, String.Format("{0}_HideAppName", orientation.ToString()), true);
                }
            }
        }
        #region Public Method
        public void ScrollToSelectedItem()
        {
            lbx_select.ScrollIntoView(lbx_select.SelectedItem);
        }

        /// <summary>
        /// Does nothing for an index outside the collection or before the list has any visual
        /// children.
        /// </summary>
        public void ScrollToItem(Int32 index)
        {
            // FOR_OTHER_SCROLL_METHODS_TO_RUN
            if (0 <= index && index < this.pageCollection.Count() &&
                lbx_select != null && VisualTreeHelper.GetChildrenCount(lbx_select) > 0)
            {
                // LIMITED_INFORMATION_ABOUT_LIST_ITEMS_RENDERED
                var scrollViewer = GetScrollViewer();

                if (scrollViewer != null)
                {
                    // Scrolls by the least amount that makes the item fully visible, treating
                    // VerticalOffset as a count of items, so pixel positions are offset × 95.
                    // Example: index 10 spans 950–1045; offset 5 with height 400 shows 475–875, so
                    // the shift is 170 and the new offset is 5 + 170/95 ≈ 6.79.
                    Int32 itemStartPos = (index * LISTITEM_HEIGHT);
                    Int32 itemEndPos = itemStartPos + LISTITEM_HEIGHT;
                    Double visibleStartPos = (scrollViewer.VerticalOffset * LISTITEM_HEIGHT);
                    Double visibleEndPos = visibleStartPos + lbx_select.ActualHeight;
                    Double shiftPos = 0;
                    if (itemEndPos > visibleEndPos)
                    {
                        shiftPos = itemEndPos - visibleEndPos;
                    }
                    // Checked after the end case, so when both apply the item's top wins.
                    if (itemStartPos < visibleStartPos)
                    {
                        shiftPos = itemStartPos - visibleStartPos;
                    }
                    if (shiftPos != 0)
                    {
                        // shiftPos is a Double, so the division keeps fractions; a negative shift
                        // scrolls up.
                        scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + shiftPos / LISTITEM_HEIGHT);
                    }
                }
            }
        }

        public void ScrollToTop()
        {
            // Does nothing until the list has visual children and a scroll viewer.
            if (lbx_select != null && VisualTreeHelper.GetChildrenCount(lbx_select) > 0)
            {
                var scrollViewer = GetScrollViewer();
                if (scrollViewer != null)
                {
                    scrollViewer.ScrollToVerticalOffset(0.0f);
                }
            }
        }

        public void ScrollToBottom()
        {
            if (lbx_select != null && VisualTreeHelper.GetChildrenCount(lbx_select) > 0)
            {
                var scrollViewer = GetScrollViewer();
                if (scrollViewer != null)
                {
                    // ScrollableHeight is the largest offset the ScrollViewer accepts, so this
                    // scrolls to the end.
                    scrollViewer.ScrollToVerticalOffset(scrollViewer.ScrollableHeight);
                }
            }
        }
        #endregion


        #region EventHandler
        private void lbx_select_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Read back from the list rather than from e, so it is -1 when the selection was
            // cleared, and FireSelected then raises nothing.
            Int32 index = lbx_select.SelectedIndex;
            FireSelected(index);

            // SelectedIndex takes the user's pick, so that setting it back later, e.g. to -1,
            // reaches the list. It is left alone when a handler of Selected has already set it or
            // moved the selection (a bound view model does so, and keeps its binding).
            if (index != -1 && index == lbx_select.SelectedIndex && index != SelectedIndex)
            {
                SelectedIndex = index;
            }
        }
        #endregion


        #region UI Event Handlers
        private void listboxitemicon_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Start of a possible icon tap; the press is marked handled so it does not bubble
            // further.
            isMouseDown = true;
            mousePosY = e.GetPosition(null).Y;
            e.Handled = true;
        }

        private void listboxitemicon_MouseMove(object sender, MouseEventArgs e)
        {
            if (isMouseDown)
            {
                // Movement of 20 px or more, up or down, cancels the tap, so a drag that starts on
                // an icon never fires IconSelected.
                if (!WithinMouseMoveThreshold(e.GetPosition(null).Y))
                {
                    isMouseDown = false;
                }
            }
        }

        private void listboxitemicon_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (isMouseDown)
            {
                isMouseDown = false;
                // Fires only if press and release are less than 20 px apart: down at 300 and up at
                // 315 fires, while up at 320 does not, because the comparison is strict.
                if (WithinMouseMoveThreshold(e.GetPosition(null).Y))
                {
                    // The index comes from the sender's DataContext, so it does not depend on the
                    // list's current selection.
                    FireIconSelected(GetSelectedIndex(sender as FrameworkElement));
                }
            }
            e.Handled = true;
        }
        #endregion




        private void FireSelected(Int32 selectedIndex)
        {
            // No event is raised for -1, which stands for no selection or an item not found in
            // pageCollection.
            if (_selected != null && selectedIndex != -1)
            {
                _selected(this, new SelectEventArgs(selectedIndex));
            }
        }

        private void FireIconSelected(Int32 selectedIndex)
        {
            if (_iconSelected != null && selectedIndex != -1)
            {
                _iconSelected(this, new SelectEventArgs(selectedIndex));
            }
        }
        
        /// <summary>
        /// Returns -1 when the element is null, its DataContext is not a SelectPageItemContext, or
        /// that context is not in pageCollection.
        /// </summary>
        private Int32 GetSelectedIndex(FrameworkElement element)
        {
            Int32 index = -1;
            
            if (element != null)
            {
                var pageItemContext = element.DataContext as SelectPageItemContext;
                if (pageItemContext != null)
                {
                    index = this.pageCollection.IndexOf(pageItemContext);
                }
            }
            
            return index;
        }
        
        private ScrollViewer GetScrollViewer()
        {
            // May return null; every caller in this class checks the result before using it.
            return this.lbx_select.ScrollViewer;
        }

        private Boolean WithinMouseMoveThreshold(Double newMousePosY)
        {
            return Math.Abs(newMousePosY - mousePosY) < MouseMoveThreshold;
        }


        /// <summary>
        /// Class SelectPage.PageCollection
        /// </summary>
        private class PageCollection : ObservableCollection<SelectPageItemContext>
        {
            public PageCollection()
                : base()
            {
            }
            
            public void Construct(ICollection<SelectPageItemContext> collection)
            {
                try
                {
                    // Works on the inner Items list, which raises no per-item notifications. A
                    // single Item[] change and a single Reset follow, so a bound list box
                    // refreshes once however many items were copied.
                    var items = base.Items;
                    items.Clear();

                    if (collection != null && collection.Count > 0)
                    {
                        foreach (SelectPageItemContext pageItem in collection)
                        {
                            items.Add(pageItem);
                        }
                    }

                    OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                    OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
                }
                catch (Exception e)
                {
                    // Exceptions are logged and swallowed here, so none propagate to the Items
                    // setter.
                    DebugUtil.LogError("[SelectPage] Construct exception raised: {0}, {1})", e.Message, e.StackTrace);
                }
            }
        }


    }
}
