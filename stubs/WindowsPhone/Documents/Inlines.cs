// Stand-in for System.Windows.Documents: the runs of text inside a TextBlock, kept as values.
using System.Collections.ObjectModel;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Documents
{
    public abstract class TextElement : DependencyObject
    {
        public static readonly DependencyProperty ForegroundProperty =
            DependencyProperty.Register("Foreground", typeof(Brush), typeof(TextElement), new PropertyMetadata(null));

        internal TextElement()
        {
        }

        public Brush Foreground
        {
            get { return (Brush)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }
    }

    public abstract class Inline : TextElement
    {
        internal Inline()
        {
        }

        /// <summary>Told when the inline's text changes (the TextBlock holding it).</summary>
        internal Action Changed;
    }

    [ContentProperty("Text")]
    public sealed class Run : Inline
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(Run), new PropertyMetadata(""));

        public Run()
        {
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == TextProperty && Changed != null)
            {
                Changed();
            }
        }
    }

    /// <summary>The runs of a TextBlock; the TextBlock's Text follows them.</summary>
    public sealed class InlineCollection : Collection<Inline>
    {
        private readonly Action m_changed;

        internal InlineCollection(Action changed)
        {
            m_changed = changed;
        }

        protected override void InsertItem(int index, Inline item)
        {
            base.InsertItem(index, item);
            // An inline keeps a single callback, so an inline inserted into a second collection
            // reports its text changes only to that one, whereas the platform refuses an inline
            // that already belongs to another element.
            item.Changed = m_changed;
            m_changed();
        }

        protected override void RemoveItem(int index)
        {
            this[index].Changed = null;
            base.RemoveItem(index);
            m_changed();
        }

        protected override void SetItem(int index, Inline item)
        {
            this[index].Changed = null;
            base.SetItem(index, item);
            item.Changed = m_changed;
            m_changed();
        }

        protected override void ClearItems()
        {
            foreach (Inline item in this)
            {
                item.Changed = null;
            }
            base.ClearItems();
            m_changed();
        }
    }
}
