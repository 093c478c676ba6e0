// Stand-in: what the phone itself shows and does on behalf of the program (message boxes, the end
// of the run). The host program (stubs/PhoneHost) and the tests read it; nothing of the real
// platform has this class.
using System;
using System.Collections.Generic;

namespace WindowsPhone.StandIn
{
    public static class Phone
    {
        private static readonly object s_lock = new object();
        private static readonly List<string> s_messages = new List<string>();

        /// <summary>Raised with the text of each message box the program shows.</summary>
        public static event Action<string> MessageShown;

        /// <summary>Raised when the program ends its own run (XNA Game.Exit).</summary>
        public static event Action Exited;

        /// <summary>The texts of the message boxes shown so far, oldest first.</summary>
        public static IList<string> Messages
        {
            get { lock (s_lock) { return s_messages.ToArray(); } }
        }

        /// <summary>True once the program has ended its run.</summary>
        public static bool HasExited { get; private set; }

        /// <summary>Starts a new run: no messages shown and not ended.</summary>
        public static void Reset()
        {
            lock (s_lock) { s_messages.Clear(); }
            HasExited = false;
        }

        /// <summary>Runs what the app's dispatcher has queued; returns how many actions ran.</summary>
        public static int DoEvents()
        {
            return System.Windows.Threading.Dispatcher.Current.RunPending();
        }

        /// <summary>
        /// Moves the host's clock on: each DispatcherTimer ticks as often as its interval has passed
        /// (in time order; one with no interval ticks once), and the dispatcher's queue is run after
        /// each tick and at the end.
        /// </summary>
        public static void AdvanceClock(TimeSpan time)
        {
            if (time < TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException("time");
            }
            TimeSpan until = System.Windows.Threading.HostClock.Now + time;
            HashSet<System.Windows.Threading.DispatcherTimer> tickedWithoutInterval = new HashSet<System.Windows.Threading.DispatcherTimer>();
            DoEvents();
            while (true)
            {
                System.Windows.Threading.DispatcherTimer timer = System.Windows.Threading.DispatcherTimer.NextDue(until, tickedWithoutInterval);
                if (timer == null)
                {
                    break;
                }
                if (timer.Interval == TimeSpan.Zero)
                {
                    tickedWithoutInterval.Add(timer);
                }
                if (timer.Due > System.Windows.Threading.HostClock.Now)
                {
                    System.Windows.Threading.HostClock.Now = timer.Due;
                }
                timer.RaiseTick();
                DoEvents();
            }
            System.Windows.Threading.HostClock.Now = until;
            DoEvents();
        }

        /// <summary>Waits until the app's dispatcher has work or the time is up.</summary>
        public static bool WaitForWork(TimeSpan timeout)
        {
            return System.Windows.Threading.Dispatcher.Current.WaitForWork(timeout);
        }

        internal static void ShowMessage(string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException("text");
            }
            lock (s_lock) { s_messages.Add(text); }
            Action<string> handler = MessageShown;
            if (handler != null)
            {
                handler(text);
            }
        }

        internal static void Exit()
        {
            HasExited = true;
            Action handler = Exited;
            if (handler != null)
            {
                handler();
            }
        }
    }
}
