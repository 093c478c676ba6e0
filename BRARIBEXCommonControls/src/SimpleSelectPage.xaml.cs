/*
 * A full-page list picker whose dependency properties push header texts, list items, the selected
 * index, orientation and layout options into named XAML elements. A user's tap on the list raises
 * Selected with the chosen index and then copies that index into SelectedIndex. An index set from
 * code reaches the list with the selection handler detached, so it raises no event. The list's
 * scroll offset goes out and comes back through page-state messages, and a restored offset is
 * applied on Loaded. The app-name and app-bar options change element heights by fixed amounts, so
 * each relies on its callback running only when the value actually changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using BRARIBEX.Common.Controls.Utils;


namespace BRARIBEX.Common.Controls
{
    public partial class SimpleSelectPage : UserControl
    {
        /// <summary>
        /// Raised only for a user selection with an index other than -1, and before SelectedIndex
        /// is updated, so handlers still read the previous SelectedIndex.
        /// </summary>
        public event EventHandler<SimpleSelectEventArgs> Selected;

        #region user interface property

        /// <summary>
        /// Get or set app name header .
        /// </summary>
        public static readonly DependencyProperty AppNameProperty =
            DependencyProperty.Register("AppName", typeof(string), typeof(SimpleSelectPage), new PropertyMetadata("", OnAppNameChanged));

        private static void OnAppNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SimpleSelectPage selectPage = d as SimpleSelectPage;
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
            this.SetAppName(newValue);
        }

        private void SetAppName(string appName)
        {
            if (!string.IsNullOrEmpty(appName))
            {
                // The app name is shown in lower case and the title in upper case; a null or empty
                // value clears the text.
                this.App_Header.Text = appName.ToLower();
            }
            else
            {
                this.App_Header.Text = "";
            }
        }

        /// <summary>
        /// Get or set title.
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(SimpleSelectPage), new PropertyMetadata("", OnTitleChanged));

        private static void OnTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SimpleSelectPage selectPage = d as SimpleSelectPage;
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
            this.SetTitle(newValue);
        }

        private void SetTitle(string title)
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

        /// <summary>
        /// Get or set select items.
        /// </summary>
        public static readonly DependencyProperty ItemsProperty =
            DependencyProperty.Register("Items", typeof(ICollection<string>), typeof(SimpleSelectPage), new PropertyMetadata(null, OnItemsChanged));

        /// <summary>
        /// The list is bound to this private copy, not to the collection given to Items, so later
        /// changes to that collection do not reach the list until Items is set again.
        /// </summary>
        ObservableCollection<string> pageCollection = new ObservableCollection<string>();

        private static void OnItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SimpleSelectPage selectPage = d as SimpleSelectPage;
            if (selectPage != null)
            {
                selectPage.OnItemsChanged(e.OldValue as ICollection<string>, e.NewValue as ICollection<string>);
            }
        }

        public ICollection<string> Items
        {
            get { return GetValue(ItemsProperty) as ICollection<string>; }
            set { SetValue(ItemsProperty, value); }
        }

        private void OnItemsChanged(ICollection<string> oldValue, ICollection<string> newValue)
        {
            this.SetCollection(newValue);
        }

        private void SetCollection(ICollection<string> collection)
        {
            // The ItemsSource is detached while the copy is rebuilt and attached again afterwards,
            // and a null collection leaves the list empty. If the list clears its selection here,
            // the handler sees -1, which FireSelected does not report.
            this.lbx_select.ItemsSource = null;
            this.pageCollection.Clear();

            if (collection != null)
            {
                foreach (string item in collection)
                {
                    this.pageCollection.Add(item);
                }
            }
            this.lbx_select.ItemsSource = this.pageCollection;
        }

        /// <summary>
        /// Get or set selected index.
        /// </summary>
        public static readonly DependencyProperty SelectedIndexProperty =
            DependencyProperty.Register("SelectedIndex", typeof(int), typeof(SimpleSelectPage), new PropertyMetadata(-1, OnSelectedIndexChanged));


        private static void OnSelectedIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SimpleSelectPage selectPage = d as SimpleSelectPage;
            if (selectPage != null)
            {
                selectPage.OnSelectedIndexChanged((int)e.OldValue, (int)e.NewValue);
            }
        }

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        private void OnSelectedIndexChanged(int oldValue, int newValue)
        {
            this.SetSelectedIndex(newValue);
        }

        private void SetSelectedIndex(int index)
        {
            // Only -1 through Count-1 are passed to the list. With 3 items, 2 is applied and 3 is
            // ignored, and when Items is still empty only -1 gets through, so Items must be set
            // before SelectedIndex.
            if (index >= -1 && index < pageCollection.Count())
            {
                // The handler is detached so that a selection made from code raises no Selected.
                // This also stops the loop in which lbx_select_SelectionChanged writes
                // SelectedIndex and lands back here.
                this.lbx_select.SelectionChanged -= lbx_select_SelectionChanged;
                this.lbx_select.SelectedIndex = index;
                this.lbx_select.SelectionChanged += lbx_select_SelectionChanged;
            }
        }

        /// <summary>
        /// Get or set the orientation.
        /// </summary>
        /// <returns> the page orientation.</returns>
        public static readonly DependencyProperty PageOrientationProperty =
            DependencyProperty.Register("PageOrientation", typeof(PageOrientation), typeof(SimpleSelectPage), new PropertyMetadata(PageOrientation.PortraitUp, OnPageOrientationChanged));

        private static void OnPageOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SimpleSelectPage selectPage = d as SimpleSelectPage;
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
            this.ChangeOrientation(newValue);
        }

        /// <summary>
        /// Get or set AppName visibility.
        /// </summary>
        public static readonly DependencyProperty IsAppNameVisibleProperty =
            DependencyProperty.Register("IsAppNameVisible", typeof(bool), typeof(SimpleSelectPage), new PropertyMetadata(true, OnIsAppNameVisibleChanged));

        /// <summary>
        /// The vertical distance the list moves when the app name is hidden or shown, computed once
        /// in the constructor. The flag below stays false until just after Loaded, and it is passed
        /// to the orientation effect.
        /// </summary>
        double appNameShowHideShift;
        bool isOrientationChangeAnimationEnable = false;
        private static void OnIsAppNameVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SimpleSelectPage selectPage = d as SimpleSelectPage;
            if (selectPage != null)
            {
                selectPage.OnIsAppNameVisibleChanged((bool)e.OldValue, (bool)e.NewValue);
            }
        }

        public bool IsAppNameVisible
        {
            get { return (bool)GetValue(IsAppNameVisibleProperty); }
            set { SetValue(IsAppNameVisibleProperty, value); }
        }

        private void OnIsAppNameVisibleChanged(bool oldValue, bool newValue)
        {
            this.ShowAppName(newValue);
        }

        /// <summary>
        /// Show or hide the app name.
        /// </summary>
        /// <param name="toShow"> Control the visibility of AppName.</param>
        private void ShowAppName(bool toShow)
        {
            // The current visibility of the header guards each branch, so showing an already shown
            // name or hiding a hidden one does not shift the list a second time.
            if(toShow && this.App_Header.Visibility == Visibility.Collapsed)
            {
                this.App_Header.Visibility = Visibility.Visible;
                // Showing the name moves the list down by the shift and shortens both the canvas
                // and the list box by the same amount; hiding it does the reverse.
                Canvas.SetTop(this.List_BOX_select, Canvas.GetTop(this.List_BOX_select) + appNameShowHideShift);
                this.List_BOX_select.Height -= appNameShowHideShift;
                this.lbx_select.Height -= appNameShowHideShift;
            }
            else if (!toShow && this.App_Header.Visibility == Visibility.Visible)
            {
                this.App_Header.Visibility = Visibility.Collapsed;
                Canvas.SetTop(this.List_BOX_select, Canvas.GetTop(this.List_BOX_select) - appNameShowHideShift);
                this.List_BOX_select.Height += appNameShowHideShift;
                this.lbx_select.Height += appNameShowHideShift;
            }
        }

        /// <summary>
        /// Get or set app bar reserve space.
        /// </summary>
        public static readonly DependencyProperty ReserveSpaceForApplicationBarProperty =
            DependencyProperty.Register("ReserveSpaceForApplicationBar", typeof(bool), typeof(SimpleSelectPage), new PropertyMetadata(false, OnReserveSpaceForApplicationBarChanged));

        private static void OnReserveSpaceForApplicationBarChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SimpleSelectPage selectPage = d as SimpleSelectPage;
            if (selectPage != null)
            {
                selectPage.OnReserveSpaceForApplicationBarChanged((bool)e.OldValue, (bool)e.NewValue);
            }
        }

        public bool ReserveSpaceForApplicationBar
        {
            get { return (bool)GetValue(ReserveSpaceForApplicationBarProperty); }
            set { SetValue(ReserveSpaceForApplicationBarProperty, value); }
        }

        private void OnReserveSpaceForApplicationBarChanged(bool oldValue, bool newValue)
        {
            this.SetReserveSpaceForApplicationBar(newValue);
        }

        /// <summary>
        /// Set reserve space for the app bar.
        /// </summary>
        /// <param name="reserveSpaceForApplicationBar">The value of whether a SimpleSelectPage reserve space for the app bar.</param>
        private void SetReserveSpaceForApplicationBar(bool reserveSpaceForApplicationBar)
        {
            if (reserveSpaceForApplicationBar)
            {
                // A fixed 72 is taken off or given back to both heights with no guard. This
                // balances only because the callback runs when the value actually changes: the
                // default false does not run it, and the first true subtracts 72.
                this.List_BOX_select.Height -= 72;
                this.lbx_select.Height -= 72;
            }
            else
            {
                this.List_BOX_select.Height += 72;
                this.lbx_select.Height += 72;
            }
        }
        #endregion user interface property

        /// <summary>
        /// Offset read from a restore message and held until Loaded, when the list's scroll viewer
        /// is used; 0 means there is nothing to restore.
        /// </summary>
        private double toRestoreScrollOffset;

        public SimpleSelectPage()
        {
            InitializeComponent();

            // Taken from the XAML positions: with the list at top 100 and the header at top 20,
            // the shift is 100 - 20 - 40 = 40.
            this.appNameShowHideShift = Canvas.GetTop(this.List_BOX_select) - Canvas.GetTop(this.App_Header) - 40;

            this.lbx_select.ItemsSource = this.pageCollection;
            this.lbx_select.SelectionChanged += lbx_select_SelectionChanged;
            this.Loaded += SimpleSelectPage_Loaded;

            // Marking these pointer and manipulation events handled stops them from bubbling on to
            // the elements that contain this page.
            this.MouseLeftButtonDown += delegate(object s, MouseButtonEventArgs e) { e.Handled = true; };
            this.MouseLeftButtonUp += delegate(object s, MouseButtonEventArgs e) { e.Handled = true; };
            this.ManipulationStarted += delegate(object s, ManipulationStartedEventArgs e) { e.Handled = true; };
            this.ManipulationDelta += delegate(object s, ManipulationDeltaEventArgs e) { e.Handled = true; };
            this.ManipulationCompleted += delegate(object s, ManipulationCompletedEventArgs e) { e.Handled = true; };

            //Register to receive the messages
            SimpleSelectPageMessenger.Register(this, (msg) => this.OnSavePageState(msg));
            SimpleSelectPageMessenger.Register(this, (msg) => this.OnRestorePageState(msg));

            //set background base on theme
            SolidColorBrush backgroundBrush = base.Resources["PhoneBackgroundBrush"] as SolidColorBrush;
            // The brightness is the mean of the theme background's R, G and B. White gives 255 and
            // at least 127.5 counts as light, which selects the light grey fill; black gives 0 and
            // selects the dark fill.
            double colorBrightness = (backgroundBrush.Color.R + backgroundBrush.Color.G + backgroundBrush.Color.B) / 3d;
            bool isLightBackground = colorBrightness >= 127.5 ? true : false;
            this.LayoutRoot.Background = isLightBackground ? new SolidColorBrush(Color.FromArgb(255, 222, 223, 222)) : new SolidColorBrush(Color.FromArgb(255, 24, 28, 24));
        }

        /// <summary>
        /// Exactly one double is always written, 0 when there is no scroll viewer, so that
        /// OnRestorePageState, which reads one double, stays in step with it.
        /// </summary>
        private void OnSavePageState(SimpleSelectPageSavePageStateMessage msg)
        {
            ScrollViewer scrollViewer = GetScrollViewer();
            double verticalOffset = 0;
            if (scrollViewer != null)
            {
                verticalOffset = scrollViewer.VerticalOffset;
            }
            msg.Serializer.Serialize(verticalOffset);
        }

        private void OnRestorePageState(SimpleSelectPageRestorePageStateMessage msg)
        {
            this.toRestoreScrollOffset = msg.Deserializer.DeserializeDouble();
        }

        private void SimpleSelectPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Only a positive offset is applied. The offset is reset afterwards, so a later Loaded
            // does not scroll the list back to it.
            if (this.toRestoreScrollOffset > 0)
            {
                ScrollViewer scrollViewer = GetScrollViewer();
                if (scrollViewer != null)
                {
                    scrollViewer.ScrollToVerticalOffset(toRestoreScrollOffset);
                }
                toRestoreScrollOffset = 0;
            }
            // Queued on the dispatcher, so the flag turns true only after the current Loaded work
            // has run. Orientation changes applied before that get the effect with animation off.
            this.Dispatcher.BeginInvoke(() =>
            {
                this.isOrientationChangeAnimationEnable = true;
            });
        }

        /// <summary>
        /// ChangeOrientation collapses the list, and each of these three handlers makes it visible
        /// again when its storyboard completes.
        /// </summary>
        private void PortraitUpSBCompleted(object sender, EventArgs e)
        {
            this.List_BOX_select.Visibility = Visibility.Visible;
        }

        private void LandscapeRightSBCompleted(object sender, EventArgs e)
        {
            this.List_BOX_select.Visibility = Visibility.Visible;
        }

        private void LandscapeLeftSBCompleted(object sender, EventArgs e)
        {
            this.List_BOX_select.Visibility = Visibility.Visible;
        }

        private void ChangeOrientation(PageOrientation orientation)
        {
            try
            {
                OrientationChangeEffect.GetInstance().StartEffect(LayoutRoot, LayoutSubRoot, orientation.ToString(), this.isOrientationChangeAnimationEnable);
                // The list stays hidden while the orientation transition runs.
                this.List_BOX_select.Visibility = Visibility.Collapsed;

                if (orientation == PageOrientation.PortraitUp || orientation == PageOrientation.Portrait || orientation == PageOrientation.PortraitDown)
                {
                    // Visual state names equal PageOrientation.ToString(). In landscape with the
                    // app name hidden, the "_HideAppName" form is used instead, for example
                    // "LandscapeLeft_HideAppName".
                    VisualStateManager.GoToState(this, orientation.ToString(), true);
                }
                else
                {
                    if (this.IsAppNameVisible)
                    {
                        VisualStateManager.GoToState(this, orientation.ToString(), true);
                    }
                    else
                    {
                        VisualStateManager.GoToState(this, string.Format("{0}_HideAppName", orientation.ToString()), true);
                    }
                }
            }
            catch (Exception e)
            {
                // Failures in the effect or the state change are logged and not rethrown; when one
                // occurs here, the list may stay collapsed.
                DebugUtil.LogError("[SimpleSelectPage] ChangeOrientation exception raised: {0}, {1})", e.Message, e.StackTrace);
            }
        }

        public void ScrollToSelectedItem()
        {
            lbx_select.ScrollIntoView(lbx_select.SelectedItem);
        }

        private void lbx_select_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The list's index is read before any handler runs, and Selected is raised with it;
            // -1, a cleared selection, is dropped by FireSelected.
            int index = this.lbx_select.SelectedIndex;
            this.FireSelected(index);

            // SelectedIndex takes the user's pick, so that setting it back later, e.g. to -1,
            // reaches the list. It is left alone when a handler of Selected has already set it or
            // moved the selection (a bound view model does so, and keeps its binding).
            if (index != -1 && index == this.lbx_select.SelectedIndex && index != this.SelectedIndex)
            {
                // Writing the property runs OnSelectedIndexChanged and then SetSelectedIndex. That
                // sets the list to the same index with this handler detached, so the write ends
                // there.
                this.SelectedIndex = index;
            }
        }

        /// <summary>
        /// Fire selected.
        /// </summary>
        /// <param name="selectedIndex">the index after selected .</param>
        private void FireSelected(int selectedIndex)
        {
            // Null means that no handler is attached.
            if (this.Selected != null && selectedIndex != -1)
            {
                this.Selected(this, new SimpleSelectEventArgs(selectedIndex));
            }
        }

        /// <summary>
        /// Gets the specified element's offset index in the base page item.
        /// </summary>
        /// <param name="element">The specified element.</param>
        /// <returns>The index of specified element.</returns>
        private int GetSelectedIndex(FrameworkElement element)
        {
            int rs = -1;
            try
            {
                if (element == null)
                {
                    return rs;
                }

                // An item is found by its string value, so duplicates resolve to the first one.
                // With items "a", "b", "a", the element for the third item gives 0, and an element
                // without a string DataContext gives -1.
                string toFind = element.DataContext as string;

                if(toFind != null)
                {
                    rs = this.pageCollection.IndexOf(toFind);
                }
            }
            catch(Exception e)
            {
                DebugUtil.LogError("[SimpleSelectPage] GetSelectedIndex exception raised: {0}, {1})", e.Message, e.StackTrace);
            }

            return rs;
        }

        /// <summary>
        /// Gets the scroll viewer for getting scrollbar from items.
        /// </summary>
        private ScrollViewer GetScrollViewer()
        {
            // The result may be null; both callers check for it and fall back to an offset of 0 or
            // skip the scroll.
            return this.lbx_select.ScrollViewer;
        }
    }
}
