// Stand-in for System.Windows.Controls' base controls: Control (font, colors, enabled, focus),
// ContentControl, UserControl and ContentPresenter, which hold one content element.
using System.Collections.Generic;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    /// <summary>
    /// Only these five of Control's properties are kept here. Silverlight's Control also has
    /// Background, BorderBrush, BorderThickness, Padding, FontWeight and Template, among others,
    /// which this stub lacks.
    /// </summary>
    public class Control : FrameworkElement
    {
        public static readonly DependencyProperty ForegroundProperty =
            DependencyProperty.Register("Foreground", typeof(Brush), typeof(Control), new PropertyMetadata(null));

        public static readonly DependencyProperty FontFamilyProperty =
            DependencyProperty.Register("FontFamily", typeof(FontFamily), typeof(Control), new PropertyMetadata(null));

        public static readonly DependencyProperty FontSizeProperty =
            DependencyProperty.Register("FontSize", typeof(double), typeof(Control), new PropertyMetadata(20.0));

        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.Register("IsEnabled", typeof(bool), typeof(Control), new PropertyMetadata(true));

        public static readonly DependencyProperty IsTabStopProperty =
            DependencyProperty.Register("IsTabStop", typeof(bool), typeof(Control), new PropertyMetadata(true));

        protected Control()
        {
        }

        public Brush Foreground
        {
            get { return (Brush)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }

        public FontFamily FontFamily
        {
            get { return (FontFamily)GetValue(FontFamilyProperty); }
            set { SetValue(FontFamilyProperty, value); }
        }

        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        public bool IsEnabled
        {
            get { return (bool)GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }

        public bool IsTabStop
        {
            get { return (bool)GetValue(IsTabStopProperty); }
            set { SetValue(IsTabStopProperty, value); }
        }

        /// <summary>The key of the control's default style; kept only.</summary>
        protected object DefaultStyleKey { get; set; }

        /// <summary>
        /// Gives the control the focus (LostFocus on the one that had it, then GotFocus here, both
        /// bubbling); false when it is disabled, hidden or no tab stop.
        /// </summary>
        public bool Focus()
        {
            if (!IsEnabled || !IsTabStop || Visibility != Visibility.Visible)
            {
                return false;
            }
            FocusTracker.MoveTo(this);
            return true;
        }
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(object), typeof(ContentControl), new PropertyMetadata(null));

        /// <summary>
        /// ContentTemplate is kept in this slot as an internal property, not a dependency property,
        /// so XAML and styles cannot set it. In Silverlight, ContentTemplate is a public dependency
        /// property of ContentControl.
        /// </summary>
        private readonly ContentSlot m_slot;

        public ContentControl()
        {
            m_slot = new ContentSlot(this);
        }

        /// <summary>What the control shows: an element (which becomes its child) or a value.</summary>
        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        /// <summary>Builds the element that shows a value content (set by lists to their ItemTemplate).</summary>
        internal DataTemplate ContentTemplate
        {
            get { return m_slot.Template; }
            set { m_slot.SetTemplate(value); }
        }

        internal override IList<UIElement> VisualChildren
        {
            get { return m_slot.Children; }
        }

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.Property == ContentProperty)
            {
                m_slot.SetContent(e.NewValue);
            }
            base.OnPropertyChanged(e);
        }
    }

    [ContentProperty("Content")]
    public class UserControl : Control
    {
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(UIElement), typeof(UserControl), new PropertyMetadata(null));

        public UserControl()
        {
        }

        public UIElement Content
        {
            get { return (UIElement)GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        internal override IList<UIElement> VisualChildren
        {
            get
            {
                UIElement content = Content;
                return content == null ? base.VisualChildren : new UIElement[] { content };
            }
        }

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.Property == ContentProperty)
            {
                ContentHost.Replace(this, e.OldValue, e.NewValue);
            }
            base.OnPropertyChanged(e);
        }
    }

    [ContentProperty("Content")]
    public class ContentPresenter : FrameworkElement
    {
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(object), typeof(ContentPresenter), new PropertyMetadata(null));

        /// <summary>
        /// As in ContentControl, the template here is internal and held by the slot. Silverlight's
        /// ContentPresenter has a public ContentTemplate dependency property.
        /// </summary>
        private readonly ContentSlot m_slot;

        public ContentPresenter()
        {
            m_slot = new ContentSlot(this);
        }

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        internal DataTemplate ContentTemplate
        {
            get { return m_slot.Template; }
            set { m_slot.SetTemplate(value); }
        }

        internal override IList<UIElement> VisualChildren
        {
            get { return m_slot.Children; }
        }

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.Property == ContentProperty)
            {
                m_slot.SetContent(e.NewValue);
            }
            base.OnPropertyChanged(e);
        }
    }

    /// <summary>
    /// The one child of a content holder: the content itself when it is an element, else the tree
    /// its template builds for it (with the content as DataContext), else a text block of its text.
    /// </summary>
    internal sealed class ContentSlot
    {
        private readonly FrameworkElement m_holder;
        private object m_content;
        private UIElement m_child;
        private bool m_fromTemplate;

        internal ContentSlot(FrameworkElement holder)
        {
            m_holder = holder;
        }

        internal DataTemplate Template { get; private set; }

        internal IList<UIElement> Children
        {
            get { return m_child == null ? new UIElement[0] : new UIElement[] { m_child }; }
        }

        internal void SetContent(object content)
        {
            m_content = content;
            if (m_fromTemplate && content != null && !(content is UIElement))
            {
                // The tree built for the former content shows the new one.
                ((FrameworkElement)m_child).DataContext = content;
                return;
            }
            Rebuild();
        }

        internal void SetTemplate(DataTemplate template)
        {
            if (Template != template)
            {
                Template = template;
                Rebuild();
            }
        }

        private void Rebuild()
        {
            UIElement child = m_content as UIElement;
            bool fromTemplate = false;
            if (child == null && m_content != null && Template != null)
            {
                FrameworkElement root = Template.LoadContent() as FrameworkElement;
                if (root != null)
                {
                    root.DataContext = m_content;
                    fromTemplate = true;
                }
                child = root;
            }
            else if (child == null && m_content != null && Template == null)
            {
                // With no template a value shows as its text, as Silverlight's default presenter does.
                child = new TextBlock { Text = m_content.ToString() };
            }
            UIElement old = m_child;
            m_child = child;
            m_fromTemplate = fromTemplate;
            if (old == child)
            {
                return;
            }
            if (old != null && (old as FrameworkElement)?.Parent == m_holder)
            {
                FrameworkElement.SetParent(old, null);
            }
            if (child != null)
            {
                FrameworkElement.SetParent(child, m_holder);
            }
        }
    }

    /// <summary>Moves a content element out of its old holder and into the new one.</summary>
    internal static class ContentHost
    {
        internal static void Replace(FrameworkElement holder, object oldContent, object newContent)
        {
            UIElement oldElement = oldContent as UIElement;
            if (oldElement != null && ((FrameworkElement)oldElement).Parent == holder)
            {
                FrameworkElement.SetParent(oldElement, null);
            }
            UIElement newElement = newContent as UIElement;
            if (newElement != null)
            {
                FrameworkElement.SetParent(newElement, holder);
            }
        }
    }

    /// <summary>Which control has the focus.</summary>
    internal static class FocusTracker
    {
        internal static Control Focused { get; private set; }

        internal static void MoveTo(Control control)
        {
            Control old = Focused;
            if (old == control)
            {
                return;
            }
            Focused = control;
            if (old != null)
            {
                Routing.Bubble(old, element => element.RaiseLostFocus(new RoutedEventArgs()));
            }
            Routing.Bubble(control, element => element.RaiseGotFocus(new RoutedEventArgs()));
        }
    }
}
