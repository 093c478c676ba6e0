// Stand-in for Silverlight's dependency property system: values kept per object, defaults from the
// metadata, the change callback raised only when the value really changes.
using System.Collections.Generic;
using System.Windows.Threading;

namespace System.Windows
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue)
            : this(defaultValue, null)
        {
        }

        public PropertyMetadata(PropertyChangedCallback propertyChangedCallback)
            : this(null, propertyChangedCallback)
        {
        }

        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
        {
            DefaultValue = defaultValue;
            PropertyChangedCallback = propertyChangedCallback;
        }

        public object DefaultValue { get; private set; }

        public PropertyChangedCallback PropertyChangedCallback { get; private set; }
    }

    public sealed class DependencyPropertyChangedEventArgs : EventArgs
    {
        internal DependencyPropertyChangedEventArgs(DependencyProperty property, object oldValue, object newValue)
        {
            Property = property;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public DependencyProperty Property { get; private set; }

        public object OldValue { get; private set; }

        public object NewValue { get; private set; }
    }

    public sealed class DependencyProperty
    {
        public static readonly object UnsetValue = new object();

        private DependencyProperty(string name, Type propertyType, Type ownerType, PropertyMetadata metadata, bool attached)
        {
            Name = name;
            PropertyType = propertyType;
            OwnerType = ownerType;
            Metadata = metadata ?? new PropertyMetadata(null);
            IsAttached = attached;
        }

        internal string Name { get; private set; }

        internal Type PropertyType { get; private set; }

        internal Type OwnerType { get; private set; }

        internal PropertyMetadata Metadata { get; private set; }

        internal bool IsAttached { get; private set; }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            return new DependencyProperty(name, propertyType, ownerType, typeMetadata, false);
        }

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            return new DependencyProperty(name, propertyType, ownerType, defaultMetadata, true);
        }

        public PropertyMetadata GetMetadata(Type forType)
        {
            return Metadata;
        }

        /// <summary>The default of the property: the metadata's, or the type's own for value types.</summary>
        internal object DefaultValue
        {
            get
            {
                object value = Metadata.DefaultValue;
                if (value == null && PropertyType.IsValueType && Nullable.GetUnderlyingType(PropertyType) == null)
                {
                    value = Activator.CreateInstance(PropertyType);
                }
                return value;
            }
        }

        public override string ToString()
        {
            return OwnerType.Name + "." + Name;
        }
    }

    public abstract class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> m_values = new Dictionary<DependencyProperty, object>();

        /// <summary>The bindings set on this object's properties, or null.</summary>
        private Dictionary<DependencyProperty, Data.BindingExpression> m_bindings;

        /// <summary>Told of each real change of a property (bindings whose source this object is), or null.</summary>
        private List<Action<DependencyProperty>> m_changeListeners;

        /// <summary>
        /// The names of the XAML whose root this object is (set by Application.LoadComponent and
        /// DataTemplate.LoadContent), or null.
        /// </summary>
        internal IDictionary<string, object> NameScope;

        /// <summary>The names of the XAML that made this object, or null when code made it.</summary>
        internal IDictionary<string, object> CreatorNameScope;

        protected DependencyObject()
        {
        }

        public Dispatcher Dispatcher
        {
            get { return Dispatcher.Current; }
        }

        public bool CheckAccess()
        {
            return Dispatcher.CheckAccess();
        }

        public object GetValue(DependencyProperty dp)
        {
            if (dp == null)
            {
                throw new ArgumentNullException("dp");
            }
            object value;
            if (m_values.TryGetValue(dp, out value))
            {
                return value;
            }
            return GetDefaultValue(dp);
        }

        public object ReadLocalValue(DependencyProperty dp)
        {
            object value;
            // A bound property gives its stored value here, or UnsetValue when none is stored, and
            // never its binding, unlike Silverlight, which returns the BindingExpression for a
            // bound property.
            return m_values.TryGetValue(dp, out value) ? value : DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// Sets the value. On a property with a TwoWay binding the value also goes to the binding's
        /// source; any other binding of the property is replaced by the value.
        /// </summary>
        public void SetValue(DependencyProperty dp, object value)
        {
            if (dp == null)
            {
                throw new ArgumentNullException("dp");
            }
            Data.BindingExpression binding = GetBinding(dp);
            if (binding != null && !binding.IsTwoWay)
            {
                RemoveBinding(dp);
                binding = null;
            }
            SetValueCore(dp, value);
            if (binding != null)
            {
                binding.UpdateSource();
            }
        }

        /// <summary>Sets the value and keeps the property's binding (the binding itself sets it so).</summary>
        internal void SetValueCore(DependencyProperty dp, object value)
        {
            // Unlike Silverlight, which throws an ArgumentException for a value not of the
            // property's type, this stub converts convertible values to a numeric or enum property
            // type and stores any other value unchecked.
            value = Coerce(dp, value);
            object oldValue = GetValue(dp);
            m_values[dp] = value;
            OnValueSet(dp, oldValue, value);
        }

        public void ClearValue(DependencyProperty dp)
        {
            RemoveBinding(dp);
            object oldValue = GetValue(dp);
            m_values.Remove(dp);
            OnValueSet(dp, oldValue, GetValue(dp));
        }

        internal Data.BindingExpression GetBinding(DependencyProperty dp)
        {
            Data.BindingExpression binding;
            return m_bindings != null && m_bindings.TryGetValue(dp, out binding) ? binding : null;
        }

        internal IEnumerable<Data.BindingExpression> Bindings
        {
            get { return m_bindings == null ? new Data.BindingExpression[0] : new List<Data.BindingExpression>(m_bindings.Values).ToArray(); }
        }

        internal void SetBindingExpression(DependencyProperty dp, Data.BindingExpression binding)
        {
            RemoveBinding(dp);
            if (m_bindings == null)
            {
                m_bindings = new Dictionary<DependencyProperty, Data.BindingExpression>();
            }
            m_bindings[dp] = binding;
        }

        private void RemoveBinding(DependencyProperty dp)
        {
            Data.BindingExpression binding = GetBinding(dp);
            if (binding != null)
            {
                m_bindings.Remove(dp);
                binding.Detach();
            }
        }

        internal void AddChangeListener(Action<DependencyProperty> listener)
        {
            if (m_changeListeners == null)
            {
                m_changeListeners = new List<Action<DependencyProperty>>();
            }
            m_changeListeners.Add(listener);
        }

        internal void RemoveChangeListener(Action<DependencyProperty> listener)
        {
            if (m_changeListeners != null)
            {
                m_changeListeners.Remove(listener);
            }
        }

        /// <summary>The value the object has when none is set; elements override it to inherit.</summary>
        internal virtual object GetDefaultValue(DependencyProperty dp)
        {
            return dp.DefaultValue;
        }

        private void OnValueSet(DependencyProperty dp, object oldValue, object newValue)
        {
            if (Equals(oldValue, newValue))
            {
                return;
            }
            DependencyPropertyChangedEventArgs e = new DependencyPropertyChangedEventArgs(dp, oldValue, newValue);
            OnPropertyChanged(e);
            PropertyChangedCallback callback = dp.Metadata.PropertyChangedCallback;
            if (callback != null)
            {
                callback(this, e);
            }
            if (m_changeListeners != null)
            {
                foreach (Action<DependencyProperty> listener in m_changeListeners.ToArray())
                {
                    listener(dp);
                }
            }
        }

        /// <summary>Called on every real change, before the property's own callback.</summary>
        internal virtual void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        // Numbers set in code as int or double reach double and int properties as the property's type.
        private static object Coerce(DependencyProperty dp, object value)
        {
            if (value == null || dp.PropertyType.IsInstanceOfType(value))
            {
                return value;
            }
            Type target = Nullable.GetUnderlyingType(dp.PropertyType) ?? dp.PropertyType;
            if (value is IConvertible && (target.IsPrimitive || target == typeof(decimal)))
            {
                return Convert.ChangeType(value, target, Globalization.CultureInfo.InvariantCulture);
            }
            if (target.IsEnum && value is IConvertible && !(value is string))
            {
                return Enum.ToObject(target, value);
            }
            return value;
        }
    }
}
