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
