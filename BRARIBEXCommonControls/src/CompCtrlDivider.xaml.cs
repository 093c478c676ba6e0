/*
 * Shows a divider caption and switches the control's visual state with the page orientation. Each
 * dependency property's static callback casts the sender to this control and forwards the new
 * value to an instance method, which updates the caption text or the visual state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using BRARIBEX.Common.Controls.Utils;

namespace BRARIBEX.Common.Controls
{
    public partial class CompCtrlDivider : CompCtrlBase
    {
        #region For Text
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(
            "Text",
            typeof(string),
            typeof(CompCtrlDivider),
            new PropertyMetadata("", new PropertyChangedCallback(OnTextChanged)));

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as CompCtrlDivider;
            if (null != control)
            {
                control.OnTextChanged(e.OldValue as string, e.NewValue as string);
            }
        }

        public string Text
        {
            get { return (string)base.GetValue(TextProperty); }
            set { base.SetValue(TextProperty, value); }
        }

        private void OnTextChanged(string oldValue, string newValue)
        {
            SetText(newValue);
        }

        /// <summary>
        /// A null caption is written as an empty string.
        /// </summary>
        private void SetText(string text)
        {
            if (null == text)
            {
                Sub_title.Text = "";
                return;
            }

            Sub_title.Text = text;
        }
        #endregion

        #region For PageOrientation
        public static readonly DependencyProperty PageOrientationProperty =
            DependencyProperty.Register(
            "PageOrientation",
            typeof(PageOrientation),
            typeof(CompCtrlDivider),
            new PropertyMetadata(PageOrientation.PortraitUp, OnPageOrientationChanged));

        private static void OnPageOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as CompCtrlDivider;
            if (null != control)
            {
                control.OnPageOrientationChanged((PageOrientation)e.OldValue, (PageOrientation)e.NewValue);
            }
        }

        /// <summary>
        /// Replaces the base property with this control's own dependency property. Its callback
        /// runs only when the value changes, so the default PortraitUp does not by itself trigger
        /// ChangeOrientation.
        /// </summary>
        public override PageOrientation PageOrientation
        {
            get { return (PageOrientation)base.GetValue(PageOrientationProperty); }
            set { base.SetValue(PageOrientationProperty, value); }
        }

        private void OnPageOrientationChanged(PageOrientation oldValue, PageOrientation newValue)
        {
            ChangeOrientation(newValue);
        }

        /// <summary>
        /// Goes to the visual state named by the enum value, for example LandscapeLeft. A state
        /// with no match makes GoToState return false, which is ignored here, and any exception is
        /// logged and swallowed, so an orientation change does not throw out of the setter.
        /// </summary>
        private void ChangeOrientation(PageOrientation orientation)
        {
            try
            {
                VisualStateManager.GoToState(this, orientation.ToString(), true);
            }
            catch (Exception ex)
            {
                DebugUtil.LogError("[CompCtrlDivider] ChangeOrientation exception raised: {0}, {1})",
                    ex.Message,
                    ex.StackTrace);
            }
        }
        #endregion

        public CompCtrlDivider()
        {
            InitializeComponent();
        }
    }
}
