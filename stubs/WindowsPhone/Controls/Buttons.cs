// Stand-in for Silverlight's buttons: ButtonBase (Click on a tap: press, then release over it),
// Button, HyperlinkButton, ToggleButton (IsChecked; Checked/Unchecked/Indeterminate only on a real
// change, synchronously), CheckBox and RadioButton (one checked per group).
using System.Collections.Generic;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace System.Windows.Controls.Primitives
{
    public abstract class ButtonBase : ContentControl
    {
        /// <summary>
        /// Only a release over the button clicks it here. Silverlight's ButtonBase also has
        /// ClickMode, whose Press and Hover values click earlier; this stub has no such property.
        /// </summary>
        private bool m_pressed;

        protected ButtonBase()
        {
        }

        public event RoutedEventHandler Click;

        protected virtual void OnClick()
        {
            RoutedEventHandler handler = Click;
            if (handler != null)
            {
                handler(this, new RoutedEventArgs());
            }
        }

        // A press on an enabled button is the button's: it takes the touch and marks it handled;
        // the release over the button clicks it.
        internal override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (!e.Handled && IsEnabled)
            {
                e.Handled = true;
                m_pressed = true;
                Focus();
                CaptureMouse();
                return;
            }
            base.OnMouseLeftButtonDown(e);
        }

        internal override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (!e.Handled && m_pressed)
            {
                e.Handled = true;
                m_pressed = false;
                ReleaseMouseCapture();
                if (IsEnabled && WindowsPhone.StandIn.TouchScreen.IsOver(this, e.GetPosition(null)))
                {
                    OnClick();
                }
                return;
            }
            base.OnMouseLeftButtonUp(e);
        }
    }

    public class ToggleButton : ButtonBase
    {
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool?), typeof(ToggleButton), new PropertyMetadata(false));

        public ToggleButton()
        {
        }

        public event RoutedEventHandler Checked;

        public event RoutedEventHandler Unchecked;

        public event RoutedEventHandler Indeterminate;

        public bool? IsChecked
        {
            get { return (bool?)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        protected override void OnClick()
        {
            OnToggle();
            base.OnClick();
        }

        /// <summary>
        /// A true IsChecked always goes to false here. Silverlight's ToggleButton has IsThreeState,
        /// which when set sends a checked button to null; this stub has no such property.
        /// </summary>
        protected internal virtual void OnToggle()
        {
            bool? isChecked = IsChecked;
            if (isChecked == true)
            {
                IsChecked = false;
            }
            else
            {
                IsChecked = true;
            }
        }

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == IsCheckedProperty)
            {
                bool? isChecked = (bool?)e.NewValue;
                RoutedEventHandler handler = isChecked == true ? Checked : isChecked == false ? Unchecked : Indeterminate;
                OnCheckedChanged(isChecked);
                if (handler != null)
                {
                    handler(this, new RoutedEventArgs());
                }
            }
        }

        internal virtual void OnCheckedChanged(bool? isChecked)
        {
        }
    }
}

namespace System.Windows.Controls
{
    public class Button : ButtonBase
    {
        public Button()
        {
        }
    }

    public class HyperlinkButton : ButtonBase
    {
        public HyperlinkButton()
        {
        }
    }

    public class CheckBox : ToggleButton
    {
        public CheckBox()
        {
        }
    }

    public class RadioButton : ToggleButton
    {
        public static readonly DependencyProperty GroupNameProperty =
            DependencyProperty.Register("GroupName", typeof(string), typeof(RadioButton), new PropertyMetadata(null));

        // The radio buttons that exist, to uncheck the others of a group.
        private static readonly List<WeakReference<RadioButton>> s_all = new List<WeakReference<RadioButton>>();

        public RadioButton()
        {
            lock (s_all)
            {
                s_all.RemoveAll(r => !r.TryGetTarget(out RadioButton unused));
                s_all.Add(new WeakReference<RadioButton>(this));
            }
        }

        public string GroupName
        {
            get { return (string)GetValue(GroupNameProperty); }
            set { SetValue(GroupNameProperty, value); }
        }

        /// <summary>A tap checks a radio button; it is unchecked only by another of its group.</summary>
        protected internal override void OnToggle()
        {
            IsChecked = true;
        }

        // Checking one unchecks the others of its group: the same GroupName in the same tree, or,
        // without a group name, the others of the same parent.
        internal override void OnCheckedChanged(bool? isChecked)
        {
            if (isChecked != true)
            {
                return;
            }
            List<RadioButton> others = new List<RadioButton>();
            lock (s_all)
            {
                foreach (WeakReference<RadioButton> reference in s_all)
                {
                    RadioButton other;
                    if (reference.TryGetTarget(out other) && other != this && other.IsChecked == true && InSameGroup(other))
                    {
                        others.Add(other);
                    }
                }
            }
            foreach (RadioButton other in others)
            {
                other.IsChecked = false;
            }
        }

        private bool InSameGroup(RadioButton other)
        {
            if (string.IsNullOrEmpty(GroupName))
            {
                return string.IsNullOrEmpty(other.GroupName) && other.Parent != null && other.Parent == Parent;
            }
            return GroupName == other.GroupName && Layout.RootOf(this) == Layout.RootOf(other);
        }
    }
}
