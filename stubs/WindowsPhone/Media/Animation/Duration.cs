// Stand-in for System.Windows.Duration: how long a timeline runs (a time span, Automatic or
// Forever).
namespace System.Windows
{
    /// <summary>
    /// The framework Duration has ==, comparison and arithmetic operators; none are defined here,
    /// so Equals is the field-by-field one every struct gets.
    /// </summary>
    public struct Duration
    {
        private readonly TimeSpan m_timeSpan;
        private readonly int m_kind; // 0 time span, 1 Automatic, 2 Forever

        public Duration(TimeSpan timeSpan)
        {
            m_timeSpan = timeSpan;
            m_kind = 0;
        }

        private Duration(int kind)
        {
            m_timeSpan = TimeSpan.Zero;
            m_kind = kind;
        }

        public static Duration Automatic
        {
            get { return new Duration(1); }
        }

        public static Duration Forever
        {
            get { return new Duration(2); }
        }

        public bool HasTimeSpan
        {
            get { return m_kind == 0; }
        }

        public TimeSpan TimeSpan
        {
            get
            {
                if (m_kind != 0)
                {
                    throw new InvalidOperationException("The duration has no time span.");
                }
                return m_timeSpan;
            }
        }

        public static implicit operator Duration(TimeSpan timeSpan)
        {
            return new Duration(timeSpan);
        }

        public override string ToString()
        {
            return m_kind == 1 ? "Automatic" : m_kind == 2 ? "Forever" : m_timeSpan.ToString();
        }
    }
}
