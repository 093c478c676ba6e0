// Stand-in for Silverlight's lists: ItemsControl (Items or ItemsSource, following collection
// changes; one container per item built from ItemTemplate with the item as DataContext), Selector
// (SelectedIndex/SelectedItem, SelectionChanged only on a change), ListBox and ListBoxItem (a tap
// selects), and ScrollViewer (VerticalOffset counted in rows inside a list, in pixels elsewhere;
// its ScrollStates go to Scrolling while a finger drags its content, NotScrolling when it lifts).
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;

namespace System.Windows.Controls
{
    /// <summary>The items of an ItemsControl: its own, or those of its ItemsSource (then read-only).</summary>
    public sealed class ItemCollection : Collection<object>
    {
        private readonly ItemsControl m_owner;
        private bool m_refilling;

        internal ItemCollection(ItemsControl owner)
        {
            m_owner = owner;
        }

        internal void Refill(IEnumerable source)
        {
            m_refilling = true;
            try
            {
                Clear();
                if (source != null)
                {
                    foreach (object item in source)
                    {
                        Add(item);
                    }
                }
            }
            finally
            {
                m_refilling = false;
            }
            m_owner.OnItemsRefreshed();
        }

        private void CheckWritable()
        {
            if (!m_refilling && m_owner.ItemsSource != null)
            {
                throw new InvalidOperationException("Operation not supported while ItemsSource is set.");
            }
        }

        protected override void InsertItem(int index, object item)
        {
            CheckWritable();
            base.InsertItem(index, item);
            if (!m_refilling)
            {
                m_owner.OnItemsRefreshed();
            }
        }

        protected override void RemoveItem(int index)
        {
            CheckWritable();
            base.RemoveItem(index);
            if (!m_refilling)
            {
                m_owner.OnItemsRefreshed();
            }
        }

        protected override void SetItem(int index, object item)
        {
            CheckWritable();
            base.SetItem(index, item);
            if (!m_refilling)
            {
                m_owner.OnItemsRefreshed();
            }
        }

        protected override void ClearItems()
        {
            CheckWritable();
            base.ClearItems();
            if (!m_refilling)
            {
                m_owner.OnItemsRefreshed();
            }
        }
    }

    [ContentProperty("Items")]
    public class ItemsControl : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(ItemsControl), new PropertyMetadata(null));

        public static readonly DependencyProperty ItemTemplateProperty =
            DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(ItemsControl), new PropertyMetadata(null));

        private readonly ItemCollection m_items;
        /// <summary>
        /// The items always sit in this StackPanel. Silverlight's ItemsControl chooses its panel
        /// through ItemsPanel, which this stub does not have.
        /// </summary>
        private readonly StackPanel m_itemsHost = new StackPanel();
        private readonly List<DependencyObject> m_containers = new List<DependencyObject>();

        public ItemsControl()
        {
            m_items = new ItemCollection(this);
            SetParent(m_itemsHost, this);
        }

        public ItemCollection Items
        {
            get { return m_items; }
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        /// <summary>The panel holding the item containers, one after the other from the top.</summary>
        internal StackPanel ItemsHost
        {
            get { return m_itemsHost; }
        }

        /// <summary>The container of the item at the index, or null.</summary>
        internal DependencyObject ContainerFromIndex(int index)
        {
            return index >= 0 && index < m_containers.Count ? m_containers[index] : null;
        }

        internal int IndexFromContainer(DependencyObject container)
        {
            return m_containers.IndexOf(container);
        }

        internal override IList<UIElement> VisualChildren
        {
            get { return new UIElement[] { m_itemsHost }; }
        }

        protected virtual DependencyObject GetContainerForItemOverride()
        {
            return new ContentPresenter();
        }

        protected virtual bool IsItemItsOwnContainerOverride(object item)
        {
            return item is UIElement;
        }

        /// <summary>The container shows the item (through ItemTemplate when there is one) and has it as DataContext.</summary>
        protected virtual void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            if (element == item)
            {
                return;
            }
            FrameworkElement container = element as FrameworkElement;
            if (container != null && !(item is UIElement))
            {
                container.DataContext = item;
            }
            ContentControl contentControl = element as ContentControl;
            if (contentControl != null)
            {
                contentControl.ContentTemplate = ItemTemplate;
                contentControl.Content = item;
                return;
            }
            ContentPresenter presenter = element as ContentPresenter;
            if (presenter != null)
            {
                presenter.ContentTemplate = ItemTemplate;
                presenter.Content = item;
            }
        }

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == ItemsSourceProperty)
            {
                INotifyCollectionChanged oldSource = e.OldValue as INotifyCollectionChanged;
                if (oldSource != null)
                {
                    oldSource.CollectionChanged -= OnSourceCollectionChanged;
                }
                INotifyCollectionChanged newSource = e.NewValue as INotifyCollectionChanged;
                if (newSource != null)
                {
                    newSource.CollectionChanged += OnSourceCollectionChanged;
                }
                m_items.Refill((IEnumerable)e.NewValue);
            }
            else if (e.Property == ItemTemplateProperty)
            {
                OnItemsRefreshed();
            }
        }

        private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (sender == ItemsSource)
            {
                // Any change of the source, whatever its action, refills the items and rebuilds
                // every container, so state kept in a container is lost. Silverlight's
                // ItemsControl adds and removes only the containers the change concerns.
                m_items.Refill(ItemsSource);
            }
        }

        /// <summary>The items changed: the containers are built anew, one per item.</summary>
        internal virtual void OnItemsRefreshed()
        {
            m_itemsHost.Children.Clear();
            m_containers.Clear();
            foreach (object item in m_items)
            {
                DependencyObject container = IsItemItsOwnContainerOverride(item) ? (DependencyObject)item : GetContainerForItemOverride();
                UIElement element = container as UIElement;
                if (element != null && (element as FrameworkElement)?.Parent != null)
                {
                    Panel oldHost = (element as FrameworkElement).Parent as Panel;
                    if (oldHost != null)
                    {
                        oldHost.Children.Remove(element);
                    }
                }
                PrepareContainerForItemOverride(container, item);
                m_containers.Add(container);
                if (element != null)
                {
                    m_itemsHost.Children.Add(element);
                }
            }
        }
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems)
        {
            RemovedItems = removedItems;
            AddedItems = addedItems;
        }

        public IList AddedItems { get; private set; }

        public IList RemovedItems { get; private set; }
    }

    /// <summary>
    /// Only one item can be selected here. Silverlight's ListBox also has SelectionMode and
    /// SelectedItems for selecting several, which this stub lacks.
    /// </summary>
    public class ListBox : Selector
    {
        public static readonly DependencyProperty ItemContainerStyleProperty =
            DependencyProperty.Register("ItemContainerStyle", typeof(Style), typeof(ListBox), new PropertyMetadata(null));

        private readonly ScrollViewer m_scrollViewer;

        public ListBox()
        {
            // The list's template: a ScrollViewer (its first child) holding the items' panel.
            m_scrollViewer = new ScrollViewer();
            m_scrollViewer.ItemsOwner = this;
            SetParent(ItemsHost, null);
            m_scrollViewer.Content = ItemsHost;
            SetParent(m_scrollViewer, this);
        }

        public Style ItemContainerStyle
        {
            get { return (Style)GetValue(ItemContainerStyleProperty); }
            set { SetValue(ItemContainerStyleProperty, value); }
        }

        internal ScrollViewer ScrollHost
        {
            get { return m_scrollViewer; }
        }

        internal override IList<UIElement> VisualChildren
        {
            get { return new UIElement[] { m_scrollViewer }; }
        }

        /// <summary>Scrolls the list the least so that the item's row is in view.</summary>
        public void ScrollIntoView(object item)
        {
            int index = Items.IndexOf(item);
            if (index >= 0)
            {
                m_scrollViewer.ScrollRowIntoView(index);
            }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            ListBoxItem item = new ListBoxItem();
            if (ItemContainerStyle != null)
            {
                item.Style = ItemContainerStyle;
            }
            return item;
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is ListBoxItem;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
        }

        internal override void OnItemsRefreshed()
        {
            base.OnItemsRefreshed();
            if (m_scrollViewer != null)
            {
                m_scrollViewer.ClampOffset();
            }
        }

        /// <summary>A tap on one of the list's items selects it.</summary>
        internal void NotifyItemTapped(ListBoxItem container)
        {
            int index = IndexFromContainer(container);
            if (index >= 0)
            {
                SelectedIndex = index;
            }
        }
    }

    public class ListBoxItem : ContentControl
    {
        private bool m_pressed;

        public ListBoxItem()
        {
        }

        /// <summary>Whether the list has this item selected.</summary>
        internal bool IsSelected { get; set; }

        // A press followed by a release over the item (both not handled by an element inside it)
        // selects it, as a tap does: in the item's own release, before the release goes on up the
        // tree, which it leaves unhandled.
        internal override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (!e.Handled && IsEnabled)
            {
                m_pressed = true;
            }
            base.OnMouseLeftButtonDown(e);
        }

        internal override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            bool pressed = m_pressed;
            m_pressed = false;
            if (!e.Handled && pressed && IsEnabled && WindowsPhone.StandIn.TouchScreen.IsOver(this, e.GetPosition(null)))
            {
                ListBox owner = Layout.OwnerOfContainer(this) as ListBox;
                if (owner != null)
                {
                    owner.NotifyItemTapped(this);
                }
            }
            base.OnMouseLeftButtonUp(e);
        }

        /// <summary>A move of the finger over the list (scrolling) is no tap.</summary>
        internal void CancelPress()
        {
            m_pressed = false;
        }
    }

    [ContentProperty("Content")]
    public sealed class ScrollViewer : ContentControl
    {
        /// <summary>
        /// Only vertical scrolling is kept. Silverlight's ScrollViewer also has HorizontalOffset,
        /// ScrollToHorizontalOffset, ViewportHeight and ExtentHeight, which this stub lacks.
        /// </summary>
        public static readonly DependencyProperty VerticalOffsetProperty =
            DependencyProperty.Register("VerticalOffset", typeof(double), typeof(ScrollViewer), new PropertyMetadata(0.0));

        private readonly VisualStateGroup m_scrollStates = new VisualStateGroup();

        public ScrollViewer()
        {
            m_scrollStates.Name = "ScrollStates";
            m_scrollStates.States.Add(new VisualState { Name = "Scrolling" });
            m_scrollStates.States.Add(new VisualState { Name = "NotScrolling" });
        }

        /// <summary>The list whose rows this viewer scrolls (offsets in rows), or null (pixels).</summary>
        internal ItemsControl ItemsOwner;

        // The "ScrollStates" group is kept, as on the phone, on the viewer's first child (the root
        // of its template there, its content here).
        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == ContentProperty)
            {
                FrameworkElement oldRoot = e.OldValue as FrameworkElement;
                if (oldRoot != null)
                {
                    VisualStateManager.GetVisualStateGroups(oldRoot).Remove(m_scrollStates);
                }
                FrameworkElement root = e.NewValue as FrameworkElement;
                if (root != null)
                {
                    VisualStateManager.GetVisualStateGroups(root).Add(m_scrollStates);
                }
            }
        }

        /// <summary>A finger starts (Scrolling) or stops (NotScrolling) moving the content.</summary>
        internal void GoToScrollState(bool scrolling)
        {
            FrameworkElement root = Content as FrameworkElement;
            if (root != null)
            {
                m_scrollStates.GoTo(root, (VisualState)m_scrollStates.States[scrolling ? 0 : 1]);
            }
        }

        /// <summary>How far the content is scrolled: rows of the list, or pixels.</summary>
        public double VerticalOffset
        {
            get { return (double)GetValue(VerticalOffsetProperty); }
            private set { SetValue(VerticalOffsetProperty, value); }
        }

        /// <summary>The largest offset: the one that shows the end of the content.</summary>
        public double ScrollableHeight
        {
            get { return Layout.ScrollableHeight(this); }
        }

        public void ScrollToVerticalOffset(double offset)
        {
            if (double.IsNaN(offset))
            {
                return;
            }
            VerticalOffset = Math.Max(0.0, Math.Min(offset, ScrollableHeight));
        }

        internal void ClampOffset()
        {
            ScrollToVerticalOffset(VerticalOffset);
        }

        /// <summary>Scrolls the least so that the row is in view.</summary>
        internal void ScrollRowIntoView(int index)
        {
            double offset = VerticalOffset;
            if (index < offset)
            {
                ScrollToVerticalOffset(index);
                return;
            }
            int first = Layout.FirstRowToShow(this, index);
            if (first > offset)
            {
                ScrollToVerticalOffset(first);
            }
        }
    }

    public class Image : FrameworkElement
    {
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(Media.ImageSource), typeof(Image), new PropertyMetadata(null));

        public static readonly DependencyProperty StretchProperty =
            DependencyProperty.Register("Stretch", typeof(Media.Stretch), typeof(Image), new PropertyMetadata(Media.Stretch.Uniform));

        public Image()
        {
        }

        public Media.ImageSource Source
        {
            get { return (Media.ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public Media.Stretch Stretch
        {
            get { return (Media.Stretch)GetValue(StretchProperty); }
            set { SetValue(StretchProperty, value); }
        }
    }

    public class ProgressBar : RangeBase
    {
        public static readonly DependencyProperty IsIndeterminateProperty =
            DependencyProperty.Register("IsIndeterminate", typeof(bool), typeof(ProgressBar), new PropertyMetadata(false));

        public ProgressBar()
        {
        }

        public bool IsIndeterminate
        {
            get { return (bool)GetValue(IsIndeterminateProperty); }
            set { SetValue(IsIndeterminateProperty, value); }
        }
    }
}

namespace System.Windows.Controls.Primitives
{
    /// <summary>
    /// RangeBase here has no Minimum, Maximum, Value or ValueChanged, which Silverlight's RangeBase
    /// provides, so a ProgressBar here holds only IsIndeterminate.
    /// </summary>
    public abstract class RangeBase : Control
    {
        protected RangeBase()
        {
        }
    }

    public abstract class Selector : ItemsControl
    {
        public static readonly DependencyProperty SelectedIndexProperty =
            DependencyProperty.Register("SelectedIndex", typeof(int), typeof(Selector), new PropertyMetadata(-1));

        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(object), typeof(Selector), new PropertyMetadata(null));

        private bool m_syncing;

        internal Selector()
        {
        }

        public event SelectionChangedEventHandler SelectionChanged;

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (m_syncing)
            {
                return;
            }
            if (e.Property == SelectedIndexProperty)
            {
                int index = (int)e.NewValue;
                if (index < -1 || index >= Items.Count)
                {
                    Sync(SelectedIndexProperty, e.OldValue);
                    throw new ArgumentOutOfRangeException("value");
                }
                object oldItem = SelectedItem;
                object newItem = index >= 0 ? Items[index] : null;
                Sync(SelectedItemProperty, newItem);
                Selected(index, oldItem, newItem);
            }
            else if (e.Property == SelectedItemProperty)
            {
                int index = e.NewValue == null ? -1 : Items.IndexOf(e.NewValue);
                if (e.NewValue != null && index < 0)
                {
                    // An item that is not in the list is not selected.
                    Sync(SelectedItemProperty, e.OldValue);
                    return;
                }
                Sync(SelectedIndexProperty, index);
                Selected(index, e.OldValue, e.NewValue);
            }
        }

        private void Sync(DependencyProperty dp, object value)
        {
            m_syncing = true;
            try
            {
                SetValue(dp, value);
            }
            finally
            {
                m_syncing = false;
            }
        }

        // Marks the containers and raises SelectionChanged once, synchronously.
        private void Selected(int index, object oldItem, object newItem)
        {
            MarkContainers(index);
            IList removed = oldItem == null ? new List<object>() : new List<object> { oldItem };
            IList added = newItem == null ? new List<object>() : new List<object> { newItem };
            SelectionChangedEventHandler handler = SelectionChanged;
            if (handler != null)
            {
                handler(this, new SelectionChangedEventArgs(removed, added));
            }
        }

        private void MarkContainers(int index)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                ListBoxItem container = ContainerFromIndex(i) as ListBoxItem;
                if (container != null)
                {
                    // IsSelected is only an internal flag here, with no visual state. In
                    // Silverlight, ListBoxItem.IsSelected is a public dependency property, and
                    // setting it selects the item in its list.
                    container.IsSelected = i == index;
                }
            }
        }

        /// <summary>After the items changed: the selected item stays selected where it now is, or the selection is cleared.</summary>
        internal override void OnItemsRefreshed()
        {
            base.OnItemsRefreshed();
            object item = SelectedItem;
            int index = item == null ? -1 : Items.IndexOf(item);
            if (item != null && index < 0)
            {
                Sync(SelectedIndexProperty, -1);
                Sync(SelectedItemProperty, null);
                Selected(-1, item, null);
                return;
            }
            Sync(SelectedIndexProperty, index);
            MarkContainers(index);
        }
    }
}
