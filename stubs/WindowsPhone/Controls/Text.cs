// Stand-in for System.Windows.Controls' text elements: TextBlock (Text or Inlines, font values
// kept), TextBox and PasswordBox (text typed through WindowsPhone.StandIn.TouchScreen). Nothing is
// measured or drawn.
using System.Collections.Generic;
using System.Text;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public sealed class TextChangedEventArgs : RoutedEventArgs
    {
        internal TextChangedEventArgs()
        {
        }
    }

    [ContentProperty("Inlines")]
    public sealed class TextBlock : FrameworkElement
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(TextBlock), new PropertyMetadata(""));

        public static readonly DependencyProperty ForegroundProperty =
            DependencyProperty.Register("Foreground", typeof(Brush), typeof(TextBlock), new PropertyMetadata(null));

        public static readonly DependencyProperty FontFamilyProperty =
            DependencyProperty.Register("FontFamily", typeof(FontFamily), typeof(TextBlock), new PropertyMetadata(null));

        public static readonly DependencyProperty FontSizeProperty =
            DependencyProperty.Register("FontSize", typeof(double), typeof(TextBlock), new PropertyMetadata(20.0));

        public static readonly DependencyProperty FontStretchProperty =
            DependencyProperty.Register("FontStretch", typeof(FontStretch), typeof(TextBlock), new PropertyMetadata(FontStretches.Normal));

        public static readonly DependencyProperty FontStyleProperty =
            DependencyProperty.Register("FontStyle", typeof(FontStyle), typeof(TextBlock), new PropertyMetadata(FontStyles.Normal));

        public static readonly DependencyProperty FontWeightProperty =
            DependencyProperty.Register("FontWeight", typeof(FontWeight), typeof(TextBlock), new PropertyMetadata(FontWeights.Normal));

        public static readonly DependencyProperty LineHeightProperty =
            DependencyProperty.Register("LineHeight", typeof(double), typeof(TextBlock), new PropertyMetadata(0.0));

        public static readonly DependencyProperty LineStackingStrategyProperty =
            DependencyProperty.Register("LineStackingStrategy", typeof(LineStackingStrategy), typeof(TextBlock), new PropertyMetadata(LineStackingStrategy.MaxHeight));

        public static readonly DependencyProperty PaddingProperty =
            DependencyProperty.Register("Padding", typeof(Thickness), typeof(TextBlock), new PropertyMetadata(new Thickness()));

        public static readonly DependencyProperty TextAlignmentProperty =
            DependencyProperty.Register("TextAlignment", typeof(TextAlignment), typeof(TextBlock), new PropertyMetadata(TextAlignment.Left));

        public static readonly DependencyProperty TextDecorationsProperty =
            DependencyProperty.Register("TextDecorations", typeof(TextDecorationCollection), typeof(TextBlock), new PropertyMetadata(null));

        public static readonly DependencyProperty TextTrimmingProperty =
            DependencyProperty.Register("TextTrimming", typeof(TextTrimming), typeof(TextBlock), new PropertyMetadata(TextTrimming.None));

        public static readonly DependencyProperty TextWrappingProperty =
            DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(TextBlock), new PropertyMetadata(TextWrapping.NoWrap));

        private readonly InlineCollection m_inlines;
        private bool m_syncing;

        public TextBlock()
        {
            m_inlines = new InlineCollection(OnInlinesChanged);
        }

        /// <summary>The text shown: the set text, or the runs of Inlines one after the other.</summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public InlineCollection Inlines
        {
            get { return m_inlines; }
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

        public FontStretch FontStretch
        {
            get { return (FontStretch)GetValue(FontStretchProperty); }
            set { SetValue(FontStretchProperty, value); }
        }

        public FontStyle FontStyle
        {
            get { return (FontStyle)GetValue(FontStyleProperty); }
            set { SetValue(FontStyleProperty, value); }
        }

        public FontWeight FontWeight
        {
            get { return (FontWeight)GetValue(FontWeightProperty); }
            set { SetValue(FontWeightProperty, value); }
        }

        public double LineHeight
        {
            get { return (double)GetValue(LineHeightProperty); }
            set { SetValue(LineHeightProperty, value); }
        }

        public LineStackingStrategy LineStackingStrategy
        {
            get { return (LineStackingStrategy)GetValue(LineStackingStrategyProperty); }
            set { SetValue(LineStackingStrategyProperty, value); }
        }

        public Thickness Padding
        {
            get { return (Thickness)GetValue(PaddingProperty); }
            set { SetValue(PaddingProperty, value); }
        }

        public TextAlignment TextAlignment
        {
            get { return (TextAlignment)GetValue(TextAlignmentProperty); }
            set { SetValue(TextAlignmentProperty, value); }
        }

        public TextDecorationCollection TextDecorations
        {
            get { return (TextDecorationCollection)GetValue(TextDecorationsProperty); }
            set { SetValue(TextDecorationsProperty, value); }
        }

        public TextTrimming TextTrimming
        {
            get { return (TextTrimming)GetValue(TextTrimmingProperty); }
            set { SetValue(TextTrimmingProperty, value); }
        }

        public TextWrapping TextWrapping
        {
            get { return (TextWrapping)GetValue(TextWrappingProperty); }
            set { SetValue(TextWrappingProperty, value); }
        }

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == TextProperty && !m_syncing)
            {
                // Setting Text replaces the runs with one run of that text.
                m_syncing = true;
                try
                {
                    m_inlines.Clear();
                    string text = e.NewValue as string;
                    if (!string.IsNullOrEmpty(text))
                    {
                        m_inlines.Add(new Run { Text = text });
                    }
                }
                finally
                {
                    m_syncing = false;
                }
            }
        }

        private void OnInlinesChanged()
        {
            if (m_syncing)
            {
                return;
            }
            m_syncing = true;
            try
            {
                StringBuilder text = new StringBuilder();
                foreach (Inline inline in m_inlines)
                {
                    Run run = inline as Run;
                    if (run != null)
                    {
                        text.Append(run.Text);
                    }
                }
                Text = text.ToString();
            }
            finally
            {
                m_syncing = false;
            }
        }
    }

    public class TextBox : Control
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(TextBox), new PropertyMetadata(""));

        public static readonly DependencyProperty MaxLengthProperty =
            DependencyProperty.Register("MaxLength", typeof(int), typeof(TextBox), new PropertyMetadata(0));

        public static readonly DependencyProperty InputScopeProperty =
            DependencyProperty.Register("InputScope", typeof(InputScope), typeof(TextBox), new PropertyMetadata(null));

        private int m_selectionStart;
        private int m_selectionLength;

        public TextBox()
        {
        }

        public event TextChangedEventHandler TextChanged;

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value ?? ""); }
        }

        public int MaxLength
        {
            get { return (int)GetValue(MaxLengthProperty); }
            // A negative value is stored without any check in this stub, while Silverlight's
            // TextBox throws ArgumentOutOfRangeException for it.
            set { SetValue(MaxLengthProperty, value); }
        }

        public InputScope InputScope
        {
            get { return (InputScope)GetValue(InputScopeProperty); }
            set { SetValue(InputScopeProperty, value); }
        }

        /// <summary>Where the caret is (the selection's start), within the text.</summary>
        public int SelectionStart
        {
            get { return m_selectionStart; }
            set
            {
                // A negative value is clamped to 0 in this stub, while Silverlight's TextBox
                // throws ArgumentOutOfRangeException for it. A value past the end is clamped in
                // both: with the text "abc", 7 gives 3. The selection's length is then cut to what
                // is left of the text, so 3 leaves 0.
                m_selectionStart = Math.Max(0, Math.Min(value, Text.Length));
                m_selectionLength = Math.Min(m_selectionLength, Text.Length - m_selectionStart);
            }
        }

        public int SelectionLength
        {
            get { return m_selectionLength; }
            // A negative length becomes 0 in this stub, while Silverlight's TextBox throws
            // ArgumentOutOfRangeException. A length past the end is clamped in both: with "abcd"
            // and start 1, a length of 10 gives 3.
            set { m_selectionLength = Math.Max(0, Math.Min(value, Text.Length - m_selectionStart)); }
        }

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == TextProperty)
            {
                string text = (string)e.NewValue ?? "";
                m_selectionStart = Math.Min(m_selectionStart, text.Length);
                m_selectionLength = Math.Min(m_selectionLength, text.Length - m_selectionStart);
                TextChangedEventHandler handler = TextChanged;
                if (handler != null)
                {
                    handler(this, new TextChangedEventArgs());
                }
            }
        }

        // A touch on the box gives it the focus (the phone's keyboard comes up); the touch goes on
        // to the box's handlers and its parents.
        internal override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Handled is left as it was in this stub. Silverlight's TextBox marks this event
            // handled, so its parents' handlers that were not added with handledEventsToo never
            // see the touch.
            if (!e.Handled && IsEnabled)
            {
                Focus();
            }
            base.OnMouseLeftButtonDown(e);
        }

        /// <summary>A typed character replaces the selection; MaxLength (when set) limits the text.</summary>
        internal void Type(char c)
        {
            string text = Text;
            if (MaxLength > 0 && text.Length - m_selectionLength >= MaxLength)
            {
                return;
            }
            int start = m_selectionStart;
            string newText = text.Substring(0, start) + c + text.Substring(start + m_selectionLength);
            m_selectionStart = start + 1;
            m_selectionLength = 0;
            Text = newText;
        }

        internal void Backspace()
        {
            string text = Text;
            int start = m_selectionStart;
            if (m_selectionLength > 0)
            {
                int length = m_selectionLength;
                m_selectionLength = 0;
                Text = text.Substring(0, start) + text.Substring(start + length);
            }
            else if (start > 0)
            {
                m_selectionStart = start - 1;
                Text = text.Substring(0, start - 1) + text.Substring(start);
            }
        }
    }

    public sealed class PasswordBox : Control
    {
        public static readonly DependencyProperty PasswordProperty =
            DependencyProperty.Register("Password", typeof(string), typeof(PasswordBox), new PropertyMetadata(""));

        public static readonly DependencyProperty PasswordCharProperty =
            DependencyProperty.Register("PasswordChar", typeof(char), typeof(PasswordBox), new PropertyMetadata('\u25CF'));

        public static readonly DependencyProperty MaxLengthProperty =
            DependencyProperty.Register("MaxLength", typeof(int), typeof(PasswordBox), new PropertyMetadata(0));

        public PasswordBox()
        {
        }

        public event RoutedEventHandler PasswordChanged;

        public string Password
        {
            get { return (string)GetValue(PasswordProperty); }
            set { SetValue(PasswordProperty, value ?? ""); }
        }

        public char PasswordChar
        {
            get { return (char)GetValue(PasswordCharProperty); }
            set { SetValue(PasswordCharProperty, value); }
        }

        public int MaxLength
        {
            get { return (int)GetValue(MaxLengthProperty); }
            set { SetValue(MaxLengthProperty, value); }
        }

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == PasswordProperty)
            {
                RoutedEventHandler handler = PasswordChanged;
                if (handler != null)
                {
                    handler(this, new RoutedEventArgs());
                }
            }
        }

        // A touch on the box gives it the focus (the phone's keyboard comes up); the touch goes on
        // to the box's handlers and its parents.
        internal override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Handled is left as it was in this stub. Silverlight's PasswordBox marks this event
            // handled, so its parents' handlers that were not added with handledEventsToo never
            // see the touch.
            if (!e.Handled && IsEnabled)
            {
                Focus();
            }
            base.OnMouseLeftButtonDown(e);
        }

        internal void Type(char c)
        {
            string password = Password;
            if (MaxLength > 0 && password.Length >= MaxLength)
            {
                return;
            }
            Password = password + c;
        }

        internal void Backspace()
        {
            string password = Password;
            if (password.Length > 0)
            {
                Password = password.Substring(0, password.Length - 1);
            }
        }
    }
}
