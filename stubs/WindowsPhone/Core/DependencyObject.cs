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
            return m_values.TryGetValue(dp, out value) ? value : DependencyProperty.UnsetValue;
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            if (dp == null)
            {
                throw new ArgumentNullException("dp");
            }
            value = Coerce(dp, value);
            object oldValue = GetValue(dp);
            m_values[dp] = value;
            OnValueSet(dp, oldValue, value);
        }

        public void ClearValue(DependencyProperty dp)
        {
            object oldValue = GetValue(dp);
            m_values.Remove(dp);
            OnValueSet(dp, oldValue, GetValue(dp));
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
