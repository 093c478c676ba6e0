/*
 * Loads a fixed web page into the browser control and shows an indeterminate progress bar while it
 * loads. The first Loaded event attaches the navigation handlers and starts the navigation.
 * Navigating shows the progress bar, and both a finished and a failed navigation hide it and show
 * the browser.
 */
using Microsoft.Phone.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;

namespace BRARIBEX.Common.Controls
{
    public partial class PageHTMLContent : PhoneApplicationPage
    {
        public PageHTMLContent()
        {
            InitializeComponent();
            // Handlers are attached in the first Loaded only; Loaded fires again each time the page
            // returns to the visual tree, and the form the user filled in must stay.
            this.Loaded += OnLoaded;
        }

        public void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= OnLoaded;
            browser.Navigating += BrowserNavigating;
            browser.Navigated += BrowserNavigated;
            browser.NavigationFailed += BrowserNavigationFailed;
            // The handlers are attached before Navigate is called so the first Navigating event
            // already shows the progress bar.
            browser.Navigate(new Uri("http://www.support.example/www/CS_Mail.aspx"));
        }

        private void BrowserNavigated(object sender, NavigationEventArgs e)
        {
            ShowProgressBar(false);
            ShowBrowser(true);
        }

        private void BrowserNavigating(object sender, Microsoft.Phone.Controls.NavigatingEventArgs e)
        {
            ShowProgressBar(true);
        }

        private void BrowserNavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            ShowProgressBar(false);
            // A failed load is handled like a finished one, so the progress bar stops and the
            // browser is shown.
            ShowBrowser(true);
        }

        public void ShowBrowser(bool show)
        {
            browser.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }

        public void ShowProgressBar(bool show)
        {
            progressBar.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            // IsIndeterminate follows the visibility, so the animation stops whenever the bar is
            // collapsed.
            progressBar.IsIndeterminate = show;
        }
    }
}
