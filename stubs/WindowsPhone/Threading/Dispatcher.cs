// Stand-in for System.Windows.Threading.Dispatcher: one queue for the app's UI thread that any
// thread may add to. The host (and tests) run what is queued with Phone.DoEvents().
using System.Collections.Generic;
using System.Threading;

namespace System.Windows.Threading
{
    public sealed class Dispatcher
    {
        private static readonly Dispatcher s_current = new Dispatcher();

        private readonly Queue<Action> m_queue = new Queue<Action>();

        private Dispatcher()
        {
        }

        internal static Dispatcher Current
        {
            get { return s_current; }
        }

        public bool CheckAccess()
        {
            // The stand-in has no thread affinity: whoever drives the app is its UI thread.
            return true;
        }

        public DispatcherOperation BeginInvoke(Action a)
        {
            if (a == null)
            {
                throw new ArgumentNullException("a");
            }
            lock (m_queue)
            {
                m_queue.Enqueue(a);
                Monitor.PulseAll(m_queue);
            }
            return new DispatcherOperation();
        }

        public DispatcherOperation BeginInvoke(Delegate d, params object[] args)
        {
            if (d == null)
            {
                throw new ArgumentNullException("d");
            }
            return BeginInvoke(() => d.DynamicInvoke(args));
        }

        /// <summary>Runs what is queued, including what those actions queue; returns how many ran.</summary>
        internal int RunPending()
        {
            int count = 0;
            while (true)
            {
                Action next;
                lock (m_queue)
                {
                    if (m_queue.Count == 0)
                    {
                        return count;
                    }
                    next = m_queue.Dequeue();
                }
                next();
                count++;
            }
        }

        /// <summary>Waits until something is queued or the time is up; true when something is.</summary>
        internal bool WaitForWork(TimeSpan timeout)
        {
            lock (m_queue)
            {
                if (m_queue.Count > 0)
                {
                    return true;
                }
                Monitor.Wait(m_queue, timeout);
                return m_queue.Count > 0;
            }
        }
    }

    public sealed class DispatcherOperation
    {
        internal DispatcherOperation()
        {
        }
    }
}
