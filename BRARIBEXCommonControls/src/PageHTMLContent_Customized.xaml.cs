/*
 * Shows a web page in a browser control, with an indeterminate progress bar while a navigation is
 * pending. On the first Loaded event it attaches the browser's navigation handlers and starts one
 * fixed navigation; those handlers then switch the progress bar and the browser between visible
 * and collapsed. Orientation changes resize the browser and rotate and shift the whole layout root
 * with a render transform so the content fits the new orientation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using System.Windows.Media;
using BRARIBEX.Common.Controls;
using BRARIBEX.Common.Controls.Utils;
using System.Windows.Navigation;

namespace BRARIBEX.Common.Controls
{
    public partial class PageHTMLContent_Customized : Microsoft.Phone.Controls.PhoneApplicationPage
    {
        public PageHTMLContent_Customized()
        {
            InitializeComponent();
 
            this.Loaded += OnLoaded;            
        }

        #region Orientation related
        /// <summary>
        /// Only PortraitUp, LandscapeLeft and LandscapeRight are handled; any other orientation
        /// leaves the browser size and the last transform as they were.
        /// </summary>
        protected override void OnOrientationChanged(OrientationChangedEventArgs e)
        {
            if (e.Orientation.ToString() == "PortraitUp")
            {
                // Portrait uses a 480 by 800 browser and a zero rotation and offset, which undoes
                // any landscape transform set earlier.
                this.browser.Height = 800;
                this.browser.Width = 480;

                //Rotate Transform transformation.
                RotateTransform rotateTransform = new RotateTransform();
                TranslateTransform translateTransform = new TranslateTransform();

                TransformGroup trans = new TransformGroup();
                translateTransform.X = 0;
                rotateTransform.Angle = 0;

                trans.Children.Add(rotateTransform);
                trans.Children.Add(translateTransform);

                this.LayoutRoot.RenderTransform = trans;
            }

            //From Portrait to Landscape Left.
            if (e.Orientation.ToString() == "LandscapeLeft")
            {
                this.browser.Height = 480;
                this.browser.Width = 800;

                RotateTransform rotateTransform = new RotateTransform();
                TranslateTransform translateTransform = new TranslateTransform();
                TransformGroup trans = new TransformGroup();
                // A TransformGroup applies its children in order: rotating 90 degrees maps (x, y)
                // to (-y, x), so the 480-high content lands at x from -480 to 0, and this shift of
                // 480 moves it back to 0 to 480.
                translateTransform.X = 480;
                rotateTransform.Angle = 90;

                trans.Children.Add(rotateTransform);

                trans.Children.Add(translateTransform);

                this.LayoutRoot.RenderTransform = trans;

            }

            //From Portrait to Landscape Right.
            if (e.Orientation.ToString() == "LandscapeRight")
            {
                this.browser.Height = 480;
                this.browser.Width = 800;

                RotateTransform rotateTransform = new RotateTransform();
                TranslateTransform translateTransform = new TranslateTransform();
                TransformGroup trans = new TransformGroup();
                // Rotating by -90 maps (x, y) to (y, -x), which puts the 800-wide content at y
                // from -800 to 0; shifting by 800 brings it back to 0 to 800.
                translateTransform.Y = 800;
                rotateTransform.Angle = -90;

                trans.Children.Add(rotateTransform);

                trans.Children.Add(translateTransform);

                this.LayoutRoot.RenderTransform = trans;
            }
        }
        #endregion

        /// <summary>
        /// Handlers are attached and the page navigates on the first Loaded only, so a page that
        /// loads again keeps its handlers single and the form the user filled in.
        /// </summary>
        public void OnLoaded(object sender, RoutedEventArgs e)
        {       
            this.Loaded -= OnLoaded;
            this.browser.Navigating += new EventHandler<NavigatingEventArgs>(BrowserNavigating);
            this.browser.Navigated += new EventHandler<System.Windows.Navigation.NavigationEventArgs>(BrowserNavigated);
            this.browser.NavigationFailed += new NavigationFailedEventHandler(BrowserNavigationFailed);
            // The Navigating handler runs for this request and shows the progress bar until
            // Navigated or NavigationFailed hides it.
            browser.Navigate(new Uri("http://www.support-portal.example/www/CS_Mail.aspx"));
        }

        private void BrowserNavigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            this.ShowProgressBar(false);
            this.ShowBrowser(true);
        }

        private void BrowserNavigating(object sender, NavigatingEventArgs e)
        {
            this.ShowProgressBar(true);
        }

        /// <summary>
        /// A failed load ends in the same state as a successful one: progress bar hidden, browser
        /// shown.
        /// </summary>
        private void BrowserNavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            this.ShowProgressBar(false);
            this.ShowBrowser(true);
        }

        public void ShowBrowser(bool show)
        {
            this.browser.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }

        public void ShowProgressBar(bool show)
        {
            this.progressBar.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            // IsIndeterminate follows visibility, so the progress animation runs only while the
            // bar is shown.
            this.progressBar.IsIndeterminate = show;
        }

    }
}
