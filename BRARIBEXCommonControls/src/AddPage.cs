/*
 * Shows a searchable "add" list: an edit box on top whose text changes are reported as keyword
 * events, and a list of rows below it that the host supplies through the Items property and whose
 * taps are reported by row index. A new Items value is loaded in two stages: the first page of
 * rows goes into the bound PageCollection at once, and a DispatcherTimer loads the full list about
 * 300 ms later unless the keyword changes first. Header, hint, info text, edit-button style,
 * orientation and application-bar space are dependency properties whose change callbacks forward
 * to private setters that move and resize the canvas children. Saving and restoring page state
 * goes through PageStateMessenger: AddPageViewModel sends the messages and the control writes or
 * reads the edit text, the selection and the scroll offset in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using BRARIBEX.Common.Controls.Utils;

namespace BRARIBEX.Common.Controls
{
    public partial class AddPage : UserControl
    {
        #region Private Variables

        /// <summary>
        /// Wait between showing the first page of rows and loading the full list. The timer runs on
        /// the UI thread, so stage 2 happens on a later tick rather than inside the SetCollection
        /// call.
        /// </summary>
        private const int CONSTRUCT_COLLECTION_DELAY = 300; // in milliseconds
        /// <summary>
        /// Rows loaded at once in stage 1 while App_Header is visible. SetCollection picks between
        /// this and the next constant from the header's current Visibility.
        /// </summary>
        private const int ITEM_COUNT_PER_PAGE = 8;
        /// <summary>
        /// Rows loaded at once in stage 1 when App_Header is collapsed, one more because hiding the
        /// header lengthens the list by appNameShowHideShift.
        /// </summary>
        private const int ITEM_COUNT_PER_PAGE_NO_APPNAME = 9;

        /// <summary>
        /// Backing delegates for the public events. Each Fire* method checks its delegate for null
        /// before raising it, so raising an event nobody listens to does nothing.
        /// </summary>
        private event EventHandler<AddEventArgs> itemSelected;
        private event EventHandler<AddEventArgs> keyWordChanged;
        private event EventHandler<AddEventArgs> enterKeyPressed;
        private event EventHandler<AddEventArgs> searchTriggered;

        /// <summary>
        /// The list's ItemsSource for the whole life of the control; ConstructStage1 and
        /// ConstructStage2 refill it in place, so the binding is set once and never swapped.
        /// </summary>
        private PageCollection pageCollection;
        /// <summary>
        /// Collection waiting for stage 2, or null when nothing is queued. It is set only when
        /// stage 1 reports that rows were left out, and cleared when the timer tick loads it.
        /// </summary>
        private ICollection<AddPageItemContext> pendingCollection;
        /// <summary>
        /// One-shot timer: its tick handler stops it before doing anything, so each Start gives at
        /// most one stage-2 load.
        /// </summary>
        private DispatcherTimer constructCollectionTimer;

        /// <summary>
        /// Last text seen in the edit box, kept so TextChanged can ignore events that do not change
        /// the text. It starts as "" and restoring state never leaves it null, so the Equals call
        /// in edt_Edit_box_TextChanged cannot be made on a null.
        /// </summary>
        private string textOfEditBox;
        /// <summary>
        /// Tracked through GotFocus and LostFocus so that a press on the list can move focus off
        /// the edit box only when the box holds it.
        /// </summary>
        private bool isEditBoxBeingFocused;
        /// <summary>
        /// Vertical distance the edit box and list move when App_Header is shown or hidden. It is
        /// measured once from the XAML layout in the constructor, so ShowAppName's moves stay
        /// symmetric.
        /// </summary>
        private double appNameShowHideShift;

        /// <summary>
        /// Set by OnRestorePageState so that the next Items value is loaded in one step (stage 2
        /// only), with no timer and no scroll to the top.
        /// </summary>
        private bool isToRestore;
        /// <summary>
        /// Scroll offset read back from saved state and applied once in AddPage_Loaded. Zero means
        /// there is nothing to restore.
        /// </summary>
        private double toRestoreScrollOffset;

        /// <summary>
        /// Stays false until just after Loaded. Orientation changes before that are passed to
        /// OrientationChangeEffect with animation turned off.
        /// </summary>
        private bool isOrientationChangeAnimationEnabled;

        #endregion

        #region Public Events

        /// <summary>
        /// Raised with the row index when a list row is tapped. The index refers to the position in
        /// the current PageCollection, which after stage 2 matches the position in the Items
        /// collection.
        /// </summary>
        public event EventHandler<AddEventArgs> ItemSelected
        {
            add { itemSelected += value; }
            remove { itemSelected -= value; }
        }

        public event EventHandler<AddEventArgs> KeyWordChanged
        {
            add { keyWordChanged += value; }
            remove { keyWordChanged -= value; }
        }

        public event EventHandler<AddEventArgs> EnterKeyPressed
        {
            add { enterKeyPressed += value; }
            remove { enterKeyPressed -= value; }
        }

        public event EventHandler<AddEventArgs> SearchTriggered
        {
            add { searchTriggered += value; }
            remove { searchTriggered -= value; }
        }

        #region Public Dependency Properties

        #region AppName
        /// <summary>
        /// Every dependency property below follows the same pattern: a static callback casts the
        /// DependencyObject to AddPage and forwards the old and new values to an instance method,
        /// which calls a Set* or Show* helper. The callback runs only when the value actually
        /// changes, so the default value ("" here) never reaches SetAppName.
        /// </summary>
        public static readonly DependencyProperty AppNameProperty = DependencyProperty.Register("AppName", typeof(string), typeof(AddPage), new PropertyMetadata("", new PropertyChangedCallback(OnAppNameChanged)));

        /// <summary>
        /// The "as" cast returns null for any other DependencyObject, and the null check then drops
        /// the call.
        /// </summary>
        private static void OnAppNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AddPage this_p = d as AddPage;
            if (this_p != null)
            {
                this_p.OnAppNameChanged(e.OldValue as string, e.NewValue as string);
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
        #endregion AppName

        #region Title
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(AddPage), new PropertyMetadata("", new PropertyChangedCallback(OnTitleChanged)));

        private static void OnTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AddPage this_p = d as AddPage;
            if (this_p != null)
            {
                this_p.OnTitleChanged(e.OldValue as string, e.NewValue as string);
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
        #endregion Title

        #region Hint
        public static readonly DependencyProperty HintProperty = DependencyProperty.Register("Hint", typeof(string), typeof(AddPage), new PropertyMetadata("", new PropertyChangedCallback(OnHintChanged)));

        private static void OnHintChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AddPage this_p = d as AddPage;
            if (this_p != null)
            {
                this_p.OnHintChanged(e.OldValue as string, e.NewValue as string);
            }
        }

        public string Hint
        {
            get { return GetValue(HintProperty) as string; }
            set { SetValue(HintProperty, value); }
        }

        private void OnHintChanged(string oldValue, string newValue)
        {
            SetHint(newValue);
        }
        #endregion Hint

        #region Info
        public static readonly DependencyProperty InfoProperty = DependencyProperty.Register("Info", typeof(string), typeof(AddPage), new PropertyMetadata("", new PropertyChangedCallback(OnInfoChanged)));

        private static void OnInfoChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AddPage this_p = d as AddPage;
            if (this_p != null)
            {
                this_p.OnInfoChanged(e.OldValue as string, e.NewValue as string);
            }
        }

        public string Info
        {
            get { return GetValue(InfoProperty) as string; }
            set { SetValue(InfoProperty, value); }
        }

        private void OnInfoChanged(string oldValue, string newValue)
        {
            SetInfoText(newValue);
        }
        #endregion Info

        #region Items
        /// <summary>
        /// Assigning a new collection reloads the list. Because the callback runs only when the
        /// reference changes, assigning the same collection object again after changing its
        /// contents does not reload it.
        /// </summary>
        public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register("Items", typeof(ICollection<AddPageItemContext>), typeof(AddPage), new PropertyMetadata(null, new PropertyChangedCallback(OnItemsChanged)));

        private static void OnItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AddPage this_p = d as AddPage;
            if (this_p != null)
            {
                this_p.OnItemsChanged(e.OldValue as ICollection<AddPageItemContext>, e.NewValue as ICollection<AddPageItemContext>);
            }
        }

        public ICollection<AddPageItemContext> Items
        {
            get { return GetValue(ItemsProperty) as ICollection<AddPageItemContext>; }
            set { SetValue(ItemsProperty, value); }
        }

        /// <summary>
        /// Null is passed on as is; ConstructStage1 and ConstructStage2 treat null like an empty
        /// collection and just clear the list.
        /// </summary>
        private void OnItemsChanged(ICollection<AddPageItemContext> oldValue, ICollection<AddPageItemContext> newValue)
        {
            SetCollection(newValue);
        }
        #endregion Items

        #region PageOrientation
        /// <summary>
        /// Defaults to PortraitUp, so the first assignment of PortraitUp does not call
        /// ChangeOrientation.
        /// </summary>
        public static readonly DependencyProperty PageOrientationProperty = DependencyProperty.Register("PageOrientation", typeof(PageOrientation), typeof(AddPage), new PropertyMetadata(PageOrientation.PortraitUp, new PropertyChangedCallback(OnPageOrientationChanged)));

        private static void OnPageOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AddPage this_p = d as AddPage;
            if (this_p != null)
            {
                this_p.OnPageOrientationChanged((PageOrientation)e.OldValue, (PageOrientation)e.NewValue);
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
        #endregion PageOrientation

        #region EditStyle
        public static readonly DependencyProperty EditStyleProperty = DependencyProperty.Register("EditStyle", typeof(AddPageEditStyle), typeof(AddPage), new PropertyMetadata(AddPageEditStyle.NORMAL, new PropertyChangedCallback(OnEditStyleChanged)));

        private static void OnEditStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AddPage this_p = d as AddPage;
            if (this_p != null)
            {
                this_p.OnEditStyleChanged((AddPageEditStyle)e.OldValue, (AddPageEditStyle)e.NewValue);
            }
        }

        public AddPageEditStyle EditStyle
        {
            get { return (AddPageEditStyle)GetValue(EditStyleProperty); }
            set { SetValue(EditStyleProperty, value); }
        }

        private void OnEditStyleChanged(AddPageEditStyle oldValue, AddPageEditStyle newValue)
        {
            SetEditStyle(newValue);
        }
        #endregion EditStyle

        #region IsAppNameVisible
        /// <summary>
        /// Defaults to true, and ShowAppName checks App_Header's actual Visibility, so a repeated
        /// value does not shift the layout twice.
        /// </summary>
        public static readonly DependencyProperty IsAppNameVisibleProperty = DependencyProperty.Register("IsAppNameVisible", typeof(bool), typeof(AddPage), new PropertyMetadata(true, new PropertyChangedCallback(OnIsAppNameVisibleChanged)));

        private static void OnIsAppNameVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AddPage this_p = d as AddPage;
            if (this_p != null)
            {
                this_p.OnIsAppNameVisibleChanged((bool)e.OldValue, (bool)e.NewValue);
            }
        }

        public bool IsAppNameVisible
        {
            get { return (bool)GetValue(IsAppNameVisibleProperty); }
            set { SetValue(IsAppNameVisibleProperty, value); }
        }

        private void OnIsAppNameVisibleChanged(bool oldValue, bool newValue)
        {
            ShowAppName(newValue);
        }
        #endregion IsAppNameVisible

        #region ReserveSpaceForApplicationBar
        /// <summary>
        /// Defaults to false. Since the callback runs only on real changes, true and false
        /// alternate, and each change adds or removes the 72 px exactly once.
        /// </summary>
        public static readonly DependencyProperty ReserveSpaceForApplicationBarProperty = DependencyProperty.Register("ReserveSpaceForApplicationBar", typeof(bool), typeof(AddPage), new PropertyMetadata(false, new PropertyChangedCallback(OnReserveSpaceForApplicationBarChanged)));

        private static void OnReserveSpaceForApplicationBarChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AddPage this_p = d as AddPage;
            if (this_p != null)
            {
                this_p.OnReserveSpaceForApplicationBarChanged((bool)e.OldValue, (bool)e.NewValue);
            }
        }

        public bool ReserveSpaceForApplicationBar
        {
            get { return (bool)GetValue(ReserveSpaceForApplicationBarProperty); }
            set { SetValue(ReserveSpaceForApplicationBarProperty, value); }
        }

        private void OnReserveSpaceForApplicationBarChanged(bool oldValue, bool newValue)
        {
            SetReserveSpaceForApplicationBar(newValue);
        }
        #endregion ReserveSpaceForApplicationBar

        #endregion Public Dependency Properties

        #endregion Public Events

        #region Constructors
        public AddPage()
        {
            InitializeComponent();

            lbx_add.DataContext = null; //to disable virtualization feature of SListBox
            pageCollection = new PageCollection();
            // The 10 px is subtracted from the gap between the edit box and the header. For
            // example, with the header at top 20 and the edit box at top 120, the shift is 90.
            appNameShowHideShift = Canvas.GetTop(edt_Edit_box) - Canvas.GetTop(App_Header) - 10;
            pendingCollection = null;
            constructCollectionTimer = new DispatcherTimer();
            // TimeSpan(days, hours, minutes, seconds, milliseconds): here 0 days, 0 hours, 0
            // minutes, 0 seconds and 300 ms.
            constructCollectionTimer.Interval = new TimeSpan(0, 0, 0, 0, CONSTRUCT_COLLECTION_DELAY);
            constructCollectionTimer.Tick += new EventHandler(OnConstructCollectionTimerTick);

            textOfEditBox = "";

            // Starting with no selection lets the very first tap raise SelectionChanged.
            lbx_add.SelectedIndex = -1;
            // Binding is set once; every later reload goes through PageCollection's Reset
            // notification.
            lbx_add.ItemsSource = pageCollection;
            lbx_add.SelectionChanged += new SelectionChangedEventHandler(lbx_add_SelectionChanged);
            lbx_add.MouseLeftButtonDown += new MouseButtonEventHandler(lbx_add_MouseLeftButtonDown);
            edt_Edit_box.Text = "";
            edt_Edit_box.TextChanged += new TextChangedEventHandler(edt_Edit_box_TextChanged);
            edt_Edit_box.KeyUp += new KeyEventHandler(edt_Edit_box_KeyUp);
            edt_Edit_box.GotFocus += new RoutedEventHandler(edt_Edit_box_GotFocus);
            edt_Edit_box.LostFocus += new RoutedEventHandler(edt_Edit_box_LostFocus);
            edt_Edit_box.Click += new RoutedEventHandler(edt_Edit_box_Click);
            Loaded += new RoutedEventHandler(AddPage_Loaded);

            //prevent touch pass through
            MouseLeftButtonDown += (s, e) => { e.Handled = true; };
            MouseLeftButtonUp += (s, e) => { e.Handled = true; };
            ManipulationStarted += (s, e) => { e.Handled = true; };
            ManipulationDelta += (s, e) => { e.Handled = true; };
            ManipulationCompleted += (s, e) => { e.Handled = true; };

            // Two registrations on the same messenger type, one per message kind.
            // AddPageViewModel's save and restore overrides send these messages.
            PageStateMessenger<AddPageSavePageStateMessage, AddPageRestorePageStateMessage>.Register(this, (msg) => OnSavePageState(msg));
            PageStateMessenger<AddPageSavePageStateMessage, AddPageRestorePageStateMessage>.Register(this, (msg) => OnRestorePageState(msg));
        }

        #region Private Event Handlers

        #region Page States

        /// <summary>
        /// Writes four values in a fixed order: text, selection start, selection length and
        /// vertical scroll offset. OnRestorePageState must read them back in exactly this order and
        /// with the same types.
        /// </summary>
        private void OnSavePageState(AddPageSavePageStateMessage msg)
        {
            // Saves the tracked text (textOfEditBox) rather than reading the box, which holds the
            // same text once TextChanged has run.
            msg.Serializer.Serialize(textOfEditBox);
            msg.Serializer.Serialize(edt_Edit_box.SelectionStart);
            msg.Serializer.Serialize(edt_Edit_box.SelectionLength);
            // If the list template has no ScrollViewer yet, an offset of 0 is saved so that the
            // record layout stays the same.
            ScrollViewer viewer = GetScrollViewer();
            double offset = 0;
            if (viewer != null)
            {
                offset = viewer.VerticalOffset;
            }
            msg.Serializer.Serialize(offset);
        }

        /// <summary>
        /// Reads back string, int, int, double, matching OnSavePageState. Setting isToRestore makes
        /// the next SetCollection call load the whole list at once and keep the scroll position,
        /// which AddPage_Loaded then applies.
        /// </summary>
        private void OnRestorePageState(AddPageRestorePageStateMessage msg)
        {
            // Set before the text is restored; it stays true until the next SetCollection call
            // consumes it.
            isToRestore = true;
            textOfEditBox = msg.Deserializer.DeserializeString();
            if (textOfEditBox == null)
            {
                textOfEditBox = "";
            }
            // TextChanged is detached while the text is restored, so the restored keyword does not
            // raise KeyWordChanged or restart the list load. textOfEditBox already equals the new
            // text, so even a late event would be ignored.
            edt_Edit_box.TextChanged -= new TextChangedEventHandler(edt_Edit_box_TextChanged);
            edt_Edit_box.Text = textOfEditBox;
            edt_Edit_box.TextChanged += new TextChangedEventHandler(edt_Edit_box_TextChanged);
            // Selection is applied after Text, because setting Text can reset the caret and
            // selection.
            edt_Edit_box.SelectionStart = msg.Deserializer.DeserializeInt();
            edt_Edit_box.SelectionLength = msg.Deserializer.DeserializeInt();
            toRestoreScrollOffset = msg.Deserializer.DeserializeDouble();
        }

        #endregion Page States

        /// <summary>
        /// Applies a restored scroll offset once and then clears it, so a later Loaded event (for
        /// example after navigating back) does not scroll again.
        /// </summary>
        private void AddPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Only positive offsets are restored. Zero means either the list was at the top or
            // nothing was restored.
            if (toRestoreScrollOffset > 0)
            {
                ScrollViewer viewer = GetScrollViewer();
                if (viewer != null)
                {
                    viewer.ScrollToVerticalOffset(toRestoreScrollOffset);
                }
                toRestoreScrollOffset = 0;
            }
            this.Dispatcher.BeginInvoke(() =>
            {
                // enables orientation change animations after page loaded
                // since SB of version state will be triggered after Loaded event
                isOrientationChangeAnimationEnabled = true;
            });
        }
        #endregion Private Event Handlers

        /// <summary>
        /// Passing false moves focus to the focus_dummy element instead of just leaving the edit
        /// box, which takes keyboard focus away from the box.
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

        public void ShowInfo(bool show)
        {
            lbx_info.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// The progress bar is indeterminate only while visible, so it does not keep animating when
        /// it is collapsed.
        /// </summary>
        public void ShowProgressBar(bool show)
        {
            progressBar.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            progressBar.IsIndeterminate = show;
        }

        /// <summary>
        /// In SERACH style it also swaps the button icon between the enabled and disabled search
        /// images; in any other style only IsButtonEnabled changes.
        /// </summary>
        private void EnableEditButton(bool enable)
        {
            switch (EditStyle)
            {
                case AddPageEditStyle.SERACH:
                    edt_Edit_box.ButtonIconSource = enable ? EditIcon.Search : EditIcon.SearchDisable;
                    break;
                default:
                    break;
            }
            edt_Edit_box.IsButtonEnabled = enable;
        }

        #region PortraitUpSB Storyboard Animation Event Handling Methods

        /////////////////////////////////////////////////////////////////////////////
        // PortraitUpSB
        private void PortraitUpSBCompleted(object sender, EventArgs e)
        {
            // Each orientation storyboard's Completed handler shows the list again after
            // ChangeOrientation hid it at the start of the transition.
            List_BOX_add.Visibility = System.Windows.Visibility.Visible;
        }
        #endregion PortraitUpSB Storyboard Animation Event Handling Methods

        #region LandscapeRightSB Storyboard Animation Event Handling Methods

        /////////////////////////////////////////////////////////////////////////////
        // LandscapeRightSB
        private void LandscapeRightSBCompleted(object sender, EventArgs e)
        {
            List_BOX_add.Visibility = System.Windows.Visibility.Visible;
        }
        #endregion LandscapeRightSB Storyboard Animation Event Handling Methods

        #region LandscapeLeftSB Storyboard Animation Event Handling Methods

        /////////////////////////////////////////////////////////////////////////////
        // LandscapeLeftSB
        private void LandscapeLeftSBCompleted(object sender, EventArgs e)
        {
            List_BOX_add.Visibility = System.Windows.Visibility.Visible;
        }
        #endregion LandscapeLeftSB Storyboard Animation Event Handling Methods

        /// <summary>
        /// Starts the orientation effect, hides the list until the matching storyboard completes,
        /// tells the edit box the new orientation, and moves to the visual state named after the
        /// orientation. Any exception is logged and not thrown further.
        /// </summary>
        private void ChangeOrientation(PageOrientation orientation)
        {
            try
            {
                OrientationChangeEffect.GetInstance().StartEffect(LayoutRoot, LayoutSubRoot, orientation.ToString(), isOrientationChangeAnimationEnabled);
                // Hidden here and shown again by the PortraitUpSB, LandscapeRightSB or
                // LandscapeLeftSB Completed handlers.
                List_BOX_add.Visibility = Visibility.Collapsed;
                edt_Edit_box.PageOrientation = orientation;
                // Portrait orientations always use the plain state name. Landscape uses the
                // "_HideAppName" variant only when IsAppNameVisible is false; for example,
                // LandscapeLeft with the header hidden goes to "LandscapeLeft_HideAppName".
                if (orientation == PageOrientation.PortraitDown || 
                        orientation == PageOrientation.PortraitUp ||
                        orientation == PageOrientation.Portrait ||
                        IsAppNameVisible)
                {
                    VisualStateManager.GoToState(this, orientation.ToString(), true);
                }
                else
                {
                    VisualStateManager.GoToState(this, orientation.ToString() + "_HideAppName", true);
                }
            }
            catch (Exception ex)
            {
                DebugUtil.LogError("[AddPage] ChangeOrientation exception raised: {0}, {1})", ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Raises KeyWordChanged only when the text really differs from textOfEditBox, and cancels
        /// any pending stage-2 load, since the host is expected to supply new Items for the new
        /// keyword. In CLEAR style the clear icon is shown only while there is text.
        /// </summary>
        private void edt_Edit_box_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!textOfEditBox.Equals(edt_Edit_box.Text))
            {
                textOfEditBox = edt_Edit_box.Text;
                // Stopping the timer keeps the old full list from replacing the first page after
                // the keyword has changed.
                constructCollectionTimer.Stop();

                FireKeyWordChanged(textOfEditBox);
            }

            // Runs on every TextChanged, including events where the text did not change, so the
            // clear icon always matches the current text.
            switch (EditStyle)
            {
                case AddPageEditStyle.CLEAR:
                    edt_Edit_box.ButtonIconSource = string.IsNullOrEmpty(textOfEditBox) ? null : EditIcon.Clear;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Enter reports the current tracked text; other keys are ignored here because TextChanged
        /// already reports edits.
        /// </summary>
        private void edt_Edit_box_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                if (enterKeyPressed != null)
                {
                    FireEnterKeyPressed(textOfEditBox);
                }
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
        /// The button's action depends on EditStyle. SERACH posts SearchTriggered to the
        /// dispatcher, and CLEAR empties the box, which raises TextChanged and therefore
        /// KeyWordChanged with "".
        /// </summary>
        private void edt_Edit_box_Click(object sender, RoutedEventArgs e)
        {
            switch (EditStyle)
            {
                case AddPageEditStyle.SERACH:
                    // Deferred with BeginInvoke so subscribers run after the click has been
                    // handled. Exceptions from subscribers are logged instead of thrown out of the
                    // dispatcher callback.
                    this.Dispatcher.BeginInvoke(() =>
                    {
                        try
                        {
                            FireSearchTriggered(textOfEditBox);
                        }
                        catch (Exception ex)
                        {
                            DebugUtil.LogError("[AddPage] edt_Edit_box_Click exception raised: {0}, {1})", ex.Message, ex.StackTrace);
                        }
                    });
                    break;
                case AddPageEditStyle.CLEAR:
                    // Setting Text here goes through edt_Edit_box_TextChanged, which updates
                    // textOfEditBox, stops the timer and hides the clear icon.
                    edt_Edit_box.Text = "";
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Turns a selection into a one-shot tap: the index is reported and the selection is
        /// cleared, so tapping the same row again raises the event again.
        /// </summary>
        private void lbx_add_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int selectedIndex = lbx_add.SelectedIndex;
            if (selectedIndex != -1)
            {
                FireItemSelected(selectedIndex);
                // Clearing the selection raises SelectionChanged again with -1, which the check
                // above ignores.
                lbx_add.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// A press on the list while the edit box has focus moves focus to the dummy element, so
        /// the list can be used right away.
        /// </summary>
        private void lbx_add_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (isEditBoxBeingFocused)
            {
                FocusEditBox(false);  // to avoid deploy in edit box
            }
        }

        /// <summary>
        /// Stage 2 of a list load: stops the one-shot timer, then replaces the first page with the
        /// full pending collection and forgets it. Errors are logged.
        /// </summary>
        private void OnConstructCollectionTimerTick(object sender, EventArgs e)
        {
            try
            {
                // Stopped first, so that even if loading throws, the timer does not fire again.
                constructCollectionTimer.Stop();
                if (pendingCollection != null)
                {
                    pageCollection.ConstructStage2(pendingCollection);
                    pendingCollection = null;
                }
            }
            catch (Exception ex)
            {
                DebugUtil.LogError("[AddPage] timer_Tick exception raised: {0}, {1})", ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Checks the index again so that -1, the value after a cleared selection, is never
        /// reported.
        /// </summary>
        private void FireItemSelected(int selectedIndex)
        {
            if (itemSelected != null && selectedIndex != -1)
            {
                itemSelected(this, new AddEventArgs(selectedIndex));
            }
        }

        private void FireKeyWordChanged(string keyWord)
        {
            if (keyWordChanged != null)
            {
                keyWordChanged(this, new AddEventArgs(keyWord));
            }
        }

        private void FireEnterKeyPressed(string keyWord)
        {
            if (enterKeyPressed != null)
            {
                enterKeyPressed(this, new AddEventArgs(keyWord));
            }
        }

        private void FireSearchTriggered(string keyWord)
        {
            if (searchTriggered != null)
            {
                searchTriggered(this, new AddEventArgs(keyWord));
            }
        }

        /// <summary>
        /// Returns the ScrollViewer exposed by lbx_add; callers check for null because it can be
        /// missing before the template is applied.
        /// </summary>
        private ScrollViewer GetScrollViewer()
        {
            return lbx_add.ScrollViewer;
        }
        #endregion Private Methods

        #region Private Properties

        #region Private Dependency Property Handling Methods

        #region SetCollection
        /// <summary>
        /// A restore loads the whole collection at once and keeps the scroll position. Otherwise
        /// the first page is shown immediately, the rest is queued for the timer, and the list
        /// scrolls to the top. Errors are logged.
        /// </summary>
        private void SetCollection(ICollection<AddPageItemContext> collection)
        {
            try
            {
                // The flag is cleared first, so only the first Items value after a restore skips
                // the staged load.
                if (isToRestore)
                {
                    isToRestore = false;
                    pageCollection.ConstructStage2(collection);
                }
                else
                {
                    // Stops a stage-2 load queued for an earlier collection before the new one
                    // replaces it.
                    constructCollectionTimer.Stop();
                    // Page size depends on whether the header currently takes space: 8 rows with
                    // App_Header visible and 9 without. For example, 20 rows with the header
                    // visible show 8 now and all 20 after the timer.
                    bool pending = pageCollection.ConstructStage1(collection, App_Header.Visibility == Visibility.Visible ? ITEM_COUNT_PER_PAGE : ITEM_COUNT_PER_PAGE_NO_APPNAME);
                    // pending is true only when the collection has more rows than one page. A
                    // collection of exactly 8 with the header visible loads fully in stage 1, and
                    // no timer is started.
                    if (pending)
                    {
                        pendingCollection = collection;
                        constructCollectionTimer.Start();
                    }
                    else
                    {
                        pendingCollection = null;
                    }

                    //
                    //When a new search is triggered, the scroll bar should be scrolled to top programnatically
                    //
                    if (lbx_add.ScrollViewer != null)
                    {
                        if (lbx_add.ScrollViewer.VerticalOffset != 0)
                        {
                            lbx_add.ScrollViewer.ScrollToVerticalOffset(0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugUtil.LogError("[AddPage] SetCollection exception raised: {0}, {1})", ex.Message, ex.StackTrace);
            }
        }
        #endregion SetCollection

        #region SetAppName
        /// <summary>
        /// Shows the header in lower case; a null or empty name gives an empty header rather than
        /// an exception from ToLower.
        /// </summary>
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
        #endregion SetAppName

        #region SetTitle
        /// <summary>
        /// Shows the title in upper case, with the same null and empty handling as SetAppName.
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
        #endregion SetTitle

        #region SetHint
        private void SetHint(string hint)
        {
            edt_Edit_box.Hint = hint;
        }
        #endregion SetHint

        #region SetInfoText
        private void SetInfoText(string info)
        {
            lbx_info.Text = info;
        }
        #endregion SetInfo

        #region SetEditStyle
        /// <summary>
        /// Only SERACH sets an icon here. For CLEAR the icon is set by the TextChanged handler once
        /// there is text.
        /// </summary>
        private void SetEditStyle(AddPageEditStyle editStyle)
        {
            switch (editStyle)
            {
                case AddPageEditStyle.SERACH:
                    edt_Edit_box.ButtonIconSource = EditIcon.Search;
                    break;
                default:
                    break;
            }
        }
        #endregion SetEditStyle

        #region ShowAppName
        /// <summary>
        /// Shows or hides the header and moves the edit box and list by appNameShowHideShift,
        /// growing or shrinking the list by the same amount. Checking the current Visibility makes
        /// a repeated request do nothing, so the offsets cannot pile up.
        /// </summary>
        private void ShowAppName(bool toShow)
        {
            // For example, with a shift of 90, showing the header moves the edit box and list down
            // 90 and makes both list elements 90 shorter; hiding it reverses each step.
            if (toShow == true && App_Header.Visibility != Visibility.Visible)
            {
                App_Header.Visibility = Visibility.Visible;
                // Both the list container and the inner list box are resized, so their heights
                // stay the same as each other.
                Canvas.SetTop(edt_Edit_box, Canvas.GetTop(edt_Edit_box) + appNameShowHideShift);
                Canvas.SetTop(List_BOX_add, Canvas.GetTop(List_BOX_add) + appNameShowHideShift);
                List_BOX_add.Height -= appNameShowHideShift;
                lbx_add.Height -= appNameShowHideShift;
            }
            else if (toShow == false && App_Header.Visibility != Visibility.Collapsed)
            {
                App_Header.Visibility = Visibility.Collapsed;
                Canvas.SetTop(edt_Edit_box, Canvas.GetTop(edt_Edit_box) - appNameShowHideShift);
                Canvas.SetTop(List_BOX_add, Canvas.GetTop(List_BOX_add) - appNameShowHideShift);
                List_BOX_add.Height += appNameShowHideShift;
                lbx_add.Height += appNameShowHideShift;
            }
        }
        #endregion ShowAppName

        #region SetReserveSpaceForApplicationBar

        /// <summary>
        /// Takes the 72 px off the list heights or gives it back. The dependency property callback
        /// runs only on a change, so each true is paired with a later false.
        /// </summary>
        private void SetReserveSpaceForApplicationBar(bool reserveSpaceForApplicationBar)
        {
            // 72px: normal height of application bar
            if (reserveSpaceForApplicationBar)
            {
                List_BOX_add.Height -= 72;
                lbx_add.Height -= 72;
            }
            else
            {
                List_BOX_add.Height += 72;
                lbx_add.Height += 72;
            }
        }

        #endregion SetReserveSpaceForApplicationBar

        #endregion Private Dependency Property Handling Methods

        #endregion Private Properties

        #region Private Class

        //
        // This class is used to construct an efficient list (no-lazy load) of applications.
        //
        // The first page of items is added at once and the rest in a second stage,
        // so that stutter is less.
        //
        private class PageCollection : ObservableCollection<AddPageItemContext>
        {
            public PageCollection()
            {
            }

            /// <summary>
            /// Clears the list and adds at most itemCountPerPage rows, then returns true when the
            /// collection had more rows than that. For example, 9 rows with a page of 8 add 8, and
            /// the ninth sets pending and stops the loop.
            /// </summary>
            public bool ConstructStage1(ICollection<AddPageItemContext> collection, int itemCountPerPage)
            {
                bool pending = false;
                try
                {
                    // Works on the protected Items list so that adding rows raises no per-row
                    // CollectionChanged events; the single Reset raised afterwards makes the list
                    // rebuild once.
                    IList<AddPageItemContext> items = Items;
                    items.Clear();
                    if (collection != null && collection.Count > 0)
                    {
                        int count = 0;
                        // The loop stops at the first row beyond the page, so the rest of a large
                        // collection is not walked in stage 1.
                        foreach (AddPageItemContext context in collection)
                        {
                            if (count < itemCountPerPage)
                            {
                                items.Add(context);
                                count++;
                            }
                            else if (count >= itemCountPerPage)
                            {
                                pending = true;
                                break;
                            }
                        }
                    }
                    // Raised by hand because changes to the inner list produce no notifications;
                    // "Item[]" covers the indexer and Reset tells the bound list to reload
                    // everything.
                    OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Item[]"));
                    OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
                }
                catch (Exception ex)
                {
                    DebugUtil.LogError("[AddPage] ConstructStage1 exception raised: {0}, {1})", ex.Message, ex.StackTrace);
                }
                return pending;
            }

            /// <summary>
            /// Clears the list and copies in every row of the collection, then raises one Reset.
            /// Null or empty input leaves the list empty, and the first-page rows from stage 1 are
            /// replaced rather than kept.
            /// </summary>
            public void ConstructStage2(ICollection<AddPageItemContext> collection)
            {
                try
                {
                    IList<AddPageItemContext> items = Items;
                    items.Clear();
                    if (collection != null && collection.Count > 0)
                    {
                        foreach (AddPageItemContext context in collection)
                        {
                            items.Add(context);
                        }
                    }
                    OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Item[]"));
                    OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
                }
                catch (Exception ex)
                {
                    DebugUtil.LogError("[AddPage] ConstructStage2 exception raised: {0}, {1})", ex.Message, ex.StackTrace);
                }
            }
        }
        #endregion Private Class

        #region Private Static Properties

        /// <summary>
        /// Lazily created button images, shared by every AddPage. Each getter builds its
        /// BitmapImage from a relative URI on first use and returns the cached object afterwards.
        /// </summary>
        static private class EditIcon
        {
            static System.Windows.Media.ImageSource search;
            static System.Windows.Media.ImageSource searchDisable;
            static System.Windows.Media.ImageSource clear;

            static public System.Windows.Media.ImageSource Search
            {
                get 
                {
                    // Created on first access rather than in a static constructor, so images that
                    // are never shown are never loaded.
                    if (search == null)
                    {
                        search = new BitmapImage(new Uri("Res/Generic/Images/Edit_search_indicator.png", UriKind.Relative));
                    }
                    return search; 
                }
            }

            static public System.Windows.Media.ImageSource SearchDisable
            {
                get 
                {
                    if (searchDisable == null)
                    {
                        searchDisable = new BitmapImage(new Uri("Res/Generic/Images/Edit_search_indicator_disable.png", UriKind.Relative));
                    }
                    return searchDisable; 
                }
            }

            static public System.Windows.Media.ImageSource Clear
            {
                get 
                {
                    if (clear == null)
                    {
                        clear = new BitmapImage(new Uri("Res/Generic/Images/Edit_clear.png", UriKind.Relative));
                    }
                    return clear; 
                }
            }
        }

        #endregion Private Static Properties
    }
}
namespace BRARIBEX.Common.Controls
{
    #region Messages

    /// <summary>
    /// Message sent when AddPage state needs to be saved; the same as AddSelectPage's, under its
    /// own type so that each page gets only its own messages.
    /// </summary>
    internal class AddPageSavePageStateMessage : AddSelectPageSavePageStateMessage
    {
        public AddPageSavePageStateMessage(PrimitiveSerializer serializer) : base(serializer)
        { }
    }

    /// <summary>
    /// Message sent when AddPage state needs to be restored.
    /// </summary>
    internal class AddPageRestorePageStateMessage : AddSelectPageRestorePageStateMessage
    {
        public AddPageRestorePageStateMessage(PrimitiveDeserializer deserializer) : base(deserializer)
        { }
    }

    #endregion

    /// <summary>
    /// Provides data for the AddPage events: the index of the tapped row, or the keyword.
    /// </summary>
    public class AddEventArgs : EventArgs
    {
        /// <summary>
        /// Used for ItemSelected: KeyWord is set to the empty string, not null, so handlers can
        /// read it without a null check.
        /// </summary>
        public AddEventArgs(int selectedIndex)
        {
            SelectedIndex = selectedIndex;
            KeyWord = string.Empty;
        }

        /// <summary>
        /// Used for the keyword events: SelectedIndex is -1 to show that no row is meant.
        /// </summary>
        public AddEventArgs(string keyWord)
        {
            SelectedIndex = -1;
            KeyWord = keyWord;
        }

        public int SelectedIndex { get; private set; }

        public string KeyWord { get; private set; }
    }

    /// <summary>
    /// One row of the add list (Text, SubText).
    /// </summary>
    public class AddPageItemContext : AddSelectPageItemContext
    {
        public AddPageItemContext(string text, string subText) : base(text, subText)
        { }
    }

    /// <summary>
    /// Base for the view models of add pages: saving and restoring its state (PageViewModelBase)
    /// sends the page-state messages to the AddPage.
    /// </summary>
    public abstract class AddPageViewModel : PageViewModelBase
    {
        /// <summary>
        /// Each add page's state is kept in ADDPAGE.dat under PageStateManager's page-state
        /// directory, so the file is shared by all AddPageViewModel subclasses.
        /// </summary>
        protected AddPageViewModel()
            : base(string.Format("{0}\\ADDPAGE.dat", PageStateManager.PAGE_STATE_FILES_DIRECTORY))
        { }

        protected sealed override void InitProperty()
        { }

        /// <summary>
        /// Sealed so subclasses cannot change what is saved: the serializer is handed to the
        /// AddPage through a message, and OnSavePageState writes the edit box and scroll state.
        /// </summary>
        protected sealed override void OnSavePageState(PrimitiveSerializer serializer)
        {
            PageStateMessenger<AddPageSavePageStateMessage, AddPageRestorePageStateMessage>.Send(new AddPageSavePageStateMessage(serializer));
        }

        /// <summary>
        /// Sends the deserializer to the registered AddPage, which reads the values back in the
        /// order they were saved and marks itself for a one-step reload of the list.
        /// </summary>
        protected sealed override void OnRestorePageState(PrimitiveDeserializer deserializer)
        {
            PageStateMessenger<AddPageSavePageStateMessage, AddPageRestorePageStateMessage>.Send(new AddPageRestorePageStateMessage(deserializer));
        }
    }
}
