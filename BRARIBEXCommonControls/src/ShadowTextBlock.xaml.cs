/*
 * Draws text with a drop shadow by keeping two text elements from the control's markup,
 * txtForeground and txtShadow, in step. Each dependency property registers a static change
 * callback that casts the sender to ShadowTextBlock and forwards the new value through an instance
 * handler to a setter, which copies it into both elements. Foreground and ShadowColor each touch
 * only one element, and ShadowOffset moves txtShadow's margin relative to txtForeground's.
 * Callbacks fire only when a value changes, so a registered default reaches the inner elements
 * only after the property is given a different value.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BRARIBEX.Common.Controls
{
    public partial class ShadowTextBlock : UserControl
    {
        /// <summary>
        /// These properties are registered on ShadowTextBlock itself, and their CLR wrappers hide
        /// the members of the same names inherited from Control. A caller holding a Control-typed
        /// reference therefore sets the base property, which these callbacks never see. FontFamily
        /// defaults to Segoe WP.
        /// </summary>
        public static readonly DependencyProperty FontFamilyProperty =
            DependencyProperty.Register("FontFamily", typeof(FontFamily), typeof(ShadowTextBlock), new PropertyMetadata(new FontFamily("Segoe WP"), OnFontFamilyChanged));
        /// <summary>
        /// The default is written as a double because metadata defaults must match the registered
        /// type exactly; a plain int literal would make registration throw.
        /// </summary>
        public static readonly DependencyProperty FontSizeProperty =
            DependencyProperty.Register("FontSize", typeof(double), typeof(ShadowTextBlock), new PropertyMetadata((double)24, OnFontSizeChanged));
        public static readonly DependencyProperty FontStretchProperty =
            DependencyProperty.Register("FontStretch", typeof(FontStretch), typeof(ShadowTextBlock), new PropertyMetadata(FontStretches.Normal, OnFontStretchChanged));
        public static readonly DependencyProperty FontStyleProperty =
            DependencyProperty.Register("FontStyle", typeof(FontStyle), typeof(ShadowTextBlock), new PropertyMetadata(FontStyles.Normal, OnFontStyleChanged));
        public static readonly DependencyProperty FontWeightProperty =
            DependencyProperty.Register("FontWeight", typeof(FontWeight), typeof(ShadowTextBlock), new PropertyMetadata(FontWeights.Normal, OnFontWeightChanged));
        /// <summary>
        /// A default object in metadata is one instance shared by every ShadowTextBlock, so this
        /// white brush is the same object on all controls that keep the default.
        /// </summary>
        public static readonly DependencyProperty ForegroundProperty =
            DependencyProperty.Register("Foreground", typeof(Brush), typeof(ShadowTextBlock), new PropertyMetadata(new SolidColorBrush(Colors.White), OnForegroundChanged));
        public static readonly DependencyProperty LineHeightProperty =
            DependencyProperty.Register("LineHeight", typeof(double), typeof(ShadowTextBlock), new PropertyMetadata((double)0, OnLineHeightChanged));
        public static readonly DependencyProperty LineStackingStrategyProperty =
            DependencyProperty.Register("LineStackingStrategy", typeof(LineStackingStrategy), typeof(ShadowTextBlock), new PropertyMetadata(LineStackingStrategy.MaxHeight, OnLineStackingStrategyChanged));
        public static readonly DependencyProperty PaddingProperty =
            DependencyProperty.Register("Padding", typeof(Thickness), typeof(ShadowTextBlock), new PropertyMetadata(new Thickness(0), OnPaddingChanged));
        public static readonly DependencyProperty TextAlignmentProperty =
            DependencyProperty.Register("TextAlignment", typeof(TextAlignment), typeof(ShadowTextBlock), new PropertyMetadata(TextAlignment.Left, OnTextAlignmentChanged));
        /// <summary>
        /// Defaults to null, so TextDecorations can return null until it is set.
        /// </summary>
        public static readonly DependencyProperty TextDecorationsProperty =
            DependencyProperty.Register("TextDecorations", typeof(TextDecorationCollection), typeof(ShadowTextBlock), new PropertyMetadata(null, OnTextDecorationsChanged));
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(ShadowTextBlock), new PropertyMetadata("", OnTextChanged));
        public static readonly DependencyProperty TextTrimmingProperty =
            DependencyProperty.Register("TextTrimming", typeof(TextTrimming), typeof(ShadowTextBlock), new PropertyMetadata(TextTrimming.None, OnTextTrimmingChanged));
        public static readonly DependencyProperty TextWrappingProperty =
            DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(ShadowTextBlock), new PropertyMetadata(TextWrapping.NoWrap, OnTextWrappingChanged));
        /// <summary>
        /// Distance in both directions, right and down, that the shadow sits from the foreground
        /// text; the default is 1.
        /// </summary>
        public static readonly DependencyProperty ShadowOffsetProperty =
            DependencyProperty.Register("ShadowOffset", typeof(double), typeof(ShadowTextBlock), new PropertyMetadata((double)1, OnShadowOffsetChanged));
        /// <summary>
        /// The shadow is painted with a solid brush of this colour, black by default.
        /// </summary>
        public static readonly DependencyProperty ShadowColorProperty =
            DependencyProperty.Register("ShadowColor", typeof(Color), typeof(ShadowTextBlock), new PropertyMetadata(Colors.Black, OnShadowColorChanged));

        /// <summary>
        /// When d is not a ShadowTextBlock the as-cast yields null and the ?. call is skipped, so
        /// the change has no effect.
        /// </summary>
        private static void OnFontFamilyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ShadowTextBlock)?.OnFontFamilyChanged(e.OldValue as FontFamily, e.NewValue as FontFamily);
        }

        /// <summary>
        /// Bindings, styles and animations set the dependency property directly without passing
        /// through this wrapper, so any logic belongs in the change handlers, not in get or set.
        /// </summary>
        public FontFamily FontFamily
        {
            get { return GetValue(FontFamilyProperty) as FontFamily; }
            set { SetValue(FontFamilyProperty, value); }
        }
        private void OnFontFamilyChanged(FontFamily oldValue, FontFamily newValue)
        {
            SetFontFamily(newValue);
        }
        /// <summary>
        /// One chained assignment gives both elements the same family, so the shadow glyphs have
        /// the same shapes as the foreground glyphs they sit under.
        /// </summary>
        private void SetFontFamily(FontFamily fontFamily)
        {
            this.txtForeground.FontFamily = this.txtShadow.FontFamily = fontFamily;
        }

        /// <summary>
        /// Value-type properties unbox OldValue and NewValue with direct casts, which succeed
        /// because the registration fixes the type to double.
        /// </summary>
        private static void OnFontSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ShadowTextBlock)?.OnFontSizeChanged((double)e.OldValue, (double)e.NewValue);
        }

        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }
        private void OnFontSizeChanged(double oldValue, double newValue)
        {
            SetFontSize(newValue);
        }
        private void SetFontSize(double fontSize)
        {
            // Both sizes must match, otherwise the shadow's glyphs and line breaks drift away from
            // the foreground text.
            this.txtForeground.FontSize = this.txtShadow.FontSize = fontSize;
        }

        private static void OnFontStretchChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ShadowTextBlock)?.OnFontStretchChanged((FontStretch)e.OldValue, (FontStretch)e.NewValue);
        }

        public FontStretch FontStretch
        {
            get { return (FontStretch)GetValue(FontStretchProperty); }
            set { SetValue(FontStretchProperty, value); }
        }
        private void OnFontStretchChanged(FontStretch oldValue, FontStretch newValue)
        {
            SetFontStretch(newValue);
        }
        private void SetFontStretch(FontStretch fontStretch)
        {
            this.txtForeground.FontStretch = this.txtShadow.FontStretch = fontStretch;
        }

        private static void OnFontStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ShadowTextBlock)?.OnFontStyleChanged((FontStyle)e.OldValue, (FontStyle)e.NewValue);
        }

        public FontStyle FontStyle
        {
            get { return (FontStyle)GetValue(FontStyleProperty); }
            set { SetValue(FontStyleProperty, value); }
        }
        private void OnFontStyleChanged(FontStyle oldValue, FontStyle newValue)
        {
            SetFontStyle(newValue);
        }
        private void SetFontStyle(FontStyle fontStyle)
        {
            this.txtForeground.FontStyle = this.txtShadow.FontStyle = fontStyle;
        }

        private static void OnFontWeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ShadowTextBlock)?.OnFontWeightChanged((FontWeight)e.OldValue, (FontWeight)e.NewValue);
        }

        public FontWeight FontWeight
        {
            get { return (FontWeight)GetValue(FontWeightProperty); }
            set { SetValue(FontWeightProperty, value); }
        }
        private void OnFontWeightChanged(FontWeight oldValue, FontWeight newValue)
        {
            SetFontWeight(newValue);
        }
        private void SetFontWeight(FontWeight fontWeight)
        {
            // Weight changes glyph widths, so it is copied to both elements to keep their layouts
            // identical.
            this.txtForeground.FontWeight = this.txtShadow.FontWeight = fontWeight;
        }

        private static void OnForegroundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ShadowTextBlock)?.OnForegroundChanged(e.OldValue as Brush, e.NewValue as Brush);
        }

        public Brush Foreground
        {
            // The as-cast returns null rather than throwing if a non-Brush value were stored.
            get { return GetValue(ForegroundProperty) as Brush; }
            set { SetValue(ForegroundProperty, value); }
        }
        private void OnForegroundChanged(Brush oldValue, Brush newValue)
        {
            SetForeground(newValue);
        }
        /// <summary>
        /// Only txtForeground takes this brush; the shadow's colour comes from ShadowColor instead.
        /// </summary>
        private void SetForeground(Brush brush)
        {
            this.txtForeground.Foreground = brush;
        }

        private static void OnLineHeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ShadowTextBlock)?.OnLineHeightChanged((double)e.OldValue, (double)e.NewValue);
        }

        public double LineHeight
        {
            get { return (double)GetValue(LineHeightProperty); }
            set { SetValue(LineHeightProperty, value); }
        }
        private void OnLineHeightChanged(double oldValue, double newValue)
        {
            SetLineHeight(newValue);
        }
        private void SetLineHeight(double lineHeight)
        {
            // Line height and stacking strategy below are mirrored so that multi-line text has the
            // same line positions in both elements.
            this.txtForeground.LineHeight = this.txtShadow.LineHeight = lineHeight;
        }

        private static void OnLineStackingStrategyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ShadowTextBlock)?.OnLineStackingStrategyChanged((LineStackingStrategy)e.OldValue, (LineStackingStrategy)e.NewValue);
        }
        
        public LineStackingStrategy LineStackingStrategy
        {
            get { return (LineStackingStrategy)GetValue(LineStackingStrategyProperty); }
            set { SetValue(LineStackingStrategyProperty, value); }
        }
        private void OnLineStackingStrategyChanged(LineStackingStrategy oldValue, LineStackingStrategy newValue)
        {
            SetLineStackingStrategy(newValue);
        }
        private void SetLineStackingStrategy(LineStackingStrategy lineStackingStrategy)
        {
            this.txtForeground.LineStackingStrategy = this.txtShadow.LineStackingStrategy = lineStackingStrategy;
        }

        private static void OnPaddingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ShadowTextBlock)?.OnPaddingChanged((Thickness)e.OldValue, (Thickness)e.NewValue);
        }

        public Thickness Padding
        {
            get { return (Thickness)GetValue(PaddingProperty); }
            set { SetValue(PaddingProperty, value); }
        }
        private void OnPaddingChanged(Thickness oldValue, Thickness newValue)
        {
            SetPadding(newValue);
        }
        /// <summary>
        /// Padding is copied to both elements, so the text sits at the same inner offset in each;
        /// the shadow's shift comes only from its Margin.
        /// </summary>
        private void SetPadding(Thickness padding)
        {
            this.txtForeground.Padding = this.txtShadow.Padding = padding;
        }

        private static void OnTextAlignmentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ShadowTextBlock)?.OnTextAlignmentChanged((TextAlignment)e.OldValue, (TextAlignment)e.NewValue);
        }

        public TextAlignment TextAlignment
        {
            get { return (TextAlignment)GetValue(TextAlignmentProperty); }
            set { SetValue(TextAlignmentProperty, value); }
        }
        private void OnTextAlignmentChanged(TextAlignment oldValue, TextAlignment newValue)
        {
            SetTextAlignment(newValue);
        }
        private void SetTextAlignment(TextAlignment textAlignment)
        {
            // Alignment is mirrored so the shadow moves with the text when the control is wider
            // than its content.
            this.txtForeground.TextAlignment = this.txtShadow.TextAlignment = textAlignment;
        }

        private static void OnTextDecorationsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ShadowTextBlock)?.OnTextDecorationsChanged(e.OldValue as TextDecorationCollection, e.NewValue as TextDecorationCollection);
        }

        public TextDecorationCollection TextDecorations
        {
            get { return GetValue(TextDecorationsProperty) as TextDecorationCollection; }
            set { SetValue(TextDecorationsProperty, value); }
        }
        private void OnTextDecorationsChanged(TextDecorationCollection oldValue, TextDecorationCollection newValue)
        {
            SetTextDecorations(newValue);
        }
        private void SetTextDecorations(TextDecorationCollection textDecorations)
        {
            // The same collection object is assigned to both elements, so the shadow is underlined
            // or struck through exactly like the foreground.
            this.txtForeground.TextDecorations = this.txtShadow.TextDecorations = textDecorations;
        }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ShadowTextBlock)?.OnTextChanged(e.OldValue as string, e.NewValue as string);
        }

        public string Text
        {
            get { return GetValue(TextProperty) as string; }
            set { SetValue(TextProperty, value); }
        }
        private void OnTextChanged(string oldValue, string newValue)
        {
            SetText(newValue);
        }
        /// <summary>
        /// Null and empty text both leave an empty string in both elements; any other text is
        /// copied unchanged to each.
        /// </summary>
        private void SetText(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                this.txtForeground.Text = this.txtShadow.Text = "";
                return;
            }

            this.txtForeground.Text = this.txtShadow.Text = text;
        }

        private static void OnTextTrimmingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ShadowTextBlock)?.OnTextTrimmingChanged((TextTrimming)e.OldValue, (TextTrimming)e.NewValue);
        }

        public TextTrimming TextTrimming
        {
            get { return (TextTrimming)GetValue(TextTrimmingProperty); }
            set { SetValue(TextTrimmingProperty, value); }
        }
        private void OnTextTrimmingChanged(TextTrimming oldValue, TextTrimming newValue)
        {
            SetTextTrimming(newValue);
        }
        private void SetTextTrimming(TextTrimming textTrimming)
        {
            // Trimming and wrapping must match in both elements, or the shadow would break or cut
            // lines at different points from the foreground.
            this.txtForeground.TextTrimming = this.txtShadow.TextTrimming = textTrimming;
        }

        private static void OnTextWrappingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ShadowTextBlock)?.OnTextWrappingChanged((TextWrapping)e.OldValue, (TextWrapping)e.NewValue);
        }

        public TextWrapping TextWrapping
        {
            get { return (TextWrapping)GetValue(TextWrappingProperty); }
            set { SetValue(TextWrappingProperty, value); }
        }
        private void OnTextWrappingChanged(TextWrapping oldValue, TextWrapping newValue)
        {
            SetTextWrapping(newValue);
        }
        private void SetTextWrapping(TextWrapping textWrapping)
        {
            this.txtForeground.TextWrapping = this.txtShadow.TextWrapping = textWrapping;
        }

        private static void OnShadowOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ShadowTextBlock)?.OnShadowOffsetChanged((double)e.OldValue, (double)e.NewValue);
        }

        public double ShadowOffset
        {
            get { return (double)GetValue(ShadowOffsetProperty); }
            set { SetValue(ShadowOffsetProperty, value); }
        }
        private void OnShadowOffsetChanged(double oldValue, double newValue)
        {
            SetShadowOffset(newValue);
        }
        /// <summary>
        /// Takes txtShadow's left and top from txtForeground's margin plus the offset and keeps the
        /// shadow's own right and bottom. Example: foreground margin 2,2,0,0 with offset 1 gives
        /// the shadow left 3 and top 3, right and bottom as before. A later change to
        /// txtForeground's margin is reflected only when ShadowOffset changes again. A negative
        /// offset moves the shadow up and left.
        /// </summary>
        private void SetShadowOffset(double offset)
        {
            this.txtShadow.Margin = new Thickness(this.txtForeground.Margin.Left + offset, this.txtForeground.Margin.Top + offset, this.txtShadow.Margin.Right, this.txtShadow.Margin.Bottom);
        }

        private static void OnShadowColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ShadowTextBlock)?.OnShadowColorChanged((Color)e.OldValue, (Color)e.NewValue);
        }

        public Color ShadowColor
        {
            get { return (Color)GetValue(ShadowColorProperty); }
            set { SetValue(ShadowColorProperty, value); }
        }
        private void OnShadowColorChanged(Color oldValue, Color newValue)
        {
            SetShadowColor(newValue);
        }
        /// <summary>
        /// A new SolidColorBrush is created on each change and replaces whatever brush txtShadow
        /// had.
        /// </summary>
        private void SetShadowColor(Color color)
        {
            this.txtShadow.Foreground = new SolidColorBrush(color);
        }

        public ShadowTextBlock()
        {
            // Loads the markup that creates txtForeground and txtShadow. No property value is
            // pushed here, so until a property changes, both elements show what their markup sets.
            InitializeComponent();
        }
        
        private void SetShadowEnabled(bool enable)
        {
            this.txtShadow.Visibility = enable ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
