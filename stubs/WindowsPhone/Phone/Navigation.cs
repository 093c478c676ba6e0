// Stand-in for System.Windows.Navigation: a page's way to its frame (NavigationService) and the
// event data of navigations, of the frame and of the web browser.
namespace System.Windows.Navigation
{
    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);

    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);

    public sealed class NavigationService
    {
        private readonly Microsoft.Phone.Controls.PhoneApplicationFrame m_frame;

        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame)
        {
            m_frame = frame;
        }

        /// <summary>Navigates the page's frame to the page of the XAML path (see PhoneApplicationFrame).</summary>
        public bool Navigate(Uri source)
        {
            return m_frame.Navigate(source);
        }
    }

    public sealed class NavigationEventArgs : EventArgs
    {
        internal NavigationEventArgs(object content, Uri uri)
        {
            Content = content;
            Uri = uri;
        }

        /// <summary>The page navigated to (null for a web page or when the app is left).</summary>
        public object Content { get; private set; }

        public Uri Uri { get; private set; }
    }

    public sealed class NavigationFailedEventArgs : EventArgs
    {
        internal NavigationFailedEventArgs(Uri uri, Exception exception)
        {
            Uri = uri;
            Exception = exception;
        }

        public Uri Uri { get; private set; }

        public Exception Exception { get; private set; }

        /// <summary>Set by a handler that dealt with the failure; else it goes on as unhandled.</summary>
        public bool Handled { get; set; }
    }
}
