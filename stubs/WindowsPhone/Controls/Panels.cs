// Stand-in for System.Windows.Controls' panels and Border: elements holding children, with the
// attached places (Canvas.Left/Top, Grid.Row/Column) kept as values. Places are worked out by
// Layout without a layout engine.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    /// <summary>The children of a panel: adding one makes the panel its parent.</summary>
    public sealed class UIElementCollection : Collection<UIElement>
    {
        private readonly FrameworkElement m_owner;

        internal UIElementCollection(FrameworkElement owner)
        {
            m_owner = owner;
        }

        protected override void InsertItem(int index, UIElement item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            if ((item as FrameworkElement)?.Parent != null)
            {
                throw new InvalidOperationException("Element is already the child of another element.");
            }
            base.InsertItem(index, item);
            FrameworkElement.SetParent(item, m_owner);
        }

        protected override void RemoveItem(int index)
        {
            UIElement item = this[index];
            base.RemoveItem(index);
            FrameworkElement.SetParent(item, null);
        }

        protected override void SetItem(int index, UIElement item)
        {
            RemoveItem(index);
            InsertItem(index, item);
        }

        protected override void ClearItems()
        {
            List<UIElement> items = new List<UIElement>(this);
            base.ClearItems();
            foreach (UIElement item in items)
            {
                FrameworkElement.SetParent(item, null);
            }
        }
    }

    [ContentProperty("Children")]
    public abstract class Panel : FrameworkElement
    {
        public static readonly DependencyProperty BackgroundProperty =
            DependencyProperty.Register("Background", typeof(Brush), typeof(Panel), new PropertyMetadata(null));

        private readonly UIElementCollection m_children;

        protected Panel()
        {
            m_children = new UIElementCollection(this);
        }

        public Brush Background
        {
            get { return (Brush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        public UIElementCollection Children
        {
            get { return m_children; }
        }

        internal override IList<UIElement> VisualChildren
        {
            get { return m_children; }
        }
    }

    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty =
            DependencyProperty.RegisterAttached("Left", typeof(double), typeof(Canvas), new PropertyMetadata(0.0));

        public static readonly DependencyProperty TopProperty =
            DependencyProperty.RegisterAttached("Top", typeof(double), typeof(Canvas), new PropertyMetadata(0.0));

        public Canvas()
        {
        }

        public static double GetLeft(UIElement element)
        {
            return (double)element.GetValue(LeftProperty);
        }

        public static void SetLeft(UIElement element, double length)
        {
            element.SetValue(LeftProperty, length);
        }

        public static double GetTop(UIElement element)
        {
            return (double)element.GetValue(TopProperty);
        }

        public static void SetTop(UIElement element, double length)
        {
            element.SetValue(TopProperty, length);
        }
    }

    /// <summary>
    /// Only the Orientation value is kept in this stub; the StackPanel it imitates also measures
    /// its children and places them one after another along that orientation.
    /// </summary>
    public class StackPanel : Panel
    {
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(Orientation), typeof(StackPanel), new PropertyMetadata(Orientation.Vertical));

        public StackPanel()
        {
        }

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }
    }

    public class Grid : Panel
    {
        public static readonly DependencyProperty RowProperty =
            DependencyProperty.RegisterAttached("Row", typeof(int), typeof(Grid), new PropertyMetadata(0));

        public static readonly DependencyProperty ColumnProperty =
            DependencyProperty.RegisterAttached("Column", typeof(int), typeof(Grid), new PropertyMetadata(0));

        private readonly RowDefinitionCollection m_rows = new RowDefinitionCollection();
        private readonly ColumnDefinitionCollection m_columns = new ColumnDefinitionCollection();

        public Grid()
        {
        }

        public RowDefinitionCollection RowDefinitions
        {
            get { return m_rows; }
        }

        public ColumnDefinitionCollection ColumnDefinitions
        {
            get { return m_columns; }
        }

        public static int GetRow(FrameworkElement element)
        {
            return (int)element.GetValue(RowProperty);
        }

        public static void SetRow(FrameworkElement element, int value)
        {
            element.SetValue(RowProperty, value);
        }

        public static int GetColumn(FrameworkElement element)
        {
            return (int)element.GetValue(ColumnProperty);
        }

        public static void SetColumn(FrameworkElement element, int value)
        {
            element.SetValue(ColumnProperty, value);
        }
    }

    public sealed class RowDefinition : DependencyObject
    {
        public static readonly DependencyProperty HeightProperty =
            DependencyProperty.Register("Height", typeof(GridLength), typeof(RowDefinition), new PropertyMetadata(new GridLength(1.0, GridUnitType.Star)));

        public RowDefinition()
        {
        }

        public GridLength Height
        {
            get { return (GridLength)GetValue(HeightProperty); }
            set { SetValue(HeightProperty, value); }
        }
    }

    public sealed class ColumnDefinition : DependencyObject
    {
        public static readonly DependencyProperty WidthProperty =
            DependencyProperty.Register("Width", typeof(GridLength), typeof(ColumnDefinition), new PropertyMetadata(new GridLength(1.0, GridUnitType.Star)));

        public ColumnDefinition()
        {
        }

        public GridLength Width
        {
            get { return (GridLength)GetValue(WidthProperty); }
            set { SetValue(WidthProperty, value); }
        }
    }

    public sealed class RowDefinitionCollection : Collection<RowDefinition>
    {
        internal RowDefinitionCollection()
        {
        }
    }

    public sealed class ColumnDefinitionCollection : Collection<ColumnDefinition>
    {
        internal ColumnDefinitionCollection()
        {
        }
    }

    [ContentProperty("Child")]
    public class Border : FrameworkElement
    {
        public static readonly DependencyProperty BackgroundProperty =
            DependencyProperty.Register("Background", typeof(Brush), typeof(Border), new PropertyMetadata(null));

        public static readonly DependencyProperty ChildProperty =
            DependencyProperty.Register("Child", typeof(UIElement), typeof(Border), new PropertyMetadata(null));

        public Border()
        {
        }

        public Brush Background
        {
            get { return (Brush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        public UIElement Child
        {
            get { return (UIElement)GetValue(ChildProperty); }
            set { SetValue(ChildProperty, value); }
        }

        internal override IList<UIElement> VisualChildren
        {
            get
            {
                UIElement child = Child;
                return child == null ? base.VisualChildren : new UIElement[] { child };
            }
        }

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.Property == ChildProperty)
            {
                ContentHost.Replace(this, e.OldValue, e.NewValue);
            }
            base.OnPropertyChanged(e);
        }
    }
}
