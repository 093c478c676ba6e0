/*
 * Consent screen that shows a title, consent texts and a privacy-statement link, with allow and
 * cancel buttons whose labels come from localized resources. Each tap on a button or the link is
 * logged and then raises Allowed, Canceled or LinkClicked, with this control as sender and no
 * data. Content arrives through string dependency properties; their change handlers copy the value
 * into named text elements and turn null into an empty string. A PageOrientation change runs an
 * orientation effect on the layout roots and then switches visual state. The effect's animation
 * stays off until just after the control has loaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Phone.Controls;
using System.Windows.Media.Animation;
using System.Windows.Ink;

using Microsoft.Phone.Shell;
using System.Diagnostics;
using BRARIBEX.Common.Controls.Utils;

namespace BRARIBEX.Common.Controls
{
    public partial class ConsentPage : UserControl
    {
        public ConsentPage()
        {
            InitializeComponent();

            //
            // Only here will call the APIs of LocalizedStrings directly
            //
            this.btn_app_btn_l.Content = LocalizedStrings.GetResourceString("AutoTranslated_ALLOW");
            this.btn_app_btn_r.Content = LocalizedStrings.GetResourceString("AutoTranslated_CANCEL");

            //
            // The event of ConsentPage loaded
            //
            this.Loaded += new RoutedEventHandler(ConsentPage_Loaded);

            //
            // The event of Button click
            //
            this.btn_app_btn_l.Click += new RoutedEventHandler(btn_Ok_Click);
            // Both handlers only log and raise an event; this control takes no further action of
            // its own on allow or cancel.
            this.btn_app_btn_r.Click += new RoutedEventHandler(btn_Cancel_Click);

            //
            // The event of TextBlock Mouse Left Click
            //
            this.Privacy_Statement.MouseLeftButtonUp += new MouseButtonEventHandler(Privacy_Statement_MouseLeftButtonUp);
        }

        //
        // Orientation change animation stays off until the page has loaded.
        //
        private Boolean isOrientationChangeAnimationEnabled = false;

        //
        // The event of ConsentPage loaded
        //
        private void ConsentPage_Loaded(object sender, RoutedEventArgs e)
        {
            // The flag is set through BeginInvoke, so it turns true only after the current Loaded
            // dispatch has finished. An orientation change applied before that point reaches
            // ChangeOrientation with the flag still false, so its effect is not animated.
            this.Dispatcher.BeginInvoke(
                () =>
                {
                    isOrientationChangeAnimationEnabled = true;
                });
        }

        //
        // Ok button Click Event Handler
        //
        private void btn_Ok_Click(object sender, RoutedEventArgs e)
        {
            DebugUtil.LogReg("[ConsentPage] btn_Ok_Click");

            this.FireAllowed();
        }

        //
        // Cancel button Click Event Handler
        //
        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            DebugUtil.LogReg("[ConsentPage] btn_Cancel_Click");

            this.FireCanceled();
        }

        //
        // The event of TextBlock Mouse Left Click
        //
        private void Privacy_Statement_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            DebugUtil.LogReg("[ConsentPage] Privacy_Statement_MouseLeftButtonUp");

            // Tapping the privacy-statement text only raises LinkClicked; opening whatever the
            // text refers to is left to subscribers.
            this.FireLinkClicked();
        }

        private void FireAllowed()
        {
            // With no subscribers the event is skipped and only the click log remains. Handlers
            // get EventArgs.Empty, so all they learn is which action occurred; the same pattern
            // applies to Canceled and LinkClicked below.
            if (this.Allowed != null)
            {
                DebugUtil.LogReg("[ConsentPage] fire Allowed event");
                this.Allowed(this, EventArgs.Empty);
            }
        }

        private void FireCanceled()
        {
            if (this.Canceled != null)
            {
                DebugUtil.LogReg("[ConsentPage] fire Canceled event");
                this.Canceled(this, EventArgs.Empty);
            }
        }

        private void FireLinkClicked()
        {
            if (this.LinkClicked != null)
            {
                DebugUtil.LogReg("[ConsentPage] fire FireLinkClicked event");
                this.LinkClicked(this, EventArgs.Empty);
            }
        }

        #region \u5be6\u4f5c\u76f8\u95dc\u7684Event

        /// <summary>
        /// None of the three events carries data, so a subscriber that needs the shown texts reads
        /// them from the properties of this control.
        /// </summary>
        public event EventHandler Allowed;

        public event EventHandler Canceled;

        public event EventHandler LinkClicked;
        #endregion

        #region \u5be6\u4f5c\u76f8\u95dc\u7684DependencyProperty

        //
        // Page orientation, Used to switch the LandscapeLeft & LandscapeRight
        //
        #region MyAPI framework provide - DependencyProperty - PageOrientation

        public static readonly DependencyProperty PageOrientationProperty =
            DependencyProperty.Register("PageOrientation",
                                        typeof(PageOrientation),
                                        typeof(ConsentPage),
                                        new PropertyMetadata(PageOrientation.PortraitUp, new PropertyChangedCallback(OnPageOrientationChanged)));

        private static void OnPageOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var object_ = d as ConsentPage;
            if (null != object_)
            {
                object_.OnPageOrientationChanged((PageOrientation)e.OldValue, (PageOrientation)e.NewValue);
            }
        }

        public PageOrientation PageOrientation
        {
            get { return (PageOrientation)GetValue(PageOrientationProperty); }
            set { SetValue(PageOrientationProperty, value); }
        }

        private void OnPageOrientationChanged(PageOrientation oldValue, PageOrientation newValue)
        {
            // The default is PortraitUp, so this runs first when another orientation is set.
            this.ChangeOrientation(newValue);

        }

        //
        // Change the page orientation to LandscapeLeft & LandscapeRight
        //
        private void ChangeOrientation(PageOrientation orientation)
        {
            try
            {
                // The effect receives both layout roots, the target state name and the animation
                // flag, e.g. LandscapeRight with false before loading has finished and true
                // afterwards. It runs before the visual-state switch.
                OrientationChangeEffect.GetInstance().StartEffect(this.LayoutRoot, this.LayoutSubRoot, orientation.ToString(), isOrientationChangeAnimationEnabled);
                
                // If StartEffect throws, this switch is skipped and the current visual state
                // remains; the exception only goes to the log below.
                VisualStateManager.GoToState(this, orientation.ToString(), true);
            }
            catch (Exception expException)
            {
                DebugUtil.LogError("[ConsentPage] ChangeOrientation exception raised: {0}, {1})",
                                   expException.Message, expException.StackTrace);
            }
        }
        #endregion





        #region MyAPI framework provide - DependencyProperty - ConsentTitle

        /// <summary>
        /// The default is the empty string, so the change handler first runs when a different
        /// title, or null, is assigned.
        /// </summary>
        public static readonly DependencyProperty ConsentTitleProperty =
            DependencyProperty.Register("ConsentTitle",
                                        typeof(string),
                                        typeof(ConsentPage),
                                        new PropertyMetadata("", new PropertyChangedCallback(OnConsentTitleChanged)));

        private static void OnConsentTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var object_ = d as ConsentPage;
            if (null != object_)
            {
                object_.OnConsentTitleChanged(e.OldValue as string, e.NewValue as string);
            }
        }

        public string ConsentTitle
        {
            get { return GetValue(ConsentTitleProperty) as string; }
            set { SetValue(ConsentTitleProperty, value); }
        }

        private void OnConsentTitleChanged(string oldValue, string newValue)
        {
            this.SetConsentTitle(newValue);
        }

        private void SetConsentTitle(string title)
        {
            // Null becomes an empty header text, so this path never passes null to the header.
            if (null == title)
            {
                this.App_Header.Text = "";
                return;
            }

            this.App_Header.Text = title;

        }

        #endregion







        #region MyAPI framework provide - DependencyProperty - APConsentContent

        public static readonly DependencyProperty APConsentContentProperty =
            DependencyProperty.Register("APConsentContent",
                                        typeof(string),
                                        typeof(ConsentPage),
                                        new PropertyMetadata("", new PropertyChangedCallback(OnAPConsentContentChanged)));

        private static void OnAPConsentContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var object_ = d as ConsentPage;
            if (null != object_)
            {
                object_.OnAPConsentContentChanged(e.OldValue as string, e.NewValue as string);
            }
        }

        public string APConsentContent
        {
            get { return GetValue(APConsentContentProperty) as string; }
            set { SetValue(APConsentContentProperty, value); }
        }

        private void OnAPConsentContentChanged(string oldValue, string newValue)
        {
            this.SetAPConsentContent(newValue);
        }

        private void SetAPConsentContent(string content)
        {           
            // A null value only clears the text and returns early, so the visibility settings
            // below stay as an earlier call left them.
            if (content == null)
            {
                this.APConsent_Content.Text = "";
                return;
            }

            this.APConsent_Content.Text = content;
            // Any non-null content makes both the content and textBlock0 visible, even an empty
            // string assigned after a null. No code in this control sets them back to hidden.
            this.APConsent_Content.Visibility = Visibility.Visible;
            this.textBlock0.Visibility = Visibility.Visible;
        }

        #endregion






        #region MyAPI framework provide - DependencyProperty - ConsentContent

        public static readonly DependencyProperty ConsentContentProperty =
            DependencyProperty.Register("ConsentContent",
                                        typeof(string),
                                        typeof(ConsentPage),
                                        new PropertyMetadata("", new PropertyChangedCallback(OnConsentContentChanged)));

        private static void OnConsentContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var object_ = d as ConsentPage;
            if (null != object_)
            {
                object_.OnConsentContentChanged(e.OldValue as string, e.NewValue as string);
            }
        }

        public string ConsentContent
        {
            get { return GetValue(ConsentContentProperty) as string; }
            set { SetValue(ConsentContentProperty, value); }
        }

        private void OnConsentContentChanged(string oldValue, string newValue)
        {
            this.SetConsentContent(newValue);
        }

        private void SetConsentContent(string content)
        {
            if (content == null)
            {
                this.Consent_Content.Text = "";
                return;
            }

            this.Consent_Content.Text = content;
        }

        #endregion







        #region MyAPI framework provide - DependencyProperty - ConsentLink

        public static readonly DependencyProperty ConsentLinkProperty =
            DependencyProperty.Register("ConsentLink",
                                        typeof(string),
                                        typeof(ConsentPage),
                                        new PropertyMetadata("", new PropertyChangedCallback(OnConsentLinkChanged)));

        private static void OnConsentLinkChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var object_ = d as ConsentPage;
            if (null != object_)
            {
                object_.OnConsentLinkChanged(e.OldValue as string, e.NewValue as string);
            }
        }

        public string ConsentLink
        {
            get { return GetValue(ConsentLinkProperty) as string; }
            set { SetValue(ConsentLinkProperty, value); }
        }

        private void OnConsentLinkChanged(string oldValue, string newValue)
        {
            this.SetConsentLink(newValue);
        }

        private void SetConsentLink(string link)
        {
            // Null clears the link text. Otherwise the text is shown as given, and tapping it
            // raises LinkClicked whatever it contains.
            if (link == null)
            {
                this.Privacy_Statement.Text = "";
                return;
            }

            this.Privacy_Statement.Text = link;
        }


        #endregion
        #endregion
     }
  
}
