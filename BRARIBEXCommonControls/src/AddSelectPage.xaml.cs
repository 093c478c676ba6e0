/*
 * Hosts a search box over a checkbox list and lets callers page large item sets into that list in
 * two passes. When a new collection is assigned through the Items property, the first 8 items (9
 * when the app name header is collapsed) are shown at once, and the full set replaces them after a
 * 300 ms dispatcher timer. Typing, Enter, the edit button and checkbox toggles are turned into the
 * four public events, each carrying either the keyword or the selected indices. Edit text, caret,
 * selection and scroll offset are written out and read back through page state messages, and a
 * pending restore makes the next Items assignment load everything in one pass. Layout reacts to
 * orientation, app name visibility and application bar space by moving and resizing the edit box
 * and list.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using BRARIBEX.Common.Controls.Utils;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.IO.IsolatedStorage;
using System.Diagnostics;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections.Specialized;

namespace BRARIBEX.Common.Controls
{
    public partial class AddSelectPage : UserControl
    {
        #region Constant
        /// <summary>
        /// Delay in milliseconds between showing the first page of items and showing the full
        /// collection.
        /// </summary>
        private const int CONSTRUCT_COLLECTION_DELAY = 300;
        /// <summary>
        /// Items shown in the first pass while the app name header is visible; one more fits when
        /// it is collapsed.
        /// </summary>
        private const int ITEM_COUNT_PER_PAGE = 8;
        private const int ITEM_COUNT_PER_PAGE_NO_APPNAME = 9;
        #endregion

        #region class PageCollection
        /// <summary>
        /// Backing list for the list box; rebuilt wholesale and announced with a single Reset
        /// rather than per-item change events.
        /// </summary>
        private class PageCollection : ObservableCollection<AddSelectPageItemContext>
        {
            #region Definition
            #endregion

            #region Constructor
            public PageCollection() : base()
            {

            }
            #endregion

            #region Public Method
            /// <summary>
            /// Fills the collection with at most itemCountPerPage items from the front of the
            /// source and returns true only when the source holds more than that. With 8 items and
            /// a limit of 8 the loop ends normally and false comes back; with 9 items the ninth
            /// iteration returns true. A null or empty source leaves the list empty and returns
            /// false, and an exception is logged and also yields false.
            /// </summary>
            public bool ConstructStage1(ICollection<AddSelectPageItemContext> collection, int itemCountPerPage)
            {
                bool returnValue = false;
                try
                {
                    // Clear all items
                    IList<AddSelectPageItemContext> items = base.Items;
                    // Editing the wrapped Items list directly raises no per-item notifications, so
                    // the Reset raised after the loop is the only signal the list box receives.
                    items.Clear();

                    // Construct first portion
                    if (collection != null && collection.Count > 0)
                    {
                        int i = 0;
                        foreach (AddSelectPageItemContext context in collection)
                        {
                            // Construct partially
                            if (i < itemCountPerPage)
                            {
                                items.Add(context);
                                i++;
                            }
                            // Throw the other items (first time)
                            else if (i >= itemCountPerPage)
                            {
                                returnValue = true;
                                break;
                            }
                        }
                    }

                    // Notify redraw
                    OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                }
                catch (Exception e)
                {
                    DebugUtil.LogError("[AddSelectPage] ConstructStage1 exception raised: {0}, {1})", e.Message, e.StackTrace);
                }

                return returnValue;
            }
            /// <summary>
            /// Replaces the whole content with every item of the source, including the ones the
            /// first pass already showed; a null or empty source leaves it empty. A single Reset is
            /// raised afterwards, and exceptions are logged and swallowed.
            /// </summary>
            public void ConstructStage2(ICollection<AddSelectPageItemContext> collection)
            {
                try
                {
                    // Clear all items
                    IList<AddSelectPageItemContext> items = base.Items;
                    items.Clear();

                    // Construct the rest portion
                    if (collection != null && collection.Count > 0)
                    {
                        foreach (AddSelectPageItemContext context in collection)
                        {
                            items.Add(context);
                        }
                    }

                    // Notify redraw
                    OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                }
                catch (Exception e)
                {
                    DebugUtil.LogError("[AddSelectPage] ConstructStage2 exception raised: {0}, {1})", e.Message, e.StackTrace);
                }
            }
            /// <summary>
            /// Returns the zero-based positions of items whose Selected flag is set, counted within
            /// this collection. While only the first pass is loaded, positions beyond it cannot
            /// appear. An exception returns whatever positions were gathered before it.
            /// </summary>
            public ICollection<int> GetSelectItemIndices()
            {
                ICollection<int> indices = new List<int>();

                try
                {
                    IList<AddSelectPageItemContext> items = base.Items;
                    if (items != null)
                    {
                        int index = 0;
                        foreach (AddSelectPageItemContext context in items)
                        {
                            if (context.Selected)
                            {
                                indices.Add(index);
                            }

                            index++;
                        }
                    }
                }
                catch (Exception e)
                {
                    DebugUtil.LogError("[AddSelectPage] GetSelectItemIndices exception raised: {0}, {1})", e.Message, e.StackTrace);
                }

                return indices;
            }
            #endregion
        }
        #endregion

        #region class EditIcon
        /// <summary>
        /// Lazily created edit box button images, shared by every instance of the control through
        /// static fields and loaded from relative resource paths on first access.
        /// </summary>
        private class EditIcon
        {
            private static ImageSource search;
            private static ImageSource searchDisable;
            private static ImageSource clear;

            public static ImageSource Search
            {
                get
                {
                    if (search == null)
                    {
                        search = new BitmapImage(new Uri(@"Res/Generic/Images/Edit_search_indicator.png", UriKind.Relative));
                    }

                    return search;
                }
            }

            public static ImageSource SearchDisable
            {
                get
                {
                    if (searchDisable == null)
                    {
                        searchDisable = new BitmapImage(new Uri(@"Res/Generic/Images/Edit_search_indicator_disable.png", UriKind.Relative));
                    }

                    return searchDisable;
                }
            }

            public static ImageSource Clear
            {
                get
                {
                    if (clear == null)
                    {
                        clear = new BitmapImage(new Uri(@"Res/Generic/Images/Edit_clear.png", UriKind.Relative));
                    }

                    return clear;
                }
            }
        }
        #endregion

        #region Event
        /// <summary>
        /// Raised when the checked positions differ from the SelectedIndex property; the argument
        /// carries the new positions.
        /// </summary>
        public event EventHandler<AddSelectEventArgs> SelectionChanged;
        /// <summary>
        /// Raised synchronously whenever the edit box text actually changes, including when the
        /// clear button empties it.
        /// </summary>
        public event EventHandler<AddSelectEventArgs> KeyWordChanged;
        /// <summary>
        /// Raised on Enter key release in the edit box, with the cached text.
        /// </summary>
        public event EventHandler<AddSelectEventArgs> EnterKeyPressed;
        /// <summary>
        /// Raised after the search button is clicked in SERACH style, on a later dispatcher pass.
        /// </summary>
        public event EventHandler<AddSelectEventArgs> SearchTriggered;
        #endregion

        #region Property
        /// <summary>
        /// App name shown in the header; the default is an empty string, and every change is
        /// forwarded to SetAppName through the instance callback.
        /// </summary>
        public static readonly DependencyProperty AppNameProperty =
            DependencyProperty.Register("AppName", typeof(string), typeof(AddSelectPage),
                new PropertyMetadata("", new PropertyChangedCallback(OnAppNameChanged)));
        private static void OnAppNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AddSelectPage page = d as AddSelectPage;
            if (page != null)
            {
                page.OnAppNameChanged((e.OldValue as string), (e.NewValue as string));
            }
        }
        public string AppName
        {
            get
            {
                return (string)GetValue(AppNameProperty);
            }
            set
            {
                SetValue(AppNameProperty, value);
            }
        }
        private void OnAppNameChanged(string oldValue, string newValue)
        {
            SetAppName(newValue);
        }
        /// <summary>
        /// Header text is lower-cased; null or empty clears the header.
        /// </summary>
        private void SetAppName(string appName)
        {
            if (!string.IsNullOrEmpty(appName))
            {
                App_Header.Text = appName.ToLower(); //Don't shang the manually set of upper-case
            }
            else
            {
                App_Header.Text = "";
            }
        }

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(AddSelectPage),
                new PropertyMetadata("", new PropertyChangedCallback(OnTitleChanged)));
        private static void OnTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AddSelectPage page = d as AddSelectPage;
            if (page != null)
            {
                page.OnTitleChanged((e.OldValue as string), (e.NewValue as string));
            }
        }
        public string Title
        {
            get
            {
                return (string)GetValue(TitleProperty);
            }
            set
            {
                SetValue(TitleProperty, value);
            }
        }
        private void OnTitleChanged(string oldValue, string newValue)
        {
            SetTitle(newValue);
        }
        /// <summary>
        /// Title is shown upper-cased, and null or empty clears the placeholder.
        /// </summary>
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

        public static readonly DependencyProperty HintProperty =
            DependencyProperty.Register("Hint", typeof(string), typeof(AddSelectPage),
                new PropertyMetadata("", new PropertyChangedCallback(OnHintChanged)));
        private static void OnHintChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AddSelectPage page = d as AddSelectPage;
            if (page != null)
            {
                page.OnHintChanged((e.OldValue as string), (e.NewValue as string));
            }
        }
        public string Hint
        {
            get
            {
                return (string)GetValue(HintProperty);
            }
            set
            {
                SetValue(HintProperty, value);
            }
        }
        private void OnHintChanged(string oldValue, string newValue)
        {
            SetHint(newValue);
        }
        /// <summary>
        /// Passes the hint straight to the edit box, with no null handling here.
        /// </summary>
        private void SetHint(string hint)
        {
            edt_Edit_box.Hint = hint;
        }

        public static readonly DependencyProperty InfoProperty =
            DependencyProperty.Register("Info", typeof(string), typeof(AddSelectPage),
                new PropertyMetadata("", new PropertyChangedCallback(OnInfoChanged)));
        private static void OnInfoChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AddSelectPage page = d as AddSelectPage;
            if (page != null)
            {
                page.OnInfoChanged((e.OldValue as string), (e.NewValue as string));
            }
        }
        public string Info
        {
            get
            {
                return (string)GetValue(InfoProperty);
            }
            set
            {
                SetValue(InfoProperty, value);
            }
        }
        private void OnInfoChanged(string oldValue, string newValue)
        {
            SetInfoText(newValue);
        }
        private void SetInfoText(string info)
        {
            lbx_info.Text = info;
        }

        /// <summary>
        /// Source items for the list. Each new value starts a fresh two-pass build, or a one-pass
        /// build when a state restore is pending.
        /// </summary>
        public static readonly DependencyProperty ItemsProperty =
            DependencyProperty.Register("Items", typeof(ICollection<AddSelectPageItemContext>), typeof(AddSelectPage),
                new PropertyMetadata(null, new PropertyChangedCallback(OnItemsChanged)));
        private static void OnItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AddSelectPage page = d as AddSelectPage;
            if (page != null)
            {
                page.OnItemsChanged((e.OldValue as ICollection<AddSelectPageItemContext>), (e.NewValue as ICollection<AddSelectPageItemContext>));
            }
        }
        public ICollection<AddSelectPageItemContext> Items
        {
            get
            {
                return (ICollection<AddSelectPageItemContext>)GetValue(ItemsProperty);
            }
            set
            {
                SetValue(ItemsProperty, value);
            }
        }
        private void OnItemsChanged(ICollection<AddSelectPageItemContext> oldValue, ICollection<AddSelectPageItemContext> newValue)
        {
            SetCollection(newValue);
        }
        /// <summary>
        /// The restore branch consumes the isToRestore flag, loads everything at once and leaves
        /// the scroll position alone so AddSelectPage_Loaded can apply the saved offset. The normal
        /// branch stops any earlier timer, loads the first page and, when more items remain, keeps
        /// the collection for the timer tick. For example, 20 items with the header visible show 8
        /// now and all 20 about 300 ms later, while 5 items show at once and clear the pending
        /// reference.
        /// </summary>
        private void SetCollection(ICollection<AddSelectPageItemContext> collection)
        {
            try
            {
                if (isToRestore)
                {
                    isToRestore = false;
                    pageCollection.ConstructStage2(collection);
                }
                else
                {
                    constructCollectionTimer.Stop();
                    // The page size depends on current header visibility, so it must be read after
                    // any IsAppNameVisible change has taken effect.
                    bool pending = pageCollection.ConstructStage1(collection, (App_Header.Visibility == Visibility.Visible ? ITEM_COUNT_PER_PAGE : ITEM_COUNT_PER_PAGE_NO_APPNAME));
                    if (pending)
                    {
                        pendingCollection = collection;
                        constructCollectionTimer.Start();
                    }
                    else
                    {
                        pendingCollection = null;
                    }

                    // Scroll to the first page
                    if (lbx_add_select.ScrollViewer != null && lbx_add_select.ScrollViewer.VerticalOffset != 0)
                    {
                        lbx_add_select.ScrollViewer.ScrollToVerticalOffset(0);
                    }
                }
            }
            catch (Exception e)
            {
                DebugUtil.LogError("[AddSelectPage] SetCollection exception raised: {0}, {1})", e.Message, e.StackTrace);
            }
        }

        /// <summary>
        /// Positions the caller regards as currently selected; the control only reads this value,
        /// when it decides whether to raise SelectionChanged, and never writes it.
        /// </summary>
        public static readonly DependencyProperty SelectedIndexProperty =
            DependencyProperty.Register("SelectedIndex", typeof(ICollection<int>), typeof(AddSelectPage),
                new PropertyMetadata(null));
        public ICollection<int> SelectedIndex
        {
            get
            {
                return (ICollection<int>)GetValue(SelectedIndexProperty);
            }
            set
            {
                SetValue(SelectedIndexProperty, value);
            }
        }

        /// <summary>
        /// Orientation drives the visual state and the orientation effect; the default is
        /// PortraitUp.
        /// </summary>
        public static readonly DependencyProperty PageOrientationProperty =
            DependencyProperty.Register("PageOrientation", typeof(PageOrientation), typeof(AddSelectPage),
                new PropertyMetadata(PageOrientation.PortraitUp, new PropertyChangedCallback(OnPageOrientationChanged)));
        private static void OnPageOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AddSelectPage page = d as AddSelectPage;
            if (page != null)
            {
                page.OnPageOrientationChanged((PageOrientation)e.OldValue, (PageOrientation)e.NewValue);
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
        private void OnPageOrientationChanged(PageOrientation oldValue, PageOrientation newValue)
        {
            ChangeOrientation(newValue);
        }

        /// <summary>
        /// Chooses whether the edit box button acts as a search trigger (SERACH) or a clear button
        /// (CLEAR); the default is NORMAL.
        /// </summary>
        public static readonly DependencyProperty EditStyleProperty =
            DependencyProperty.Register("EditStyle", typeof(AddSelectPageEditStyle), typeof(AddSelectPage),
                new PropertyMetadata(AddSelectPageEditStyle.NORMAL, new PropertyChangedCallback(OnEditStyleChanged)));
        private static void OnEditStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AddSelectPage page = d as AddSelectPage;
            if (page != null)
            {
                page.OnEditStyleChanged((AddSelectPageEditStyle)e.OldValue, (AddSelectPageEditStyle)e.NewValue);
            }
        }
        public AddSelectPageEditStyle EditStyle
        {
            get
            {
                return (AddSelectPageEditStyle)GetValue(EditStyleProperty);
            }
            set
            {
                SetValue(EditStyleProperty, value);
            }
        }
        private void OnEditStyleChanged(AddSelectPageEditStyle oldValue, AddSelectPageEditStyle newValue)
        {
            SetEditStyle(newValue);
        }
        /// <summary>
        /// Only SERACH sets an icon here; the CLEAR icon is set by the text change handler
        /// depending on whether text is present.
        /// </summary>
        private void SetEditStyle(AddSelectPageEditStyle editStyle)
        {
            switch (editStyle)
            {
                case AddSelectPageEditStyle.SERACH:
                    edt_Edit_box.ButtonIconSource = AddSelectPage.EditIcon.Search;
                    break;

                case AddSelectPageEditStyle.CLEAR:
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Controls the app name header; the default is visible, and the value also picks the
        /// first-pass page size and the landscape visual state.
        /// </summary>
        public static readonly DependencyProperty IsAppNameVisibleProperty =
            DependencyProperty.Register("IsAppNameVisible", typeof(bool), typeof(AddSelectPage),
                new PropertyMetadata(true, new PropertyChangedCallback(OnIsAppNameVisibleChanged)));
        private static void OnIsAppNameVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AddSelectPage page = d as AddSelectPage;
            if (page != null)
            {
                page.OnIsAppNameVisibleChanged((bool)e.OldValue, (bool)e.NewValue);
            }
        }
        public bool IsAppNameVisible
        {
            get
            {
                return (bool)GetValue(IsAppNameVisibleProperty);
            }
            set
            {
                SetValue(IsAppNameVisibleProperty, value);
            }
        }
        private void OnIsAppNameVisibleChanged(bool oldValue, bool newValue)
        {
            ShowAppName(newValue);
        }
        /// <summary>
        /// Acts only when the current visibility differs, so repeated calls do not shift the layout
        /// twice. Showing moves the edit box and list down by appNameShowHideShift and shrinks both
        /// list heights by the same amount; hiding does the reverse. For example, a shift of 50
        /// hides the header by moving the edit box up 50 and making the list 50 taller.
        /// </summary>
        private void ShowAppName(bool toShow)
        {
            if (toShow)
            {
                if (App_Header.Visibility == Visibility.Collapsed)
                {
                    App_Header.Visibility = Visibility.Visible;
                    Canvas.SetTop(edt_Edit_box, Canvas.GetTop(edt_Edit_box) + appNameShowHideShift);
                    Canvas.SetTop(List_BOX_add_select, Canvas.GetTop(List_BOX_add_select) + appNameShowHideShift);
                    List_BOX_add_select.Height -= appNameShowHideShift;
                    lbx_add_select.Height -= appNameShowHideShift;
                }
            }
            else
            {
                if (App_Header.Visibility == Visibility.Visible)
                {
                    App_Header.Visibility = Visibility.Collapsed;
                    Canvas.SetTop(edt_Edit_box, Canvas.GetTop(edt_Edit_box) - appNameShowHideShift);
                    Canvas.SetTop(List_BOX_add_select, Canvas.GetTop(List_BOX_add_select) - appNameShowHideShift);
                    List_BOX_add_select.Height += appNameShowHideShift;
                    lbx_add_select.Height += appNameShowHideShift;
                }
            }
        }

        /// <summary>
        /// When true, both list containers are made 72 units shorter; the callback runs only on a
        /// real change, so each shrink is paired with a later growth.
        /// </summary>
        public static readonly DependencyProperty ReserveSpaceForApplicationBarProperty =
            DependencyProperty.Register("ReserveSpaceForApplicationBar", typeof(bool), typeof(AddSelectPage),
                new PropertyMetadata(false, new PropertyChangedCallback(OnReserveSpaceForApplicationBarChanged)));
        private static void OnReserveSpaceForApplicationBarChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AddSelectPage page = d as AddSelectPage;
            if (page != null)
            {
                page.OnReserveSpaceForApplicationBarChanged((bool)e.OldValue, (bool)e.NewValue);
            }
        }
        public bool ReserveSpaceForApplicationBar
        {
            get
            {
                return (bool)GetValue(ReserveSpaceForApplicationBarProperty);
            }
            set
            {
                SetValue(ReserveSpaceForApplicationBarProperty, value);
            }
        }
        private void OnReserveSpaceForApplicationBarChanged(bool oldValue, bool newValue)
        {
            SetReserveSpaceForApplicationBar(newValue);
        }
        private void SetReserveSpaceForApplicationBar(bool reserveSpaceForApplicationBar)
        {
            if (reserveSpaceForApplicationBar)
            {
                List_BOX_add_select.Height -= 72;
                lbx_add_select.Height -= 72;
            }
            else
            {
                List_BOX_add_select.Height += 72;
                lbx_add_select.Height += 72;
            }
        }
        #endregion

        #region Private
        /// <summary>
        /// Items source of lbx_add_select for the control's whole lifetime; it is refilled, never
        /// replaced.
        /// </summary>
        private PageCollection pageCollection;
        /// <summary>
        /// Last text seen in the edit box; used to detect real changes and as the keyword in every
        /// event. Never null.
        /// </summary>
        private string textOfEditBox;
        /// <summary>
        /// Tracks edit box focus so a tap on the list only moves focus away when the box holds it.
        /// </summary>
        private bool isEditBoxBeingFocused;
        /// <summary>
        /// Full collection waiting for the timer tick after the first pass; null when nothing is
        /// pending.
        /// </summary>
        private ICollection<AddSelectPageItemContext> pendingCollection;
        private DispatcherTimer constructCollectionTimer;
        /// <summary>
        /// Vertical distance used to move controls when the app name header is shown or hidden,
        /// measured once from the initial layout.
        /// </summary>
        private double appNameShowHideShift;
        /// <summary>
        /// Set by a state restore so the next Items assignment builds in one pass without resetting
        /// the scroll position.
        /// </summary>
        private bool isToRestore;
        /// <summary>
        /// Scroll offset read from saved state, applied once on load and then reset to zero.
        /// </summary>
        private double toRestoreScrollOffset;
        /// <summary>
        /// Stays false until just after the first load, so orientation changes applied while
        /// loading are passed to the effect with animation off.
        /// </summary>
        private bool isOrientationChangeAnimationEnabled;
        #endregion

        public AddSelectPage()
        {
            InitializeComponent();

            // To avoid seperator lost contact with the other items
            this.lbx_add_select.DataContext = null;

            pageCollection = new PageCollection();
            // Taken from the XAML positions: the gap between the edit box top and the header top,
            // minus 10. A header at 100 and an edit box at 160 give a shift of 50.
            appNameShowHideShift = (Canvas.GetTop(edt_Edit_box) - Canvas.GetTop(App_Header) - 10);
            pendingCollection = null;
            constructCollectionTimer = new DispatcherTimer();
            constructCollectionTimer.Interval = new TimeSpan(days: 0, hours: 0, minutes: 0, seconds: 0, milliseconds: CONSTRUCT_COLLECTION_DELAY);
            constructCollectionTimer.Tick += new EventHandler(OnConstructCollectionTimerTick);

            textOfEditBox = "";
            // Starts with no list box selection, since item choice is tracked through each item's
            // Selected flag.
            this.lbx_add_select.SelectedIndex = -1;
            this.lbx_add_select.ItemsSource = this.pageCollection;
            this.lbx_add_select.MouseLeftButtonDown += new MouseButtonEventHandler(lbx_add_select_MouseLeftButtonDown);
            this.edt_Edit_box.Text = "";
            this.edt_Edit_box.TextChanged += new TextChangedEventHandler(edt_Edit_box_TextChanged);
            this.edt_Edit_box.KeyUp += new KeyEventHandler(edt_Edit_box_KeyUp);
            this.edt_Edit_box.GotFocus += new RoutedEventHandler(edt_Edit_box_GotFocus);
            this.edt_Edit_box.LostFocus += new RoutedEventHandler(edt_Edit_box_LostFocus);
            this.edt_Edit_box.Click += new RoutedEventHandler(edt_Edit_box_Click);

            this.Loaded += new RoutedEventHandler(AddSelectPage_Loaded);

            /* 20_a_519_0030
             * Block the user to scroll the background of the drop-down-list
             * TP clicked accidentally causes the backgroud to scroll what hiding the scroll area edges
             */
            this.MouseLeftButtonDown += new MouseButtonEventHandler((s, e) => { e.Handled = true; });
            // These handlers mark pointer and manipulation events as handled so they do not travel
            // further up the visual tree from this control.
            this.MouseLeftButtonUp += new MouseButtonEventHandler((s, e) => { e.Handled = true; });
            this.ManipulationStarted += new EventHandler<System.Windows.Input.ManipulationStartedEventArgs>((s, e) => { e.Handled = true; });
            this.ManipulationDelta += new EventHandler<System.Windows.Input.ManipulationDeltaEventArgs>((s, e) => { e.Handled = true; });
            this.ManipulationCompleted += new EventHandler<System.Windows.Input.ManipulationCompletedEventArgs>((s, e) => { e.Handled = true; });

            // Page state
            PageStateMessenger<AddSelectPageSavePageStateMessage, AddSelectPageRestorePageStateMessage>
                .Register(this, msg => OnSavePageState(msg));
            // Registers the save and restore handlers; OnSavePageState and OnRestorePageState must
            // write and read the values in the same order.
            PageStateMessenger<AddSelectPageSavePageStateMessage, AddSelectPageRestorePageStateMessage>
                .Register(this, msg => OnRestorePageState(msg));

        }

        /// <summary>
        /// Writes the edit text, selection start, selection length and vertical scroll offset, in
        /// that order; the offset is 0 when no scroll viewer exists yet.
        /// </summary>
        private void OnSavePageState(AddSelectPageSavePageStateMessage msg)
        {
            msg.Serializer.Serialize(this.textOfEditBox);
            msg.Serializer.Serialize(edt_Edit_box.SelectionStart);
            msg.Serializer.Serialize(edt_Edit_box.SelectionLength);

            double verticalOffset = 0;
            ScrollViewer scrollViewer = GetScrollViewer();
            if (scrollViewer != null)
            {
                verticalOffset = scrollViewer.VerticalOffset;
            }

            msg.Serializer.Serialize(verticalOffset);
        }

        /// <summary>
        /// Reads the values back in the order OnSavePageState wrote them; a null text becomes
        /// empty. The cached text is stored before the box is updated, and TextChanged is detached
        /// while Text is set so no KeyWordChanged is raised and the CLEAR icon logic does not run.
        /// The scroll offset is kept for AddSelectPage_Loaded instead of being applied here.
        /// </summary>
        private void OnRestorePageState(AddSelectPageRestorePageStateMessage msg)
        {
            this.isToRestore = true;
            this.textOfEditBox = msg.Deserializer.DeserializeString();
            if (textOfEditBox == null)
            {
                textOfEditBox = "";
            }
            // Detaching with a new delegate works because delegates to the same method on the same
            // instance compare equal.
            this.edt_Edit_box.TextChanged -= new TextChangedEventHandler(edt_Edit_box_TextChanged);
            this.edt_Edit_box.Text = textOfEditBox;
            this.edt_Edit_box.TextChanged += new TextChangedEventHandler(edt_Edit_box_TextChanged);
            this.edt_Edit_box.SelectionStart = msg.Deserializer.DeserializeInt();
            this.edt_Edit_box.SelectionLength = msg.Deserializer.DeserializeInt();

            this.toRestoreScrollOffset = msg.Deserializer.DeserializeDouble();
        }

        /// <summary>
        /// Applies any restored scroll offset once, then turns on orientation animation through the
        /// dispatcher so it changes only after the work queued during load has run.
        /// </summary>
        private void AddSelectPage_Loaded(object sender, RoutedEventArgs e)
        {
            if (toRestoreScrollOffset > 0)
            {
                ScrollViewer scrollViewer = GetScrollViewer();
                if (scrollViewer != null)
                {
                    scrollViewer.ScrollToVerticalOffset(toRestoreScrollOffset);
                }
                toRestoreScrollOffset = 0;
            }

            // Prevent play orientation animation after loaded,
            // in case of the page is restoring from fast app switching 
            this.Dispatcher.BeginInvoke(() =>
            {
                isOrientationChangeAnimationEnabled = true;
            });
        }

        #region Public
        /// <summary>
        /// True gives focus to the edit box; false moves it to the focus_dummy element, so the edit
        /// box loses it.
        /// </summary>
        public void FocusEditBox(bool focus)
        {
            if (focus)
            {
                edt_Edit_box.SetFocus();
            }
            else
            {
                focus_dummy.Focus();
            }
        }

        /// <summary>
        /// Shows or collapses the info text set through the Info property.
        /// </summary>
        public void ShowInfo(bool show)
        {
            lbx_info.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// The progress bar animates only while it is visible.
        /// </summary>
        public void ShowProgressBar(bool show)
        {
            this.progressBar.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            this.progressBar.IsIndeterminate = show;
        }

        /* 20_a_521_0023
         * To disable the search button
         */
        private void EnableEditButton(bool enable)
        {
            // In SERACH style the icon switches between the enabled and disabled images; the
            // button's enabled flag is set for every style.
            switch (EditStyle)
            {
                case AddSelectPageEditStyle.SERACH:
                    edt_Edit_box.ButtonIconSource = enable ? AddSelectPage.EditIcon.Search : AddSelectPage.EditIcon.SearchDisable;
                    break;

                case AddSelectPageEditStyle.CLEAR:
                    break;

                default:
                    break;
            }
            edt_Edit_box.IsButtonEnabled = enable;
        }
        #endregion

        #region Orientation
        /// <summary>
        /// Each storyboard completion handler makes the list visible again after ChangeOrientation
        /// hid it.
        /// </summary>
        private void PortraitUpSBCompleted(object sender, EventArgs e)
        {
            List_BOX_add_select.Visibility = System.Windows.Visibility.Visible;
        }

        private void LandscapeRightSBCompleted(object sender, EventArgs e)
        {
            List_BOX_add_select.Visibility = System.Windows.Visibility.Visible;
        }

        private void LandscapeLeftSBCompleted(object sender, EventArgs e)
        {
            List_BOX_add_select.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Starts the orientation effect on the root panels, hides the list until a storyboard
        /// completes, passes the orientation to the edit box and moves to a visual state named
        /// after the orientation. Portrait values always use the plain name; landscape with the app
        /// name hidden appends a suffix, for example LandscapeLeft_HideAppName. Exceptions are
        /// logged and swallowed.
        /// </summary>
        private void ChangeOrientation(PageOrientation orientation)
        {
            try
            {
                OrientationChangeEffect.GetInstance().StartEffect(this.LayoutRoot, this.LayoutSubRoot, orientation.ToString(), isOrientationChangeAnimationEnabled);
                List_BOX_add_select.Visibility = System.Windows.Visibility.Collapsed;
                this.edt_Edit_box.PageOrientation = orientation;

                if ((orientation == PageOrientation.Portrait) ||
                    (orientation == PageOrientation.PortraitUp) ||
                    (orientation == PageOrientation.PortraitDown))
                {
                    VisualStateManager.GoToState(this, orientation.ToString(), true);
                }
                else
                {
                    if (IsAppNameVisible)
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
                DebugUtil.LogError("[AddSelectPage] ChangeOrientation exception raised: {0}, {1})", e.Message, e.StackTrace);
            }
        }
        #endregion

        /// <summary>
        /// A real change updates the cache, stops the timer so a queued second pass does not run,
        /// and raises KeyWordChanged synchronously. The CLEAR icon is updated on every call: no
        /// icon for empty text, the clear image otherwise.
        /// </summary>
        private void edt_Edit_box_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!this.textOfEditBox.Equals(this.edt_Edit_box.Text))
            {
                this.textOfEditBox = this.edt_Edit_box.Text;
                constructCollectionTimer.Stop(); // Cancel the pending timer
                FireKeyWordChanged(this.textOfEditBox);
            }

            switch (EditStyle)
            {
                case AddSelectPageEditStyle.SERACH:
                    break;

                case AddSelectPageEditStyle.CLEAR:
                    edt_Edit_box.ButtonIconSource = string.IsNullOrEmpty(this.textOfEditBox) ? null : AddSelectPage.EditIcon.Clear;
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// The event is raised with the cached text, which matches the box because TextChanged
        /// updates the cache first.
        /// </summary>
        private void edt_Edit_box_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter && this.EnterKeyPressed != null)
            {
                FireEnterKeyPressed(this.textOfEditBox);
            }
        }

        private void edt_Edit_box_GotFocus(object sender, RoutedEventArgs e)
        {
            isEditBoxBeingFocused = true;
        }

        private void edt_Edit_box_LostFocus(object sender, RoutedEventArgs e)
        {
            isEditBoxBeingFocused = false;
        }

        /// <summary>
        /// SERACH defers SearchTriggered to a later dispatcher pass and logs any exception from its
        /// handlers. CLEAR empties the box, which runs the text change handler and so raises
        /// KeyWordChanged with an empty keyword and removes the clear icon.
        /// </summary>
        private void edt_Edit_box_Click(object sender, RoutedEventArgs e)
        {
            switch (EditStyle)
            {
                case AddSelectPageEditStyle.SERACH:
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            FireSearchTriggered(this.textOfEditBox);
                        }
                        catch (Exception ex)
                        {
                            DebugUtil.LogError("[AddSelectPage] edt_Edit_box_Click exception raised: {0}, {1})", ex.Message, ex.StackTrace);
                        }
                    }));
                    break;

                case AddSelectPageEditStyle.CLEAR:
                    this.edt_Edit_box.Text = "";
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// A tap on the list moves focus away from the edit box only while it has focus.
        /// </summary>
        private void lbx_add_select_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (isEditBoxBeingFocused)
            {
                FocusEditBox(false);
            }
        }

        /// <summary>
        /// Checking and unchecking both lead to the same selection comparison.
        /// </summary>
        private void CompCtrlCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            FireSelectionChanged();
        }

        private void CompCtrlCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            FireSelectionChanged();
        }

        /// <summary>
        /// Stops the timer so it fires once per build, then shows the full pending collection and
        /// clears the reference. If SetCollection has cleared it meanwhile, nothing happens.
        /// </summary>
        private void OnConstructCollectionTimerTick(object sender, EventArgs e)
        {
            try
            {
                constructCollectionTimer.Stop();

                // Display the rest of the items
                if (pendingCollection != null)
                {
                    pageCollection.ConstructStage2(pendingCollection);
                    pendingCollection = null;
                }
            }
            catch (Exception ex)
            {
                DebugUtil.LogError("[AddSelectPage] timer_Tick exception raised: {0}, {1})", ex.Message, ex.StackTrace);
            }
        }

        #region Fire Event
        /// <summary>
        /// Does nothing without subscribers. Otherwise, on a later dispatcher pass it collects the
        /// checked positions and raises the event only when PageViewModelBase.IsEqualCollection
        /// reports them different from SelectedIndex.
        /// </summary>
        private void FireSelectionChanged()
        {
            if (this.SelectionChanged != null)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    ICollection<int> currentIndices = pageCollection.GetSelectItemIndices();
                    if (!PageViewModelBase.IsEqualCollection(this.SelectedIndex, currentIndices))
                    {
                        this.SelectionChanged(this, new AddSelectEventArgs(currentIndices));
                    }
                }));
            }
        }
        /// <summary>
        /// The keyword, search and Enter events are raised synchronously on the calling thread and
        /// only when a handler is attached.
        /// </summary>
        private void FireKeyWordChanged(string keyWord)
        {
            if (this.KeyWordChanged != null)
            {
                this.KeyWordChanged(this, new AddSelectEventArgs(keyWord));
            }
        }
        private void FireEnterKeyPressed(string keyWord)
        {
            if (this.EnterKeyPressed != null)
            {
                this.EnterKeyPressed(this, new AddSelectEventArgs(keyWord));
            }
        }
        private void FireSearchTriggered(string keyWord)
        {
            if (this.SearchTriggered != null)
            {
                this.SearchTriggered(this, new AddSelectEventArgs(keyWord));
            }
        }
        #endregion

        #region Helper functions
        /// <summary>
        /// Returns the list box's scroll viewer, which can be null; every caller checks for null.
        /// </summary>
        private ScrollViewer GetScrollViewer()
        {
            return this.lbx_add_select.ScrollViewer;
        }
        #endregion
    }
}
