/*
 * A delete-selection overlay: it lists items the user can tick for deletion and reports the ticked
 * ones to a host page through events. Each dependency property goes through a static callback into
 * an instance handler, and that handler updates named XAML elements. Assigning Items copies its
 * contents into a private observable collection that the list box is bound to, so the list shows
 * what Items held at that moment. Toggling a delete box raises Editing on a later dispatcher pass,
 * the Done button raises Done with the selected indices, and Cancel raises Canceled. The scroll
 * position is saved and restored through the page-state messenger, and the restored offset is
 * applied on Loaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Microsoft.Phone.Controls;

using BRARIBEX.Common.Controls.Utils;
using System.ComponentModel;
using System.Windows.Threading;

namespace BRARIBEX.Common.Controls
{
    public partial class DeletePage : UserControl
    {
        #region Properties
        /// <summary>
        /// AppName DependencyProperty, it is appliction certain wording on DeletePage title area for showing the belonging application.
        /// </summary>
        public static readonly DependencyProperty AppNameProperty =
            DependencyProperty.Register("AppName", typeof(string), typeof(DeletePage), new PropertyMetadata("", OnAppNameChanged));
        /// <summary>
        /// Property callbacks are static, so the instance is recovered by casting; any other
        /// DependencyObject is ignored, and a value that is not a string arrives as null.
        /// </summary>
        private static void OnAppNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DeletePage deletePage = d as DeletePage;
            if (null != deletePage)
            {
                deletePage.OnAppNameChanged(e.OldValue as String, e.NewValue as String);
            }
        }
        /// <summary>
        /// Getter/Setter of property AppName
        /// </summary>
        public String AppName
        {
            get { return (String) GetValue(AppNameProperty); }
            set { SetValue(AppNameProperty, value); }
        }
        private void OnAppNameChanged(String oldValue, String newValue)
        {
            // The old value is not used; the header always reflects only the newest name.
            SetAppName(newValue);
        }
        private void SetAppName(string appName)
        {
            // A null or empty name blanks the header; otherwise it is shown lowercased, e.g.
            // "Photos" becomes "photos".
            if (!string.IsNullOrEmpty(appName))
            {
                App_Header.Text = appName.ToLower();
            }
            else
            {
                App_Header.Text = "";
            }
        }


        /// <summary>
        /// Title DependencyProperty, it is a wording on DeletePage header.
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(DeletePage), new PropertyMetadata("", OnTitleChanged));
        private static void OnTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DeletePage deletePage = d as DeletePage;
            if (null != deletePage)
            {
                deletePage.OnTitleChanged(e.OldValue as String, e.NewValue as String);
            }
        }
        /// <summary>
        /// Getter/Setter of property Title
        /// </summary>
        public String Title
        {
            get { return (String)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
        private void OnTitleChanged(String oldValue, String newValue)
        {
            SetTitle(newValue);
        }
        /// <summary>
        /// If you don't bind Title DP of DeletePage, you can set here
        /// </summary>
        /// <param name="title"></param>
        public void SetTitle(string title)
        {
            // The title is shown uppercased, e.g. "delete" becomes "DELETE"; null or empty clears
            // it. A later change of the Title property overwrites whatever was set here directly.
            if (!string.IsNullOrEmpty(title))
            {
                Title_placeholder.Text = title.ToUpper();
            }
            else
            {
                Title_placeholder.Text = "";
            }
        }


        /// <summary>
        /// Items DependencyProperty, it is data source of DeletePage.
        /// </summary>
        public static readonly DependencyProperty ItemsProperty =
            DependencyProperty.Register("Items", typeof(ICollection<DeletePageItemContext>), typeof(DeletePage), new PropertyMetadata(null, OnItemsChanged));
        private static void OnItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DeletePage deletePage = d as DeletePage;
            if (null != deletePage)
            {
                deletePage.OnItemsChanged(e.OldValue as ICollection<DeletePageItemContext>, e.NewValue as ICollection<DeletePageItemContext>);
            }
        }
        /// <summary>
        /// Observable collection bound to the list box; Construct refills it wholesale and raises a
        /// single Reset instead of one notification per item.
        /// </summary>
        private class PageCollection : ObservableCollection<DeletePageItemContext>
        {
            public PageCollection() : base()
            {
            }
            public void Construct(ICollection<DeletePageItemContext> collection)
            {
                try
                {
                    //make empty
                    IList<DeletePageItemContext> items = Items;
                    // Writing through the protected Items list skips ObservableCollection's
                    // per-item events, so the list box sees nothing until the two notifications
                    // raised after the copy.
                    items.Clear();

                    // A null or empty source leaves the page with an empty list.
                    if (null != collection && collection.Count > 0)
                    {
                        foreach (DeletePageItemContext item in collection)
                        {
                            items.Add(item);
                        }
                    }

                    // "Item[]" is the indexer property name bindings listen on, and Reset tells
                    // the list box to rebuild all its rows.
                    OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                }
                catch (Exception ex)
                {
                    // Exceptions are only logged, so after a failure the collection may hold only
                    // part of the source.
                    DebugUtil.LogError("[DeletePage] Construct exception raised: {0}, {1})", ex.Message, ex.StackTrace);
                }
            }

            /// <summary>
            /// Returns zero-based positions in list order, e.g. with the first and third rows
            /// ticked the result is {0, 2}; positions follow the enumeration order of the
            /// collection last assigned to Items. Returns an empty list when nothing is ticked or
            /// an error occurs.
            /// </summary>
            public ICollection<int> GetDeleteItemIndices()
            {
                ICollection<int> deletingIndices = new List<int>();

                try
                {
                    IList<DeletePageItemContext> items = Items;
                    if (null != items)
                    {
                        int index = 0;
                        foreach (DeletePageItemContext item in items)
                        {
                            if (item.Selected)
                            {
                                deletingIndices.Add(index);
                            }
                            index++;
                        }
                    }
                }
                catch (Exception ex)
                {
                    DebugUtil.LogError("[DeletePage] GetDeleteItemIndices exception raised: {0}, {1})", ex.Message, ex.StackTrace);
                }

                return deletingIndices;
            }
            /// <summary>
            /// Stops at the first ticked item, so it is true exactly when GetDeleteItemIndices
            /// would return a non-empty list.
            /// </summary>
            public bool IsItemDeleted()
            {
                bool isDeleted = false;
                try
                {
                    IList<DeletePageItemContext> items = Items;
                    if (null != items)
                    {
                        foreach (DeletePageItemContext item in items)
                        {
                            if (item.Selected)
                            {
                                isDeleted = true;
                                break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    DebugUtil.LogError("[DeletePage] IsItemDeleted exception raised: {0}, {1})", ex.Message, ex.StackTrace);
                }

                return isDeleted;
            }
        }
        /// <summary>
        /// Created once in the constructor and kept for the control's lifetime; only its contents
        /// change.
        /// </summary>
        private PageCollection pageCollection;
        private void SetCollection(ICollection<DeletePageItemContext> collection)
        {
            pageCollection.Construct(collection);
        }
        /// <summary>
        /// Getter/Setter of property Items
        /// </summary>
        public ICollection<DeletePageItemContext> Items
        {
            get { return GetValue(ItemsProperty) as ICollection<DeletePageItemContext>; }
            set { SetValue(ItemsProperty, value); }
        }
        private void OnItemsChanged(ICollection<DeletePageItemContext> oldValue, ICollection<DeletePageItemContext> newValue)
        {
            // A null newValue empties the list. Assigning the same collection instance again does
            // not fire the callback, so in-place changes to the host's collection are not picked
            // up.
            SetCollection(newValue);
        }

        /// <summary>
        /// DeleteIndex DependencyProperty, it holds indices of deleting items for an application.
        /// </summary>
        public static readonly DependencyProperty DeleteIndexProperty =
           DependencyProperty.Register("DeleteIndex", typeof(ICollection<int>), typeof(DeletePage), null);
        /// <summary>
        /// Getter/Setter of property DeleteIndex
        /// </summary>
        public ICollection<int> DeleteIndex
        {
            // Registered without metadata, so the default is null and no callback runs when it
            // changes.
            get { return GetValue(DeleteIndexProperty) as ICollection<int>; }
            set { SetValue(DeleteIndexProperty, value); }
        }


        /// <summary>
        /// the event to inform host page, triggered by toggling outter delete box.
        /// </summary>
        public event EventHandler<DeleteEventArgs> Editing;

        /// <summary>
        /// the event to inform host page and then it will record the deleting items and delete them
        /// </summary>
        public event EventHandler<DeleteEventArgs> Done;

        /// <summary>
        /// the event to inform host page and then it will recover all dropped items
        /// </summary>
        public event EventHandler Canceled;


        /// <summary>
        /// IsDoneEnabled DependencyProperty,
        /// the 'Done' button of DeletePage whether it is enabled or not.
        /// </summary>
        public static readonly DependencyProperty IsDoneEnabledProperty =
            DependencyProperty.Register("IsDoneEnabled", typeof(bool), typeof(DeletePage), new PropertyMetadata(true, OnIsDoneEnabledChanged));
        private static void OnIsDoneEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DeletePage deletePage = d as DeletePage;
            if (null != deletePage)
            {
                // The casts to bool hold because the property is registered as bool with a default
                // of true.
                deletePage.OnIsDoneEnabledChanged((bool)e.OldValue, (bool)e.NewValue);
            }
        }
        /// <summary>
        /// Getter/Setter of property IsDoneEnabled
        /// </summary>
        public bool IsDoneEnabled
        {
            get { return (bool)GetValue(IsDoneEnabledProperty); }
            set { SetValue(IsDoneEnabledProperty, value); }
        }
        private void OnIsDoneEnabledChanged(bool oldValue, bool newValue)
        {
            // btn_app_btn_l is the button the constructor labels DONE and wires to btn_Ok_Click.
            btn_app_btn_l.IsEnabled = newValue;
        }

        /// <summary>
        /// PageOrientation DependencyProperty
        /// </summary>
        public static readonly DependencyProperty PageOrientationProperty =
            DependencyProperty.Register("PageOrientation", typeof(PageOrientation), typeof(DeletePage), new PropertyMetadata(PageOrientation.PortraitUp, OnPageOrientationChanged));
        private static void OnPageOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DeletePage deletePage = d as DeletePage;
            if (null != deletePage)
            {
                deletePage.OnPageOrientationChanged((PageOrientation)e.OldValue, (PageOrientation)e.NewValue);
            }
        }
        /// <summary>
        /// Getter/Setter of property PageOrientation
        /// </summary>
        public PageOrientation PageOrientation
        {
            get { return (PageOrientation)GetValue(PageOrientationProperty); }
            set { SetValue(PageOrientationProperty, value); }
        }
        private void OnPageOrientationChanged(PageOrientation oldValue, PageOrientation newValue)
        {
            // Every change of the property, including one from a binding, runs the full
            // orientation switch with its animation and resizing.
            ChangeOrientation(newValue);
        }

        /// <summary>
        /// IsAppNameVisible DependencyProperty,
        /// the application name area of DeletePage whether it is visible or not.
        /// </summary>
        public static readonly DependencyProperty IsAppNameVisibleProperty =
            DependencyProperty.Register("IsAppNameVisible", typeof(bool), typeof(DeletePage), new PropertyMetadata(true, OnIsAppNameVisibleChanged));
        private static void OnIsAppNameVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DeletePage deletePage = d as DeletePage;
            if (null != deletePage)
            {
                deletePage.OnIsAppNameVisibleChanged((bool)e.OldValue, (bool)e.NewValue);
            }
        }
        /// <summary>
        /// Getter/Setter of property IsAppNameVisible
        /// </summary>
        public bool IsAppNameVisible
        {
            get { return (bool)GetValue(IsAppNameVisibleProperty); }
            set { SetValue(IsAppNameVisibleProperty, value); }
        }
        private void OnIsAppNameVisibleChanged(bool oldValue, bool newValue)
        {
            ShowAppName(newValue);
        }
        private void ShowAppName(bool toShow)
        {
            // Acts only when the visibility actually changes, so repeated calls with the same
            // value do not shift the list twice. Showing the header moves the list down by the
            // shift and shrinks both the outer container and the inner list box by the same
            // amount; e.g. with a shift of 60, a top of 100 becomes 160 and a height of 600
            // becomes 540. Hiding reverses this.
            if (toShow && App_Header.Visibility == Visibility.Collapsed)
            {
                App_Header.Visibility = Visibility.Visible;
                Canvas.SetTop(List_BOX_delete, Canvas.GetTop(List_BOX_delete) + appNameShowHideShift);
                List_BOX_delete.Height = List_BOX_delete.Height - appNameShowHideShift;
                lbx_delete.Height = lbx_delete.Height - appNameShowHideShift;
            }
            else if (!toShow && App_Header.Visibility == Visibility.Visible)
            {
                App_Header.Visibility = Visibility.Collapsed;
                Canvas.SetTop(List_BOX_delete, Canvas.GetTop(List_BOX_delete) - appNameShowHideShift);
                List_BOX_delete.Height = List_BOX_delete.Height + appNameShowHideShift;
                lbx_delete.Height = lbx_delete.Height + appNameShowHideShift;
            }
        }
        #endregion

        #region the shift of appName area to show or hide it
        /// <summary>
        /// Computed once in the constructor from the XAML positions: the distance from the header's
        /// top to the list's top, minus 40.
        /// </summary>
        private double appNameShowHideShift;
        #endregion

        #region customized page state messenger
        /// <summary>
        /// Set by OnRestorePageState and used then reset to zero in the Loaded handler; zero means
        /// nothing to restore.
        /// </summary>
        private double toRestoreScrollOffset = 0;
        #endregion

        #region animation flag
        /// <summary>
        /// Stays false until the dispatcher pass queued in the Loaded handler, so orientation
        /// changes applied while the page is loading run without animation.
        /// </summary>
        private bool isOrientationChangeAnimationEnabled = false;
        #endregion

        #region constructor, initialization
        public DeletePage()
        {
            // InitializeComponent must come first, because the shift calculation and all wiring
            // below read the named elements it creates.
            InitializeComponent();

            //Calculate the shift for display or not the appName area
            appNameShowHideShift = Canvas.GetTop(List_BOX_delete) - Canvas.GetTop(App_Header) - 40;

            //simulate listbox empty
            lbx_delete.DataContext = null;

            //button
            btn_app_btn_l.Content = LocalizedStrings.GetResourceString("AutoTranslated_DONE");
            // Both button labels come from localized resources rather than from XAML.
            btn_app_btn_r.Content = LocalizedStrings.GetResourceString("AutoTranslated_CANCEL");

            //collection
            pageCollection = new PageCollection();
            // The list box is bound once to the private collection; later Items assignments only
            // refill that collection.
            lbx_delete.ItemsSource = pageCollection;

			//check event
			btn_app_btn_l.Click += new RoutedEventHandler(btn_Ok_Click);
			btn_app_btn_r.Click += new RoutedEventHandler(btn_Cancel_Click);

			// Scroll restoration waits for Loaded, because the list's scroll viewer is only usable
			// once the control is in the visual tree.
			this.Loaded += new RoutedEventHandler(DeletePage_Loaded);

			//make prevent dummyclick happen on parent ui
			this.MouseLeftButtonDown += (s, e) => { e.Handled = true; };
			// Marking every mouse and manipulation event as handled stops taps on this overlay
			// from bubbling to the page underneath it.
			this.MouseLeftButtonUp += (s, e) => { e.Handled = true; };
			this.ManipulationStarted += (s, e) => { e.Handled = true; };
			this.ManipulationDelta += (s, e) => { e.Handled = true; };
			this.ManipulationCompleted += (s, e) => { e.Handled = true; };

			//handle page state messenger
			PageStateMessenger<DeletePageSavePageStateMessage, DeletePageRestorePageStateMessage>.Register(this, msg => OnSavePageState(msg));
			// Both handlers register with this control as recipient; saving writes exactly one
			// double and restoring reads exactly one, so the two must stay in step.
			PageStateMessenger<DeletePageSavePageStateMessage, DeletePageRestorePageStateMessage>.Register(this, msg => OnRestorePageState(msg));
        }
        #endregion

        #region handle page state message messenger
        /// <summary>
        /// If there is no scroll viewer yet, an offset of 0 is saved, and a 0 is never restored.
        /// </summary>
        private void OnSavePageState(DeletePageSavePageStateMessage msg)
        {
            //current position
            ScrollViewer scrollViewer = GetScrollViewer();
            double verticalOffset = 0;
            if (null != scrollViewer)
            {
                verticalOffset = scrollViewer.VerticalOffset;
            }
            msg.Serializer.Serialize(verticalOffset);
        }

        /// <summary>
        /// The offset is only stored here; scrolling has to wait until Loaded.
        /// </summary>
        private void OnRestorePageState(DeletePageRestorePageStateMessage msg)
        {
            toRestoreScrollOffset = msg.Deserializer.DeserializeDouble();
        }
        #endregion

        #region DeletePage Loaded handler
        /// <summary>
        /// Only a positive offset is applied, and it is reset afterwards so a later Loaded event
        /// does not scroll back to it again.
        /// </summary>
        private void DeletePage_Loaded(object sender, RoutedEventArgs e)
        {
            //restore offset position
            if (toRestoreScrollOffset > 0)
            {
                ScrollViewer scrollViewer = GetScrollViewer();
                if (null != scrollViewer)
                {
                    scrollViewer.ScrollToVerticalOffset(toRestoreScrollOffset);
                }
                toRestoreScrollOffset = 0;
            }

            // Deferring through the dispatcher enables animations only after the work queued
            // during loading, including any initial orientation change, has already run.
            this.Dispatcher.BeginInvoke(delegate
            {
                this.isOrientationChangeAnimationEnabled = true;
            });
        }
        #endregion

        #region change oritentation
        /// <summary>
        /// Public, and also called from the PageOrientation callback. The effect receives the
        /// current animation flag. Portrait states use the enum name as the visual state name;
        /// landscape states add "_HideAppName" when the header is hidden, e.g. LandscapeLeft with a
        /// hidden header selects "LandscapeLeft_HideAppName". These names must match visual states
        /// defined in the XAML.
        /// </summary>
        public void ChangeOrientation(PageOrientation orientation)
        {
            try
            {
                //using effect to do animation
                OrientationChangeEffect.GetInstance().StartEffect(LayoutRoot, this.LayoutSubRoot, orientation.ToString(), this.isOrientationChangeAnimationEnabled);

                if (PageOrientation.Portrait == orientation || PageOrientation.PortraitUp == orientation || PageOrientation.PortraitDown == orientation)
                {
                    VisualStateManager.GoToState(this, orientation.ToString(), true);
                }
                else
                {
                    if (this.IsAppNameVisible)
                        VisualStateManager.GoToState(this, orientation.ToString(), true);
                    else
                        VisualStateManager.GoToState(this, orientation.ToString() + "_HideAppName", true);
                }
            }
            catch (Exception ex)
            {
                // A failure in the effect or the state change is logged and swallowed, so the
                // resizing below still runs.
                DebugUtil.LogError("[DeletePage] ChangeOrientation exception raised: {0}, {1})", ex.Message, ex.StackTrace);
            }

            // Both landscape orientations use 800 by 480; every other value, including plain
            // Portrait, uses 480 by 800.
            if (orientation == PageOrientation.LandscapeRight)
            {
                this.userControl.Width = 800;
                this.userControl.Height = 480;
            }
            else if (orientation == PageOrientation.LandscapeLeft)
            {
                this.userControl.Width = 800;
                this.userControl.Height = 480;
            }
            else
            {
                this.userControl.Width = 480;
                this.userControl.Height = 800;
            }
        }
        #endregion

        #region customized events to send some infos to main app
        /// <summary>
        /// OK button event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void btn_Ok_Click(object sender, RoutedEventArgs e)
        {
            // The Done button only raises the event; deleting the items is left to the host.
            FireDone();
        }

        /// <summary>
        /// Cancel button event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel leaves the ticks as they are and only notifies the host.
            FireCanceled();
        }

        /// <summary>
        /// Delete box check handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CompCtrlDeleteBox_Checked(object sender, RoutedEventArgs e)
        {
            // Checking and unchecking both raise Editing, so the host gets the full current
            // selection after every toggle.
            FireEditing();
        }

        /// <summary>
        /// Delete box uncheck handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CompCtrlDeleteBox_Unchecked(object sender, RoutedEventArgs e)
        {
            FireEditing();
        }

        /// <summary>
        /// Editing is raised on a later dispatcher pass, so selection is read after the current
        /// check or uncheck handling has finished. Nothing is queued when there are no subscribers.
        /// </summary>
        private void FireEditing()
        {
            if (null != Editing)
            {
                Dispatcher.BeginInvoke(() =>
                    {
                        bool isDelete = this.pageCollection.IsItemDeleted();
                        ICollection<int> deleteIndices = this.pageCollection.GetDeleteItemIndices();

                        Editing(this, new DeleteEventArgs(isDelete, deleteIndices));
                    });
            }
        }

        /// <summary>
        /// Unlike Editing, Done is raised synchronously on the button click; both values come from
        /// the same collection, so the flag is true exactly when the index list is non-empty.
        /// </summary>
        private void FireDone()
        {
            if (null != Done)
            {
                bool isDelete = this.pageCollection.IsItemDeleted();
                ICollection<int> deleteIndices = this.pageCollection.GetDeleteItemIndices();

                Done(this, new DeleteEventArgs(isDelete, deleteIndices));
            }
        }

        /// <summary>
        /// No payload is sent; the host decides what cancelling undoes.
        /// </summary>
        private void FireCanceled()
        {
            if (null != Canceled)
            {
                Canceled(this, EventArgs.Empty);
            }
        }
        #endregion

        #region helper method
        /// <summary>
        /// Can return null, so each caller checks before scrolling or reading the offset.
        /// </summary>
        private ScrollViewer GetScrollViewer()
        {
            return this.lbx_delete.ScrollViewer;
        }
        #endregion
    }
}
