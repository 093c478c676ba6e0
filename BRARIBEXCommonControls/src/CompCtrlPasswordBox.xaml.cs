/*
 * Wraps a PasswordBox named passwordBox and exposes its password, mask character and length limit
 * as dependency properties of this control, along with an orientation-driven visual state.
 * Password is kept in step by hand in both directions: setting it writes into passwordBox, and
 * passwordBox's own PasswordChanged event writes back into Password before re-raising the event.
 * PasswordChar and MaxLength instead use TwoWay bindings whose source is passwordBox, so they can
 * only be set up after InitializeComponent has created it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using BRARIBEX.Common.Controls.Utils;

namespace BRARIBEX.Common.Controls
{
    public partial class CompCtrlPasswordBox : CompCtrlBase
    {       
        public static readonly DependencyProperty PasswordProperty =
        DependencyProperty.Register("Password",        
        typeof(string), 
        typeof(CompCtrlPasswordBox), 
        new PropertyMetadata("", OnPasswordChanged));

        private static void OnPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var item = d as CompCtrlPasswordBox;
            if (item != null)
            {
                item.OnPasswordChanged(e.OldValue as string, e.NewValue as string);
            }
        }

        public string Password
        {
            get
            {
                return this.GetValue(CompCtrlPasswordBox.PasswordProperty) as string;
            }
            set
            {
                this.SetValue(CompCtrlPasswordBox.PasswordProperty, value);
            }
        }

        private void OnPasswordChanged(string oldValue, string newValue)
        {
            this.SetPassword(newValue);
        }

        private void SetPassword(string password)
        {
            // Only null is mapped to an empty string; an empty string passes through as is.
            if (null == password)
            {
                this.passwordBox.Password = "";
            }
            else
            {
                this.passwordBox.Password = password;
            }
        }

        /// <summary>
        /// This '●' default and the MaxLength default of 0 below stay in effect only until the
        /// constructor's bindings take their values from passwordBox.
        /// </summary>
        public static readonly DependencyProperty PasswordCharProperty =
        DependencyProperty.Register("PasswordChar",
        typeof(char),
        typeof(CompCtrlPasswordBox),
        new PropertyMetadata('●'));

        public char PasswordChar
        {
            get
            {
                return (char)this.GetValue(CompCtrlPasswordBox.PasswordCharProperty);
            }
            set
            {
                this.SetValue(CompCtrlPasswordBox.PasswordCharProperty, value);
            }
        }

        public static readonly DependencyProperty MaxLengthProperty =
        DependencyProperty.Register("MaxLength",
        typeof(Int32),
        typeof(CompCtrlPasswordBox),
        new PropertyMetadata(0));

        public Int32 MaxLength
        {
            get
            {
                return (Int32)this.GetValue(CompCtrlPasswordBox.MaxLengthProperty);
            }
            set
            {
                this.SetValue(CompCtrlPasswordBox.MaxLengthProperty, value);
            }
        }

        #region PageOrientation
        public static readonly DependencyProperty PageOrientationProperty =
        DependencyProperty.Register("PageOrientation",
        typeof(Microsoft.Phone.Controls.PageOrientation),
        typeof(CompCtrlPasswordBox),
        new PropertyMetadata(Microsoft.Phone.Controls.PageOrientation.PortraitUp, OnPageOrientationChanged));

        private static void OnPageOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var item = d as CompCtrlPasswordBox;
            if (item != null)
            {
                item.OnPageOrientationChanged((Microsoft.Phone.Controls.PageOrientation)e.OldValue, (Microsoft.Phone.Controls.PageOrientation)e.NewValue);
            }
        }

        public override Microsoft.Phone.Controls.PageOrientation PageOrientation
        {
            get
            {
                return (Microsoft.Phone.Controls.PageOrientation)this.GetValue(CompCtrlPasswordBox.PageOrientationProperty);
            }
            set
            {
                this.SetValue(CompCtrlPasswordBox.PageOrientationProperty, value);
            }
        }

        private void OnPageOrientationChanged(Microsoft.Phone.Controls.PageOrientation oldValue, Microsoft.Phone.Controls.PageOrientation newValue)
        {
            this.ChangeOrientation(newValue);
        }

        private void ChangeOrientation(Microsoft.Phone.Controls.PageOrientation orientation)
        {
            try
            {
                // The enum name is the state name, and any exception from GoToState is logged and
                // swallowed, as in the other controls.
                VisualStateManager.GoToState(this, orientation.ToString(), true);
            }
            catch (Exception ex)
            {
                DebugUtil.LogError("[CompCtrlPasswordBox] OnOrientedChanged exception raised: {0}, {1})", ex.Message, ex.StackTrace);
            }
        }
        #endregion

        public CompCtrlPasswordBox()
        {
            this.InitializeComponent();
            // The target is this control's PasswordChar and the source is
            // passwordBox.PasswordChar; TwoWay lets a value set on this control flow down to the
            // inner box, while the inner box's current value is what this property starts with.
            this.SetBinding(CompCtrlPasswordBox.PasswordCharProperty, new Binding { Source = this.passwordBox, Path = new PropertyPath("PasswordChar"), Mode = BindingMode.TwoWay });
            this.SetBinding(CompCtrlPasswordBox.MaxLengthProperty, new Binding { Source = this.passwordBox, Path = new PropertyPath("MaxLength"), Mode = BindingMode.TwoWay });
            // This subscription is what carries edits in the inner box into Password and on to the
            // public PasswordChanged event.
            this.passwordBox.PasswordChanged += new RoutedEventHandler(passwordBox_PasswordChanged);
        }

        /// <summary>
        /// Focus goes to the inner passwordBox; the bool that Focus returns is not checked.
        /// </summary>
        public void SetFocus()
        {
            this.passwordBox.Focus();
        }

        /// <summary>
        /// Password is updated before the event is raised, so a handler that reads Password sees
        /// the new text; that write runs SetPassword, which puts the same string back into
        /// passwordBox. The event is forwarded with the original sender, which is passwordBox and
        /// not this control.
        /// </summary>
        private void passwordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            this.Password = this.passwordBox.Password;
            if (null != this.PasswordChanged)
            {
                this.PasswordChanged(sender, e);
            }
        }

        public event RoutedEventHandler PasswordChanged;
    }
}
