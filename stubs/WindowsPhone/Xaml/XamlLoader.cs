// Stand-in for Silverlight's XAML parser: builds the objects of a XAML file into its component
// (Application.LoadComponent) or into a fresh tree (DataTemplate.LoadContent). Elements by XAML
// namespace, attributes, attached properties, property elements, content properties, collections,
// x:Name / x:Key, events wired to the component, {Binding}, {StaticResource} and {x:Null}.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Markup;
using System.Xml;
using System.Xml.Linq;

namespace System.Windows
{
    internal sealed class XamlLoader
    {
        private static readonly XNamespace s_presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        // The namespaces of the default XAML namespace, all in this assembly.
        private static readonly string[] s_presentationNamespaces =
        {
            "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives",
            "System.Windows.Documents", "System.Windows.Media", "System.Windows.Media.Animation",
            "System.Windows.Media.Imaging", "System.Windows.Shapes", "Microsoft.Phone.Controls",
        };

        private readonly object m_component;
        private readonly Assembly m_assembly;
        private readonly string m_source;
        private readonly Dictionary<string, object> m_names = new Dictionary<string, object>();
        private readonly List<object> m_ancestors;

        /// <param name="component">Handles the events of the XAML.</param>
        /// <param name="assembly">Holds the XAML (clr-namespace without assembly).</param>
        /// <param name="ancestors">The objects around, outermost first (for StaticResource).</param>
        private XamlLoader(object component, Assembly assembly, string source, IEnumerable<object> ancestors)
        {
            m_component = component;
            m_assembly = assembly;
            m_source = source;
            m_ancestors = new List<object>(ancestors);
        }

        /// <summary>Applies the root element's attributes and content to component.</summary>
        internal static void Load(object component, XElement root, Assembly assembly, string source)
        {
            XamlLoader loader = new XamlLoader(component, assembly, source, new object[0]);
            DependencyObject d = component as DependencyObject;
            if (d != null)
            {
                d.NameScope = loader.m_names;
            }
            loader.Fill(component, root);
            if (d == null)
            {
                // No FindName (Application): the generated fields are set here.
                foreach (KeyValuePair<string, object> named in loader.m_names)
                {
                    FieldInfo field = component.GetType().GetField(named.Key, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (field != null && field.FieldType.IsInstanceOfType(named.Value))
                    {
                        field.SetValue(component, named.Value);
                    }
                }
            }
        }

        private object Create(XElement element)
        {
            Type type = ResolveType(element.Name.Namespace, element.Name.LocalName, element);
            if (typeof(FrameworkTemplate).IsAssignableFrom(type))
            {
                return CreateTemplate(type, element);
            }
            object created = Activator.CreateInstance(type, true);
            DependencyObject d = created as DependencyObject;
            if (d != null)
            {
                d.CreatorNameScope = m_names;
            }
            Fill(created, element);
            return created;
        }

        // A template keeps its content element; each LoadContent builds it anew with its own names.
        private FrameworkTemplate CreateTemplate(Type type, XElement element)
        {
            FrameworkTemplate template = (FrameworkTemplate)Activator.CreateInstance(type, true);
            template.CreatorNameScope = m_names;
            XAttribute name = element.Attribute(XamlResources.XamlNamespace + "Name");
            if (name != null)
            {
                m_names[name.Value] = template;
            }
            XElement content = element.Elements().FirstOrDefault(e => !e.Name.LocalName.Contains("."));
            if (content != null)
            {
                object component = m_component;
                Assembly assembly = m_assembly;
                string source = m_source;
                object[] ancestors = m_ancestors.ToArray();
                template.Factory = () =>
                {
                    XamlLoader loader = new XamlLoader(component, assembly, source, ancestors);
                    DependencyObject root = (DependencyObject)loader.Create(content);
                    root.NameScope = loader.m_names;
                    return root;
                };
            }
            return template;
        }

        private void Fill(object target, XElement element)
        {
            m_ancestors.Add(target);
            XAttribute name = element.Attribute(XamlResources.XamlNamespace + "Name");
            if (name != null)
            {
                m_names[name.Value] = target;
                PropertyInfo nameProperty = FindProperty(target.GetType(), "Name");
                if (nameProperty != null && nameProperty.PropertyType == typeof(string) && nameProperty.GetSetMethod(true) != null)
                {
                    nameProperty.SetValue(target, name.Value);
                }
            }
            foreach (XAttribute attribute in element.Attributes())
            {
                if (!attribute.IsNamespaceDeclaration && attribute.Name.Namespace != XamlResources.XamlNamespace)
                {
                    SetAttribute(target, element, attribute);
                }
            }
            foreach (XNode node in element.Nodes())
            {
                XElement child = node as XElement;
                if (child != null && child.Name.LocalName.Contains("."))
                {
                    SetPropertyElement(target, child);
                }
                else if (child != null)
                {
                    AddContent(target, child, Create(child));
                }
                else if (node is XText && ((XText)node).Value.Trim().Length > 0)
                {
                    AddContent(target, element, ((XText)node).Value.Trim());
                }
            }
            m_ancestors.RemoveAt(m_ancestors.Count - 1);
        }

        private void SetAttribute(object target, XElement element, XAttribute attribute)
        {
            string name = attribute.Name.LocalName;
            int dot = name.IndexOf('.');
            if (dot >= 0)
            {
                // Attached property: Owner.Member, the owner in the attribute's XAML namespace.
                XNamespace ns = attribute.Name.Namespace == XNamespace.None ? element.GetDefaultNamespace() : attribute.Name.Namespace;
                Type owner = ResolveType(ns, name.Substring(0, dot), attribute);
                SetAttached(target, owner, name.Substring(dot + 1), attribute.Value, attribute);
                return;
            }
            if (attribute.Name.Namespace != XNamespace.None)
            {
                return;
            }
            EventInfo evt = target.GetType().GetEvent(name);
            if (evt != null)
            {
                evt.AddEventHandler(target, CreateHandler(evt.EventHandlerType, attribute.Value, attribute));
                return;
            }
            SetMember(target, name, attribute.Value, attribute);
        }

        private void SetMember(object target, string name, string text, XObject node)
        {
            PropertyInfo property = FindProperty(target.GetType(), name);
            DependencyProperty dp = FindDependencyProperty(target.GetType(), name);
            if (property == null && dp == null)
            {
                throw Error(node, target.GetType().Name + " has no property " + name);
            }
            Type type = property != null ? property.PropertyType : dp.PropertyType;
            object value = Value(text, type, node);
            if (value is Binding)
            {
                if (dp == null || !(target is FrameworkElement))
                {
                    throw Error(node, name + " is not a dependency property: no {Binding}");
                }
                ((FrameworkElement)target).SetBinding(dp, (Binding)value);
            }
            else if (property != null && property.GetSetMethod() != null)
            {
                property.SetValue(target, value);
            }
            else if (dp != null)
            {
                ((DependencyObject)target).SetValue(dp, value);
            }
            else
            {
                throw Error(node, name + " cannot be set");
            }
        }

        // Attached property from an attribute: the owner's static SetX(target, value).
        private void SetAttached(object target, Type owner, string name, string text, XObject node)
        {
            MethodInfo setter = owner.GetMethods(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(m => m.Name == "Set" + name && m.GetParameters().Length == 2);
            if (setter != null)
            {
                setter.Invoke(null, new object[] { target, Value(text, setter.GetParameters()[1].ParameterType, node) });
            }
            else if (owner.IsInstanceOfType(target))
            {
                SetMember(target, name, text, node);
            }
            else
            {
                throw Error(node, owner.Name + " has no attached property " + name);
            }
        }

        // <Owner.Member>: a property of the target (set, or its collection filled), or an attached
        // property (SetX, or the collection that GetX returns).
        private void SetPropertyElement(object target, XElement element)
        {
            string name = element.Name.LocalName;
            int dot = name.IndexOf('.');
            Type owner = ResolveType(element.Name.Namespace, name.Substring(0, dot), element);
            string member = name.Substring(dot + 1);
            PropertyInfo property = owner.IsInstanceOfType(target) ? FindProperty(target.GetType(), member) : null;
            MethodInfo getter = owner.GetMethod("Get" + member, BindingFlags.Public | BindingFlags.Static);
            foreach (XElement child in element.Elements())
            {
                object value = Create(child);
                if (property != null)
                {
                    if (property.PropertyType.IsInstanceOfType(value) && property.GetSetMethod() != null)
                    {
                        property.SetValue(target, value);
                    }
                    else
                    {
                        AddItem(property.GetValue(target), child, value);
                    }
                }
                else if (getter != null)
                {
                    AddItem(getter.Invoke(null, new[] { target }), child, value);
                }
                else
                {
                    MethodInfo setter = owner.GetMethod("Set" + member, BindingFlags.Public | BindingFlags.Static);
                    if (setter == null)
                    {
                        throw Error(element, owner.Name + " has no property " + member);
                    }
                    setter.Invoke(null, new[] { target, value });
                }
            }
        }

        // A child element or text: into the [ContentProperty] (set, or its collection filled), or
        // into the target itself when it is a collection.
        private void AddContent(object target, XElement element, object value)
        {
            ContentPropertyAttribute content = (ContentPropertyAttribute)Attribute.GetCustomAttribute(target.GetType(), typeof(ContentPropertyAttribute), true);
            if (content == null)
            {
                AddItem(target, element, value);
                return;
            }
            PropertyInfo property = FindProperty(target.GetType(), content.Name);
            if (property == null)
            {
                throw Error(element, target.GetType().Name + " has no content property " + content.Name);
            }
            if (value is string && property.PropertyType != typeof(object))
            {
                value = Convert(value, property.PropertyType, element);
            }
            if (property.PropertyType.IsInstanceOfType(value) && property.GetSetMethod() != null)
            {
                property.SetValue(target, value);
            }
            else
            {
                AddItem(property.GetValue(target), element, value);
            }
        }

        // Into a dictionary under x:Key (or x:Name), else into a list.
        private void AddItem(object collection, XElement element, object value)
        {
            IDictionary dictionary = collection as IDictionary;
            if (dictionary != null)
            {
                XAttribute key = element.Attribute(XamlResources.XamlNamespace + "Key") ?? element.Attribute(XamlResources.XamlNamespace + "Name");
                if (key == null)
                {
                    throw Error(element, "no x:Key for a dictionary item");
                }
                dictionary[key.Value] = value;
                return;
            }
            IList list = collection as IList;
            if (list != null)
            {
                list.Add(value);
                return;
            }
            MethodInfo add = collection == null ? null : collection.GetType().GetMethods()
                .FirstOrDefault(m => m.Name == "Add" && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsInstanceOfType(value));
            if (add == null)
            {
                throw Error(element, "nowhere to put " + value.GetType().Name);
            }
            add.Invoke(collection, new[] { value });
        }

        // A handler of the component (of the XAML holding the template, inside one) by method name.
        private Delegate CreateHandler(Type handlerType, string method, XObject node)
        {
            for (Type type = m_component.GetType(); type != null; type = type.BaseType)
            {
                foreach (MethodInfo candidate in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (candidate.Name == method)
                    {
                        Delegate handler = Delegate.CreateDelegate(handlerType, m_component, candidate, false);
                        if (handler != null)
                        {
                            return handler;
                        }
                    }
                }
            }
            throw Error(node, m_component.GetType().Name + " has no handler " + method + " for " + handlerType.Name);
        }

        // The value of an attribute for a member of the given type: a markup extension or converted text.
        private object Value(string text, Type type, XObject node)
        {
            if (!text.StartsWith("{") || text.StartsWith("{}"))
            {
                return Convert(text.StartsWith("{}") ? text.Substring(2) : text, type, node);
            }
            string body = text.Trim('{', '}', ' ');
            int space = body.IndexOf(' ');
            string extension = space < 0 ? body : body.Substring(0, space);
            string arguments = space < 0 ? "" : body.Substring(space + 1);
            if (extension.EndsWith("Null"))
            {
                return null;
            }
            if (extension == "StaticResource")
            {
                return Convert(FindResource(arguments.Trim(), node), type, node);
            }
            if (extension == "Binding")
            {
                return CreateBinding(arguments, node);
            }
            // Any other markup extension throws here, {TemplateBinding} included, whereas
            // Silverlight's parser accepts {TemplateBinding} in control templates.
            throw Error(node, "unknown markup extension " + extension);
        }

        // {Binding Path, Name=Value, ...}
        private Binding CreateBinding(string arguments, XObject node)
        {
            Binding binding = new Binding();
            foreach (string part in arguments.Split(','))
            {
                string argument = part.Trim();
                if (argument.Length == 0)
                {
                    continue;
                }
                int equals = argument.IndexOf('=');
                string name = equals < 0 ? "Path" : argument.Substring(0, equals).Trim();
                string text = equals < 0 ? argument : argument.Substring(equals + 1).Trim();
                PropertyInfo property = typeof(Binding).GetProperty(name);
                if (property == null)
                {
                    throw Error(node, "Binding has no " + name);
                }
                property.SetValue(binding, Value(text, property.PropertyType, node));
            }
            return binding;
        }

        // The resources of the objects being loaded, innermost first; then the application's and the theme's.
        private object FindResource(string key, XObject node)
        {
            for (int i = m_ancestors.Count - 1; i >= 0; i--)
            {
                PropertyInfo property = FindProperty(m_ancestors[i].GetType(), "Resources");
                IDictionary resources = property == null ? null : property.GetValue(m_ancestors[i]) as IDictionary;
                if (resources != null && resources.Contains(key))
                {
                    return resources[key];
                }
            }
            object found = ResourceLookup.Find(null, key);
            if (found == null)
            {
                throw Error(node, "no resource " + key);
            }
            return found;
        }

        private object Convert(object value, Type type, XObject node)
        {
            string text = value as string;
            if (text == null)
            {
                // A resource of another number type (an int for a double) as the member's type.
                Type target = Nullable.GetUnderlyingType(type) ?? type;
                if (value is IConvertible && target.IsPrimitive && !target.IsInstanceOfType(value))
                {
                    return System.Convert.ChangeType(value, target, Globalization.CultureInfo.InvariantCulture);
                }
                return value;
            }
            try
            {
                return XamlValues.Convert(text, type, name => ResolveTypeName(name, node));
            }
            catch (FormatException e)
            {
                throw Error(node, e.Message);
            }
        }

        private Type ResolveTypeName(string name, XObject node)
        {
            XElement element = node as XElement ?? node.Parent;
            int colon = name.IndexOf(':');
            XNamespace ns = colon < 0 ? element.GetDefaultNamespace() : element.GetNamespaceOfPrefix(name.Substring(0, colon));
            return ResolveType(ns, name.Substring(colon + 1), node);
        }

        // Default namespace: the Silverlight and phone namespaces of this assembly. clr-namespace:Ns;assembly=Asm:
        // that assembly (a phone assembly not here: this one), clr-namespace:Ns: the XAML's assembly.
        private Type ResolveType(XNamespace ns, string name, XObject node)
        {
            string uri = ns.NamespaceName;
            Assembly standIn = typeof(DependencyObject).Assembly;
            if (ns == s_presentation)
            {
                foreach (string clr in s_presentationNamespaces)
                {
                    Type type = standIn.GetType(clr + "." + name);
                    if (type != null)
                    {
                        return type;
                    }
                }
            }
            else if (uri.StartsWith("clr-namespace:"))
            {
                string[] parts = uri.Substring("clr-namespace:".Length).Split(';');
                string assemblyName = parts.Skip(1).Select(p => p.Trim()).Where(p => p.StartsWith("assembly=")).Select(p => p.Substring("assembly=".Length)).FirstOrDefault();
                Assembly named = assemblyName == null ? m_assembly : XamlResources.FindAssembly(assemblyName);
                foreach (Assembly assembly in new[] { named, standIn, m_assembly })
                {
                    Type type = assembly == null ? null : assembly.GetType(parts[0].Trim() + "." + name);
                    if (type != null)
                    {
                        return type;
                    }
                }
            }
            throw Error(node, "unknown type " + name + " in " + uri);
        }

        // The most derived public instance property of that name.
        private static PropertyInfo FindProperty(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                PropertyInfo property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property != null && property.GetIndexParameters().Length == 0)
                {
                    return property;
                }
            }
            return null;
        }

        private static DependencyProperty FindDependencyProperty(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
                if (field != null && field.FieldType == typeof(DependencyProperty))
                {
                    return (DependencyProperty)field.GetValue(null);
                }
            }
            return null;
        }

        private Exception Error(XObject node, string message)
        {
            IXmlLineInfo line = node;
            // Errors raised here are InvalidOperationException with "source(line,column):
            // message", whereas Silverlight's parser reports XAML errors as XamlParseException.
            return new InvalidOperationException(string.Format("{0}({1},{2}): {3}", m_source, line.LineNumber, line.LinePosition, message));
        }
    }
}
