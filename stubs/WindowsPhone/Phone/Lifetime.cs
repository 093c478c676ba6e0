// Stand-in: what the phone does to the running app over its life (launch, sending it away and
// back, closing it). The host program (stubs/PhoneHost) and the tests call it; nothing of the real
// platform has this class.
using System;
using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace WindowsPhone.StandIn
{
    public static class Lifetime
    {
        private static readonly Uri s_external = new Uri("app://external/");

        /// <summary>
        /// The app starts: its lifetime services start and Launching is raised (State is empty).
        /// The host then navigates the app's frame to the first page.
        /// </summary>
        public static void Launch()
        {
            StartServices();
            PhoneApplicationService.Current.RaiseLaunching();
        }

        /// <summary>The app is sent away: the shown page is left (OnNavigatedFrom), then Deactivated.</summary>
        public static void Deactivate()
        {
            PhoneApplicationFrame frame = PhoneApplicationFrame.Root;
            if (frame != null)
            {
                frame.LeavePage(s_external);
            }
            PhoneApplicationService.Current.RaiseDeactivated();
        }

        /// <summary>
        /// The app comes back (its instance kept): Activated, then the page it showed is shown again
        /// (the frame's Navigated and the page's OnNavigatedTo).
        /// </summary>
        public static void Activate()
        {
            StartServices();
            PhoneApplicationService.Current.RaiseActivated();
            PhoneApplicationFrame frame = PhoneApplicationFrame.Root;
            if (frame != null)
            {
                frame.ReturnToPage();
            }
        }

        /// <summary>
        /// The user leaves the app with Back: the page is left, Closing is raised, the services
        /// stop and the app's run ends (Phone.HasExited).
        /// </summary>
        public static void Close()
        {
            PhoneApplicationFrame frame = PhoneApplicationFrame.Root;
            if (frame != null)
            {
                frame.LeavePage(s_external);
            }
            PhoneApplicationService.Current.RaiseClosing();
            Application application = Application.Current;
            if (application != null)
            {
                application.StopServices();
            }
            Phone.Exit();
        }

        private static void StartServices()
        {
            Application application = Application.Current;
            if (application != null)
            {
                application.StartServices();
            }
        }
    }
}
