/*
 * Hosts a list whose rows can be reordered by press-and-drag and checked with check boxes, and
 * reports the outcome through the Editing, Done and Canceled events. Items assigned through the
 * Items property are copied into a private observable collection of row view models. That
 * collection also keeps, for every displayed position, the index that row had when the items were
 * assigned. A press on the mask over the list picks a row and a floating tab follows the pointer,
 * while a 40 ms timer auto-scrolls the list and moves a drop highlight; on release the row's
 * content is shifted to the highlighted position. Assigning Items resets the index map to the
 * identity order, so RearrangeIndex must be set after Items, and scroll position is saved and
 * restored through page-state messages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

using Microsoft.Phone.Controls;

using BRARIBEX.Common.Controls.Utils;


namespace BRARIBEX.Common.Controls
{
    public partial class RearrangeSelectPage : UserControl
    {
        /// <summary>
        /// Bindable view model for one row. Every setter raises PropertyChanged only when the value
        /// actually changes, so copying an equal value during Rearrange triggers no UI update.
        /// </summary>
        public class ItemContext : INotifyPropertyChanged
        {
            /// <summary>
            /// Copies text and selection flags from the source item, and the row starts fully
            /// visible with both highlights at 0. The source item itself is not kept, so later
            /// changes to it are not seen here.
            /// </summary>
            public ItemContext(RearrangeSelectPageItemContext item)
            {
                this.itemOpacity = 1.0;
                this.text = item.Text;
                this.selected = item.Selected;
                this.enableSelected = item.EnableSelected;
                this.topHighlightOpacity = 0.0;
                this.bottomHighlightOpacity = 0.0;
            }

            /// <summary>
            /// 1 while shown and 0 while the row is being dragged and the floating tab stands in
            /// its place (see ShowItem).
            /// </summary>
            private double itemOpacity;
            public double ItemOpacity
            {
                get
                {
                    return this.itemOpacity;
                }
                set
                {
                    if (value != this.itemOpacity)
                    {
                        this.itemOpacity = value;
                        this.NotifyPropertyChanged("ItemOpacity");
                    }
                }
            }

            private string text;
            public string Text
            {
                get
                {
                    return this.text;
                }
                set
                {
                    if (value != this.text)
                    {
                        this.text = value;
                        this.NotifyPropertyChanged("Text");
                    }
                }
            }

            private bool selected;
            public bool Selected
            {
                get
                {
                    return this.selected;
                }
                set
                {
                    if (value != this.selected)
                    {
                        this.selected = value;
                        this.NotifyPropertyChanged("Selected");
                    }
                }
            }

            private bool enableSelected;
            public bool EnableSelected
            {
                get
                {
                    return this.enableSelected;
                }
                set
                {
                    if (value != this.enableSelected)
                    {
                        this.enableSelected = value;
                        this.NotifyPropertyChanged("EnableSelected");
                    }
                }
            }

            /// <summary>
            /// Set to 1 or 0 by SetHighlight when the drop point is above this row.
            /// </summary>
            private double topHighlightOpacity;
            public double TopHighlightOpacity
            {
                get
                {
                    return this.topHighlightOpacity;
                }
                set
                {
                    if (value != this.topHighlightOpacity)
                    {
                        this.topHighlightOpacity = value;
                        this.NotifyPropertyChanged("TopHighlightOpacity");
                    }
                }
            }

            /// <summary>
            /// Set to 1 or 0 by SetHighlight when the drop point is at or below this row.
            /// </summary>
            private double bottomHighlightOpacity;
            public double BottomHighlightOpacity
            {
                get
                {
                    return this.bottomHighlightOpacity;
                }
                set
                {
                    if (value != this.bottomHighlightOpacity)
                    {
                        this.bottomHighlightOpacity = value;
                        this.NotifyPropertyChanged("BottomHighlightOpacity");
                    }
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// Raises PropertyChanged with the given name and does nothing when no handler is
            /// attached.
            /// </summary>
            public void NotifyPropertyChanged(string property)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(property));
                }
            }
        }

        /// <summary>
        /// Observable list of row view models plus itemIndices, a parallel list in which
        /// itemIndices[p] is the position that the row now at p had when the items were assigned.
        /// Rows are reordered by copying their content, not by moving ItemContext objects, so the
        /// bound containers stay where they are.
        /// </summary>
        private class PageCollection : ObservableCollection<ItemContext>
        {
            /// <summary>
            /// Construct and Rearrange keep this the same length as the collection; SetItemIndices
            /// stores whatever it is given.
            /// </summary>
            private List<int> itemIndices = new List<int>();

            public PageCollection()
            {
            }

            /// <summary>
            /// Fills the underlying Items list directly, which raises no per-item notifications,
            /// and then announces a single Reset so the ListBox rebuilds once. A null or empty
            /// collection leaves the list empty. Exceptions are logged, not rethrown.
            /// </summary>
            public void Construct(ICollection<RearrangeSelectPageItemContext> collection)
            {
                try
                {
                    IList<ItemContext> items = this.Items;
                    items.Clear();
                    if (collection != null && collection.Count > 0)
                    {
                        foreach (RearrangeSelectPageItemContext item in collection)
                        {
                            items.Add(new ItemContext(item));
                        }
                    }

                    // Identity map: the row at p came from input position p, so three items give
                    // [0, 1, 2]. Any earlier RearrangeIndex value is discarded here.
                    this.itemIndices.Clear();
                    for (int i = 0; i < this.Count; i++)
                    {
                        this.itemIndices.Add(i);
                    }

                    // Both notices are raised by hand because filling Items directly bypassed the
                    // collection's own notifications.
                    OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                }
                catch (Exception ex)
                {
                    DebugUtil.LogError("[RearrangeSelectPage] Construct exception raised: {0}, {1})", ex.Message, ex.StackTrace);
                }
            }

            /// <summary>
            /// Replaces the map only when PageViewModelBase.IsEqualCollection reports a difference.
            /// A null argument restores the identity order for the current row count. Only the map
            /// changes; row text and selection stay where they are.
            /// </summary>
            public void SetItemIndices(ICollection<int> indices)
            {
                try
                {
                    bool isEqual = PageViewModelBase.IsEqualCollection<int>(this.itemIndices, indices);
                    if (isEqual == false)
                    {
                        this.itemIndices.Clear();
                        if (indices == null)
                        {
                            for (int index = 0; index < this.Count; index++)
                            {
                                this.itemIndices.Add(index);
                            }
                        }
                        else
                        {
                            foreach (int index in indices)
                            {
                                this.itemIndices.Add(index);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    DebugUtil.LogError("[RearrangeSelectPage] SetItemIndices exception raised: {0}, {1})", ex.Message, ex.StackTrace);
                }
            }

            /// <summary>
            /// Hides or shows the row at a display position by its opacity alone, so the row keeps
            /// its layout slot. An index outside the collection throws.
            /// </summary>
            public void ShowItem(int index, bool visible)
            {
                ItemContext item = this[index];
                item.ItemOpacity = visible ? 1.0 : 0.0;
            }

            /// <summary>
            /// Sets both highlight opacities of one row together, so passing (false, false) clears
            /// any earlier highlight on it.
            /// </summary>
            public void SetHighlight(int index, bool topHighlight, bool bottomHighlight)
            {
                ItemContext item = this[index];
                item.TopHighlightOpacity = topHighlight ? 1.0 : 0.0;
                item.BottomHighlightOpacity = bottomHighlight ? 1.0 : 0.0;
            }

            /// <summary>
            /// Moves the content at srcIndex to dstIndex and shifts every row in between one step
            /// toward srcIndex, carrying itemIndices along. Example: texts A,B,C,D with map
            /// [0,1,2,3] and Rearrange(0,2) give B,C,A,D with map [1,2,0,3]; Rearrange(3,1) on the
            /// original gives A,D,B,C with map [0,3,1,2]. Only Text, Selected and EnableSelected
            /// move, while opacities stay with their positions. Equal indices change nothing.
            /// </summary>
            public void Rearrange(int srcIndex, int dstIndex)
            {
                IList<ItemContext> items = this.Items;
                if (srcIndex < dstIndex)
                {
                    // The source row's values are saved first because the loop overwrites that
                    // row.
                    string text = items[srcIndex].Text;
                    bool selected = items[srcIndex].Selected;
                    bool enableSelected = items[srcIndex].EnableSelected;

                    // The original index travels with the content, so the map still names where
                    // this row came from.
                    int itemIndex = this.itemIndices[srcIndex];

                    // Walking forward from srcIndex, each row takes the values of the row after
                    // it, which frees dstIndex for the saved values.
                    for (int index = srcIndex; index < dstIndex; index++)
                    {
                        items[index].Text = items[index + 1].Text;
                        items[index].Selected = items[index + 1].Selected;
                        items[index].EnableSelected = items[index + 1].EnableSelected;

                        this.itemIndices[index] = this.itemIndices[index + 1];
                    }

                    items[dstIndex].Text = text;
                    items[dstIndex].Selected = selected;
                    items[dstIndex].EnableSelected = enableSelected;

                    this.itemIndices[dstIndex] = itemIndex;
                }
                else if (srcIndex > dstIndex)
                {
                    string text = items[srcIndex].Text;
                    bool selected = items[srcIndex].Selected;
                    bool enableSelected = items[srcIndex].EnableSelected;

                    int itemIndex = this.itemIndices[srcIndex];

                    // Walking backward from srcIndex, each row takes the values of the row before
                    // it, which frees dstIndex.
                    for (int index = srcIndex; index > dstIndex; index--)
                    {
                        items[index].Text = items[index - 1].Text;
                        items[index].Selected = items[index - 1].Selected;
                        items[index].EnableSelected = items[index - 1].EnableSelected;

                        this.itemIndices[index] = this.itemIndices[index - 1];
                    }

                    items[dstIndex].Text = text;
                    items[dstIndex].Selected = selected;
                    items[dstIndex].EnableSelected = enableSelected;

                    this.itemIndices[dstIndex] = itemIndex;
                }
            }

            /// <summary>
            /// Returns the map list itself, not a copy, so a receiver sees any later rearrangement.
            /// </summary>
            public ICollection<int> GetItemIndices()
            {
                return this.itemIndices;
            }

            /// <summary>
            /// Collects the display positions, not the original indices, of checked rows. Example:
            /// checked rows at positions 0 and 2 give [0, 2] even if those rows came from input
            /// positions 3 and 1; GetItemIndices translates between the two.
            /// </summary>
            public ICollection<int> GetSelectItemIndices()
            {
                ICollection<int> indices = new List<int>();

                try
                {
                    IList<ItemContext> items = this.Items;
                    if (items != null)
                    {
                        int index = 0;
                        foreach (ItemContext item in items)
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
                    DebugUtil.LogError("[RearrangeSelectPage] GetSelectItemIndices exception raised: {0}, {1})", ex.Message, ex.StackTrace);
                }

                return indices;
            }

            /// <summary>
            /// True as soon as some position p holds an original index other than p; for example
            /// [1,0,2] stops at p = 0. Moving a row away and back restores the identity map and
            /// gives false, as does an empty map.
            /// </summary>
            public bool IsItemRearranged()
            {
                bool hasChanged = false;
                for (int i = 0; i < this.itemIndices.Count; i++)
                {
                    if (i != this.itemIndices[i])
                    {
                        hasChanged = true;
                        break;
                    }
                }
                return hasChanged;
            }

            /// <summary>
            /// True if at least one row is checked, and false for an empty list.
            /// </summary>
            public bool IsItemSelected()
            {
                bool hasSelected = false;
                foreach (ItemContext item in this.Items)
                {
                    if (item.Selected)
                    {
                        hasSelected = true;
                        break;
                    }
                }
                return hasSelected;
            }
        }

        /// <summary>
        /// Editing is raised after a drag that changed the order and from the check box handlers.
        /// Done is raised by the left button and Canceled by the right button.
        /// </summary>
        public event EventHandler<RearrangeSelectEventArgs> Editing;
        public event EventHandler<RearrangeSelectEventArgs> Done;
        public event EventHandler Canceled;

        /// <summary>
        /// Changes to AppName are shown in the header through SetAppName.
        /// </summary>
        public static readonly DependencyProperty AppNameProperty = DependencyProperty.Register("AppName", typeof(String), typeof(RearrangeSelectPage), new PropertyMetadata("", OnAppNameChanged));

        private static void OnAppNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RearrangeSelectPage control = d as RearrangeSelectPage;
            if (control != null)
            {
                control.OnAppNameChanged(e.OldValue as String, e.NewValue as String);
            }
        }

        public String AppName
        {
            get
            {
                return GetValue(AppNameProperty) as String;
            }
            set
            {
                SetValue(AppNameProperty, value);
            }
        }

        private void OnAppNameChanged(String oldValue, String newValue)
        {
            SetAppName(newValue);
        }

        /// <summary>
        /// Null and empty both clear the header, and other values are lower-cased, so "Photos"
        /// shows as "photos".
        /// </summary>
        private void SetAppName(String appName)
        {
            if (!String.IsNullOrEmpty(appName))
            {
                this.App_Header.Text = appName.ToLower();
            }
            else
            {
                this.App_Header.Text = "";
            }
        }

        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(String), typeof(RearrangeSelectPage), new PropertyMetadata("", OnTitleChanged));

        private static void OnTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RearrangeSelectPage control = d as RearrangeSelectPage;
            if (control != null)
            {
                control.OnTitleChanged(e.OldValue as String, e.NewValue as String);
            }
        }

        public String Title
        {
            get
            {
                return GetValue(TitleProperty) as String;
            }
            set
            {
                SetValue(TitleProperty, value);
            }
        }

        private void OnTitleChanged(String oldValue, String newValue)
        {
            SetTitle(newValue);
        }

        /// <summary>
        /// Upper-cases the text, so "select" shows as "SELECT", and null or empty clears it.
        /// Calling this directly writes only the text block and leaves the Title property's value
        /// unchanged.
        /// </summary>
        public void SetTitle(String title)
        {
            if (!String.IsNullOrEmpty(title))
            {
                this.Title_placeholder.Text = title.ToUpper();
            }
            else
            {
                this.Title_placeholder.Text = "";
            }
        }

        /// <summary>
        /// Only assigning a different collection object rebuilds the rows. Adding to or removing
        /// from the same collection does not, because nothing subscribes to its contents.
        /// </summary>
        public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register("Items", typeof(ICollection<RearrangeSelectPageItemContext>), typeof(RearrangeSelectPage), new PropertyMetadata(null, OnItemsChanged));

        private static void OnItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RearrangeSelectPage control = d as RearrangeSelectPage;
            if (control != null)
            {
                control.OnItemsChanged(e.OldValue as ICollection<RearrangeSelectPageItemContext>, e.NewValue as ICollection<RearrangeSelectPageItemContext>);
            }
        }

        public ICollection<RearrangeSelectPageItemContext> Items
        {
            get
            {
                return GetValue(ItemsProperty) as ICollection<RearrangeSelectPageItemContext>;
            }
            set
            {
                SetValue(ItemsProperty, value);
            }
        }

        private void OnItemsChanged(ICollection<RearrangeSelectPageItemContext> oldValue, ICollection<RearrangeSelectPageItemContext> newValue)
        {
            SetCollection(newValue);
        }

        /// <summary>
        /// Delegates to DoSetCollection, which also recomputes contentHeight for the current
        /// orientation.
        /// </summary>
        private void SetCollection(ICollection<RearrangeSelectPageItemContext> collection)
        {
            DoSetCollection(collection);
        }

        /// <summary>
        /// Applies an index map to the current rows without moving their content. It must be set
        /// after Items, because rebuilding the rows resets the map to the identity order.
        /// </summary>
        public static readonly DependencyProperty RearrangeIndexProperty = DependencyProperty.Register("RearrangeIndex", typeof(ICollection<int>), typeof(RearrangeSelectPage), new PropertyMetadata(null, OnRearrangeIndexChanged));

        private static void OnRearrangeIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RearrangeSelectPage control = d as RearrangeSelectPage;
            if (control != null)
            {
                control.OnRearrangeIndexChanged(e.OldValue as ICollection<int>, e.NewValue as ICollection<int>);
            }
        }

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

        private void OnRearrangeIndexChanged(ICollection<int> oldvalue, ICollection<int> newValue)
        {
            this.pageCollection.SetItemIndices(newValue);
        }

        /// <summary>
        /// Has no change callback. The selection reported in events comes from the rows' Selected
        /// flags.
        /// </summary>
        public static readonly DependencyProperty SelectIndexProperty = DependencyProperty.Register("SelectIndex", typeof(ICollection<int>), typeof(RearrangeSelectPage), new PropertyMetadata(null));

        public ICollection<int> SelectIndex
        {
            get
            {
                return GetValue(SelectIndexProperty) as ICollection<int>;
            }
            set
            {
                SetValue(SelectIndexProperty, value);
            }
        }

        /// <summary>
        /// Enables or disables the Done (left) button. The default of true leaves the button
        /// enabled until false is set.
        /// </summary>
        public static readonly DependencyProperty IsDoneEnabledProperty = DependencyProperty.Register("IsDoneEnabled", typeof(bool), typeof(RearrangeSelectPage), new PropertyMetadata(true, OnIsDoneEnabledChanged));

        private static void OnIsDoneEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RearrangeSelectPage control = d as RearrangeSelectPage;
            if (control != null)
            {
                control.OnIsDoneEnabledChanged((bool)e.OldValue, (bool)e.NewValue);
            }
        }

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

        private void OnIsDoneEnabledChanged(bool oldValue, bool newValue)
        {
            this.btn_app_btn_l.IsEnabled = newValue;
        }

        /// <summary>
        /// Defaults to PortraitUp. GetListBoxHeight and GetRearrangeTabTopMax read this value, so
        /// the drag limits and auto-scroll edges follow it, and a change also runs the orientation
        /// transition.
        /// </summary>
        public static readonly DependencyProperty PageOrientationProperty = DependencyProperty.Register("PageOrientation", typeof(PageOrientation), typeof(RearrangeSelectPage), new PropertyMetadata(PageOrientation.PortraitUp, OnPageOrientationChanged));

        private static void OnPageOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RearrangeSelectPage control = d as RearrangeSelectPage;
            if (control != null)
            {
                control.OnPageOrientationChanged((PageOrientation)e.OldValue, (PageOrientation)e.NewValue);
            }
        }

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

        /// <summary>
        /// When this callback runs, the new PageOrientation is already stored, so GetListBoxHeight
        /// below reads the new value.
        /// </summary>
        private void OnPageOrientationChanged(PageOrientation oldValue, PageOrientation newValue)
        {
            ChangeOrientation(newValue);
            // The rows' visible height follows the list's height in the new orientation.
            this.contentHeight = Math.Min(LISTBOX_ITEM_HEIGHT * this.pageCollection.Count, GetListBoxHeight());
        }

        /// <summary>
        /// Builds the control: the row collection becomes the ListBox source, the buttons are
        /// labelled and wired, and the drag timer is prepared but not started.
        /// </summary>
        public RearrangeSelectPage()
        {
            InitializeComponent();

            // A local null keeps the ListBox and the floating tab from inheriting a parent's data
            // context. The tab receives a row's ItemContext only when a drag starts.
            this.lbx_rearrange.DataContext = null;
            this.Rearrange_TAB.DataContext = null;

            // Button captions come from the localized string resources.
            this.btn_app_btn_l.Content = LocalizedStrings.GetResourceString("AutoTranslated_DONE");
            this.btn_app_btn_r.Content = LocalizedStrings.GetResourceString("AutoTranslated_CANCEL");

            this.pageCollection = new PageCollection();
            this.lbx_rearrange.ItemsSource = this.pageCollection;

            this.btn_app_btn_l.Click += new RoutedEventHandler(btn_Ok_Click);
            this.btn_app_btn_r.Click += new RoutedEventHandler(btn_Cancel_Click);

            // Ticks every 40 ms; it is started on press and stopped on release.
            this.timer = new DispatcherTimer();
            this.timer.Interval = new TimeSpan(0, 0, 0, 0, TIMER_INTERVAL);
            this.timer.Tick += new EventHandler(timer_Tick);

            this.Loaded += new RoutedEventHandler(RearrangeSelectPage_Loaded);

            this.MouseLeftButtonDown += (s, e) => { e.Handled = true; }; //# prevent tread click event to parent control
            this.MouseLeftButtonUp += (s, e) => { e.Handled = true; }; //# prevent tread click event to parent control
            this.ManipulationStarted += (s, e) => { e.Handled = true; }; //# prevent tread ManipulationStarted event to parent control
            this.ManipulationDelta += (s, e) => { e.Handled = true; }; //# prevent tread ManipulationDelta event to parent control
            this.ManipulationCompleted += (s, e) => { e.Handled = true; }; //# prevent tread ManipulationCompleted event to parent control

            // The save handler writes the list's scroll offset, and the restore handler keeps the
            // value for RearrangeSelectPage_Loaded to apply.
            PageStateMessenger<RearrangeSelectPageSavePageStateMessage, RearrangeSelectPageRestorePageStateMessage>.Register(this, (msg) => OnSavePageState(msg));
            PageStateMessenger<RearrangeSelectPageSavePageStateMessage, RearrangeSelectPageRestorePageStateMessage>.Register(this, (msg) => OnRestorePageState(msg));
        }

        /// <summary>
        /// Top edge of the list in LayoutRoot coordinates. Pointer positions are taken relative to
        /// LayoutRoot and shifted by this amount to get a list-relative y.
        /// </summary>
        private const int LISTBOX_TOP = 170;
        /// <summary>
        /// Portrait list height in pixels.
        /// </summary>
        private const int LISTBOX_HEIGHT_P = 556;
        /// <summary>
        /// Landscape list height: 310 pixels.
        /// </summary>
        private const int LISTBOX_HEIGHT_L = (100 * 3) + 10;
        /// <summary>
        /// Fixed row height; every conversion between a pixel y and a row position multiplies or
        /// divides by it.
        /// </summary>
        private const int LISTBOX_ITEM_HEIGHT = 72;

        private const int REARRANGE_TAB_TOP_MIN = 0;
        /// <summary>
        /// Largest tab top that keeps the whole tab inside the list: 556 - 72 = 484 in portrait and
        /// 310 - 72 = 238 in landscape.
        /// </summary>
        private const int REARRANGE_TAB_TOP_MAX_P = LISTBOX_HEIGHT_P - LISTBOX_ITEM_HEIGHT; //# -list_item_height
        private const int REARRANGE_TAB_TOP_MAX_L = LISTBOX_HEIGHT_L - LISTBOX_ITEM_HEIGHT; //# -list_item_height

        private const double REARRABGE_TAB_OPACITY_SHOWN = 1;
        private const double REARRABGE_TAB_OPACITY_HIDDEN = 0;

        /// <summary>
        /// Milliseconds between auto-scroll and highlight updates during a drag.
        /// </summary>
        private const int TIMER_INTERVAL = 40;

        private PageCollection pageCollection;

        /// <summary>
        /// True from a press that hits a row until the matching release; the move and tick handlers
        /// do nothing otherwise.
        /// </summary>
        private bool isDragging = false;
        /// <summary>
        /// Pointer positions in LayoutRoot coordinates, whose Y difference tells ScrollListbox
        /// which way the drag is heading. They change only when the pointer's Y changes, so a
        /// pointer held still keeps the last direction.
        /// </summary>
        private Point currentMousePosition;
        private Point previousMousePosition;
        /// <summary>
        /// Display position of the row being dragged, set to -1 on release.
        /// </summary>
        private int targetIndex;
        /// <summary>
        /// Position where the row would drop, compared with targetIndex to choose a top or bottom
        /// highlight and to decide whether Rearrange runs.
        /// </summary>
        private int highlightIndex;
        /// <summary>
        /// Tab top minus pointer Y at the press, so the tab keeps the same grab point while it
        /// follows the pointer.
        /// </summary>
        private double rearrangeTabOffset;
        /// <summary>
        /// Height of the rows actually present, capped at the list height. Example: 4 rows give
        /// 288, and 20 rows in portrait give 556. Set in DoSetCollection and again when the
        /// orientation changes, using the orientation at that moment.
        /// </summary>
        private int contentHeight;
        private DispatcherTimer timer;
        /// <summary>
        /// Scroll offset read from a restore message, applied once on Loaded and then reset to 0.
        /// </summary>
        private double toRestoreScrollOffset;

        /// <summary>
        /// Stays false until the first dispatcher pass after Loaded, so orientation changes applied
        /// during setup run the effect without animation.
        /// </summary>
        private bool isOrientationChangeAnimationEnabled;

        /// <summary>
        /// Writes the list's vertical offset, or 0 when there is no ScrollViewer, so
        /// OnRestorePageState can read one double back.
        /// </summary>
        private void OnSavePageState(RearrangeSelectPageSavePageStateMessage msg)
        {
            ScrollViewer viewer = GetScrollViewer();

            double offset = 0.0;
            if (viewer != null)
            {
                offset = viewer.VerticalOffset;
            }

            msg.Serializer.Serialize(offset);
        }

        /// <summary>
        /// The value is only stored here, and RearrangeSelectPage_Loaded applies it.
        /// </summary>
        private void OnRestorePageState(RearrangeSelectPageRestorePageStateMessage msg)
        {
            toRestoreScrollOffset = msg.Deserializer.DeserializeDouble();
        }

        /// <summary>
        /// An offset of 0 or less is skipped. Once used, the value is cleared so that a later
        /// Loaded does not scroll again.
        /// </summary>
        private void RearrangeSelectPage_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.toRestoreScrollOffset > 0)
            {
                ScrollViewer viewer = GetScrollViewer();
                if (viewer != null)
                {
                    viewer.ScrollToVerticalOffset(this.toRestoreScrollOffset);
                }

                this.toRestoreScrollOffset = 0;
            }

            // BeginInvoke turns the flag on only after the current loading pass, so orientation
            // changes handled before then start without animation.
            this.Dispatcher.BeginInvoke(() =>
            {
                this.isOrientationChangeAnimationEnabled = true;
            });
        }

        /// <summary>
        /// Makes the list visible again once the portrait transition finishes, after
        /// ChangeOrientation collapsed it. The two landscape handlers below do the same.
        /// </summary>
        private void PortraitUpSBCompleted(object sender, EventArgs e)
        {
            this.List_BOX_rearrange.Visibility = System.Windows.Visibility.Visible;
        }

        private void LandscapeRightSBCompleted(object sender, EventArgs e)
        {
            this.List_BOX_rearrange.Visibility = System.Windows.Visibility.Visible;
        }

        private void LandscapeLeftSBCompleted(object sender, EventArgs e)
        {
            this.List_BOX_rearrange.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Starts the transition effect on LayoutRoot and LayoutSubRoot, collapses the list until a
        /// storyboard-completed handler shows it, and moves to the visual state named after the
        /// orientation, such as PortraitUp. If StartEffect throws, the list is not collapsed and
        /// the visual state is not changed; the exception is only logged.
        /// </summary>
        private void ChangeOrientation(PageOrientation orientation)
        {
            try
            {
                OrientationChangeEffect.GetInstance().StartEffect(LayoutRoot, LayoutSubRoot, orientation.ToString(), isOrientationChangeAnimationEnabled);
                this.List_BOX_rearrange.Visibility = System.Windows.Visibility.Collapsed;

                VisualStateManager.GoToState(this, orientation.ToString(), true);
            }
            catch (Exception ex)
            {
                DebugUtil.LogError("[RearrangeSelectPage] ChangeOrientation exception raised: {0}, {1})", ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Starts a drag when the press lands on a row. Example: with the list scrolled 2 rows, a
        /// press at y 270 (100 below LISTBOX_TOP) gives index (int)(100/72 + 2) = 3, tab top (3 -
        /// 2) * 72 = 72 and rearrangeTabOffset 72 - 270 = -198.
        /// </summary>
        private void lbx_rearrange_mask_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.currentMousePosition = e.GetPosition(this.LayoutRoot);
            this.previousMousePosition = this.currentMousePosition;

            int index = FindItemIndexByPosition(this.currentMousePosition);
            if (index != -1)
            {
                this.targetIndex = index;
                this.highlightIndex = this.targetIndex;

                ItemContext itemContext = this.pageCollection[index];

                // Resetting to -1 first makes the ListBox raise a selection change even when the
                // same row is pressed again.
                this.lbx_rearrange.SelectedIndex = -1;
                this.lbx_rearrange.SelectedIndex = this.targetIndex;
                // Places the tab exactly over the pressed row's slot in list coordinates.
                // VerticalOffset is counted in rows here, matching FindItemIndexByPosition.
                double top = (index - this.lbx_rearrange.ScrollViewer.VerticalOffset) * LISTBOX_ITEM_HEIGHT;
                this.rearrangeTabOffset = top - this.currentMousePosition.Y;

                Canvas.SetTop(this.Rearrange_TAB, top);

                // The tab binds to the dragged row's ItemContext, so it shows that row's text and
                // check state.
                this.Rearrange_TAB.DataContext = itemContext;
                this.Rearrange_TAB.Opacity = REARRABGE_TAB_OPACITY_SHOWN;

                // The pressed row gets a bottom highlight and is hidden, which leaves the tab in
                // its place.
                this.pageCollection.SetHighlight(this.highlightIndex, false, true);
                this.pageCollection.ShowItem(this.targetIndex, false);

                // Mouse capture keeps move and release events coming to the mask even when the
                // pointer leaves it.
                this.timer.Start();
                this.lbx_rearrange_mask.CaptureMouse();

                this.isDragging = true;
            }

            // Marked handled even when no row was hit.
            e.Handled = true;
        }

        /// <summary>
        /// Ends a drag. The highlight and opacity are reset before Rearrange because Rearrange
        /// moves only text and check flags, while opacities stay with positions. Example: dragging
        /// row 1 and releasing over row 4 shifts rows 2 to 4 up by one and puts row 1's content at
        /// position 4.
        /// </summary>
        private void lbx_rearrange_mask_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.isDragging)
            {
                this.pageCollection.SetHighlight(this.highlightIndex, false, false);
                this.pageCollection.ShowItem(this.targetIndex, true);

                bool rearranged = false;
                if (this.highlightIndex != this.targetIndex)
                {
                    this.pageCollection.Rearrange(this.targetIndex, this.highlightIndex);
                    rearranged = true;
                }

                // -1 tells MoveHighlight that no drag target exists.
                this.targetIndex = -1;
                this.highlightIndex = -1;

                this.Rearrange_TAB.Opacity = REARRABGE_TAB_OPACITY_HIDDEN;

                this.timer.Stop();
                this.lbx_rearrange_mask.ReleaseMouseCapture();

                this.isDragging = false;
                // Editing is raised only when the order changed, so a release on the starting row
                // raises nothing.
                if (rearranged)
                {
                    FireEditing();
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// Moves the tab with the pointer's Y, clamped to the list. Example in portrait with
        /// rearrangeTabOffset -198: pointer y 300 gives top 102, y 700 gives 502 clamped to 484,
        /// and y 150 gives -48 clamped to 0. The timer, not this handler, updates the highlight and
        /// scrolling.
        /// </summary>
        private void lbx_rearrange_mask_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.isDragging)
            {
                Point pt = e.GetPosition(this.LayoutRoot);
                // Horizontal-only moves are ignored, so the previous and current positions keep
                // describing the last vertical direction.
                if (pt.Y != this.currentMousePosition.Y)
                {
                    this.previousMousePosition = this.currentMousePosition;
                    this.currentMousePosition = pt;

                    int rearrange_tab_top_max = GetRearrangeTabTopMax();

                    double top = this.rearrangeTabOffset + this.currentMousePosition.Y;
                    if (top > rearrange_tab_top_max)
                    {
                        top = rearrange_tab_top_max;
                    }
                    if (top < REARRANGE_TAB_TOP_MIN)
                    {
                        top = REARRANGE_TAB_TOP_MIN;
                    }

                    this.Rearrange_TAB.SetValue(Canvas.TopProperty, top);
                }
            }
        }

        /// <summary>
        /// Runs every 40 ms during a drag, so auto-scroll continues while the pointer is held still
        /// near an edge.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            if (this.isDragging)
            {
                ScrollListbox();
                MoveHighlight();
            }
        }

        /// <summary>
        /// Finds the row under the pointer, clamped into the rows' area, and moves the highlight
        /// there. Rows above the dragged row get a top highlight, and all others get a bottom
        /// highlight, including the dragged row itself. Example: with targetIndex 3, pointing at
        /// row 1 puts a top highlight on 1, and pointing at row 5 puts a bottom highlight on 5.
        /// </summary>
        private void MoveHighlight()
        {
            try
            {
                if (this.targetIndex != -1)
                {
                    // Clamping makes a pointer dragged above or below the list target the first or
                    // last visible row.
                    int index = FindItemIndexByPosition(NormalizeMousePosition(this.currentMousePosition));
                    if (index != -1)
                    {
                        if (this.highlightIndex != index)
                        {
                            this.pageCollection.SetHighlight(this.highlightIndex, false, false);

                            if (index < this.targetIndex)
                            {
                                this.pageCollection.SetHighlight(index, true, false);
                            }
                            else
                            {
                                this.pageCollection.SetHighlight(index, false, true);
                            }

                            this.highlightIndex = index;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugUtil.LogError("DoItemRearrange() exception occurreed, {0}", ex);
            }
        }

        /// <summary>
        /// Auto-scrolls while the tab sits near an edge and the last pointer movement points toward
        /// that edge. Each tick adds 0.1 or 0.2, so 0.2 every 40 ms is 5 rows per second. Example
        /// in portrait (height 556): tab top 484 gives bottom 556 &gt; 520, so +0.2; tab top 430
        /// gives bottom 502 &gt; 484, so +0.1; moving up with tab top 20 (&lt; 36) gives -0.2.
        /// </summary>
        private void ScrollListbox()
        {
            // A list that fits entirely has nothing to scroll.
            if (this.lbx_rearrange.ScrollViewer.ScrollableHeight > 0)
            {
                double scrollOffset = 0.0;

                if (previousMousePosition.Y > currentMousePosition.Y)
                {
                    double top = Canvas.GetTop(this.Rearrange_TAB);
                    // LISTBOX_ITEM_HEIGHT / 2 is integer division, so the inner band is 36 pixels.
                    if (top < LISTBOX_ITEM_HEIGHT / 2)
                    {
                        scrollOffset = -0.2;
                    }
                    else if (top < LISTBOX_ITEM_HEIGHT)
                    {
                        scrollOffset = -0.1;
                    }
                }
                else if (previousMousePosition.Y < currentMousePosition.Y)
                {
                    int listbox_height = GetListBoxHeight();
                    double bottom = Canvas.GetTop(this.Rearrange_TAB) + LISTBOX_ITEM_HEIGHT;
                    if (bottom > listbox_height - (LISTBOX_ITEM_HEIGHT / 2))
                    {
                        scrollOffset = 0.2;
                    }
                    else if (bottom > listbox_height - LISTBOX_ITEM_HEIGHT)
                    {
                        scrollOffset = 0.1;
                    }
                }

                if (scrollOffset != 0)
                {
                    this.lbx_rearrange.ScrollViewer.ScrollToVerticalOffset(this.lbx_rearrange.ScrollViewer.VerticalOffset + scrollOffset);
                }
            }
        }

        /// <summary>
        /// Clamps y to the band from LISTBOX_TOP + 1 to LISTBOX_TOP + contentHeight - 1. Example
        /// with contentHeight 288: y 100 becomes 171 and y 500 becomes 457. Point is a struct, so
        /// the caller's value is unchanged.
        /// </summary>
        private Point NormalizeMousePosition(Point ptMouse)
        {
            if (ptMouse.Y <= LISTBOX_TOP)
            {
                ptMouse.Y = LISTBOX_TOP + 1;
            }
            else
            {
                int maxY = LISTBOX_TOP + contentHeight; //# list_box_top + list_box_height
                if (ptMouse.Y >= maxY)
                {
                    ptMouse.Y = maxY - 1;
                }
            }
            return ptMouse;
        }

        /// <summary>
        /// Hit-tests the ListBox at a host-coordinate point and returns the first ListBoxItem among
        /// the results. It returns null when none is found or when the test throws.
        /// </summary>
        private ListBoxItem FindItemByPosition(Point ptTarget)
        {
            ListBoxItem item = null;

            try
            {
                List<UIElement> list = VisualTreeHelper.FindElementsInHostCoordinates(ptTarget, this.lbx_rearrange) as List<UIElement>;
                if (list != null && list.Count > 0)
                {
                    foreach (UIElement ele in list)
                    {
                        if (ele is ListBoxItem)
                        {
                            item = ele as ListBoxItem;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugUtil.LogError("[RearrangeSelectPage] FindItemByPosition exception raised: {0}, {1})", ex.Message, ex.StackTrace);
            }

            return item;
        }

        /// <summary>
        /// Converts a LayoutRoot point to a display position: y relative to the list top, divided
        /// by the row height, plus the scroll offset in rows, truncated. Points at or below the
        /// bottom of the rows give -1; with 4 rows (contentHeight 288), a list-relative y of 300
        /// gives -1. With no rows, contentHeight is 0 and every point at or below the list top
        /// gives -1.
        /// </summary>
        private int FindItemIndexByPosition(Point ptTarget)
        {
            int index = -1;
            double y = ptTarget.Y - LISTBOX_TOP;
            if (y < this.contentHeight)
            {
                double verticalOffset = this.lbx_rearrange.ScrollViewer.VerticalOffset;
                index = (int)(y / LISTBOX_ITEM_HEIGHT + verticalOffset);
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

        private void cbx_select_box_Checked(object sender, RoutedEventArgs e)
        {
            FireEditing();
        }

        private void cbx_select_box_Unchecked(object sender, RoutedEventArgs e)
        {
            FireEditing();
        }

        /// <summary>
        /// Editing is raised in a later dispatcher pass, so the snapshot is taken after the current
        /// handler has finished. Nothing is queued when no handler is attached at the moment of the
        /// call.
        /// </summary>
        private void FireEditing()
        {
            if (this.Editing != null)
            {
                this.Dispatcher.BeginInvoke(() =>
                {
                    bool rearranged = this.pageCollection.IsItemRearranged();
                    ICollection<int> rearrangeIndices = this.pageCollection.GetItemIndices();
                    bool selected = this.pageCollection.IsItemSelected();
                    ICollection<int> selectIndices = this.pageCollection.GetSelectItemIndices();
                    // rearrangeIndices is the live map list, not a copy.
                    this.Editing(this, new RearrangeSelectEventArgs(rearranged, rearrangeIndices, selected, selectIndices));
                });
            }
        }

        /// <summary>
        /// Raised synchronously, with the same snapshot fields as Editing.
        /// </summary>
        private void FireDone()
        {
            if (this.Done != null)
            {
                bool rearranged = this.pageCollection.IsItemRearranged();
                ICollection<int> rearrangeIndices = this.pageCollection.GetItemIndices();
                bool selected = this.pageCollection.IsItemSelected();
                ICollection<int> selectIndices = this.pageCollection.GetSelectItemIndices();
                this.Done(this, new RearrangeSelectEventArgs(rearranged, rearrangeIndices, selected, selectIndices));
            }
        }

        private void FireCanceled()
        {
            if (this.Canceled != null)
            {
                this.Canceled(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// All three landscape values choose 310, and every other orientation, PortraitDown
        /// included, chooses 556.
        /// </summary>
        private int GetListBoxHeight()
        {
            int height;
            if (this.PageOrientation == PageOrientation.Landscape
                || this.PageOrientation == PageOrientation.LandscapeLeft
                || this.PageOrientation == PageOrientation.LandscapeRight)
            {
                height = LISTBOX_HEIGHT_L;
            }
            else
            {
                height = LISTBOX_HEIGHT_P;
            }
            return height;
        }

        /// <summary>
        /// Uses the same orientation test as GetListBoxHeight: 238 in landscape and 484 otherwise.
        /// </summary>
        private int GetRearrangeTabTopMax()
        {
            int rearrange_tab_top_max;
            if (this.PageOrientation == PageOrientation.Landscape
                || this.PageOrientation == PageOrientation.LandscapeLeft
                || this.PageOrientation == PageOrientation.LandscapeRight)
            {
                rearrange_tab_top_max = REARRANGE_TAB_TOP_MAX_L;
            }
            else
            {
                rearrange_tab_top_max = REARRANGE_TAB_TOP_MAX_P;
            }
            return rearrange_tab_top_max;
        }

        /// <summary>
        /// Rebuilds the rows, then sets contentHeight to their total height capped at the list
        /// height for the current orientation. For example, 5 rows in landscape give 360, which is
        /// capped to 310.
        /// </summary>
        private void DoSetCollection(ICollection<RearrangeSelectPageItemContext> collection)
        {
            this.pageCollection.Construct(collection);

            int listbox_height = GetListBoxHeight();
            this.contentHeight = LISTBOX_ITEM_HEIGHT * this.pageCollection.Count;
            if (this.contentHeight > listbox_height)
            {
                this.contentHeight = listbox_height;
            }
        }

        /// <summary>
        /// OnSavePageState and RearrangeSelectPage_Loaded check the result for null before using
        /// it.
        /// </summary>
        private ScrollViewer GetScrollViewer()
        {
            return this.lbx_rearrange.ScrollViewer;
        }
    }
}
