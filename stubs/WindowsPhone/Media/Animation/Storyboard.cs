// Stand-in for System.Windows.Media.Animation's Timeline and Storyboard. Nothing moves over time:
// Begin sets each animation's target property to its end value at once and raises Completed
// through the dispatcher after Begin returns; Stop puts back the values the animations replaced.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows.Markup;

namespace System.Windows.Media.Animation
{
    public abstract class Timeline : DependencyObject
    {
        public static readonly DependencyProperty DurationProperty =
            DependencyProperty.Register("Duration", typeof(Duration), typeof(Timeline), new PropertyMetadata(Duration.Automatic));

        protected Timeline()
        {
        }

        public Duration Duration
        {
            get { return (Duration)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }

        public event EventHandler Completed;

        /// <summary>The value the timeline leaves on its property when it ends, from the value before.</summary>
        internal virtual object GetEndValue(object baseValue)
        {
            return DependencyProperty.UnsetValue;
        }

        internal virtual void RaiseCompleted()
        {
            EventHandler handler = Completed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }

    public sealed class TimelineCollection : Collection<Timeline>
    {
        internal TimelineCollection()
        {
        }
    }

    [ContentProperty("Children")]
    public sealed class Storyboard : Timeline
    {
        public static readonly DependencyProperty TargetNameProperty =
            DependencyProperty.RegisterAttached("TargetName", typeof(string), typeof(Storyboard), new PropertyMetadata(null));

        public static readonly DependencyProperty TargetPropertyProperty =
            DependencyProperty.RegisterAttached("TargetProperty", typeof(PropertyPath), typeof(Storyboard), new PropertyMetadata(null));

        private static readonly DependencyProperty TargetProperty =
            DependencyProperty.RegisterAttached("Target", typeof(DependencyObject), typeof(Storyboard), new PropertyMetadata(null));

        private readonly TimelineCollection m_children = new TimelineCollection();

        // What the running storyboard changed, to put back on Stop.
        private readonly List<AnimatedValue> m_changed = new List<AnimatedValue>();

        // Counts Begin and Stop calls: a completion queued by an older Begin is not raised.
        private int m_run;

        public Storyboard()
        {
        }

        public TimelineCollection Children
        {
            get { return m_children; }
        }

        public void Begin()
        {
            Begin(null);
        }

        /// <summary>
        /// Begins the storyboard; names of targets not found in the XAML that made the storyboard
        /// are looked up from scope (the element whose visual states hold it), when given.
        /// </summary>
        internal void Begin(FrameworkElement scope)
        {
            int run = ++m_run;
            Apply(this, null, null, scope);
            Dispatcher.BeginInvoke(() =>
            {
                if (run == m_run)
                {
                    RaiseCompleted();
                }
            });
        }

        public void Stop()
        {
            m_run++;
            for (int i = m_changed.Count - 1; i >= 0; i--)
            {
                AnimatedValue changed = m_changed[i];
                // A value set since the animation ended stays, as it would over a held animation.
                if (Equals(changed.Target.GetValue(changed.Property), changed.EndValue))
                {
                    if (changed.BaseValue == DependencyProperty.UnsetValue)
                    {
                        changed.Target.ClearValue(changed.Property);
                    }
                    else
                    {
                        changed.Target.SetValue(changed.Property, changed.BaseValue);
                    }
                }
            }
            m_changed.Clear();
        }

        public static void SetTarget(Timeline timeline, DependencyObject target)
        {
            timeline.SetValue(TargetProperty, target);
        }

        public static string GetTargetName(Timeline element)
        {
            return (string)element.GetValue(TargetNameProperty);
        }

        public static void SetTargetName(Timeline element, string name)
        {
            element.SetValue(TargetNameProperty, name);
        }

        public static PropertyPath GetTargetProperty(Timeline element)
        {
            return (PropertyPath)element.GetValue(TargetPropertyProperty);
        }

        public static void SetTargetProperty(Timeline element, PropertyPath path)
        {
            element.SetValue(TargetPropertyProperty, path);
        }

        internal override void RaiseCompleted()
        {
            foreach (Timeline child in m_children)
            {
                child.RaiseCompleted();
            }
            base.RaiseCompleted();
        }

        // Sets the end value of each animation under timeline; target and path are those the
        // enclosing storyboards name.
        private void Apply(Timeline timeline, DependencyObject target, PropertyPath path, FrameworkElement scope)
        {
            DependencyObject ownTarget = (DependencyObject)timeline.GetValue(TargetProperty);
            string ownName = GetTargetName(timeline);
            if (ownTarget != null)
            {
                target = ownTarget;
            }
            else if (!string.IsNullOrEmpty(ownName))
            {
                target = FindTarget(timeline, ownName, scope);
            }
            path = GetTargetProperty(timeline) ?? path;

            Storyboard storyboard = timeline as Storyboard;
            if (storyboard != null)
            {
                foreach (Timeline child in storyboard.Children)
                {
                    Apply(child, target, path, scope);
                }
                return;
            }
            if (target == null)
            {
                throw new InvalidOperationException("The animation has no target.");
            }
            if (path == null)
            {
                throw new InvalidOperationException("The animation has no target property.");
            }
            DependencyProperty property = FindProperty(target, path);
            object endValue = timeline.GetEndValue(target.GetValue(property));
            if (endValue == DependencyProperty.UnsetValue)
            {
                return;
            }
            // Begun again while running: Stop still puts back the value from before the first run.
            AnimatedValue earlier = m_changed.Find(c => c.Target == target && c.Property == property);
            object baseValue = earlier != null ? earlier.BaseValue : target.ReadLocalValue(property);
            m_changed.Remove(earlier);
            target.SetValue(property, endValue);
            m_changed.Add(new AnimatedValue(target, property, baseValue, target.GetValue(property)));
        }

        private DependencyObject FindTarget(Timeline timeline, string name, FrameworkElement scope)
        {
            object found;
            foreach (IDictionary<string, object> names in new[] { timeline.CreatorNameScope, CreatorNameScope, NameScope })
            {
                if (names != null && names.TryGetValue(name, out found) && found is DependencyObject)
                {
                    return (DependencyObject)found;
                }
            }
            found = scope == null ? null : scope.FindName(name);
            if (found is DependencyObject)
            {
                return (DependencyObject)found;
            }
            throw new InvalidOperationException("Cannot resolve TargetName " + name + ".");
        }

        // The dependency property the path names on the target: "Height", "Angle", or the one
        // the path was made from.
        private static DependencyProperty FindProperty(DependencyObject target, PropertyPath path)
        {
            DependencyProperty property = path.DependencyProperty;
            if (property != null)
            {
                return property;
            }
            string name = path.Path == null ? "" : path.Path.Trim();
            FieldInfo field = target.GetType().GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            property = field == null ? null : field.GetValue(null) as DependencyProperty;
            if (property == null)
            {
                throw new InvalidOperationException("Cannot resolve TargetProperty " + path.Path + " on " + target.GetType().Name + ".");
            }
            return property;
        }

        private sealed class AnimatedValue
        {
            internal AnimatedValue(DependencyObject target, DependencyProperty property, object baseValue, object endValue)
            {
                Target = target;
                Property = property;
                BaseValue = baseValue;
                EndValue = endValue;
            }

            internal DependencyObject Target { get; private set; }

            internal DependencyProperty Property { get; private set; }

            internal object BaseValue { get; private set; }

            internal object EndValue { get; private set; }
        }
    }
}
