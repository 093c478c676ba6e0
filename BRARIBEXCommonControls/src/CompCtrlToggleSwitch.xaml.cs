/*
 * Wraps a toggle button with a header, a result caption and orientation visual states, exposing
 * them as dependency properties. Each property's static change callback forwards to an instance
 * method: Header sets the header text, IsChecked is pushed to the button, OnText and OffText
 * refresh the caption, and PageOrientation switches visual state. In the other direction, the
 * button's Checked, Unchecked and Indeterminate events write IsChecked back and refresh the
 * caption, and the first two re-raise Checked or Unchecked to subscribers. The caption uses OnText
 * and OffText only when both are non-empty, otherwise localized on and off strings.
 */
using BRARIBEX.Common.Controls.PhoneHelpers;
using BRARIBEX.Common.Controls.Utils;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Controls.Primitives;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace BRARIBEX.Common.Controls
{
    public partial class CompCtrlToggleSwitch : CompCtrlBase
    {
        #region Dependency Properties
        /// <summary>
        /// The callback runs only on a change, so setting Header to an empty string while it still
        /// holds the empty default never writes the header element.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(
            "Header", typeof(string), typeof(CompCtrlToggleSwitch), new PropertyMetadata("", OnHeaderChanged));

        /// <summary>
        /// Null default: the change callback does not run for it, so the button keeps its initial
        /// state at construction.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(
            "IsChecked", typeof(bool?), typeof(CompCtrlToggleSwitch), new PropertyMetadata(null, OnIsCheckedChanged));

        public static readonly DependencyProperty PageOrientationProperty = DependencyProperty.Register(
            "PageOrientation", typeof(PageOrientation), typeof(CompCtrlToggleSwitch), new PropertyMetadata(PageOrientation.PortraitUp, OnPageOrientationChanged));

        public static readonly DependencyProperty OnTextProperty = DependencyProperty.Register(
            "OnText", typeof(string), typeof(CompCtrlToggleSwitch), new PropertyMetadata("", OnOnTextChanged));

        public static readonly DependencyProperty OffTextProperty = DependencyProperty.Register(
            "OffText", typeof(string), typeof(CompCtrlToggleSwitch), new PropertyMetadata("", OnOffTextChanged));

        #endregion

        #region Event and delegates
        public event RoutedEventHandler Checked;
        public event RoutedEventHandler Unchecked;
        #endregion

        #region Dependency properties' changed handlers
        /// <summary>
        /// OnHeaderChanged
        /// </summary>
        private static void OnHeaderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CompCtrlToggleSwitch target = d as CompCtrlToggleSwitch;
            if (target != null)
            {
                target.OnHeaderChanged(e.OldValue as String, e.NewValue as String);
            }
        }

        public String Header
        {
            get { return (String)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        private void OnHeaderChanged(String oldValue, String newValue)
        {
            toggleSwitchHeader.Text = newValue;
        }

        /// <summary>
        /// OnIsCheckedChanged
        /// </summary>
        private static void OnIsCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CompCtrlToggleSwitch target = d as CompCtrlToggleSwitch;
            if (target != null)
            {
                // The old and new values arrive boxed as bool or null, and the as cast keeps all
                // three of true, false and null.
                target.OnIsCheckedChanged(e.OldValue as bool?, e.NewValue as bool?);
            }
        }

        public bool? IsChecked
        {
            get { return (bool?)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        private void OnIsCheckedChanged(bool? oldValue, bool? newValue)
        {
            SetIsChecked(newValue);
        }

        private void SetIsChecked(bool? isChecked)
        {
            // Writing a different value raises the button's Checked, Unchecked or Indeterminate
            // event, which runs the handlers below; so setting IsChecked from code also refreshes
            // the caption and raises this control's Checked or Unchecked event.
            toggleSwitchButton.IsChecked = isChecked;
        }

        /// <summary>
        /// PageOrientationChanged
        /// </summary>
        private static void OnPageOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CompCtrlToggleSwitch target = d as CompCtrlToggleSwitch;
            if (target != null)
            {
                target.OnPageOrientationChanged((PageOrientation)e.OldValue, (PageOrientation)e.NewValue);
            }
        }

        /// <summary>
        /// Overrides the base member with a dependency property registered on this type, so
        /// bindings and styles can target it here.
        /// </summary>
        public override Microsoft.Phone.Controls.PageOrientation PageOrientation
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
                // States are named after the enum, such as PortraitUp or LandscapeLeft, so the
                // XAML must define exactly those names; any exception from the state change is
                // logged, not thrown.
                VisualStateManager.GoToState(this, orientation.ToString(), true);
            }
            catch (Exception e)
            {
                DebugUtil.LogError("[CompCtrlToggleSwitch] ChangeOrientation exception raised: {0}, {1}",
                    e.Message, e.StackTrace);
            }
        }

        /// <summary>
        /// OnTextChanged
        /// </summary>
        private static void OnOnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CompCtrlToggleSwitch target = d as CompCtrlToggleSwitch;
            if (target != null)
            {
                target.OnOnTextChanged(e.OldValue as String, e.NewValue as String);
            }
        }

        public string OnText
        {
            get { return (string)GetValue(OnTextProperty); }
            set { SetValue(OnTextProperty, value); }
        }

        private void OnOnTextChanged(string oldValue, string newValue)
        {
            // Both text callbacks refresh the caption, because choosing between custom and
            // localized strings depends on the pair, not on one value.
            RefreshToggleSwitchResult();
        }

        /// <summary>
        /// OffTextChanged
        /// </summary>
        private static void OnOffTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CompCtrlToggleSwitch target = d as CompCtrlToggleSwitch;
            if (target != null)
            {
                target.OnOffTextChanged(e.OldValue as String, e.NewValue as String);
            }
        }

        public string OffText
        {
            get { return (string)GetValue(OffTextProperty); }
            set { SetValue(OffTextProperty, value); }
        }

        private void OnOffTextChanged(string oldValue, string newValue)
        {
            RefreshToggleSwitchResult();
        }
        #endregion
        #region Constructor
        public CompCtrlToggleSwitch()
        {
            InitializeComponent();

            // Runs before any handler is attached; with both texts empty by default, the caption
            // starts with the localized string for the button's initial state.
            RefreshToggleSwitchResult();

            toggleSwitchButton.Checked += new RoutedEventHandler(toggleSwitchButton_Checked);
            toggleSwitchButton.Unchecked += new RoutedEventHandler(toggleSwitchButton_Unchecked);
            toggleSwitchButton.Indeterminate += new RoutedEventHandler(toggleSwitchButton_Indeterminate);
        }
        #endregion

        /// <summary>
        /// Exposes the inner button; changes made through it still pass through the handlers below,
        /// because they listen on the button itself.
        /// </summary>
        public ToggleButton ToggleSwitch
        {
            get { return toggleSwitchButton; }
        }
        #region Event Handlers
        private void toggleSwitchButton_Checked(object sender, RoutedEventArgs e)
        {
            // Writing back true triggers OnIsCheckedChanged, which sets the button to the value it
            // already holds, so the loop stops there without a second Checked event.
            IsChecked = true;
            RefreshToggleSwitchResult();

            // The null check covers the case of no subscribers; the event is raised with the inner
            // button as sender.
            if (Checked != null)
            {
                Checked(sender, e);
            }
        }

        private void toggleSwitchButton_Unchecked(object sender, RoutedEventArgs e)
        {
            IsChecked = false;
            RefreshToggleSwitchResult();

            if (Unchecked != null)
            {
                Unchecked(sender, e);
            }
        }

        private void toggleSwitchButton_Indeterminate(object sender, RoutedEventArgs e)
        {
            // With no state the result text shows the off text.
            IsChecked = null;
            RefreshToggleSwitchResult();
        }

        private void toggleSwitchButton_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                // Tilt support is removed by type, ButtonBase, while the pointer is over the
                // switch, and MouseLeave adds it back for the same type; any exception is logged
                // and swallowed.
                PhoneHelpers.TiltEffect.RemoveTiltSupport(typeof(ButtonBase));
            }
            catch (Exception ex)
            {
                DebugUtil.LogError("[CompCtrltoggleSwitch][toggleSwitchButton_MouseEnter] exception raised: {0}, {1}",
                    ex.Message, ex.StackTrace);
            }
        }

        private void toggleSwitchButton_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                PhoneHelpers.TiltEffect.AddTiltSupport(typeof(ButtonBase));
            }
            catch (Exception ex)
            {
                DebugUtil.LogError("[CompCtrltoggleSwitch][toggleSwitchButton_MouseLeave] exception raised: {0}, {1}",
                    ex.Message, ex.StackTrace);
            }
        }
        #endregion

        #region Private method
        private void RefreshToggleSwitchResult()
        {
            // Both custom texts must be non-empty to be used: with OnText set to Yes and OffText
            // left empty, the caption still falls back to the localized on and off strings.
            if (string.IsNullOrEmpty(OnText) || string.IsNullOrEmpty(OffText))
            {
                // A null button state (indeterminate) counts as off.
                toggleSwitchResult.Text = toggleSwitchButton.IsChecked == true ? LocalizedStrings.GetResourceString("AutoTranslated_ON") : LocalizedStrings.GetResourceString("AutoTranslated_OFF");
            }
            else
            {
                toggleSwitchResult.Text = toggleSwitchButton.IsChecked == true ? OnText : OffText;
            }
        }
        #endregion
    }
}
