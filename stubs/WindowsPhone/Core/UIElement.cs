// Stand-in for System.Windows.UIElement and FrameworkElement: the element tree (Parent, children,
// inherited DataContext, resources, Loaded once in the shown tree), the input events that the
// touch screen raises, and places without a layout engine (see Layout.cs).
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows
{
    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedEventArgs : EventArgs
    {
        public RoutedEventArgs()
        {
        }
    }

    public abstract class UIElement : DependencyObject
    {
        public static readonly DependencyProperty VisibilityProperty =
            DependencyProperty.Register("Visibility", typeof(Visibility), typeof(UIElement), new PropertyMetadata(Visibility.Visible));

        public static readonly DependencyProperty OpacityProperty =
            DependencyProperty.Register("Opacity", typeof(double), typeof(UIElement), new PropertyMetadata(1.0));

        public static readonly DependencyProperty IsHitTestVisibleProperty =
            DependencyProperty.Register("IsHitTestVisible", typeof(bool), typeof(UIElement), new PropertyMetadata(true));

        public static readonly DependencyProperty RenderTransformProperty =
            DependencyProperty.Register("RenderTransform", typeof(Transform), typeof(UIElement), new PropertyMetadata(null));

        public static readonly DependencyProperty RenderTransformOriginProperty =
            DependencyProperty.Register("RenderTransformOrigin", typeof(Point), typeof(UIElement), new PropertyMetadata(new Point()));

        internal UIElement()
        {
        }

        public Visibility Visibility
        {
            get { return (Visibility)GetValue(VisibilityProperty); }
            set { SetValue(VisibilityProperty, value); }
        }

        public double Opacity
        {
            get { return (double)GetValue(OpacityProperty); }
            set { SetValue(OpacityProperty, value); }
        }

        public bool IsHitTestVisible
        {
            get { return (bool)GetValue(IsHitTestVisibleProperty); }
            set { SetValue(IsHitTestVisibleProperty, value); }
        }

        /// <summary>How the element is turned or moved when drawn; kept as a value (places ignore it).</summary>
        public Transform RenderTransform
        {
            get { return (Transform)GetValue(RenderTransformProperty); }
            set { SetValue(RenderTransformProperty, value); }
        }

        public Point RenderTransformOrigin
        {
            get { return (Point)GetValue(RenderTransformOriginProperty); }
            set { SetValue(RenderTransformOriginProperty, value); }
        }

        public event MouseButtonEventHandler MouseLeftButtonDown;

        public event MouseButtonEventHandler MouseLeftButtonUp;

        public event MouseEventHandler MouseMove;

        public event MouseEventHandler MouseEnter;

        public event MouseEventHandler MouseLeave;

        public event EventHandler<ManipulationStartedEventArgs> ManipulationStarted;

        public event EventHandler<ManipulationDeltaEventArgs> ManipulationDelta;

        public event EventHandler<ManipulationCompletedEventArgs> ManipulationCompleted;

        public event KeyEventHandler KeyUp;

        public event RoutedEventHandler GotFocus;

        public event RoutedEventHandler LostFocus;

        /// <summary>Takes the touch: the moves and the release go to this element until released.</summary>
        public bool CaptureMouse()
        {
            return WindowsPhone.StandIn.TouchScreen.Capture(this);
        }

        public void ReleaseMouseCapture()
        {
            WindowsPhone.StandIn.TouchScreen.ReleaseCapture(this);
        }

        /// <summary>Maps points of this element to points of the other (null: the host).</summary>
        public GeneralTransform TransformToVisual(UIElement visual)
        {
            Point mine = Layout.PositionInRoot(this);
            Point theirs = visual == null ? new Point() : Layout.PositionInRoot(visual);
            return new OffsetTransform(mine.X - theirs.X, mine.Y - theirs.Y);
        }

        /// <summary>No layout pass to run: places are worked out when asked for.</summary>
        public void UpdateLayout()
        {
        }

        /// <summary>The elements shown inside this one, in drawing order.</summary>
        internal virtual IList<UIElement> VisualChildren
        {
            get { return s_noChildren; }
        }

        private static readonly UIElement[] s_noChildren = new UIElement[0];

        // The touch screen and controls raise the events through these, one element at a time;
        // the caller walks the parents (the events bubble).
        internal virtual void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            MouseButtonEventHandler handler = MouseLeftButtonDown;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        internal virtual void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            MouseButtonEventHandler handler = MouseLeftButtonUp;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        internal virtual void OnMouseMove(MouseEventArgs e)
        {
            MouseEventHandler handler = MouseMove;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        internal void RaiseMouseEnter(MouseEventArgs e)
        {
            MouseEventHandler handler = MouseEnter;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        internal void RaiseMouseLeave(MouseEventArgs e)
        {
            MouseEventHandler handler = MouseLeave;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        internal void RaiseManipulationStarted(ManipulationStartedEventArgs e)
        {
            EventHandler<ManipulationStartedEventArgs> handler = ManipulationStarted;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        internal void RaiseManipulationDelta(ManipulationDeltaEventArgs e)
        {
            EventHandler<ManipulationDeltaEventArgs> handler = ManipulationDelta;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        internal void RaiseManipulationCompleted(ManipulationCompletedEventArgs e)
        {
            EventHandler<ManipulationCompletedEventArgs> handler = ManipulationCompleted;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        internal virtual void OnKeyUp(KeyEventArgs e)
        {
            KeyEventHandler handler = KeyUp;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        internal void RaiseGotFocus(RoutedEventArgs e)
        {
            RoutedEventHandler handler = GotFocus;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        internal void RaiseLostFocus(RoutedEventArgs e)
        {
            RoutedEventHandler handler = LostFocus;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }

    public abstract class FrameworkElement : UIElement
    {
        public static readonly DependencyProperty NameProperty =
            DependencyProperty.Register("Name", typeof(string), typeof(FrameworkElement), new PropertyMetadata(""));

        public static readonly DependencyProperty WidthProperty =
            DependencyProperty.Register("Width", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));

        public static readonly DependencyProperty HeightProperty =
            DependencyProperty.Register("Height", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));

        public static readonly DependencyProperty MarginProperty =
            DependencyProperty.Register("Margin", typeof(Thickness), typeof(FrameworkElement), new PropertyMetadata(new Thickness()));

        public static readonly DependencyProperty HorizontalAlignmentProperty =
            DependencyProperty.Register("HorizontalAlignment", typeof(HorizontalAlignment), typeof(FrameworkElement), new PropertyMetadata(HorizontalAlignment.Stretch));

        public static readonly DependencyProperty VerticalAlignmentProperty =
            DependencyProperty.Register("VerticalAlignment", typeof(VerticalAlignment), typeof(FrameworkElement), new PropertyMetadata(VerticalAlignment.Stretch));

        public static readonly DependencyProperty StyleProperty =
            DependencyProperty.Register("Style", typeof(Style), typeof(FrameworkElement), new PropertyMetadata(null));

        public static readonly DependencyProperty DataContextProperty =
            DependencyProperty.Register("DataContext", typeof(object), typeof(FrameworkElement), new PropertyMetadata(null));

        private ResourceDictionary m_resources;
        private DependencyObject m_parent;
        private bool m_templateApplied;

        protected FrameworkElement()
        {
        }

        public string Name
        {
            get { return (string)GetValue(NameProperty); }
            set { SetValue(NameProperty, value); }
        }

        public double Width
        {
            get { return (double)GetValue(WidthProperty); }
            set { SetValue(WidthProperty, value); }
        }

        public double Height
        {
            get { return (double)GetValue(HeightProperty); }
            set { SetValue(HeightProperty, value); }
        }

        /// <summary>The set Width; 0 where none is set (there is no layout engine).</summary>
        public double ActualWidth
        {
            get { return Visibility == Visibility.Collapsed || double.IsNaN(Width) ? 0.0 : Width; }
        }

        /// <summary>The set Height; 0 where none is set (there is no layout engine).</summary>
        public double ActualHeight
        {
            get { return Visibility == Visibility.Collapsed || double.IsNaN(Height) ? 0.0 : Height; }
        }

        public Thickness Margin
        {
            get { return (Thickness)GetValue(MarginProperty); }
            set { SetValue(MarginProperty, value); }
        }

        public HorizontalAlignment HorizontalAlignment
        {
            get { return (HorizontalAlignment)GetValue(HorizontalAlignmentProperty); }
            set { SetValue(HorizontalAlignmentProperty, value); }
        }

        public VerticalAlignment VerticalAlignment
        {
            get { return (VerticalAlignment)GetValue(VerticalAlignmentProperty); }
            set { SetValue(VerticalAlignmentProperty, value); }
        }

        public Style Style
        {
            get { return (Style)GetValue(StyleProperty); }
            set { SetValue(StyleProperty, value); }
        }

        /// <summary>The data of bindings: set here, or else the parent's.</summary>
        public object DataContext
        {
            get { return GetValue(DataContextProperty); }
            set { SetValue(DataContextProperty, value); }
        }

        /// <summary>
        /// This element's resources; a key not found here is looked up in the ancestors', the
        /// application's and the phone theme's (see ResourceLookup).
        /// </summary>
        public ResourceDictionary Resources
        {
            get
            {
                if (m_resources == null)
                {
                    m_resources = new ResourceDictionary();
                    m_resources.Owner = this;
                }
                return m_resources;
            }
            set
            {
                m_resources = value;
                if (value != null)
                {
                    value.Owner = this;
                }
            }
        }

        internal ResourceDictionary LocalResources
        {
            get { return m_resources; }
        }

        /// <summary>The element this one is a child or content of, or null.</summary>
        public DependencyObject Parent
        {
            get { return m_parent; }
        }

        /// <summary>True while the element is in the tree that the frame shows.</summary>
        internal bool IsLoaded { get; private set; }

        public event RoutedEventHandler Loaded;

        /// <summary>
        /// The named object of the XAML that made this element (or, for a XAML's root, of its own
        /// XAML); else the parent's answer.
        /// </summary>
        public object FindName(string name)
        {
            for (DependencyObject current = this; current != null; current = (current as FrameworkElement)?.Parent)
            {
                object found;
                if (current.NameScope != null && current.NameScope.TryGetValue(name, out found))
                {
                    return found;
                }
                if (current.CreatorNameScope != null && current.CreatorNameScope.TryGetValue(name, out found))
                {
                    return found;
                }
                if (!(current is FrameworkElement))
                {
                    break;
                }
            }
            return null;
        }

        public BindingExpression SetBinding(DependencyProperty dp, Binding binding)
        {
            return BindingExpression.Attach(this, dp, binding);
        }

        /// <summary>Called once the element's template parts exist: on entering the shown tree.</summary>
        public virtual void OnApplyTemplate()
        {
        }

        internal override object GetDefaultValue(DependencyProperty dp)
        {
            if (dp == DataContextProperty)
            {
                FrameworkElement parent = m_parent as FrameworkElement;
                return parent != null ? parent.DataContext : null;
            }
            return base.GetDefaultValue(dp);
        }

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == DataContextProperty)
            {
                OnDataContextChanged();
            }
        }

        /// <summary>The DataContext seen here changed: bindings on it follow, and the children's.</summary>
        internal void OnDataContextChanged()
        {
            BindingExpression.RefreshDataContextBindings(this);
            foreach (UIElement child in VisualChildren)
            {
                FrameworkElement element = child as FrameworkElement;
                if (element != null && element.ReadLocalValue(DataContextProperty) == DependencyProperty.UnsetValue)
                {
                    element.OnDataContextChanged();
                }
            }
        }

        /// <summary>
        /// Makes child a child of parent (or takes it out of its tree when parent is null): the
        /// inherited DataContext follows, and Loaded is raised when the parent is shown.
        /// </summary>
        internal static void SetParent(UIElement child, DependencyObject parent)
        {
            FrameworkElement element = child as FrameworkElement;
            if (element == null || element.m_parent == parent)
            {
                return;
            }
            element.m_parent = parent;
            if (element.ReadLocalValue(DataContextProperty) == DependencyProperty.UnsetValue)
            {
                element.OnDataContextChanged();
            }
            FrameworkElement parentElement = parent as FrameworkElement;
            if (parentElement != null && parentElement.IsLoaded)
            {
                element.Load();
            }
            else if (element.IsLoaded)
            {
                element.Unload();
            }
        }

        /// <summary>
        /// The element and its subtree enter the shown tree: templates are applied, then Loaded
        /// is raised, parents before children.
        /// </summary>
        internal void Load()
        {
            if (IsLoaded)
            {
                return;
            }
            IsLoaded = true;
            ApplyTemplateOnce();
            RoutedEventHandler handler = Loaded;
            if (handler != null)
            {
                handler(this, new RoutedEventArgs());
            }
            foreach (UIElement child in new List<UIElement>(VisualChildren))
            {
                FrameworkElement element = child as FrameworkElement;
                if (element != null && element.Parent == this)
                {
                    element.Load();
                }
            }
        }

        internal void Unload()
        {
            if (!IsLoaded)
            {
                return;
            }
            IsLoaded = false;
            foreach (UIElement child in VisualChildren)
            {
                FrameworkElement element = child as FrameworkElement;
                if (element != null)
                {
                    element.Unload();
                }
            }
        }

        internal bool ApplyTemplateOnce()
        {
            if (m_templateApplied)
            {
                return false;
            }
            m_templateApplied = true;
            OnApplyTemplate();
            return true;
        }
    }

    /// <summary>
    /// The tree that the frame shows: Application.RootVisual's setter calls SetRoot, and from then
    /// on every element in that tree (and each one added to it later) gets Loaded once.
    /// </summary>
    internal static class LoadedTracker
    {
        internal static UIElement Root { get; private set; }

        internal static void SetRoot(UIElement root)
        {
            FrameworkElement old = Root as FrameworkElement;
            Root = root;
            if (old != null && old != root)
            {
                old.Unload();
            }
            FrameworkElement element = root as FrameworkElement;
            if (element != null)
            {
                element.Load();
            }
        }
    }
}
