// Stand-in for System.Windows.Input (Silverlight for Windows Phone 7): the arguments of the touch
// and key events that WindowsPhone.StandIn.TouchScreen raises, and the input scope of a TextBox.
using System.Collections;
using System.Collections.Generic;

namespace System.Windows.Input
{
    public delegate void MouseEventHandler(object sender, MouseEventArgs e);

    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    public class MouseEventArgs : RoutedEventArgs
    {
        /// <summary>The touch point in the host's coordinates.</summary>
        private readonly Point m_hostPoint;

        internal MouseEventArgs(Point hostPoint)
        {
            m_hostPoint = hostPoint;
        }

        /// <summary>The touch point relative to the element (null: to the host).</summary>
        public Point GetPosition(UIElement relativeTo)
        {
            if (relativeTo == null)
            {
                return m_hostPoint;
            }
            Point origin = Layout.PositionInRoot(relativeTo);
            return new Point(m_hostPoint.X - origin.X, m_hostPoint.Y - origin.Y);
        }
    }

    public sealed class MouseButtonEventArgs : MouseEventArgs
    {
        internal MouseButtonEventArgs(Point hostPoint)
            : base(hostPoint)
        {
        }

        public bool Handled { get; set; }
    }

    /// <summary>
    /// Only None, Enter and Unknown are defined here, at the same values as in Silverlight, whose
    /// Key enum also has letters, digits, arrow keys and many more.
    /// </summary>
    public enum Key
    {
        None = 0,
        Enter = 3,
        Unknown = 255,
    }

    public sealed class KeyEventArgs : RoutedEventArgs
    {
        internal KeyEventArgs(Key key)
        {
            Key = key;
        }

        public bool Handled { get; set; }

        public Key Key { get; private set; }
    }

    /// <summary>
    /// Carries only Handled; the framework class also gives the manipulation container and origin,
    /// and its delta and completed arguments give translations too.
    /// </summary>
    public sealed class ManipulationStartedEventArgs : RoutedEventArgs
    {
        internal ManipulationStartedEventArgs()
        {
        }

        public bool Handled { get; set; }
    }

    public sealed class ManipulationDeltaEventArgs : RoutedEventArgs
    {
        internal ManipulationDeltaEventArgs()
        {
        }

        public bool Handled { get; set; }
    }

    public sealed class ManipulationCompletedEventArgs : RoutedEventArgs
    {
        internal ManipulationCompletedEventArgs()
        {
        }

        public bool Handled { get; set; }
    }

    public enum InputScopeNameValue
    {
        Default = 0,
    }

    public sealed class InputScopeName
    {
        public InputScopeName()
        {
        }

        public InputScopeNameValue NameValue { get; set; }
    }

    public sealed class InputScope
    {
        private readonly List<InputScopeName> m_names = new List<InputScopeName>();

        public InputScope()
        {
        }

        public IList Names
        {
            get { return m_names; }
        }
    }
}
