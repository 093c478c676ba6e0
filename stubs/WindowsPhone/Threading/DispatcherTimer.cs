// Stand-in for System.Windows.Threading.DispatcherTimer: ticks on the host's clock, which moves
// only when the host (or a test) calls WindowsPhone.StandIn.Phone.AdvanceClock.
using System.Collections.Generic;

namespace System.Windows.Threading
{
    public class DispatcherTimer
    {
        // The running timers, in the order they were started.
        private static readonly List<DispatcherTimer> s_running = new List<DispatcherTimer>();

        private TimeSpan m_interval;

        public DispatcherTimer()
        {
        }

        public event EventHandler Tick;

        public TimeSpan Interval
        {
            get { return m_interval; }
            set
            {
                if (value < TimeSpan.Zero)
                {
                    throw new ArgumentOutOfRangeException("value");
                }
                m_interval = value;
                if (IsEnabled)
                {
                    Due = Started + value;
                }
            }
        }

        public bool IsEnabled { get; private set; }

        /// <summary>When (on the host's clock) the timer started its current interval.</summary>
        internal TimeSpan Started { get; private set; }

        /// <summary>When (on the host's clock) the timer ticks next.</summary>
        internal TimeSpan Due { get; private set; }

        public void Start()
        {
            Started = HostClock.Now;
            Due = Started + m_interval;
            if (!IsEnabled)
            {
                IsEnabled = true;
                lock (s_running)
                {
                    s_running.Add(this);
                }
            }
        }

        public void Stop()
        {
            if (IsEnabled)
            {
                IsEnabled = false;
                lock (s_running)
                {
                    s_running.Remove(this);
                }
            }
        }

        /// <summary>The running timer that ticks first, if it is due by the time given; else null.</summary>
        internal static DispatcherTimer NextDue(TimeSpan until, ICollection<DispatcherTimer> skipped)
        {
            DispatcherTimer next = null;
            lock (s_running)
            {
                foreach (DispatcherTimer timer in s_running)
                {
                    if (timer.Due <= until && !skipped.Contains(timer) && (next == null || timer.Due < next.Due))
                    {
                        next = timer;
                    }
                }
            }
            return next;
        }

        /// <summary>The timer ticks: its next interval starts now.</summary>
        internal void RaiseTick()
        {
            Started = HostClock.Now;
            Due = Started + (m_interval > TimeSpan.Zero ? m_interval : TimeSpan.FromTicks(1));
            EventHandler handler = Tick;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>The host's clock: the time since the run started, moved by Phone.AdvanceClock.</summary>
    internal static class HostClock
    {
        internal static TimeSpan Now { get; set; }
    }
}
