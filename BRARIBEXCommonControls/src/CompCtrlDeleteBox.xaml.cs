/*
 * Wraps a check box and a secondary text line as a selectable delete item, and keeps dependency
 * properties and child elements in step. Each property's static callback casts the sender to this
 * control and hands the new value to an instance method, which writes it into cbx_delete_box or
 * List_string_small_2line. The constructor then wires the check box's own events back into
 * IsChecked, so the state flows both ways. Checked and Unchecked are re-raised to outside
 * listeners. PageOrientation switches the control to the visual state of the same name.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Phone.Controls;
using GalaSoft.MvvmLight.Command;
using BRARIBEX.Common.Controls.Utils;

namespace BRARIBEX.Common.Controls
{
    public partial class CompCtrlDeleteBox : CompCtrlBase
    {
        #region Dependency Properties

        /// <summary>
        /// The callback is not run for the default "", so the check box shows whatever content the
        /// XAML gave it until Text is first assigned.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(CompCtrlDeleteBox), new PropertyMetadata("", OnTextChanged));

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback ignores any owner that is not a CompCtrlDeleteBox, which is what the
            // as-cast plus null check achieves.
            CompCtrlDeleteBox ctrl = d as CompCtrlDeleteBox;
            if (ctrl != null)
                ctrl.OnTextChanged(e.OldValue as string, e.NewValue as string);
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
        /// A null text becomes empty content, so clearing Text blanks the check box label instead
        /// of leaving a null Content.
        /// </summary>
        private void SetText(string text)
        {
            if (text == null)
            {
                cbx_delete_box.Content = "";
                return;
            }
            cbx_delete_box.Content = text;
        }

        public static readonly DependencyProperty SubTextProperty = DependencyProperty.Register(
            "SubText", typeof(string), typeof(CompCtrlDeleteBox), new PropertyMetadata("", OnSubTextChanged));

        private static void OnSubTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CompCtrlDeleteBox ctrl = d as CompCtrlDeleteBox;
            if (ctrl != null)
                ctrl.OnSubTextChanged(e.OldValue as string, e.NewValue as string);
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
        /// Null is written as an empty string, mirroring SetText.
        /// </summary>
        private void SetSubText(string subText)
        {
            if (subText == null)
            {
                List_string_small_2line.Text = "";
                return;
            }
            List_string_small_2line.Text = subText;
        }

        /// <summary>
        /// The default false does not trigger the callback, so the sub text line starts with the
        /// visibility set in XAML, not necessarily collapsed.
        /// </summary>
        public static readonly DependencyProperty IsSubTextVisibleProperty = DependencyProperty.Register(
            "IsSubTextVisible", typeof(bool), typeof(CompCtrlDeleteBox), new PropertyMetadata(false, OnIsSubTextVisibleChanged));

        private static void OnIsSubTextVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CompCtrlDeleteBox ctrl = d as CompCtrlDeleteBox;
            if (ctrl != null)
                ctrl.OnIsSubTextVisibleChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        public bool IsSubTextVisible
        {
            get { return (bool)GetValue(IsSubTextVisibleProperty); }
            set { SetValue(IsSubTextVisibleProperty, value); }
        }

        private void OnIsSubTextVisibleChanged(bool oldValue, bool newValue)
        {
            // Collapsed, not Hidden, so the hidden sub text takes no layout space.
            List_string_small_2line.Visibility = newValue ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Nullable so that null can represent the check box's indeterminate state.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(
            "IsChecked", typeof(bool?), typeof(CompCtrlDeleteBox), new PropertyMetadata(false, OnIsCheckedChanged));

        private static void OnIsCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CompCtrlDeleteBox ctrl = d as CompCtrlDeleteBox;
            if (ctrl != null)
                ctrl.OnIsCheckedChanged((bool?)e.OldValue, (bool?)e.NewValue);
        }

        /// <summary>
        /// The new modifier hides an inherited IsChecked, so code holding the control through its
        /// base type does not reach this property.
        /// </summary>
        public new bool? IsChecked
        {
            get { return GetValue(CompCtrlDeleteBox.IsCheckedProperty) as bool?; }
            set { SetValue(CompCtrlDeleteBox.IsCheckedProperty, value); }
        }

        private void OnIsCheckedChanged(bool? oldValue, bool? newValue)
        {
            SetIsChecked(newValue);
        }

        private void SetIsChecked(bool? isChecked)
        {
            // This can raise the check box's Checked, Unchecked or Indeterminate event, whose
            // handler writes the same value back to IsChecked; the loop stops there because an
            // unchanged dependency property value does not rerun OnIsCheckedChanged.
            cbx_delete_box.IsChecked = isChecked;
        }

        public static readonly DependencyProperty PageOrientationProperty = DependencyProperty.Register(
            "PageOrientation", typeof(PageOrientation), typeof(CompCtrlDeleteBox), new PropertyMetadata(PageOrientation.PortraitUp, OnPageOrientationChanged));

        private static void OnPageOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CompCtrlDeleteBox ctrl = d as CompCtrlDeleteBox;
            if (ctrl != null)
                ctrl.OnPageOrientationChanged((PageOrientation)e.OldValue, (PageOrientation)e.NewValue);
        }

        /// <summary>
        /// Stored in this class's own PageOrientationProperty, so a change here reaches
        /// ChangeOrientation below.
        /// </summary>
        public override PageOrientation PageOrientation
        {
            get { return (PageOrientation)GetValue(PageOrientationProperty); }
            set { SetValue(PageOrientationProperty, value); }
        }

        private void OnPageOrientationChanged(PageOrientation oldValue, PageOrientation newValue)
        {
            ChangeOrientation(newValue);
        }

        private void ChangeOrientation(PageOrientation orientation)
        {
            try
            {
                // The state name is the enum name, e.g. PageOrientation.LandscapeLeft selects the
                // state "LandscapeLeft"; any exception is logged and swallowed so an orientation
                // change never throws out of the property setter.
                VisualStateManager.GoToState(this, orientation.ToString(), true);
            }
            catch (Exception ex)
            {
                DebugUtil.LogError("[CompCtrlDeleteBox] ChangeOrientation exception raised: {0}, {1})", ex.Message, ex.StackTrace);
            }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the CompCtrlDeleteBox class.
        /// </summary>
        public CompCtrlDeleteBox()
        {
            InitializeComponent();
            // The handlers are attached after InitializeComponent because cbx_delete_box only
            // exists once the XAML has been loaded.
            cbx_delete_box.Checked += new RoutedEventHandler(cbx_delete_box_Checked);
            cbx_delete_box.Unchecked += new RoutedEventHandler(cbx_delete_box_Unchecked);
            cbx_delete_box.Indeterminate += new RoutedEventHandler(cbx_delete_box_Indeterminate);
        }

        #region Property

        /// <summary>
        /// Gets the delete check box instance.
        /// </summary>
        /// <value>The delete check box.</value>
        public CheckBox DeleteBox
        {
            get
            {
                // Changes made directly on this check box still reach IsChecked and the events
                // through the handlers attached in the constructor.
                return cbx_delete_box;
            }
        }

        #endregion

        #region private Function

        private void cbx_delete_box_Checked(object sender, RoutedEventArgs e)
        {
            // The sender passed on to listeners is the inner check box, not this control.
            IsChecked = true;
            if (Checked != null)
            {
                Checked(sender, e);
            }
        }

        private void cbx_delete_box_Unchecked(object sender, RoutedEventArgs e)
        {
            IsChecked = false;
            if (Unchecked != null)
            {
                Unchecked(sender, e);
            }
        }

        private void cbx_delete_box_Indeterminate(object sender, RoutedEventArgs e)
        {
            // Only IsChecked is updated here; no public event is raised for the indeterminate
            // state.
            IsChecked = null;
        }
        #endregion

        #region Event
        /// <summary>
        /// Occurs when the delete box is checked.
        /// </summary>
        public event RoutedEventHandler Checked;

        /// <summary>
        /// Occurs when the delete box is unchecked.
        /// </summary>
        public event RoutedEventHandler Unchecked;
        #endregion
    }
}
