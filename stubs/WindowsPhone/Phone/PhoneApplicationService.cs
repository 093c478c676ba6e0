// Stand-in for Microsoft.Phone.Shell.PhoneApplicationService: the app's lifetime events, raised
// when the phone launches, deactivates, activates or closes the app (WindowsPhone.StandIn.Lifetime),
// and the State kept for the app while it is away (one per process here).
using System;
using System.Collections.Generic;
using System.Windows;

namespace Microsoft.Phone.Shell
{
    public class PhoneApplicationService : IApplicationService
    {
        /// <summary>
        /// State lives in a static dictionary, so it outlives any service instance and a Close;
        /// only RaiseLaunching empties it, whereas on the phone a closed app's State is discarded.
        /// </summary>
        private static readonly Dictionary<string, object> s_state = new Dictionary<string, object>();
        private static PhoneApplicationService s_current;

        public PhoneApplicationService()
        {
            s_current = this;
        }

        /// <summary>The app's service (the one App.xaml declares; one is made when none is).</summary>
        public static PhoneApplicationService Current
        {
            get
            {
                if (s_current == null)
                {
                    new PhoneApplicationService();
                }
                return s_current;
            }
        }

        public IDictionary<string, object> State
        {
            get { return s_state; }
        }

        public event EventHandler<LaunchingEventArgs> Launching;

        public event EventHandler<ActivatedEventArgs> Activated;

        public event EventHandler<DeactivatedEventArgs> Deactivated;

        public event EventHandler<ClosingEventArgs> Closing;

        public void StartService(ApplicationServiceContext context)
        {
            s_current = this;
        }

        public void StopService()
        {
        }

        internal void RaiseLaunching()
        {
            // A launched app starts with no saved state.
            s_state.Clear();
            EventHandler<LaunchingEventArgs> handler = Launching;
            if (handler != null)
            {
                handler(this, new LaunchingEventArgs());
            }
        }

        internal void RaiseActivated()
        {
            EventHandler<ActivatedEventArgs> handler = Activated;
            if (handler != null)
            {
                handler(this, new ActivatedEventArgs());
            }
        }

        internal void RaiseDeactivated()
        {
            EventHandler<DeactivatedEventArgs> handler = Deactivated;
            if (handler != null)
            {
                handler(this, new DeactivatedEventArgs());
            }
        }

        internal void RaiseClosing()
        {
            EventHandler<ClosingEventArgs> handler = Closing;
            if (handler != null)
            {
                handler(this, new ClosingEventArgs());
            }
        }
    }

    public sealed class LaunchingEventArgs : EventArgs
    {
        public LaunchingEventArgs()
        {
        }
    }

    /// <summary>
    /// This stub's ActivatedEventArgs carries nothing, unlike the phone's, which tells whether the
    /// app instance was preserved.
    /// </summary>
    public sealed class ActivatedEventArgs : EventArgs
    {
        public ActivatedEventArgs()
        {
        }
    }

    public sealed class DeactivatedEventArgs : EventArgs
    {
        public DeactivatedEventArgs()
        {
        }
    }

    public sealed class ClosingEventArgs : EventArgs
    {
        public ClosingEventArgs()
        {
        }
    }
}
