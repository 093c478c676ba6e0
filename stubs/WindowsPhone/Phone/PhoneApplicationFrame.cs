// Stand-in for Microsoft.Phone.Controls.PhoneApplicationFrame: the frame that shows the app's
// pages. Navigate finds the page's class from its XAML path, creates it and shows it as Content,
// through the dispatcher as on the phone (the host runs it with Phone.DoEvents()).
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationFrame : ContentControl
    {
        private static PhoneApplicationFrame s_last;

        private readonly NavigationService m_navigationService;
        private Uri m_source;

        public PhoneApplicationFrame()
        {
            m_navigationService = new NavigationService(this);
            s_last = this;
        }

        public event NavigatedEventHandler Navigated;

        /// <summary>
        /// Raised when the page cannot be found or created; a failure no handler marks handled goes
        /// on to Application.UnhandledException, and when that leaves it unhandled too, out of the
        /// dispatcher to the host.
        /// </summary>
        public event NavigationFailedEventHandler NavigationFailed;

        /// <summary>The frame the phone shows: the app's RootVisual, else the frame made last.</summary>
        internal static PhoneApplicationFrame Root
        {
            get
            {
                Application application = Application.Current;
                PhoneApplicationFrame shown = application == null ? null : application.RootVisual as PhoneApplicationFrame;
                return shown ?? s_last;
            }
        }

        /// <summary>
        /// Navigates to the page of the XAML path ("/Page.xaml" in the app's assembly, or
        /// "/Assembly;component/Page.xaml"); the page is shown once the dispatcher runs.
        /// </summary>
        public bool Navigate(Uri source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            Dispatcher.BeginInvoke(() => NavigateNow(source));
            return true;
        }

        /// <summary>The shown page is left for somewhere outside the app.</summary>
        internal void LeavePage(Uri external)
        {
            PhoneApplicationPage page = Content as PhoneApplicationPage;
            if (page != null)
            {
                page.NavigatedFrom(new NavigationEventArgs(null, external));
            }
        }

        /// <summary>The page left with LeavePage is shown again.</summary>
        internal void ReturnToPage()
        {
            if (Content != null)
            {
                Show(Content, m_source);
            }
        }

        private void NavigateNow(Uri source)
        {
            object content;
            try
            {
                content = CreatePage(source);
            }
            catch (Exception ex)
            {
                NavigationFailedEventArgs failed = new NavigationFailedEventArgs(source, ex);
                NavigationFailedEventHandler handler = NavigationFailed;
                if (handler != null)
                {
                    handler(this, failed);
                }
                if (!failed.Handled && !Application.ReportUnhandledException(ex))
                {
                    ExceptionDispatchInfo.Capture(ex).Throw();
                }
                return;
            }
            PhoneApplicationPage old = Content as PhoneApplicationPage;
            if (old != null)
            {
                old.NavigatedFrom(new NavigationEventArgs(content, source));
            }
            Content = content;
            Show(content, source);
        }

        // The frame's Navigated, then the page's OnNavigatedTo, as on the phone.
        private void Show(object content, Uri source)
        {
            m_source = source;
            NavigationEventArgs e = new NavigationEventArgs(content, source);
            PhoneApplicationPage page = content as PhoneApplicationPage;
            if (page != null)
            {
                page.NavigationService = m_navigationService;
                page.TurnToSupported();
            }
            NavigatedEventHandler handler = Navigated;
            if (handler != null)
            {
                handler(this, e);
            }
            if (page != null)
            {
                page.NavigatedTo(e);
            }
        }

        private static object CreatePage(Uri source)
        {
            Application application = Application.Current;
            Assembly appAssembly = application != null ? application.GetType().Assembly : Assembly.GetEntryAssembly();
            Type type = XamlResources.FindClass(source, appAssembly);
            if (type == null)
            {
                throw new InvalidOperationException("No XAML was found at the location '" + source.OriginalString + "'.");
            }
            try
            {
                return Activator.CreateInstance(type);
            }
            catch (TargetInvocationException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }
    }
}
