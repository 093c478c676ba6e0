/*
 * A text control that copies its Text dependency property into txtStatement and lets the page
 * orientation choose both a named visual state and the side margins of that text. The change
 * callbacks route each new value through an instance handler into SetText or ChangeOrientation.
 * ChangeOrientation both requests the state and sets txtStatement.Margin, so the margin follows
 * every orientation change after construction.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using BRARIBEX.Common.Controls.Utils;

namespace BRARIBEX.Common.Controls
{
    public partial class CompCtrlStatement : CompCtrlBase
    {
        public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register("Text",        
        typeof(string), 
        typeof(CompCtrlStatement), 
        new PropertyMetadata("", OnTextChanged));

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var item = d as CompCtrlStatement;
            if (item != null)
            {
                item.OnTextChanged(e.OldValue as string, e.NewValue as string);
            }
        }

        public string Text
        {
            get
            {
                return this.GetValue(CompCtrlStatement.TextProperty) as string;
            }
            set
            {
                this.SetValue(CompCtrlStatement.TextProperty, value);
            }
        }

        private void OnTextChanged(string oldValue, string newValue)
        {
            this.SetText(newValue);
        }

        private void SetText(string text)
        {
            // Null becomes an empty string; empty and any other strings are shown as given.
            if (null == text)
            {
                this.txtStatement.Text = "";
            }
            else
            {
                this.txtStatement.Text = text;
            }
        }

        #region PageOrientation
        /// <summary>
        /// With the PortraitUp default the callback does not run at construction, so txtStatement
        /// keeps the margin from its XAML, not 17 on both sides, until the orientation changes.
        /// </summary>
        public static readonly DependencyProperty PageOrientationProperty =
        DependencyProperty.Register("PageOrientation",
        typeof(Microsoft.Phone.Controls.PageOrientation),
        typeof(CompCtrlStatement),
        new PropertyMetadata(Microsoft.Phone.Controls.PageOrientation.PortraitUp, OnPageOrientationChanged));

        private static void OnPageOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var item = d as CompCtrlStatement;
            if (item != null)
            {
                item.OnPageOrientationChanged((Microsoft.Phone.Controls.PageOrientation)e.OldValue, (Microsoft.Phone.Controls.PageOrientation)e.NewValue);
            }
        }

        public override Microsoft.Phone.Controls.PageOrientation PageOrientation
        {
            get
            {
                return (Microsoft.Phone.Controls.PageOrientation)this.GetValue(CompCtrlStatement.PageOrientationProperty);
            }
            set
            {
                this.SetValue(CompCtrlStatement.PageOrientationProperty, value);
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
                VisualStateManager.GoToState(this, orientation.ToString(), true);

                // This is a flag test: LandscapeLeft and LandscapeRight both contain the Landscape
                // bit, so all three landscape values give a right margin of 100, while PortraitUp
                // and PortraitDown give 17 on each side.
                if ((orientation & Microsoft.Phone.Controls.PageOrientation.Landscape) == Microsoft.Phone.Controls.PageOrientation.Landscape)
                {
                    this.txtStatement.Margin = new Thickness(17, 0, 100, 0);
                }
                else
                {
                    this.txtStatement.Margin = new Thickness(17, 0, 17, 0);
                }
            }
            catch (Exception ex)
            {
                // The margin is set after GoToState in the same try block, so if GoToState throws,
                // the margin stays as it was and the error is only logged.
                DebugUtil.LogError("[CompCtrlStatement] ChangeOrientation exception raised: {0}, {1})", ex.Message, ex.StackTrace);
            }
        }
        #endregion

        public CompCtrlStatement()
        {
            this.InitializeComponent();
        }
    }
}
