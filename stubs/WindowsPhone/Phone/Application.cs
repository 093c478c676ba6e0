// Stand-in for System.Windows.Application: the running app (its resources, the element the phone
// shows, its lifetime objects, the report of exceptions nothing caught). Application.LoadComponent
// is in Xaml/.
using System.Collections;
using System.Collections.Generic;

namespace System.Windows
{
    public partial class Application
    {
        private static Application s_current;

        private readonly List<object> m_lifetimeObjects = new List<object>();
        private readonly List<IApplicationService> m_startedServices = new List<IApplicationService>();
        private UIElement m_rootVisual;

        public Application()
        {
            s_current = this;
            Resources = new ResourceDictionary();
        }

        public static Application Current
        {
            get { return s_current; }
        }

        public ResourceDictionary Resources { get; set; }

        /// <summary>The element the phone shows: setting it shows its tree (Loaded is raised in it).</summary>
        public UIElement RootVisual
        {
            get { return m_rootVisual; }
            set
            {
                m_rootVisual = value;
                LoadedTracker.SetRoot(value);
            }
        }

        /// <summary>Objects that live as long as the app; services among them are started with it.</summary>
        public IList ApplicationLifetimeObjects
        {
            get { return m_lifetimeObjects; }
        }

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        /// <summary>
        /// Raises UnhandledException of the running app for an exception nothing caught; true when
        /// a handler marked it handled.
        /// </summary>
        internal static bool ReportUnhandledException(Exception exception)
        {
            Application application = s_current;
            EventHandler<ApplicationUnhandledExceptionEventArgs> handler = application == null ? null : application.UnhandledException;
            if (handler == null)
            {
                return false;
            }
            ApplicationUnhandledExceptionEventArgs e = new ApplicationUnhandledExceptionEventArgs(exception, false);
            handler(application, e);
            return e.Handled;
        }

        /// <summary>Starts the lifetime objects that are services and not started yet.</summary>
        internal void StartServices()
        {
            foreach (object item in m_lifetimeObjects.ToArray())
            {
                IApplicationService service = item as IApplicationService;
                if (service != null && !m_startedServices.Contains(service))
                {
                    m_startedServices.Add(service);
                    service.StartService(new ApplicationServiceContext());
                }
            }
        }

        /// <summary>Stops the started services, the last started first.</summary>
        internal void StopServices()
        {
            for (int i = m_startedServices.Count - 1; i >= 0; i--)
            {
                m_startedServices[i].StopService();
            }
            m_startedServices.Clear();
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled)
        {
            ExceptionObject = ex;
            Handled = handled;
        }

        public Exception ExceptionObject { get; set; }

        public bool Handled { get; set; }
    }

    /// <summary>An object of ApplicationLifetimeObjects that starts and stops with the app.</summary>
    public interface IApplicationService
    {
        void StartService(ApplicationServiceContext context);

        void StopService();
    }

    public sealed class ApplicationServiceContext
    {
        internal ApplicationServiceContext()
        {
        }
    }
}
