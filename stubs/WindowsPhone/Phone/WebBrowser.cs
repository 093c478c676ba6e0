// Stand-in for Microsoft.Phone.Controls.WebBrowser: keeps the address it is sent to and, as there
// is no network here, answers each navigation through the dispatcher with Navigating and then
// NavigationFailed.
using System;
using System.ComponentModel;
using System.Net;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Microsoft.Phone.Controls
{
    public class NavigatingEventArgs : CancelEventArgs
    {
        internal NavigatingEventArgs(Uri uri)
        {
            Uri = uri;
        }

        public Uri Uri { get; private set; }
    }

    public sealed class WebBrowser : Control
    {
        private Uri m_source;

        public WebBrowser()
        {
        }

        /// <summary>The address the browser was last sent to.</summary>
        public Uri Source
        {
            get { return m_source; }
            set { Navigate(value); }
        }

        public event EventHandler<NavigatingEventArgs> Navigating;

        public event EventHandler<NavigationEventArgs> Navigated;

        public event NavigationFailedEventHandler NavigationFailed;

        public void Navigate(Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException("uri");
            }
            m_source = uri;
            Dispatcher.BeginInvoke(() =>
            {
                NavigatingEventArgs navigating = new NavigatingEventArgs(uri);
                EventHandler<NavigatingEventArgs> starting = Navigating;
                if (starting != null)
                {
                    starting(this, navigating);
                }
                if (navigating.Cancel)
                {
                    return;
                }
                NavigationFailedEventHandler failed = NavigationFailed;
                if (failed != null)
                {
                    // This stub never raises Navigated: each navigation that is not cancelled ends
                    // here with a ConnectFailure WebException, unlike the phone's browser, which
                    // loads pages it can reach.
                    failed(this, new NavigationFailedEventArgs(uri, new WebException("There is no network on this phone.", WebExceptionStatus.ConnectFailure)));
                }
            });
        }
    }
}
