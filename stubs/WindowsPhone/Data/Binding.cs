// Stand-in for System.Windows.Data's bindings (and System.Windows.PropertyPath): a property of an
// element follows a property path on the binding's Source or on the element's (inherited)
// DataContext - plain CLR properties, INotifyPropertyChanged objects and dependency properties -
// and a TwoWay binding writes the element's changes back.
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace System.Windows
{
    public sealed class PropertyPath
    {
        public PropertyPath(string path, params object[] pathParameters)
        {
            Path = path;
        }

        /// <summary>The path of a dependency property (given as the property itself).</summary>
        public PropertyPath(object parameter)
        {
            DependencyProperty = parameter as DependencyProperty;
            Path = DependencyProperty != null ? DependencyProperty.Name : Convert.ToString(parameter, CultureInfo.InvariantCulture);
        }

        public string Path { get; private set; }

        /// <summary>The dependency property the path was made from, or null (a path of names).</summary>
        internal DependencyProperty DependencyProperty { get; private set; }
    }
}

namespace System.Windows.Data
{
    public enum BindingMode
    {
        OneWay = 1,
        OneTime = 2,
        TwoWay = 3,
    }

    public class Binding
    {
        public Binding()
        {
            Mode = BindingMode.OneWay;
        }

        public Binding(string path)
            : this()
        {
            Path = new PropertyPath(path);
        }

        /// <summary>The path from the source; none (or "") is the source itself.</summary>
        public PropertyPath Path { get; set; }

        public BindingMode Mode { get; set; }

        /// <summary>The object the path starts from; without one, the element's DataContext.</summary>
        public object Source { get; set; }
    }

    /// <summary>A binding in force on one property of one element.</summary>
    public sealed class BindingExpression
    {
        private readonly FrameworkElement m_target;
        private readonly DependencyProperty m_property;
        private readonly Binding m_binding;
        private readonly string[] m_steps;
        private readonly List<Action> m_unsubscribe = new List<Action>();
        private bool m_updating;
        private bool m_attached;

        private BindingExpression(FrameworkElement target, DependencyProperty dp, Binding binding)
        {
            m_target = target;
            m_property = dp;
            m_binding = binding;
            string path = binding.Path == null ? null : binding.Path.Path;
            // Paths are split only at dots, so a step such as Items[0] or an attached property in
            // parentheses names no property and leaves the target at its default value, whereas
            // Silverlight's bindings resolve indexers and attached properties.
            m_steps = string.IsNullOrEmpty(path) || path == "." ? new string[0] : path.Split('.');
        }

        internal bool IsTwoWay
        {
            get { return m_binding.Mode == BindingMode.TwoWay; }
        }

        internal bool UsesDataContext
        {
            get { return m_binding.Source == null; }
        }

        internal static BindingExpression Attach(FrameworkElement target, DependencyProperty dp, Binding binding)
        {
            if (dp == null)
            {
                throw new ArgumentNullException("dp");
            }
            if (binding == null)
            {
                throw new ArgumentNullException("binding");
            }
            BindingExpression expression = new BindingExpression(target, dp, binding);
            target.SetBindingExpression(dp, expression);
            expression.m_attached = true;
            expression.UpdateTarget();
            return expression;
        }

        internal void Detach()
        {
            m_attached = false;
            Unsubscribe();
        }

        /// <summary>The DataContext seen by the element changed: its DataContext bindings follow.</summary>
        internal static void RefreshDataContextBindings(FrameworkElement element)
        {
            foreach (BindingExpression expression in element.Bindings)
            {
                if (expression.UsesDataContext)
                {
                    expression.UpdateTarget();
                }
            }
        }

        private object Root
        {
            get
            {
                if (m_binding.Source != null)
                {
                    return m_binding.Source;
                }
                if (m_property == FrameworkElement.DataContextProperty)
                {
                    FrameworkElement parent = m_target.Parent as FrameworkElement;
                    return parent == null ? null : parent.DataContext;
                }
                return m_target.DataContext;
            }
        }

        /// <summary>Reads the path again (listening to each object on it) and sets the element's property.</summary>
        internal void UpdateTarget()
        {
            if (!m_attached || m_updating)
            {
                return;
            }
            Unsubscribe();
            object value = Root;
            bool resolved = value != null || m_steps.Length == 0;
            for (int i = 0; i < m_steps.Length && value != null; i++)
            {
                Subscribe(value, m_steps[i]);
                PropertyInfo property = FindProperty(value, m_steps[i]);
                if (property == null)
                {
                    resolved = false;
                    value = null;
                    break;
                }
                value = property.GetValue(value, null);
                resolved = i == m_steps.Length - 1 || value != null;
            }
            if (m_binding.Mode == BindingMode.OneTime)
            {
                Unsubscribe();
            }
            m_updating = true;
            try
            {
                if (!resolved)
                {
                    m_target.SetValueCore(m_property, m_property.DefaultValue);
                    return;
                }
                m_target.SetValueCore(m_property, ToType(value, m_property.PropertyType));
            }
            finally
            {
                m_updating = false;
            }
        }

        /// <summary>TwoWay: the element's new value goes to the end of the path.</summary>
        internal void UpdateSource()
        {
            if (!m_attached || m_updating || m_steps.Length == 0)
            {
                return;
            }
            object owner = Root;
            for (int i = 0; i < m_steps.Length - 1 && owner != null; i++)
            {
                PropertyInfo step = FindProperty(owner, m_steps[i]);
                owner = step == null ? null : step.GetValue(owner, null);
            }
            if (owner == null)
            {
                return;
            }
            PropertyInfo property = FindProperty(owner, m_steps[m_steps.Length - 1]);
            if (property == null || !property.CanWrite)
            {
                return;
            }
            object value = m_target.GetValue(m_property);
            value = ToType(value, property.PropertyType);
            if (value == null && property.PropertyType.IsValueType && Nullable.GetUnderlyingType(property.PropertyType) == null)
            {
                return;
            }
            m_updating = true;
            try
            {
                // An exception from the source's setter comes out of this call, wrapped by
                // reflection, whereas Silverlight's binding catches exceptions from the source
                // during an update instead of passing them on.
                property.SetValue(owner, value, null);
            }
            finally
            {
                m_updating = false;
            }
        }

        private static PropertyInfo FindProperty(object owner, string name)
        {
            for (Type type = owner.GetType(); type != null; type = type.BaseType)
            {
                PropertyInfo property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property != null && property.GetIndexParameters().Length == 0)
                {
                    return property;
                }
            }
            return null;
        }

        private void Subscribe(object owner, string name)
        {
            INotifyPropertyChanged notifier = owner as INotifyPropertyChanged;
            if (notifier != null)
            {
                PropertyChangedEventHandler handler = (sender, e) =>
                {
                    if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name)
                    {
                        UpdateTarget();
                    }
                };
                notifier.PropertyChanged += handler;
                m_unsubscribe.Add(() => notifier.PropertyChanged -= handler);
            }
            DependencyObject dependencyObject = owner as DependencyObject;
            if (dependencyObject != null)
            {
                Action<DependencyProperty> listener = dp =>
                {
                    if (dp.Name == name)
                    {
                        UpdateTarget();
                    }
                };
                dependencyObject.AddChangeListener(listener);
                m_unsubscribe.Add(() => dependencyObject.RemoveChangeListener(listener));
            }
        }

        private void Unsubscribe()
        {
            foreach (Action unsubscribe in m_unsubscribe)
            {
                unsubscribe();
            }
            m_unsubscribe.Clear();
        }

        // A value of another type reaches the property as the property's type where it simply can.
        private static object ToType(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }
            if (type == typeof(string))
            {
                return value.ToString();
            }
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsEnum && value is string)
            {
                // A string that names no member makes Enum.Parse throw here, and a failed
                // ChangeType below throws as well, whereas Silverlight's binding catches
                // conversion failures and does not throw.
                return Enum.Parse(target, (string)value);
            }
            if (value is IConvertible && (target.IsPrimitive || target == typeof(decimal)))
            {
                return System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
            }
            return value;
        }
    }
}
