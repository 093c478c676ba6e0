/*
 * A Windows Phone text-entry control that wraps an inner TextBox (edt_Edit_box) with a hint text
 * overlay and an optional icon button. Most dependency properties push their values into the inner
 * parts through change callbacks, while SelectionStart, SelectionLength and MaxLength are bound
 * TwoWay to the inner box in the constructor. Focus, tracked by the GotFocus and LostFocus
 * handlers, combines with whether the text is empty to decide if the hint shows, and UpdateEditBox
 * recomputes this after text, hint or focus changes. The button raises Click only for a press and
 * a release that both land on it while it is enabled. After the release it puts focus back in the
 * box if the box had focus at press time. Orientation changes switch to a visual state named after
 * the PageOrientation value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Microsoft.Phone.Controls;
using BRARIBEX.Common.Controls.Utils;

namespace BRARIBEX.Common.Controls
{
	public partial class CompCtrlEditBox : CompCtrlBase
	{
        #region Public Events

        /// <summary>
        /// Relayed from the inner box with its own sender and args, after TextProperty and the hint
        /// visibility have been updated.
        /// </summary>
        public event TextChangedEventHandler TextChanged;

        /// <summary>
        /// Raised on button release; the sender is the button element, not this control, and the
        /// args are the mouse args cast to RoutedEventArgs.
        /// </summary>
        public event RoutedEventHandler Click;

        #endregion

        #region Public DependencyProperties

        /// <summary>
        /// The callback copies the property value into the inner edit box, so text set through a
        /// binding or SetValue reaches the screen. The CLR wrapper below reads and writes the inner
        /// edit box directly; edt_Edit_box_TextChanged writes the box's text back to the property,
        /// so the property and a TwoWay binding follow typed text.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(CompCtrlEditBox), new PropertyMetadata("", OnTextChanged));
        /// <summary>
        /// Routes the change to the instance; a DependencyObject that is not this control type is
        /// ignored.
        /// </summary>
        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CompCtrlEditBox control = d as CompCtrlEditBox;
            if (control != null)
            {
                control.OnTextChanged(e.OldValue as string, e.NewValue as string);
            }
        }

        /// <summary>
        /// Setting this from code writes the inner box, whose TextChanged handler then copies the
        /// new text into TextProperty.
        /// </summary>
        public string Text
        {
			get
			{
				return edt_Edit_box.Text;
			}

			set
			{
				edt_Edit_box.Text = value;
			}
        }

        private void OnTextChanged(string oldValue, string newValue)
        {
            SetText(newValue);
        }

        /// <summary>
        /// A null value is written as an empty string, so the inner box is never given null.
        /// </summary>
        private void SetText(string text)
        {
            if (text == null)
            {
                this.edt_Edit_box.Text = "";
                return;
            }

            this.edt_Edit_box.Text = text;
        }

        /// <summary>
        /// The callback does not run for the default "", so the hint text keeps the "" set in the
        /// constructor until a value is assigned.
        /// </summary>
        public static readonly DependencyProperty HintProperty = DependencyProperty.Register("Hint", typeof(string), typeof(CompCtrlEditBox), new PropertyMetadata("", OnHintChanged));
        private static void OnHintChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CompCtrlEditBox control = d as CompCtrlEditBox;
            if (control != null)
            {
                control.OnHintChanged(e.OldValue as string, e.NewValue as string);
            }
        }

        public string Hint
        {
            get { return GetValue(HintProperty) as string; }
            set { SetValue(HintProperty, value); }
        }

        private void OnHintChanged(string oldValue, string newValue)
        {
            SetHint(newValue);
        }

        /// <summary>
        /// Calls UpdateEditBox so visibility follows at once: a non-empty hint on an unfocused,
        /// empty box appears, and setting "" hides it because ShowHint needs non-empty hint text.
        /// </summary>
        private void SetHint(string hint)
        {
            if (hint == null)
            {
                this.edt_Hint_text.Text = "";
            }
            else
            {
                this.edt_Hint_text.Text = hint;
            }

            UpdateEditBox();
        }

        /// <summary>
        /// Defaults to null, and the constructor hides the button, so the button stays collapsed
        /// until a non-null icon is assigned.
        /// </summary>
        public static readonly DependencyProperty ButtonIconSourceProperty = DependencyProperty.Register("ButtonIconSource", typeof(ImageSource), typeof(CompCtrlEditBox), new PropertyMetadata(null, OnButtonIconSourceChanged));
        private static void OnButtonIconSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CompCtrlEditBox control = d as CompCtrlEditBox;
            if (control != null)
            {
                control.OnButtonIconSourceChanged(e.OldValue as ImageSource, e.NewValue as ImageSource);
            }
        }

        public ImageSource ButtonIconSource
        {
            get { return GetValue(ButtonIconSourceProperty) as ImageSource; }
            set { SetValue(ButtonIconSourceProperty, value); }
        }

        private void OnButtonIconSourceChanged(ImageSource oldValue, ImageSource newValue)
        {
            SetButtonIconSource(newValue);
        }

        private void SetButtonIconSource(ImageSource icon)
        {
            this.edt_Button_Image.Source = icon;

            // Show the image if it's not null
            ShowButtonIcon(icon != null);
        }

        /// <summary>
        /// The default true matches the constructor's isEditButtonEanbled = true, which matters
        /// because the callback does not run for a default value.
        /// </summary>
        public static readonly DependencyProperty IsButtonEnabledProperty = DependencyProperty.Register("IsButtonEnabled", typeof(bool), typeof(CompCtrlEditBox), new PropertyMetadata(true, OnIsButtonEnabledChanged));
        private static void OnIsButtonEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CompCtrlEditBox control = d as CompCtrlEditBox;
            if (control != null)
            {
                control.OnIsButtonEnabledChanged((bool)e.OldValue, (bool)e.NewValue);
            }
        }

        public bool IsButtonEnabled
        {
            get { return (bool)GetValue(IsButtonEnabledProperty); }
            set { SetValue(IsButtonEnabledProperty, value); }
        }

        private void OnIsButtonEnabledChanged(bool oldValue, bool newValue)
        {
            EnableButton(newValue);
        }

        /// <summary>
        /// Only gates Click: the button stays visible and still takes presses while disabled.
        /// </summary>
        private void EnableButton(bool enable)
        {
            this.isEditButtonEanbled = enable;
        }

        /// <summary>
        /// No change callbacks; both are kept in step with the inner box by the constructor's
        /// TwoWay bindings.
        /// </summary>
        public static readonly DependencyProperty SelectionStartProperty = DependencyProperty.Register("SelectionStart", typeof(int), typeof(CompCtrlEditBox), new PropertyMetadata(0));
        public static readonly DependencyProperty SelectionLengthProperty = DependencyProperty.Register("SelectionLength", typeof(int), typeof(CompCtrlEditBox), new PropertyMetadata(0));

        public int SelectionStart
        {
            get { return (int)GetValue(SelectionStartProperty); }
            set { SetValue(SelectionStartProperty, value); }
        }

        public int SelectionLength
        {
            get { return (int)GetValue(SelectionLengthProperty); }
            set { SetValue(SelectionLengthProperty, value); }
        }

        /// <summary>
        /// The callback does not run for the default value, so the inner box keeps its own scope
        /// until this is set.
        /// </summary>
        public static readonly DependencyProperty InputScopeProperty = DependencyProperty.Register("InputScope", typeof(InputScopeNameValue), typeof(CompCtrlEditBox), new PropertyMetadata(InputScopeNameValue.Default, OnInputScopeChanged));
        private static void OnInputScopeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CompCtrlEditBox control = d as CompCtrlEditBox;
            if (control != null)
            {
                control.OnInputScopeChanged((InputScopeNameValue)e.OldValue, (InputScopeNameValue)e.NewValue);
            }
        }

        public InputScopeNameValue InputScope
        {
            get { return (InputScopeNameValue)GetValue(InputScopeProperty); }
            set { SetValue(InputScopeProperty, value); }
        }

        private void OnInputScopeChanged(InputScopeNameValue oldValue, InputScopeNameValue newValue)
        {
            SetInputScope(newValue);
        }

        /// <summary>
        /// Builds a fresh InputScope holding a single name each time, replacing whatever scope the
        /// box had.
        /// </summary>
        private void SetInputScope(InputScopeNameValue value)
        {
            InputScope scope = new InputScope();
            InputScopeName scopeName = new InputScopeName();
            scopeName.NameValue = value;
            scope.Names.Add(scopeName);

            this.edt_Edit_box.InputScope = scope;
        }

        /// <summary>
        /// Bound TwoWay to the inner box's MaxLength; on a TextBox, 0 means no length limit.
        /// </summary>
        public static readonly DependencyProperty MaxLengthProperty = DependencyProperty.Register("MaxLength", typeof(int), typeof(CompCtrlEditBox), new PropertyMetadata(0));
        public int MaxLength
        {
            get { return (int)GetValue(MaxLengthProperty); }
            set { SetValue(MaxLengthProperty, value); }
        }

        /// <summary>
        /// Registered here to back the overridden PageOrientation member, so orientation can be
        /// bound or set and reach ChangeOrientation.
        /// </summary>
        public static readonly DependencyProperty PageOrientationProperty = DependencyProperty.Register("PageOrientation", typeof(PageOrientation), typeof(CompCtrlEditBox), new PropertyMetadata(PageOrientation.PortraitUp, OnPageOrientationChanged));
        private static void OnPageOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CompCtrlEditBox control = d as CompCtrlEditBox;
            if (control != null)
            {
                control.OnPageOrientationChanged((PageOrientation)e.OldValue, (PageOrientation)e.NewValue);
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
        /// The state name is the enum name, for example PageOrientation.LandscapeLeft gives
        /// "LandscapeLeft", so the visual states must use those names; exceptions are logged and
        /// swallowed so an orientation change never throws out of here.
        /// </summary>
        private void ChangeOrientation(PageOrientation orientation)
        {
            try
            {
                VisualStateManager.GoToState(this, orientation.ToString(), true);

                // Restore edit box focus if it was focused before orientation change happened.
                if (this.isEditBoxFocused)
                {
                    SetFocus();
                }
            }
            catch (Exception er)
            {
                DebugUtil.LogError("[CompCtrlEditBox] ChangeOrientation exception raised: {0}, {1})", er.Message, er.StackTrace);
            }
        }

        #endregion

        /// <summary>
        /// Set by the focus handlers and read by UpdateEditBox, ChangeOrientation and the button
        /// press handler.
        /// </summary>
        private bool isEditBoxFocused;
        /// <summary>
        /// Snapshot of isEditBoxFocused taken at button press and acted on at release.
        /// </summary>
        private bool toRestoreEditBoxFocus;

        private bool isEditButtonEanbled;
        /// <summary>
        /// Armed by a press on an enabled button and cleared by release or by the pointer leaving
        /// the button.
        /// </summary>
        private bool isEditButtonMouseDown;

        /// <summary>
        /// The bindings and event hookups come after InitializeComponent because the named inner
        /// elements exist only once it has run.
        /// </summary>
        public CompCtrlEditBox()
        {
            this.isEditButtonEanbled = true;

			this.InitializeComponent();

			// Binding control value between this control and the edit box
			{
				Binding binding;

				// The inner box is the binding source, so each control property reads from and
				// writes back to the matching TextBox property.
				binding = new Binding();
				binding.Source = edt_Edit_box;
				binding.Path = new PropertyPath("SelectionStart");
				binding.Mode = BindingMode.TwoWay;
				this.SetBinding(SelectionStartProperty, binding);

				binding = new Binding();
				binding.Source = edt_Edit_box;
				binding.Path = new PropertyPath("SelectionLength");
				binding.Mode = BindingMode.TwoWay;
				this.SetBinding(SelectionLengthProperty, binding);

				binding = new Binding();
				binding.Source = edt_Edit_box;
				binding.Path = new PropertyPath("MaxLength");
				binding.Mode = BindingMode.TwoWay;
				this.SetBinding(MaxLengthProperty, binding);
			}

			// Initialize edit box
			this.isEditBoxFocused = false;
            // Cleared before the TextChanged handler is attached below.
            this.edt_Edit_box.Text = "";

			this.edt_Edit_box.TextChanged += new TextChangedEventHandler(edt_Edit_box_TextChanged);
            this.edt_Edit_box.GotFocus += new RoutedEventHandler(edt_Edit_box_GotFocus);
            this.edt_Edit_box.LostFocus += new RoutedEventHandler(edt_Edit_box_LostFocus);
            // Marking manipulation events handled keeps drag gestures on the box from bubbling to
            // enclosing elements.
            this.edt_Edit_box.ManipulationStarted += (s, e) =>
            {
                e.Handled = true;
            };
            this.edt_Edit_box.ManipulationDelta += (s, e) =>
            {
                e.Handled = true;
            };
            this.edt_Edit_box.ManipulationCompleted += (s, e) =>
            {
                e.Handled = true;
            };

            // Initialize hint text
            this.edt_Hint_text.Text = "";
            // Tapping the hint moves focus into the box, and the resulting GotFocus hides the
            // hint.
            this.edt_Hint_text.MouseLeftButtonDown += new MouseButtonEventHandler(edt_Hint_text_MouseLeftButtonDown);
            this.edt_Hint_text.ManipulationStarted += (s, e) =>
            {
                e.Handled = true;
            };
            this.edt_Hint_text.ManipulationDelta += (s, e) =>
            {
                e.Handled = true;
            };
            this.edt_Hint_text.ManipulationCompleted += (s, e) =>
            {
                e.Handled = true;
            };

            // Initialize edit button
            this.edt_Button.MouseLeftButtonDown += new MouseButtonEventHandler(edt_Button_MouseLeftButtonDown);
            this.edt_Button.MouseLeftButtonUp += new MouseButtonEventHandler(edt_Button_MouseLeftButtonUp);
            // A press released off the button leaves it unarmed.
            this.edt_Button.MouseLeave += (s, e) =>
            {
                this.isEditButtonMouseDown = false;
            };

            // Hide edit button and text by default.
            ShowButtonIcon(false);
            ShowHint(false);
        }

        /// <summary>
        /// Make the edit box getting focus.
        /// </summary>
        public void SetFocus()
        {
            // The bool returned by Focus is not checked; if focus is taken, GotFocus updates the
            // flag and the hint.
            this.edt_Edit_box.Focus();
        }

        /// <summary>
        /// Exposes the inner box itself; text typed or set through it still flows back into
        /// TextProperty through edt_Edit_box_TextChanged.
        /// </summary>
        public TextBox EditBox
        {
            get { return this.edt_Edit_box; }
        }

        private void UpdateEditBox()
        {
            // For example, an unfocused box with "" shows the hint, a focused box hides it even
            // when empty, and an unfocused box with "abc" hides it.
            bool isEmpty = string.IsNullOrEmpty(edt_Edit_box.Text);

            // Show hint text if
            //    1) Edit box loses focus
            //    2) There is no text in edit box
            ShowHint(isEditBoxFocused ? false : isEmpty);
        }

        private void ShowHint(bool show)
        {
            // The hint stays collapsed when its own text is empty, even if show is true.
            this.edt_Hint_text.Visibility = (show && !string.IsNullOrEmpty(edt_Hint_text.Text)) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Sets the visibility of button icon.
        /// </summary>
        /// <param name="show">If set to <c>true</c>, the icon will be shown. Otherwise, it will be hidden. </param>
        private void ShowButtonIcon(bool show)
        {
            this.edt_Button.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// The property is updated first, then the hint, and then listeners are told, so a
        /// TextChanged handler already sees the new Text and hint state.
        /// </summary>
        private void edt_Edit_box_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetValue(TextProperty, edt_Edit_box.Text);
            UpdateEditBox();

            // Raise TextChanged event of this control if there are listeners.
            if (this.TextChanged != null)
            {
                TextChanged(sender, e);
            }
        }

        private void edt_Edit_box_GotFocus(object sender, RoutedEventArgs e)
        {
            this.isEditBoxFocused = true;
            UpdateEditBox();
        }

        private void edt_Edit_box_LostFocus(object sender, RoutedEventArgs e)
        {
            this.isEditBoxFocused = false;
            UpdateEditBox();
        }

        private void edt_Hint_text_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SetFocus();
        }

        /// <summary>
        /// The press is armed only while enabled, but the focus snapshot is taken either way so
        /// focus can be restored on release.
        /// </summary>
        private void edt_Button_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.isEditButtonEanbled)
            {
                this.isEditButtonMouseDown = true;
            }

            // Record if edit box has focus before edit button is pressed.
            this.toRestoreEditBoxFocus = this.isEditBoxFocused;
        }

        private void edt_Button_MouseLeftButtonUp(object sender, MouseEventArgs e)
        {
            // Raise Click event of this control if button is enabled and valid.
            {
                // For example, a press, a move off the button (MouseLeave clears the flag) and a
                // release back on it raise no Click.
                if (this.isEditButtonEanbled && this.isEditButtonMouseDown)
                {
                    if (this.Click != null)
                    {
                        Click(sender, e as RoutedEventArgs);
                    }
                }

                // The flag is reset on each release, so one press yields at most one Click.
                this.isEditButtonMouseDown = false;
            }

            // Restore edit box focus if it had focus before edit button is pressed.
            if (this.toRestoreEditBoxFocus)
            {
                SetFocus();
            }
        }
	}
}
