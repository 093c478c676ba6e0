 /*
  * Wraps an inner button in a reusable control: Text feeds the button's content, SubText feeds a
  * small text line, and PageOrientation switches visual states. Each dependency property goes
  * through a static change callback that casts the sender and calls an instance handler, so the UI
  * is updated only when a value actually changes. Clicks on the inner button are re-raised through
  * this control's own Click event. The inner button is also exposed directly for callers that need
  * it.
  */
 using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows.Resources;
using BRARIBEX.Common.Controls.Utils;

namespace BRARIBEX.Common.Controls
{
    public partial class CompCtrlSelectButton : CompCtrlBase
    {
        //
        // Items's title text
        //
        #region MyAPI framework provide - DependencyProperty - Text

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text",
                                        typeof(string),
                                        typeof(CompCtrlSelectButton),
                                        new PropertyMetadata("", new PropertyChangedCallback(OnTextChanged)));

        /// <summary>
        /// The dependency property system calls this only when the stored value changes, so
        /// assigning the default empty string to a fresh control never reaches the button.
        /// </summary>
        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {         
            var object_ = d as CompCtrlSelectButton;
            if (null != object_)
            {
                object_.OnTextChanged(e.OldValue as string, e.NewValue as string);         
            }
        }

        public string Text
        {
            get { return GetValue(TextProperty) as string; }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// A null Text passes through unchanged and leaves the button with no content.
        /// </summary>
        private void OnTextChanged(string oldValue, string newValue)
        {
            this.btn_selection.Content = newValue;
        }

        #endregion

        //
        // Items's subtitle text
        //
        #region MyAPI framework provide - DependencyProperty - SubText

        public static readonly DependencyProperty SubTextProperty =
            DependencyProperty.Register("SubText",
                                        typeof(string),
                                        typeof(CompCtrlSelectButton),
                                        new PropertyMetadata("", new PropertyChangedCallback(OnSubTextChanged)));

        private static void OnSubTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var object_ = d as CompCtrlSelectButton;
            if (null != object_)
            {
                object_.OnSubTextChanged(e.OldValue as string, e.NewValue as string);
            }
        }

        public string SubText
        {
            get { return GetValue(SubTextProperty) as string; }
            set { SetValue(SubTextProperty, value); }
        }

        private void OnSubTextChanged(string oldValue, string newValue)
        {
            this.List_string_small_2line.Text = newValue;            
        }
        #endregion

        //
        // Page orientation, Used to switch the LandscapeLeft & LandscapeRight
        //
        #region MyAPI framework provide - DependencyProperty - PageOrientation

        public static readonly DependencyProperty PageOrientationProperty =
            DependencyProperty.Register("PageOrientation",
                                        typeof(PageOrientation),
                                        typeof(CompCtrlSelectButton),
                                        new PropertyMetadata(PageOrientation.PortraitUp, new PropertyChangedCallback(OnPageOrientationChanged)));

        private static void OnPageOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var object_ = d as CompCtrlSelectButton;
            if (null != object_)
            {
                // These casts hold because the registration fixes the value type to
                // PageOrientation, so OldValue and NewValue always carry that enum.
                object_.OnPageOrientationChanged((PageOrientation)e.OldValue, (PageOrientation)e.NewValue);
            }
        }

        /// <summary>
        /// This overrides the base class member, so code that holds the control as its base type
        /// still reaches this dependency property and its visual-state switch.
        /// </summary>
        public override PageOrientation PageOrientation
        {
            get { return (PageOrientation)GetValue(PageOrientationProperty); }
            set { SetValue(PageOrientationProperty, value); }
        }

        /// <summary>
        /// The default is PortraitUp, so no visual-state switch happens until a different
        /// orientation is assigned.
        /// </summary>
        private void OnPageOrientationChanged(PageOrientation oldValue, PageOrientation newValue)
        {
            this.ChangeOrientation(newValue);

        }

        //
        // Change the page orientation to LandscapeLeft & LandscapeRight
        //
        private void ChangeOrientation(PageOrientation orientation)
        {
            try
            {
                // The enum name is the state name, e.g. LandscapeLeft selects the visual state
                // named LandscapeLeft. The transition is animated, and GoToState's return value,
                // which reports a missing state, is ignored.
                VisualStateManager.GoToState(this, orientation.ToString(), true);
            }
            catch (Exception expException)
            {
                // The exception is logged with its message and stack trace and then swallowed, so
                // an error here never reaches the code that set PageOrientation.
                DebugUtil.LogError("[CompCtrlSelectButton] OnOrientedChanged exception raised: {0}, {1})",
                                   expException.Message, expException.StackTrace);
            }
        }
        #endregion


        public CompCtrlSelectButton()
        {
            InitializeComponent();
            // The handler is hooked once, at construction, and stays attached for the control's
            // lifetime.
            this.btn_selection.Click += new RoutedEventHandler(btn_selection_Click); 
        }

        /// <summary>
        /// Gives callers the inner button itself, e.g. to restyle or disable it; clicks on it still
        /// fire this control's Click.
        /// </summary>
        public System.Windows.Controls.Button SelectButton
        {
            get
            {
                return this.btn_selection;
            }
        }

        /// <summary>
        /// Backing delegate for the public Click event; the explicit add and remove accessors only
        /// forward to it.
        /// </summary>
        private event RoutedEventHandler m_Click;

        public event RoutedEventHandler Click
        {
            add
            {
                m_Click += value;
            }
            remove
            {
                m_Click -= value;
            }
        }

        void btn_selection_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is called when no one has subscribed. The original sender is passed on, so
            // subscribers receive the inner button as sender, not this control.
            if (m_Click != null)
            {
                m_Click(sender, e);
            }
        }
    }
}
