/*
 * Wraps a check box with a main label and a smaller sub text below it, and exposes them through
 * dependency properties whose change callbacks copy each new value into the named child controls.
 * Check state flows both ways: setting IsChecked pushes the value into the inner check box, and
 * the check box's own events write IsChecked back and re-raise Checked or Unchecked to listeners.
 * Height work is done by hand. CustomHeight can only enlarge the row, and an orientation change
 * re-measures the label and grows or shrinks the row, the sub text panel, the text panel and the
 * check box by the label's change in height. The sub text's resting Canvas top is kept in a static
 * field, so it is shared by every instance.
 */
using Microsoft.Phone.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using BRARIBEX.Common.Controls.Utils;

namespace BRARIBEX.Common.Controls
{
    public partial class CompCtrlCheckBox : CompCtrlBase
    {
        /// <summary>
        /// Raised after IsChecked is updated, with the inner check box as sender. Indeterminate has
        /// no matching event.
        /// </summary>
        public event RoutedEventHandler Checked;
        public event RoutedEventHandler Unchecked;

        #region Depednency Property
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(CompCtrlCheckBox), new PropertyMetadata("", OnTextChanged));

        public static readonly DependencyProperty TextWrappingProperty =
            DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(CompCtrlCheckBox), new PropertyMetadata(TextWrapping.Wrap));

        public static readonly DependencyProperty SubTextProperty =
            DependencyProperty.Register("SubText", typeof(string), typeof(CompCtrlCheckBox), new PropertyMetadata("", OnSubTextChanged));

        public static readonly DependencyProperty SubTextWrappingProperty =
            DependencyProperty.Register("SubTextWrapping", typeof(TextWrapping), typeof(CompCtrlCheckBox), new PropertyMetadata(TextWrapping.Wrap));

        /// <summary>
        /// Defaults to null. The callback only runs when the value really changes, so the
        /// write-back from the check box events does not loop.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool?), typeof(CompCtrlCheckBox), new PropertyMetadata(null, OnIsCheckedChanged));

        /// <summary>
        /// The callback does not fire for the default of 72, only for later assignments.
        /// </summary>
        public static readonly DependencyProperty CustomHeightProperty = 
            DependencyProperty.Register("CustomHeight", typeof(double), typeof(CompCtrlCheckBox), new PropertyMetadata(72d, OnCustomHeightChanged)); 

        public static readonly DependencyProperty CustomSubTextHeightProperty =
            DependencyProperty.Register("CustomSubTextHeight", typeof(double), typeof(CompCtrlCheckBox), new PropertyMetadata(23d, OnCustomSubTextHeightChanged)); 

        public static readonly DependencyProperty PageOrientationProperty =
            DependencyProperty.Register("PageOrientation", typeof(PageOrientation), typeof(CompCtrlCheckBox), new PropertyMetadata(PageOrientation.PortraitUp, OnPageOrientationChanged));

        #endregion

        #region Properties
        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = d as CompCtrlCheckBox;
            if (ctrl != null)
            {
                ctrl.OnTextChanged(e.OldValue as string, e.NewValue as string);
            }
        }

        /// <summary>
        /// Hides the base member Text, so code that holds this control as CompCtrlBase reaches the
        /// base member rather than this property.
        /// </summary>
        public new string Text
        {
            get { return GetValue(TextProperty) as string; }
            set { SetValue(TextProperty, value); }
        }

        private void OnTextChanged(string oldValue, string newValue)
        {
            SetText(newValue);
        }

        /// <summary>
        /// Setting Text re-enters this method through the change callback. The inner call finds
        /// Text equal and stops, so the label is written twice and then settles. For example,
        /// SetText("A") while Text is "" fills the label in the inner call and again in the outer
        /// one. Null shows as "".
        /// </summary>
        public void SetText(string text)
        {
            if (Text != text)
                Text = text;
            if (text == null)
            {
                checkboxContent.Text = "";
            }
            else
            {
                checkboxContent.Text = text;
            }
        }

        public TextWrapping TextWrapping
        {
            get { return (TextWrapping)GetValue(TextWrappingProperty); }
            set { SetValue(TextWrappingProperty, value); }
        }

        private static void OnSubTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = d as CompCtrlCheckBox;
            if (ctrl != null)
            {
                ctrl.OnSubTextChanged(e.OldValue as string, e.NewValue as string);
            }
        }

        public string SubText
        {
            get { return GetValue(SubTextProperty) as string; }
            set { SetValue(SubTextProperty, value); }
        }

        private void OnSubTextChanged(string oldValue, string newValue)
        {
            SetSubText(newValue);
        }

        /// <summary>
        /// Works like SetText: it re-enters once through the callback, and null is shown as an
        /// empty sub text.
        /// </summary>
        public void SetSubText(string subText)
        {
            if (SubText != subText)
                SubText = subText;
            if (subText == null)
            {
                List_string_small_2line.Text = "";
            }
            else
            {
                List_string_small_2line.Text = subText;
            }
        }

        public TextWrapping SubTextWrapping
        {
            get { return (TextWrapping)GetValue(SubTextWrappingProperty); }
            set { SetValue(SubTextWrappingProperty, value); }
        }

        /// <summary>
        /// Maps true to Wrap and false to NoWrap. Through the constructor binding, the value
        /// reaches the sub text TextBlock.
        /// </summary>
        public void SetSubTextWrap(bool wrap)
        {
            SubTextWrapping = wrap ? TextWrapping.Wrap : TextWrapping.NoWrap;
        }

        private static void OnIsCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = d as CompCtrlCheckBox;
            if (ctrl != null)
            {
                ctrl.OnIsCheckedChanged(e.OldValue as bool?, e.NewValue as bool?);
            }
        }

        public bool? IsChecked
        {
            get { return GetValue(IsCheckedProperty) as bool?; }
            set { SetValue(IsCheckedProperty, value); }
        }

        private void OnIsCheckedChanged(bool? oldValue, bool? newValue)
        {
            SetIsChecked(newValue);
        }

        /// <summary>
        /// Only mirrors the value into the inner check box. If that changes the check box's state,
        /// its Checked, Unchecked or Indeterminate handler writes the same value back, and the
        /// property callback ignores it.
        /// </summary>
        private void SetIsChecked(bool? isChecked)
        {
            checkbox.IsChecked = isChecked;
        }

        /// <summary>
        /// Accepts only true or false. Assign IsChecked directly to reach the indeterminate (null)
        /// state.
        /// </summary>
        public void SetChecked(bool isChecked)
        {
            IsChecked = isChecked;
        }

        private static void OnCustomHeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = d as CompCtrlCheckBox;
            if (ctrl != null)
            {
                ctrl.OnCustomHeightChanged((double)e.OldValue, (double)e.NewValue);
            }
        }

        public double CustomHeight
        {
            get {return (double)GetValue(CustomHeightProperty);}
            set {SetValue(CustomHeightProperty, value);}
        }

        private void OnCustomHeightChanged(double oldValue, double newValue)
        {
            SetCustomHeight(newValue);
        }

        /// <summary>
        /// Only grows the row: a height at or below the current Height is ignored. For example,
        /// with Height 72 and a new value of 100, the delta is 28, so the sub text panel also gains
        /// 28.
        /// </summary>
        private void SetCustomHeight(double height)
        {
            if (height > Height)
            {
                double delta = height - Height;
                Height = height;
                subTextStackPanel.Height = subTextStackPanel.Height + delta;
                // The panel and check box are kept the same height as the control so the whole row
                // stays tappable; the label keeps the height of its text, which ChangeOrientation
                // measures.
                textStackPanel.Height = this.Height;
                checkbox.Height = this.Height;
            }
        }

        private static void OnCustomSubTextHeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = d as CompCtrlCheckBox;
            if (ctrl != null)
            {
                ctrl.OnCustomSubTextHeightChanged((double)e.OldValue, (double)e.NewValue);
            }
        }

        public double CustomSubTextHeight
        {
            get { return (double)GetValue(CustomSubTextHeightProperty); }
            set { SetValue(CustomSubTextHeightProperty, value); }
        }

        private void OnCustomSubTextHeightChanged(double oldValue, double newValue)
        {
            SetCustomSubTextHeight(newValue);
        }

        private void SetCustomSubTextHeight(double height)
        {
            // Replaces the sub text panel height outright, unlike the delta-based changes made
            // elsewhere.
            subTextStackPanel.Height = height;
        }

        /// <summary>
        /// The uint widens to double, so the height is never negative.
        /// </summary>
        public void SetSubTextHeight(uint height)
        {
            CustomSubTextHeight = height;
        }

        private static void OnPageOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = d as CompCtrlCheckBox;
            if (ctrl != null)
            {
                ctrl.OnPageOrientationChanged((PageOrientation)e.OldValue, (PageOrientation)e.NewValue);
            }
        }

        public override PageOrientation PageOrientation
        {
            get { return (PageOrientation)GetValue(PageOrientationProperty); }
            set { SetValue(PageOrientationProperty, value); }
        }

        private void OnPageOrientationChanged(PageOrientation oldValue, PageOrientation newValue)
        {
            ChangeOrientation(newValue);
        }

        /// <summary>
        /// Meant as a page OrientationChanged handler. Because it goes through the property,
        /// ChangeOrientation runs only when the orientation differs from the stored one.
        /// </summary>
        public void OnOrientedChanged(object sender, OrientationChangedEventArgs e)
        {
            PageOrientation = e.Orientation;
        }

        /// <summary>
        /// The orientation string names a visual state, which can change the label's width and
        /// therefore its wrapped height.
        /// </summary>
        private void ChangeOrientation(PageOrientation orientation)
        {
            try
            {
                VisualStateManager.GoToState(this, orientation.ToString(), true);
                // Read before UpdateLayout so that the difference below is the height change
                // caused by the new state.
                double previousHeight = checkboxContent.ActualHeight;
                checkboxContent.UpdateLayout();
                double actualheigth = checkboxContent.ActualHeight;
                // A label taller than 32 is taken to span more than one line, so the sub text
                // drops 28 below its resting top. Either way the row changes by the measured
                // delta. For example, a label going from 30 to 60 moves the sub text to 49 + 28 =
                // 77 with the default top, and adds 30 to the heights.
                if (actualheigth > 32)
                {
                    Canvas.SetTop(subTextStackPanel, subTextCanvasTop + 28);
                    changeItemHeightDelta(actualheigth - previousHeight);
                }
                else
                {
                    Canvas.SetTop(subTextStackPanel, subTextCanvasTop);
                    changeItemHeightDelta(actualheigth - previousHeight);
                }
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so a failed orientation change leaves the
                // previous layout in place.
                DebugUtil.LogError("[CompCtrlCheckBox] ChangeOrientation exception raised: {0}, {1})", new object[] { e.Message, e.StackTrace });
            }
        }
        #endregion

        /// <summary>
        /// Static, so one value serves all instances. Each instance's first load replaces it with
        /// that instance's Canvas top for the sub text panel. 49 only applies until the first load.
        /// </summary>
        public static double subTextCanvasTop = 49;
        /// <summary>
        /// Guards OnLoaded so that re-loading, for example after the control leaves and re-enters
        /// the visual tree, does not re-read an already shifted Canvas top.
        /// </summary>
        private bool IsFirstTimeLoaded = true;
        
        #region Function
        public CompCtrlCheckBox()
        {
            InitializeComponent();
            // TwoWay bindings tie the control's wrapping properties to the TextWrapping of the
            // label and the sub text TextBlocks, which is why these properties have no change
            // callbacks.
            this.SetBinding(TextWrappingProperty, new Binding { Source = checkboxContent, Path = new PropertyPath("TextWrapping"), Mode = BindingMode.TwoWay });
            this.SetBinding(SubTextWrappingProperty, new Binding { Source = List_string_small_2line, Path = new PropertyPath("TextWrapping"), Mode = BindingMode.TwoWay });
            checkbox.Checked += checkbox_Checked;
            checkbox.Unchecked += checkbox_Unchecked;
            checkbox.Indeterminate += checkbox_Indeterminate;
            // Hooked to the inner check box's Loaded rather than the control's, so the label is
            // measured once the check box content is loaded.
            checkbox.Loaded += OnLoaded;
        }

        /// <summary>
        /// The height and the wrapping of the text and of the sub text, in the order of the
        /// properties above.
        /// </summary>
        public CompCtrlCheckBox(uint height, bool textWrap, bool subTextWrap) : this()
        {
            CustomHeight = height;
            TextWrapping = textWrap ? TextWrapping.Wrap : TextWrapping.NoWrap;
            SetSubTextWrap(subTextWrap);
        }

        public void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (!IsFirstTimeLoaded)
            {
                return;
            }
            // Captured before any shift, so the later +28 offsets are always measured from the
            // unshifted top.
            subTextCanvasTop = Canvas.GetTop(subTextStackPanel);

            // Uses the same 32 threshold and 28 offset as ChangeOrientation, but moves only the
            // sub text and leaves the heights as they are.
            if (checkboxContent.ActualHeight > 32)
            {
                Canvas.SetTop(subTextStackPanel, subTextCanvasTop + 28);
            }
            else
            {
                Canvas.SetTop(subTextStackPanel, subTextCanvasTop);
            }
            IsFirstTimeLoaded = false;
        }

        public CheckBox CheckBox
        {
            get { return checkbox; }
        }

        /// <summary>
        /// Writing IsChecked here keeps the property in line with taps on the inner check box
        /// before listeners run.
        /// </summary>
        private void checkbox_Checked(object sender, RoutedEventArgs e)
        {
            IsChecked = true;
            if (Checked != null)
            {
                Checked(sender, e);
            }
        }

        private void checkbox_Unchecked(object sender, RoutedEventArgs e)
        {
            IsChecked = false;
            if (Unchecked != null)
            {
                Unchecked(sender, e);
            }
        }

        /// <summary>
        /// Records the third state without raising any event.
        /// </summary>
        private void checkbox_Indeterminate(object sender, RoutedEventArgs e)
        {
            IsChecked = null;
        }

        /// <summary>
        /// A negative delta shrinks the row; no lower bound is applied. The text panel and check
        /// box are set to match the row's new height.
        /// </summary>
        private void changeItemHeightDelta(double delta)
        {
            this.Height = this.Height + delta;
            subTextStackPanel.Height = subTextStackPanel.Height + delta;
            textStackPanel.Height = Height;
            checkbox.Height = Height;
        }
        #endregion
    }
}
