using Microsoft.Phone.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using BRARIBEX.Common.Controls.Utils;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;

namespace BRARIBEX.Common.Controls
{
    /// <summary>Class for rearrange page view model. The "Key" of the ViewModel must be REARRANGEPAGE.dat.</summary>
    public abstract class RearrangePageViewModel : PageViewModelBase
    {
        private string appName;
        private string title;
        private List<RearrangePageItemContext> items;
        private List<int> rearrangeIndex;
        private bool isDoneEnabled;

        /// <summary>
        /// The state key is fixed, so all rearrange pages share one saved-state file and only one
        /// page's state can be kept at a time.
        /// </summary>
        protected RearrangePageViewModel() : base(string.Format("{0}\\REARRANGEPAGE.dat", PageStateManager.PAGE_STATE_FILES_DIRECTORY))
        {
        }
        /// <summary>Display text of the AppName</summary>
        public string AppName
        {
            get { return appName; }
            protected set
            {
                if (value != appName)
                {
                    appName = value;
                    RaisePropertyChanged("AppName");
                }
            }
        }
        /// <summary>Display text of the Title</summary>
        public string Title
        {
            get { return title; }
            protected set
            {
                if (value != title)
                {
                    title = value;
                    RaisePropertyChanged("Title");
                }
            }
        }
        /// <summary>Item collection to be displayed to rearrange</summary>
        public System.Collections.Generic.ICollection<RearrangePageItemContext> Items
        {
            get { return items; }
            protected set
            {
                if (value != items)
                {
                    // The incoming collection is copied, so callers cannot change the displayed
                    // list after assignment; a null value gives an empty list rather than null.
                    items = new List<RearrangePageItemContext>();
                    if (value != null)
                    {
                        foreach (RearrangePageItemContext item in value)
                        {
                            items.Add(item);
                        }
                    }
                    RaisePropertyChanged("Items");

                    // Reset RearrangeIndex
                    List<int> index = new List<int>();
                    if (value != null)
                    {
                        for (int i = 0; i < value.Count; i++)
                        {
                            index.Add(i);
                        }
                    }
                    RearrangeIndex = index;
                }
            }
        }
        /// <summary>The rearranged position indices</summary>
        public System.Collections.Generic.ICollection<int> RearrangeIndex
        {
            get { return rearrangeIndex; }
            protected set
            {
                // The comparison skips the copy and change notification when the contents match,
                // so re-sending the same order raises no RearrangeIndex change.
                if (!IsEqualCollection(rearrangeIndex, value))
                {
                    rearrangeIndex = new List<int>();
                    if (value != null)
                    {
                        foreach (var index in value)
                        {
                            rearrangeIndex.Add(index);
                        }
                    }
                    RaisePropertyChanged("RearrangeIndex");
                }
            }
        }
        /// <summary>Whether Done button is enabled.</summary>
        public bool IsDoneEnabled
        {
            get { return isDoneEnabled; }
            protected set
            {
                if (value != isDoneEnabled)
                {
                    isDoneEnabled = value;
                    RaisePropertyChanged("IsDoneEnabled");
                }
            }
        }
        /// <summary>Command to execute Done event on the view model.</summary>
        public RelayCommand<RearrangeEventArgs> Done { get; private set; }
        /// <summary>Command to execute Canceled event on the view model.</summary>
        public RelayCommand Canceled { get; private set; }
        /// <summary>Command to execute Editing event on the view model.</summary>
        public RelayCommand<RearrangeEventArgs> Editing { get; private set; }

        /// <summary>Invoked when tap Done button</summary>
        /// <param name="arg">Arguments from Done command, includes rearranged index of items</param>
        protected virtual void OnDone(RearrangeEventArgs arg) { }
        /// <summary>Invoked when tap Canceled button</summary>
        protected virtual void OnCanceled() { }
        /// <summary>Invoked when start editing or drop rearrange</summary>
        /// <param name="arg">Arguments from Editing command, includes rearranged index of items</param>
        protected virtual void OnEditing(RearrangeEventArgs arg) { }

        protected sealed override void InitProperty()
        {
            // Backing fields are set directly so no change notifications fire during
            // initialization; InitProperty is sealed so inheritors cannot skip creating the
            // commands.
            appName = string.Empty;
            title = string.Empty;
            items = null;
            rearrangeIndex = null;
            isDoneEnabled = false;

            Done = new RelayCommand<RearrangeEventArgs>(arg => { OnDone(arg); });
            Canceled = new RelayCommand(() => { OnCanceled(); });
            Editing = new RelayCommand<RearrangeEventArgs>(arg =>
            {
                // The view reports whether the order differs from the original; Done is only
                // enabled while it does, and cancelling a rearrangement back to the original order
                // disables it again.
                IsDoneEnabled = arg.IsRearranged;
                // The setter copies the sequence, so later changes to the caller's list do not
                // reach this view model.
                RearrangeIndex = arg.RearrangeIndex;
                OnEditing(arg);
            });
        }

        protected sealed override void OnSavePageState(PrimitiveSerializer serializer)
        {
            // Save basic param: IsDoneEnabled & RearrangeIndex
            serializer.Serialize(IsDoneEnabled);
            if (RearrangeIndex != null)
            {
                serializer.Serialize(RearrangeIndex.Count);
                foreach (int index in RearrangeIndex)
                {
                    serializer.Serialize(index);
                }
            }
            else
            {
                // Writing zero for a null index keeps the stream layout fixed (a bool, then a
                // count) so restore always reads the same fields in the same order.
                serializer.Serialize(0);
            }

            // Let inheritor continue saving its own state
            PageStateMessenger<RearrangePageSavePageStateMessage, RearrangePageRestorePageStateMessage>.Send(new RearrangePageSavePageStateMessage(serializer));
        }
        protected sealed override void OnRestorePageState(PrimitiveDeserializer deserializer)
        {
            // Restore basic param: IsDoneEnabled & RearrangeIndex
            IsDoneEnabled = deserializer.DeserializeBoolean();
            // A count of zero means either nothing was saved or the list was empty; in both cases
            // Items and RearrangeIndex keep their current values.
            int rearrangeIndexCount = deserializer.DeserializeInt();
            if (rearrangeIndexCount > 0)
            {
                List<RearrangePageItemContext> newItems = new List<RearrangePageItemContext>();
                List<int> newRearrangeIndex = new List<int>();
                for (int i = 0; i < rearrangeIndexCount; i++)
                {
                    int index = deserializer.DeserializeInt();
                    // Each saved index selects from the current items, so items must already hold
                    // the original list in its original order before restore, and every index must
                    // be below its count or ElementAt throws.
                    newItems.Add(items.ElementAt(index));
                    newRearrangeIndex.Add(index);
                }
                // Setting Items resets RearrangeIndex to 0..n-1 for the new order, so the saved
                // indices are assigned again on the next line to keep the mapping to the original
                // positions.
                Items = newItems;
                RearrangeIndex = newRearrangeIndex;
            }

            // Let inheritor continue restoring its own state
            PageStateMessenger<RearrangePageSavePageStateMessage, RearrangePageRestorePageStateMessage>.Send(new RearrangePageRestorePageStateMessage(deserializer));
        }
    }

   
    /// <summary>
    /// Display a group of UI elements for user to select multiple options by checkboxes. 
    /// </summary>
    /// <remarks>
    /// Functions:
    /// 1. Show a list of UI elements, where each element has a text label and a checkbox.
    /// 2. Upon initialization, the UI elements and checkbox status are set by the function caller.
    /// 3. Allow user to scroll the whole list (up and down).
    /// 4. Allow user to tap and check/uncheck the checkbox.
    /// 5. Support three orientations, namely portrait, landscape left side up, landscape right side up. 
    ///    The UI elements are all placed inside a group and rotated to adapt to the environment. 
    /// 6. Fire an event once any checkbox is checked/unchecked.
    /// </remarks>
    public partial class SimpleMultipleSelectPage : UserControl
    {
        private class PageCollection : System.Collections.ObjectModel.ObservableCollection<SimpleMultipleSelectPageItemContext>
        {
            public PageCollection()
            {
            }

            public void Construct(System.Collections.Generic.ICollection<SimpleMultipleSelectPageItemContext> collection)
            {
                try
                {
                    // Filling the protected Items list directly adds items without one
                    // notification each; a single Reset follows once the list is complete.
                    var target = base.Items;
                    target.Clear();

                    if (null != collection && collection.Count > 0)
                    {
                        foreach (var item in collection)
                        {
                            target.Add(item);
                        }
                    }

                    // "Item[]" is the indexer property name bindings listen to; it must be raised
                    // along with the Reset, since the direct fill raised neither.
                    base.OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Item[]"));
                    base.OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
                }
                catch (Exception ex)
                {
                    DebugUtil.LogError("[SimpleMultipleSelectPage] Construct exception raised: {0}, {1})", ex.Message, ex.StackTrace);
                }
            }

            /// <summary>
            /// Indices are positions in display order, e.g. selected flags false, true, true give
            /// 1, 2.
            /// </summary>
            public System.Collections.Generic.ICollection<int> GetSelectedIndex()
            {
                var indices = new System.Collections.Generic.List<int>();

                try
                {
                    var items = base.Items;
                    if (null != items)
                    {
                        var index = 0;
                        foreach (var item in items)
                        {
                            if (item.Selected)
                            {
                                indices.Add(index);
                            }

                            index++;
                        }
                    }
                }
                catch (Exception ex)
                {
                    DebugUtil.LogError("[SimpleMultipleSelectPage] GetSelectedIndex exception raised: {0}, {1})", ex.Message, ex.StackTrace);
                }

                return indices;
            }
        }

        /// <summary>
        ///   Occurs when SelectedItems is changed.
        /// </summary>
        public event System.EventHandler<SimpleMultipleSelectEventArgs> SelectionChanged;
        
        private PageCollection pageCollection;

        private double appNameShowHideShift;
        private double toRestoreScrollOffset;
        private bool isOrientationChangeAnimationEnable;

        /// <summary>Identifies the AppName dependency property.</summary>
        public static readonly DependencyProperty AppNameProperty = DependencyProperty.Register(
            "AppName",
            typeof(string),
            typeof(SimpleMultipleSelectPage),
            new PropertyMetadata(string.Empty, OnAppNameChanged));

        private static void OnAppNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is SimpleMultipleSelectPage)
            {
                ((SimpleMultipleSelectPage)d).OnAppNameChanged(e.OldValue as string, e.NewValue as string);
            }
        }

        /// <summary>AppName is a content string</summary>
        public string AppName
        {
            get { return GetValue(AppNameProperty) as string; }
            set { SetValue(AppNameProperty, value); }
        }

        /// <summary>AppName change event handler.</summary>
        /// <param name="oldValue">Old string value</param>
        /// <param name="newValue">New string value</param>
        private void OnAppNameChanged(string oldValue, string newValue)
        {
            SetAppName(newValue);
        }

        private void SetAppName(string appName)
        {
            if (!string.IsNullOrEmpty(appName))
            {
                App_Header.Text = appName.ToLower();
            }
            else
            {
                App_Header.Text = "";
            }
        }

        /// <summary>Identifies the Title dependency property.</summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            "Title",
            typeof(string),
            typeof(SimpleMultipleSelectPage),
            new PropertyMetadata(string.Empty, OnTitleChanged));

        private static void OnTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is SimpleMultipleSelectPage)
            {
                ((SimpleMultipleSelectPage)d).OnTitleChanged(e.OldValue as string, e.NewValue as string);
            }
        }
        
        /// <summary>Title is a content string</summary>
        public string Title
        {
            get { return GetValue(TitleProperty) as string; }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>Title change event handler.</summary>
        /// <param name="oldValue">Old string value</param>
        /// <param name="newValue">New string value</param>
        private void OnTitleChanged(string oldValue, string newValue)
        {
            SetTitle(newValue);
        }
        
        private void SetTitle(string title)
        {
            if (!string.IsNullOrEmpty(title))
            {
                Title_placeholder.Text = title.ToUpper();
            }
            else
            {
                Title_placeholder.Text = "";
            }
        }

        /// <summary>Identifies the Items dependency property.</summary>
        public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register(
            "Items",
            typeof(System.Collections.Generic.ICollection<SimpleMultipleSelectPageItemContext>),
            typeof(SimpleMultipleSelectPage),
            new PropertyMetadata(null, OnItemsChanged));
        
        private static void OnItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is SimpleMultipleSelectPage)
            {
                ((SimpleMultipleSelectPage)d).OnItemsChanged(e.OldValue as System.Collections.Generic.ICollection<SimpleMultipleSelectPageItemContext>, e.NewValue as System.Collections.Generic.ICollection<SimpleMultipleSelectPageItemContext>);
            }
        }

        /// <summary>List of Categories to show on page</summary>
        public System.Collections.Generic.ICollection<SimpleMultipleSelectPageItemContext> Items
        {
            get { return GetValue(ItemsProperty) as System.Collections.Generic.ICollection<SimpleMultipleSelectPageItemContext>; }
            set { SetValue(ItemsProperty, value); }
        }

        /// <summary>Items change event handler.</summary>
        /// <param name="oldValue">Old collection contents</param>
        /// <param name="newValue">New collection contents</param>
        private void OnItemsChanged(System.Collections.Generic.ICollection<SimpleMultipleSelectPageItemContext> oldValue, System.Collections.Generic.ICollection<SimpleMultipleSelectPageItemContext> newValue)
        {
            SetCollection(newValue);
        }

        private void SetCollection(System.Collections.Generic.ICollection<SimpleMultipleSelectPageItemContext> collection)
        {
            pageCollection.Construct(collection);
        }
        
        /// <summary>Identifies the SelectedIndex dependency property.</summary>
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register(
            "SelectedIndex",
            typeof(System.Collections.Generic.ICollection<int>),
            typeof(SimpleMultipleSelectPage),
            new PropertyMetadata(null));
        
        /// <summary>Selected Item indexes</summary>
        public System.Collections.Generic.ICollection<int> SelectedIndex
        {
            get { return GetValue(SelectedIndexProperty) as System.Collections.Generic.ICollection<int>; }
            set { SetValue(SelectedIndexProperty, value); }
        }

        /// <summary>Identifies the PageOrientation dependency property.</summary>
        public static readonly DependencyProperty PageOrientationProperty = DependencyProperty.Register(
            "PageOrientation",
            typeof(PageOrientation),
            typeof(SimpleMultipleSelectPage),
            new PropertyMetadata(PageOrientation.PortraitUp, OnPageOrientationChanged));

        private static void OnPageOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is SimpleMultipleSelectPage)
            {
                ((SimpleMultipleSelectPage)d).OnPageOrientationChanged((PageOrientation)e.OldValue, (PageOrientation)e.NewValue);
            }
        }
        
        /// <summary>Orientation of page elements.</summary>
        public PageOrientation PageOrientation
        {
            get { return (PageOrientation)GetValue(PageOrientationProperty); }
            set { SetValue(PageOrientationProperty, value); }
        }

        /// <summary>PageOrientation change event handler.</summary>
        /// <param name="oldValue">Old orientation value</param>
        /// <param name="newValue">New orientation value</param>
        private void OnPageOrientationChanged(PageOrientation oldValue, PageOrientation newValue)
        {
            ChangeOrientation(newValue);
        }

        /// <summary>Identifies the IsAppNameVisible dependency property.</summary>
        public static readonly DependencyProperty IsAppNameVisibleProperty = DependencyProperty.Register(
            "IsAppNameVisible",
            typeof(bool),
            typeof(SimpleMultipleSelectPage),
            new PropertyMetadata(true, OnIsAppNameVisibleChanged));

        private static void OnIsAppNameVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is SimpleMultipleSelectPage)
            {
                ((SimpleMultipleSelectPage)d).OnIsAppNameVisibleChanged((bool)e.OldValue, (bool)e.NewValue);
            }
        }

        /// <summary>Visibility of the AppName.</summary>
        public bool IsAppNameVisible
        {
            get { return (bool)GetValue(IsAppNameVisibleProperty); }
            set { SetValue(IsAppNameVisibleProperty, value); }
        }

        /// <summary>IsAppNameVisible change event handler.</summary>
        /// <param name="oldValue">Old bool value</param>
        /// <param name="newValue">New bool value</param>
        private void OnIsAppNameVisibleChanged(bool oldValue, bool newValue)
        {
            ShowAppName(newValue);
        }

        private void ShowAppName(bool toShow)
        {
            if (toShow)
            {
                if (App_Header.Visibility == Visibility.Collapsed)
                {
                    App_Header.Visibility = Visibility.Visible;

                    // The shift is applied only when visibility actually changes, so calling twice
                    // with the same value does not move or resize the list twice.
                    Canvas.SetTop(List_BOX_select, Canvas.GetTop(List_BOX_select) + appNameShowHideShift);
                    List_BOX_select.Height -= appNameShowHideShift;
                    lbx_select.Height -= appNameShowHideShift;
                }
            }
            else
            {
                if (App_Header.Visibility == Visibility.Visible)
                {
                    App_Header.Visibility = Visibility.Collapsed;
                    
                    Canvas.SetTop(List_BOX_select, Canvas.GetTop(List_BOX_select) - appNameShowHideShift);
                    List_BOX_select.Height += appNameShowHideShift;
                    lbx_select.Height += appNameShowHideShift;
                }
            }
        }
        
        /// <summary>Identifies the ReserveSpaceForApplicationBar dependency property.</summary>
        public static readonly DependencyProperty ReserveSpaceForApplicationBarProperty = DependencyProperty.Register(
            "ReserveSpaceForApplicationBar",
            typeof(bool),
            typeof(SimpleMultipleSelectPage),
            new PropertyMetadata(false, OnReserveSpaceForApplicationBarChanged));
        
        private static void OnReserveSpaceForApplicationBarChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is SimpleMultipleSelectPage)
            {
                ((SimpleMultipleSelectPage)d).OnReserveSpaceForApplicationBarChanged((bool)e.OldValue, (bool)e.NewValue);
            }
        }
        
        /// <summary>Reserve the space for Application Bar.</summary>
        public bool ReserveSpaceForApplicationBar
        {
            get { return (bool)GetValue(ReserveSpaceForApplicationBarProperty); }
            set { SetValue(ReserveSpaceForApplicationBarProperty, value); }
        }

        /// <summary>ReserveSpaceForApplicationBar change event handler.</summary>
        /// <param name="oldValue">Old bool value</param>
        /// <param name="newValue">New bool value</param>
        private void OnReserveSpaceForApplicationBarChanged(bool oldValue, bool newValue)
        {
            SetReserveSpaceForApplicationBar(newValue);
        }
        
        private void SetReserveSpaceForApplicationBar(bool reserveSpaceForApplicationBar)
        {
            if (reserveSpaceForApplicationBar)
            {
                // The 72 is added or removed on every change without checking the previous value,
                // so the height stays right only while the property alternates between values.
                List_BOX_select.Height -= 72;
                lbx_select.Height -= 72;
            }
            else
            {
                List_BOX_select.Height += 72;
                lbx_select.Height += 72;
            }
        }
        
        /// <summary>
        /// Constructor
        /// </summary>
        public SimpleMultipleSelectPage()
        {
            InitializeComponent();

            pageCollection = new PageCollection();
            // The shift is the space between the header top and the list top minus 40; with the
            // layout values 152, 48 it is 64.
            appNameShowHideShift = Canvas.GetTop(List_BOX_select) - Canvas.GetTop(App_Header) - 40;

            lbx_select.ItemsSource = pageCollection;
            
            Loaded += SimpleMultipleSelect_Loaded;

            // Intercept mouse events
            MouseLeftButtonDown += (s, e) => { e.Handled = true; };
            MouseLeftButtonUp += (s, e) => { e.Handled = true; };

            // Intercept manipulation events
            ManipulationStarted += (s, e) => { e.Handled = true; };
            ManipulationDelta += (s, e) => { e.Handled = true; };
            ManipulationCompleted += (s, e) => { e.Handled = true; };

            // Register PageStateMessenger messages
            PageStateMessenger<SimpleMultipleSelectPageSavePageStateMessage, SimpleMultipleSelectPageRestorePageStateMessage>.Register(this, this.OnSavePageState);
            PageStateMessenger<SimpleMultipleSelectPageSavePageStateMessage, SimpleMultipleSelectPageRestorePageStateMessage>.Register(this, this.OnRestorePageState);

            /*************************Depend On Theme Color Start**************************/
            SolidColorBrush phoneBackgroundBrush = (SolidColorBrush)Resources["PhoneBackgroundBrush"];
            // A light theme is detected by the mean of the background RGB channels: 255, 255, 255
            // gives 255 (light) and 0, 0, 0 gives 0 (dark).
            bool isLightTheme = (phoneBackgroundBrush.Color.R + phoneBackgroundBrush.Color.G + phoneBackgroundBrush.Color.B) / 3.0 >= 127.5;
            this.LayoutRoot.Background = isLightTheme ? new SolidColorBrush(Color.FromArgb(255, 222, 223, 222)) : new SolidColorBrush(Color.FromArgb(255, 24, 28, 24));
            /*************************Depend On Theme Color End**************************/
        }

        /// <summary>Page view model save page state event handler.</summary>
        /// <param name="msg">PageStateMessenger message, includes serializer</param>
        private void OnSavePageState(SimpleMultipleSelectPageSavePageStateMessage msg)
        {
            var scrollViewerVerticalOffset = 0.0;
            var scrollViewer = GetScrollViewer();
            if (scrollViewer != null)
            {
                scrollViewerVerticalOffset = scrollViewer.VerticalOffset;
            }
            msg.Serializer.Serialize(scrollViewerVerticalOffset);
        }

        /// <summary>Page view model restore page state event handler.</summary>
        /// <param name="msg">PageStateMessenger message, includes deserializer</param>
        private void OnRestorePageState(SimpleMultipleSelectPageRestorePageStateMessage msg)
        {
            toRestoreScrollOffset = msg.Deserializer.DeserializeDouble();
        }

        /// <summary>Handles the Loaded event of the SimpleMultipleSelect control.</summary>
        /// <param name="sender">Control that raised the Loaded event</param>
        /// <param name="e">Event data to use for Loaded event</param>
        private void SimpleMultipleSelect_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // The restored offset is applied once on load, then cleared so a later load does not
            // scroll again; a zero offset needs no scroll.
            if (toRestoreScrollOffset > 0.0)
            {
                var scrollViewer = GetScrollViewer();
                if (scrollViewer != null)
                {
                    scrollViewer.ScrollToVerticalOffset(toRestoreScrollOffset);
                }
                toRestoreScrollOffset = 0.0;
            }

            // The animation flag is set after queued work runs, so the orientation set during load
            // switches without animation and later changes animate.
            Dispatcher.BeginInvoke(() =>
                {
                    isOrientationChangeAnimationEnable = true;
                });
        }

        /// <summary>Handles the Completed event of the PortraitUpSBContentPage for rotation.</summary>
        /// <param name="sender">Control that raised the Completed event</param>
        /// <param name="e">Event data to use for Completed event</param>
        private void PortraitUpSBCompleted(object sender, System.EventArgs e)
        {
            // Show List_BOX_select again after animation completed
            List_BOX_select.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>Handles the Completed event of the LandscapeRightSBContentPage for rotation.</summary>
        /// <param name="sender">Control that raised the Completed event</param>
        /// <param name="e">Event data to use for Completed event</param>
        private void LandscapeRightSBCompleted(object sender, System.EventArgs e)
        {
            // Show List_BOX_select again after animation completed
            List_BOX_select.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>Handles the Completed event of the LandscapeLeftSBContentPage for rotation.</summary>
        /// <param name="sender">Control that raised the Completed event</param>
        /// <param name="e">Event data to use for Completed event</param>
        private void LandscapeLeftSBCompleted(object sender, System.EventArgs e)
        {
            // Show List_BOX_select again after animation completed
            List_BOX_select.Visibility = System.Windows.Visibility.Visible;
        }

        private void ChangeOrientation(PageOrientation orientation)
        {
            try
            {
                // Start Orientation Rotate Animation Effect
                OrientationChangeEffect.GetInstance().StartEffect(this.LayoutRoot, LayoutSubRoot, orientation.ToString(), isOrientationChangeAnimationEnable);

                // Hide List_BOX_select before (PortraitUpSB|LandscapeRightSB|LandscapeLeftSB) animation completed
                List_BOX_select.Visibility = Visibility.Collapsed;

                // Execute visual state animation
                if (PageOrientation.PortraitUp == orientation || PageOrientation.Portrait == orientation || PageOrientation.PortraitDown == orientation ||
                    true == IsAppNameVisible)
                {
                    VisualStateManager.GoToState(this, orientation.ToString(), true);
                }
                else
                {
                    VisualStateManager.GoToState(this, string.Format("{0}_HideAppName", orientation.ToString()), true);
                }
            }
            catch (Exception ex)
            {
                DebugUtil.LogError("[SimpleMultipleSelect] ChangeOrientation exception raised: {0}, {1})", ex.Message, ex.StackTrace);
            }
        }
        
        private void CheckBox_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            this.FireSelectionChanged();
        }
        
        private void CheckBox_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            this.FireSelectionChanged();
        }

        /// <summary>
        /// Scrolls the selected item of the list into view.
        /// </summary>
        public void ScrollToSelectedItem()
        {
            this.lbx_select.ScrollIntoView(this.lbx_select.SelectedItem);
        }

        private void FireSelectionChanged()
        {
            if (null != SelectionChanged)
            {
                // The check is deferred so the TwoWay binding has written Selected into the item
                // before indices are read.
                this.Dispatcher.BeginInvoke(() =>
                {
                    var selectedIndex = this.pageCollection.GetSelectedIndex();
                    // The event is raised only when the selection differs from SelectedIndex; if
                    // SelectedIndex is not updated, each later toggle compares against the same
                    // old value.
                    if (!BRARIBEX.Common.Controls.PageViewModelBase.IsEqualCollection(this.SelectedIndex, selectedIndex))
                    {
                        SelectionChanged(
                            this,
                            new SimpleMultipleSelectEventArgs(selectedIndex));
                    }
                });
            }
        }
        
        private ScrollViewer GetScrollViewer()
        {
            return this.lbx_select.ScrollViewer;
        }
    }
}
