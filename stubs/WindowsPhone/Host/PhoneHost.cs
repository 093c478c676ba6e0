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
