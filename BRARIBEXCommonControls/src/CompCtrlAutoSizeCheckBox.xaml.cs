using System;
using System.Windows;
using System.Windows.Controls;
using BRARIBEX.Common.Controls.Utils;
using Microsoft.Phone.Controls;

namespace BRARIBEX.Common.Controls
{
    public partial class CompCtrlAutoSizeCheckBox : CompCtrlBase
    {
        /// <summary>
        /// Raised when the CheckBox is checked
        /// </summary>
        public event RoutedEventHandler Checked;

        /// <summary>
        /// Raised when the CheckBox donsn't check
        /// </summary>
        public event RoutedEventHandler Unchecked;

        #region Properties

        /// <summary>
        /// Text Property
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(CompCtrlAutoSizeCheckBox),
                new PropertyMetadata("", OnTextChanged));

        /// <summary>
        /// Text dependency property changed handler
        /// </summary>
        /// <param name="d">object which property was changed</param>
        /// <param name="e">event args</param>
        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CompCtrlAutoSizeCheckBox theControl = d as CompCtrlAutoSizeCheckBox;
            if (theControl != null)
            {
                theControl.OnTextChanged(e.OldValue as string, e.NewValue as string);
            }
        }

        /// <summary>
        /// text
        /// </summary>
        public string Text
        {
            get { return GetValue(TextProperty) as string; }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Text dependency property changed handler
        /// </summary>
        /// <param name="oldValue">old value</param>
        /// <param name="newValue">new value</param>
        private void OnTextChanged(string oldValue, string newValue)
        {
            SetText(newValue);
        }

        #region internal method
        /// <summary>
        /// Set text
        /// </summary>
        /// <param name="text"></param>
        private void SetText(string text)
        {
            // A null value, possible from a binding or an explicit set, is shown as empty text
            // instead of being passed to the TextBlock.
            if (text == null)
            {
                // apply the default if the text is null
                checkboxContent.Text = string.Empty;
                return;
            }

            checkboxContent.Text = text;
        }

        #endregion internal method

        /// <summary>
        ///  Indicates how to handle text wrapping within the text element
        /// </summary>
        public static readonly DependencyProperty TextWrappingProperty =
            DependencyProperty.Register("TextWrapping", typeof(TextWrapping),
                typeof(CompCtrlAutoSizeCheckBox), new PropertyMetadata(TextWrapping.NoWrap));

        /// <summary>
        /// Indicates how to handle text wrapping within the text element
        /// </summary>
        public TextWrapping TextWrapping
        {
            get { return (TextWrapping)GetValue(TextWrappingProperty); }
            set { SetValue(TextWrappingProperty, value); }
        }
        #endregion Properties

        #region SubProperties
        /// <summary>
        /// SubText Property
        /// </summary>
        public static readonly DependencyProperty SubTextProperty =
            DependencyProperty.Register("SubText", typeof(string), typeof(CompCtrlAutoSizeCheckBox),
                new PropertyMetadata("", OnSubTextChanged));

        /// <summary>
        /// SubText dependency property changed handler
        /// </summary>
        /// <param name="d">object which property was changed</param>
        /// <param name="e">event args</param>
        private static void OnSubTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CompCtrlAutoSizeCheckBox theControl = d as CompCtrlAutoSizeCheckBox;
            if (theControl != null)
            {
                theControl.OnSubTextChanged(e.OldValue as string, e.NewValue as string);
            }
        }

        /// <summary>
        /// SubText
        /// </summary>
        public string SubText
        {
            get { return GetValue(SubTextProperty) as string; }
            set { SetValue(SubTextProperty, value); }
        }

        /// <summary>
        /// SubText dependency property changed handler
        /// </summary>
        /// <param name="oldValue">old value</param>
        /// <param name="newValue">new value</param>
        private void OnSubTextChanged(string oldValue, string newValue)
        {
            SetSubText(newValue);
        }

        #region internal method
        /// <summary>
        /// Set SubText
        /// </summary>
        /// <param name="subText"></param>
        private void SetSubText(string subText)
        {
            // Null is shown as empty text, the same as for the main line.
            if (subText == null)
            {
                // apply the default if the text is null
                List_string_small_2line.Text = string.Empty;
                return;
            }

            List_string_small_2line.Text = subText;
        }
        #endregion internal method

        /// <summary>
        ///  Indicates how to handle text Down within the text element
        /// </summary>
        public static readonly DependencyProperty SubTextWrappingProperty =
            DependencyProperty.Register("SubTextWrapping", typeof(TextWrapping),
                typeof(CompCtrlAutoSizeCheckBox), new PropertyMetadata(TextWrapping.NoWrap));

        /// <summary>
        /// Indicates how to handle text Down within the text element
        /// </summary>
        public TextWrapping SubTextWrapping
        {
            get { return (TextWrapping)GetValue(SubTextWrappingProperty); }
            set { SetValue(SubTextWrappingProperty, value); }
        }
        #endregion SubProperties

        #region IsCheck
        /// <summary>
        /// IsChecked Property
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool?), typeof(CompCtrlAutoSizeCheckBox),
                new PropertyMetadata(null, OnIsCheckedChanged));

        /// <summary>
        /// IsChecked dependency property changed handler
        /// </summary>
        /// <param name="d">object which property was changed</param>
        /// <param name="e">event args</param>
        private static void OnIsCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CompCtrlAutoSizeCheckBox theControl = d as CompCtrlAutoSizeCheckBox;
            if (theControl != null)
            {
                // The default value is null, so an unset IsChecked leaves the check box
                // indeterminate until set.
                theControl.OnIsCheckedChanged(e.OldValue as bool?, e.NewValue as bool?);
            }
        }

        /// <summary>
        /// isChecked
        /// </summary>
        public bool? IsChecked
        {
            get { return GetValue(IsCheckedProperty) as bool?; }
            set { SetValue(IsCheckedProperty, value); }
        }

        /// <summary>
        /// IsChecked dependency property changed handler
        /// </summary>
        /// <param name="oldValue">old value</param>
        /// <param name="newValue">new value</param>
        private void OnIsCheckedChanged(bool? oldValue, bool? newValue)
        {
            SetIsChecked(newValue);
        }

        #region internal method
        /// <summary>
        /// Set IsChecked
        /// </summary>
        /// <param name="isChecked"></param>
        private void SetIsChecked(bool? isChecked)
        {
            checkbox.IsChecked = isChecked;
        }

        #endregion internal method
        #endregion IsCheckedp

        #region Orientation
        /// <summary>
        /// PageOrientation dependency property
        /// </summary>
        public static readonly DependencyProperty PageOrientationProperty =
            DependencyProperty.Register("PageOrientation", typeof(PageOrientation),
                typeof(CompCtrlAutoSizeCheckBox),
                new PropertyMetadata(PageOrientation.PortraitUp, OnPageOrientationChanged));

        /// <summary>
        /// PageOrientation dependency property changed event handler
        /// </summary>
        /// <param name="d">control instance</param>
        /// <param name="e">event args</param>
        private static void OnPageOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CompCtrlAutoSizeCheckBox theControl = d as CompCtrlAutoSizeCheckBox;
            if (theControl != null)
            {
                // Both casts are safe because the property is registered with type PageOrientation
                // and a non-null default.
                theControl.OnPageOrientationChanged((PageOrientation)e.OldValue, (PageOrientation)e.NewValue);
            }
        }

        /// <summary>
        /// PageOrientation
        /// </summary>
        public override PageOrientation PageOrientation
        {
            get { return (PageOrientation)GetValue(PageOrientationProperty); }
            set { SetValue(PageOrientationProperty, value); }
        }

        /// <summary>
        /// PageOrientation dependency property changed handler
        /// </summary>
        /// <param name="oldValue">old value</param>
        /// <param name="newValue">new value</param>
        private void OnPageOrientationChanged(PageOrientation oldValue, PageOrientation newValue)
        {
            ChangeOrientation(newValue);
        }

        /// <summary>
        /// update the UI to the specified orientation
        /// </summary>
        /// <param name="orientation">the new orientation</param>
        private void ChangeOrientation(PageOrientation orientation)
        {
            try
            {
                // The state name is the enum name, so each PageOrientation value needs a
                // VisualState of the same name in the XAML; an unmatched name is not applied.
                VisualStateManager.GoToState(this, orientation.ToString(), true);
            }
            catch (Exception ex)
            {
                // Failures here are only logged, so a rotation can never throw out of the property
                // setter.
                DebugUtil.LogError("[CompCtrlAutoSizeCheckBox] ChangeOrientation exception raised: {0}, {1})", ex.Message, ex.StackTrace);
            }
        }
        #endregion Orientation

        public CompCtrlAutoSizeCheckBox()
		{
			InitializeComponent();

            // TwoWay bindings make the inner TextBlocks the real source of wrapping: reading
            // TextWrapping returns the TextBlock's value, and setting it on this control is pushed
            // into the TextBlock.
            this.SetBinding(TextWrappingProperty
             , new System.Windows.Data.Binding()
             {
                 Source = checkboxContent,
                 Path = new System.Windows.PropertyPath("TextWrapping"),
                 Mode = System.Windows.Data.BindingMode.TwoWay
             }
             );


            this.SetBinding(SubTextWrappingProperty
            , new System.Windows.Data.Binding()
            {
                Source = List_string_small_2line,
                Path = new System.Windows.PropertyPath("TextWrapping"),
                Mode = System.Windows.Data.BindingMode.TwoWay
            }
            );

            // Subscribed once in the constructor, so these handlers live as long as the control
            // and need no removal.
            checkbox.Checked += checkbox_Checked;
            checkbox.Unchecked += checkbox_Unchecked;
            checkbox.Indeterminate += checkbox_Indeterminate;
		}

        /// <summary>
        /// Exposes the inner check box for callers that need its own properties; changing IsChecked
        /// on it directly still flows back through the handlers below.
        /// </summary>
        public CheckBox CheckBox
        {
            get { return checkbox; }
        }

        #region event handler
        /// <summary>
        /// Checked event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void checkbox_Checked(object sender, RoutedEventArgs e)
        {
            // Copying the check box state back keeps IsChecked in step with user taps; setting the
            // same value again raises no change callback, so this does not loop back into
            // SetIsChecked.
            this.IsChecked = true;
            // The inner check box is passed as sender, not this control.
            this.Checked?.Invoke(sender, e);
        }

        /// <summary>
        /// Unchecked event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void checkbox_Unchecked(object sender, RoutedEventArgs e)
        {
            this.IsChecked = false;
            this.Unchecked?.Invoke(sender, e);
        }

        /// <summary>
        /// Indeterminate event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void checkbox_Indeterminate(object sender, RoutedEventArgs e)
        {
            // No event is raised for the indeterminate state; only IsChecked becomes null.
            this.IsChecked = null;
        }
        #endregion event handler
    }
}
