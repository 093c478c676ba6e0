/*
 * Hosts a settings screen as a user control. Dependency properties for app name, title, icon,
 * orientation and theme background each route changes through a static callback to an instance
 * method that updates the header, title, icon or layout. Orientation changes resize the control,
 * switch visual state and push the orientation to each CompCtrlBase child added via AddItem. The
 * constructor swallows pointer and manipulation events and registers for page-state messages that
 * save the scroll offset and restore it on Loaded. The file also defines the messages and
 * messenger SelectPageViewModel uses to pass its serializer to listeners.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using Microsoft.Phone.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Diagnostics;
using BRARIBEX.Common.Controls.Utils;

namespace BRARIBEX.Common.Controls
{
    public partial class SettingPage : System.Windows.Controls.UserControl
    {
        #region DependencyProperty 初始化代碼
        public static readonly DependencyProperty AppNameProperty =
            DependencyProperty.Register("AppName", typeof(string), typeof(SettingPage),
                                        new PropertyMetadata(string.Empty, OnAppNameChanged));

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(SettingPage),
                                        new PropertyMetadata(string.Empty, OnTitleChanged));

        public static readonly DependencyProperty AppIconProperty =
            DependencyProperty.Register("AppIcon", typeof(ImageSource), typeof(SettingPage),
                                        new PropertyMetadata(null, OnAppIconChanged));

        public static readonly DependencyProperty PageOrientationProperty =
            DependencyProperty.Register("PageOrientation", typeof(PageOrientation), typeof(SettingPage),
                                        new PropertyMetadata(PageOrientation.PortraitUp, OnPageOrientationChanged));        

        public static readonly DependencyProperty ThemeBackgroundProperty =
            DependencyProperty.Register("ThemeBackground", typeof(ThemeBackground), typeof(SettingPage),
                                        new PropertyMetadata(ThemeBackground.LIGHT,OnThemeBackgroundChanged));

        #region DependencyProperty definition
        /// <summary>
        /// Each static callback casts the owner with as and ignores any other DependencyObject,
        /// then passes typed old and new values to the instance handler; the same pattern repeats
        /// for every property below.
        /// </summary>
        private static void OnAppNameChanged(DependencyObject d,
                                             DependencyPropertyChangedEventArgs e)
        {
            SettingPage settingPage = d as SettingPage;
            if (settingPage != null)
            {
                settingPage.OnAppNameChanged(e.OldValue as string, e.NewValue as string);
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

        /// <summary>
        /// Callable directly or from the callback. AppName is set only when it differs, so the
        /// callback it triggers sees an equal value and the chain ends after one pass. The header
        /// shows the name lower-cased: "My App" displays as "my app", while null or empty shows an
        /// empty string.
        /// </summary>
        public void SetAppName(string appName)
        {
            if (AppName != appName)
                AppName = appName;
            if (!string.IsNullOrEmpty(appName))
                App_Header.Text = appName.ToLower();
            else
                App_Header.Text = "";

        }

        private static void OnTitleChanged(DependencyObject d,
                                           DependencyPropertyChangedEventArgs e)
        {
            SettingPage settingPage = d as SettingPage;
            if (settingPage != null)
            {
                settingPage.OnTitleChanged(e.OldValue as string, e.NewValue as string);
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

        /// <summary>
        /// Mirrors SetAppName but shows the title upper-cased, so "Settings" displays as
        /// "SETTINGS".
        /// </summary>
        public void SetTitle(string title)
        {
            if (Title != title)
                Title = title;
            if (!string.IsNullOrEmpty(title))
                Title_placeholder.Text = title.ToUpper();
            else
                Title_placeholder.Text = "";
        }

        private static void OnAppIconChanged(DependencyObject d,
                                             DependencyPropertyChangedEventArgs e)
        {
            SettingPage settingPage = d as SettingPage;
            if (settingPage != null)
            {
                settingPage.OnAppIconChanged(e.OldValue as ImageSource, e.NewValue as ImageSource);
            }
        }

        public ImageSource AppIcon
        {
            get { return GetValue(AppIconProperty) as ImageSource; }
            set { SetValue(AppIconProperty, value); }
        }

        private void OnAppIconChanged(ImageSource oldValue, ImageSource newValue)
        {
            SetAppIcon(newValue);
        }

        /// <summary>
        /// A null icon only collapses the image and leaves its previous Source in place; a non-null
        /// icon is shown and assigned.
        /// </summary>
        private void SetAppIcon(ImageSource appIcon)
        {
            if (appIcon == null)
            {
                this.App_Icon.Visibility = Visibility.Collapsed;
                return;
            }

            this.App_Icon.Visibility = Visibility.Visible;
            this.App_Icon.Source = appIcon;
        }

        #region StartEffect
        /// <summary>
        /// Stays false until the Dispatcher runs the callback queued in SettingPage_Loaded, so
        /// orientation changes before then pass false to StartEffect.
        /// </summary>
        private bool isOrientationChangeAnimationEnabled;
        private static void OnPageOrientationChanged(DependencyObject d,
                                                     DependencyPropertyChangedEventArgs e)
        {
            SettingPage settingPage = d as SettingPage;
            if (settingPage != null)
            {
                settingPage.OnPageOrientationChanged((PageOrientation)e.OldValue, (PageOrientation)e.NewValue);
            }
        }

        public PageOrientation PageOrientation
        {
            get { return (PageOrientation)GetValue(PageOrientationProperty); }
            set { this.SetValue(PageOrientationProperty, value); }
        }
        private void OnPageOrientationChanged(PageOrientation oldValue, PageOrientation newValue)
        {
            ChangeOrientation(newValue);
        }

        /// <summary>
        /// Public so it can be attached to a page's OrientationChanged event; it only forwards the
        /// orientation into the dependency property, whose callback runs ChangeOrientation when the
        /// value differs.
        /// </summary>
        public void SettingsPageOrientedChanged(object sender, OrientationChangedEventArgs e)
        {
            PageOrientation = e.Orientation;
        }
        private void ChangeOrientation(PageOrientation orientation)
        {
            try
            {
                // The orientation name is also used as the visual state name below, so
                // VisualStateManager looks for a state named after the PageOrientation member.
                OrientationChangeEffect.GetInstance().StartEffect(LayoutRoot, LayoutSubRoot, orientation.ToString(), this.isOrientationChangeAnimationEnabled);
                if (orientation == PageOrientation.LandscapeLeft)
                {
                    // Both landscape values give 800 by 480; every other orientation, portrait
                    // included, gives 480 by 800.
                    userControl.Width = 800;
                    userControl.Height = 480;
                }
                else if (orientation == PageOrientation.LandscapeRight)
                {
                    userControl.Width = 800;
                    userControl.Height = 480;
                }
                else
                {
                    userControl.Width = 480;
                    userControl.Height = 800;
                }
                VisualStateManager.GoToState(this, orientation.ToString(), true);

                // Only children present now are updated; controls added later through AddItem keep
                // their own orientation until the next change.
                foreach (var control in Stack1.Children)
                {
                    var page = control as CompCtrlBase;
                    if (page != null)
                    {
                        page.PageOrientation = orientation;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed so it does not escape the property-change
                // callback; steps after the failing one are skipped.
                DebugUtil.LogError("[SettingPage] ChangeOrientation exception raised: {0}, {1})", 
                    ex.Message, ex.StackTrace);
            }
        }
        #endregion StartEffect

        private static void OnThemeBackgroundChanged(DependencyObject d,
                                            DependencyPropertyChangedEventArgs e)
        {
            SettingPage settingPage = d as SettingPage;
            if (settingPage != null)
            {
                settingPage.OnThemeBackgroundChanged((ThemeBackground)e.OldValue, (ThemeBackground)e.NewValue);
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
            // LIGHT paints a black root background with white title and header text; other values
            // leave the current brushes as they are.
            if (background == ThemeBackground.LIGHT)
            {
                this.LayoutRoot.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0, 0, 0));
                this.Title_placeholder.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255));
                this.App_Header.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255));
            }   
        }
        
        #endregion
        #endregion

        /// <summary>
        /// Holds a restored scroll offset until Loaded applies it; 0 means nothing to restore.
        /// </summary>
        private double toRestoreScrollOffset;

        public SettingPage()
        {
            this.InitializeComponent();
            this.Loaded += SettingPage_Loaded;
            // Catch Mouse events.
            this.MouseLeftButtonDown += (object s, MouseButtonEventArgs e) => { e.Handled = true; };
            this.MouseLeftButtonUp += (object s, MouseButtonEventArgs e) => { e.Handled = true; };

            // Marking manipulation events handled, like the mouse events above, keeps them from
            // bubbling past this control.
            this.ManipulationStarted += (object s, ManipulationStartedEventArgs e) => { e.Handled = true; };
            this.ManipulationDelta += (object s, ManipulationDeltaEventArgs e) => { e.Handled = true; };
            this.ManipulationCompleted += (object s, ManipulationCompletedEventArgs e) => { e.Handled = true; };

            // The first registration routes save messages and the second routes restore messages;
            // both handle a single double, so the reader stays in step with the writer.
            PageStateMessenger<SettingPageSavePageStateMessage, SettingPageRestorePageStateMessage>.Register(this,
                msg => OnSavePageState(msg));

            PageStateMessenger<SettingPageSavePageStateMessage, SettingPageRestorePageStateMessage>.Register(this,
                msg => OnRestorePageState(msg));
        }

        private void OnSavePageState(SettingPageSavePageStateMessage msg)
        {
            msg.Serializer.Serialize(this.itemViewer.VerticalOffset);
        }

        private void OnRestorePageState(SettingPageRestorePageStateMessage msg)
        {
            toRestoreScrollOffset = msg.Deserializer.DeserializeDouble();
        }

        private void SettingPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Applies the restored offset once and clears it so a later Loaded does not scroll
            // again; offsets of 0 or less are skipped.
            if (toRestoreScrollOffset > 0)
            {
                this.itemViewer.ScrollToVerticalOffset(toRestoreScrollOffset);
                toRestoreScrollOffset = 0;
            }

            // Enabling animation on a later Dispatcher turn keeps orientation changes applied
            // during loading unanimated.
            this.Dispatcher.BeginInvoke(() =>
            {
                isOrientationChangeAnimationEnabled = true;
            });
        }

        
        /// <summary>
        /// Appends to the stack; the new item gets no orientation until PageOrientation next
        /// changes.
        /// </summary>
        public void AddItem(UserControl item)
        {
            Stack1.Children.Add(item);
        }
    }

    /// <summary>
    /// Carries the serializer from SelectPageViewModel.OnSavePageState after it has written the
    /// selected index, so receivers write after that value.
    /// </summary>
    class SelectPageSavePageStateMessage
    {
        public SelectPageSavePageStateMessage(PrimitiveSerializer serializer)
        {
            Serializer = serializer;
        }

        public PrimitiveSerializer Serializer { get; private set; }
    }

    /// <summary>
    /// Carries the deserializer the same way; receivers must read exactly what the save receivers
    /// wrote, in the same order.
    /// </summary>
    class SelectPageRestorePageStateMessage
    {
        public SelectPageRestorePageStateMessage(PrimitiveDeserializer deserializer)
        {
            Deserializer = deserializer;
        }

        public PrimitiveDeserializer Deserializer { get; private set; }
    }

    /// <summary>
    /// Names the messenger type closed over the two SelectPage messages, so SelectPageViewModel can
    /// send them through SelectPageMessenger.
    /// </summary>
    class SelectPageMessenger : PageStateMessenger<SelectPageSavePageStateMessage, SelectPageRestorePageStateMessage>
    {
    }
}
