using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using BRARIBEX.Common.Controls.Utils;
using Microsoft.Phone.Controls;

namespace BRARIBEX.Common.Controls
{
    public partial class CompCtrlRadioButton : CompCtrlBase
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(
                "Text",
                typeof(string),
                typeof(CompCtrlRadioButton),
                new PropertyMetadata(string.Empty, OnTextChanged));

        public static readonly DependencyProperty SubTextProperty =
            DependencyProperty.Register(
                "SubText",
                typeof(string),
                typeof(CompCtrlRadioButton),
                new PropertyMetadata(string.Empty, OnSubTextChanged));

        public static readonly DependencyProperty GroupNameProperty =
            DependencyProperty.Register(
                "GroupName",
                typeof(string),
                typeof(CompCtrlRadioButton),
                new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register(
                "IsChecked",
                typeof(bool?),
                typeof(CompCtrlRadioButton),
                new PropertyMetadata(null, OnIsCheckedChanged));

        public static readonly DependencyProperty ThemeBackgroundProperty =
            DependencyProperty.Register(
                "ThemeBackground",
                typeof(ThemeBackground),
                typeof(CompCtrlRadioButton),
                new PropertyMetadata(ThemeBackground.LIGHT, OnThemeBackgroundChanged));

        public static readonly DependencyProperty PageOrientationProperty =
            DependencyProperty.Register(
                "PageOrientation",
                typeof(PageOrientation),
                typeof(CompCtrlRadioButton),
                new PropertyMetadata(PageOrientation.PortraitUp, OnPageOrientationChanged));

        /// <summary>
        /// This event indicates that the RadioButton is in checked state.
        /// </summary>
        public event RoutedEventHandler Checked;

        /// <summary>
        /// This event indicates that the RadioButton is in unchecked state.
        /// </summary>
        public event RoutedEventHandler Unchecked;

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var sender = d as CompCtrlRadioButton;
            if (sender != null)
            {
                sender.OnTextChanged(e.OldValue as string, e.NewValue as string);
            }
        }

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        /// <value>
        /// The text.
        /// </value>
        public string Text
        {
            get
            {
                return this.GetValue(TextProperty) as string;
            }

            set
            {
                this.SetValue(TextProperty, value);
            }
        }

        private void OnTextChanged(string oldValue, string newValue)
        {
            this.radio1.Content = newValue;
        }

        private static void OnSubTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var sender = d as CompCtrlRadioButton;
            if (sender != null)
            {
                sender.OnSubTextChanged(e.OldValue as string, e.NewValue as string);
            }
        }

        /// <summary>
        /// Gets or sets the sub text.
        /// </summary>
        /// <value>
        /// The sub text.
        /// </value>
        public string SubText
        {
            get
            {
                return this.GetValue(SubTextProperty) as string;
            }

            set
            {
                this.SetValue(SubTextProperty, value);
            }
        }

        private void OnSubTextChanged(string oldValue, string newValue)
        {
            this.List_string_small_2line.Text = newValue;
        }

        /// <summary>
        /// Gets or sets the name of the group.
        /// </summary>
        /// <value>
        /// The name of the group.
        /// </value>
        public string GroupName
        {
            get
            {
                return this.GetValue(GroupNameProperty) as string;
            }

            set
            {
                this.SetValue(GroupNameProperty, value);
            }
        }

        private static void OnIsCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var sender = d as CompCtrlRadioButton;
            if (sender != null)
            {
                // A boxed bool converts to bool? with "as", so both null and real values get
                // through.
                sender.OnIsCheckedChanged(e.OldValue as bool?, e.NewValue as bool?);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="RadioButton"/> is checked.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this <see cref="RadioButton"/> is checked; otherwise, <c>false</c>.
        /// </value>
        public bool? IsChecked
        {
            get
            {
                return this.GetValue(IsCheckedProperty) as bool?;
            }

            set
            {
                this.SetValue(IsCheckedProperty, value);
            }
        }

        private void OnIsCheckedChanged(bool? oldValue, bool? newValue)
        {
            this.SetIsChecked(newValue);
        }

        private void SetIsChecked(bool? isChecked)
        {
            this.radio1.IsChecked = isChecked;
        }
        
        private static void OnThemeBackgroundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var sender = d as CompCtrlRadioButton;
            if (sender != null)
            {
                sender.OnThemeBackgroundChanged((ThemeBackground)e.OldValue, (ThemeBackground)e.NewValue);
            }
        }
        
        private void OnThemeBackgroundChanged(ThemeBackground oldValue, ThemeBackground newValue)
        {
            this.SetTheme(newValue);
        }
        
        private void SetTheme(ThemeBackground background)
        {
            // Only LIGHT applies a style. Other values leave the current style in place, so
            // changing back from LIGHT does not restore the original style.
            if (background == ThemeBackground.LIGHT)
            {
                this.radio1.Style = (Style)(this.Resources["DarkThemeStyle"]);
            }
        }

        private static void OnPageOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var sender = d as CompCtrlRadioButton;
            if (sender != null)
            {
                sender.OnPageOrientationChanged((PageOrientation)e.OldValue, (PageOrientation)e.NewValue);
            }
        }

        public override PageOrientation PageOrientation
        {
            get
            {
                return (PageOrientation)(this.GetValue(PageOrientationProperty));
            }

            set
            {
                this.SetValue(PageOrientationProperty, value);
            }
        }

        private void OnPageOrientationChanged(PageOrientation oldValue, PageOrientation newValue)
        {
            this.ChangeOrientation(newValue);
        }

        private void ChangeOrientation(PageOrientation orientation)
        {
            try
            {
                // The state names must match the VisualState names in the XAML. An unmatched name
                // makes GoToState return false and no state changes.
                VisualStateManager.GoToState(this, orientation.ToString(), true);
            }
            catch (System.Exception e)
            {
                DebugUtil.LogError("[CompCtrlRadioButton] OnOrientedChanged exception raised: {0}, {1})", e.Message, e.StackTrace);
            }
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="CompCtrlRadioButton"/> class.
        /// </summary>
        public CompCtrlRadioButton()
        {
            this.InitializeComponent();

            // binding property: group name
            Binding bindingGroupName = new Binding() 
            { 
                Source = this.radio1, 
                Path = new PropertyPath("GroupName"), 
                Mode = BindingMode.TwoWay 
            };
            this.SetBinding(GroupNameProperty, bindingGroupName);

            // These handlers copy the inner button's state back into IsChecked. The resulting
            // change callback sets radio1 to the value it already has, which does not raise the
            // event again.
            this.radio1.Checked += this.radio1_Checked;
            this.radio1.Unchecked += this.radio1_Unchecked;
            this.radio1.Indeterminate += this.radio1_Indeterminate;
        }

        /// <summary>
        /// Gets the radio button.
        /// </summary>
        /// <value>
        /// The radio button.
        /// </value>
        public RadioButton RadioButton
        {
            get
            {
                return this.radio1;
            }
        }

        /// <summary>
        /// Handles the Checked event of the radio1 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void radio1_Checked(object sender, RoutedEventArgs e)
        {
            // two way binding IsChecked property
            this.IsChecked = true;

            if (this.Checked != null)
            {
                this.Checked(sender, e);
            }
        }

        /// <summary>
        /// Handles the Unchecked event of the radio1 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void radio1_Unchecked(object sender, RoutedEventArgs e)
        {
            // two way binding IsChecked property
            this.IsChecked = false;

            if (this.Unchecked != null)
            {
                this.Unchecked(sender, e);
            }
        }

        /// <summary>
        /// Handles the Indeterminate event of the radio1 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void radio1_Indeterminate(object sender, RoutedEventArgs e)
        {
            // two way binding IsChecked property
            this.IsChecked = null;
        }
    }
}
