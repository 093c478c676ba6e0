// Stand-in for System.Windows' visual states: the groups of named states kept on a control's root
// element; going to a state begins its storyboard (which sets its end values at once) and stops
// the one of the state left.
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace System.Windows
{
    public class VisualStateManager : DependencyObject
    {
        public static readonly DependencyProperty VisualStateGroupsProperty =
            DependencyProperty.RegisterAttached("VisualStateGroups", typeof(IList), typeof(VisualStateManager), new PropertyMetadata(null));

        public VisualStateManager()
        {
        }

        /// <summary>The groups kept on the element (a live list, made on first use).</summary>
        public static IList GetVisualStateGroups(FrameworkElement obj)
        {
            IList groups = (IList)obj.GetValue(VisualStateGroupsProperty);
            if (groups == null)
            {
                groups = new Collection<VisualStateGroup>();
                obj.SetValue(VisualStateGroupsProperty, groups);
            }
            return groups;
        }

        /// <summary>
        /// Goes to the named state of the groups on the control's root element (its first child:
        /// a user control's content); false when no group has the state.
        /// </summary>
        public static bool GoToState(Control control, string stateName, bool useTransitions)
        {
            // useTransitions is never read, so no transition is played between states; the
            // framework plays its VisualTransition storyboards when useTransitions is true.
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }
            if (stateName == null)
            {
                throw new ArgumentNullException("stateName");
            }
            FrameworkElement root = VisualTreeHelper.GetChildrenCount(control) > 0
                ? VisualTreeHelper.GetChild(control, 0) as FrameworkElement
                : null;
            if (root == null)
            {
                return false;
            }
            foreach (VisualStateGroup group in GetVisualStateGroups(root))
            {
                foreach (VisualState state in group.States)
                {
                    if (state.Name == stateName)
                    {
                        group.GoTo(root, state);
                        return true;
                    }
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Unlike the framework VisualStateGroup, this one has no Transitions list, so transitions
    /// cannot be declared on a group.
    /// </summary>
    [ContentProperty("States")]
    public sealed class VisualStateGroup : DependencyObject
    {
        private readonly Collection<VisualState> m_states = new Collection<VisualState>();

        public VisualStateGroup()
        {
        }

        /// <summary>The group's x:Name.</summary>
        public string Name { get; internal set; }

        public IList States
        {
            get { return m_states; }
        }

        public VisualState CurrentState { get; private set; }

        public event EventHandler<VisualStateChangedEventArgs> CurrentStateChanging;

        public event EventHandler<VisualStateChangedEventArgs> CurrentStateChanged;

        internal void GoTo(FrameworkElement root, VisualState state)
        {
            VisualState old = CurrentState;
            if (old == state)
            {
                return;
            }
            Control control = ControlOf(root);
            EventHandler<VisualStateChangedEventArgs> changing = CurrentStateChanging;
            if (changing != null)
            {
                changing(this, new VisualStateChangedEventArgs(old, state, control));
            }
            if (old != null && old.Storyboard != null)
            {
                old.Storyboard.Stop();
            }
            CurrentState = state;
            if (state.Storyboard != null)
            {
                state.Storyboard.Begin(root);
            }
            EventHandler<VisualStateChangedEventArgs> changed = CurrentStateChanged;
            if (changed != null)
            {
                changed(this, new VisualStateChangedEventArgs(old, state, control));
            }
        }

        private static Control ControlOf(FrameworkElement root)
        {
            for (DependencyObject current = root; current != null; current = (current as FrameworkElement)?.Parent)
            {
                if (current is Control)
                {
                    return (Control)current;
                }
            }
            return null;
        }
    }

    [ContentProperty("Storyboard")]
    public sealed class VisualState : DependencyObject
    {
        public VisualState()
        {
        }

        /// <summary>The state's x:Name.</summary>
        public string Name { get; internal set; }

        public Storyboard Storyboard { get; set; }
    }

    public sealed class VisualStateChangedEventArgs : EventArgs
    {
        internal VisualStateChangedEventArgs(VisualState oldState, VisualState newState, Control control)
        {
            OldState = oldState;
            NewState = newState;
            Control = control;
        }

        public VisualState OldState { get; private set; }

        public VisualState NewState { get; private set; }

        public Control Control { get; private set; }
    }
}
