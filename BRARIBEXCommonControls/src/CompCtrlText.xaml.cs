/*
 * Displays a list entry with a main line, an optional second line and an icon, each driven by a
 * dependency property. Every property's static callback casts the sender to this control and
 * passes the new value to an instance method. That method writes it straight into
 * List_string_large_1line, List_string_large_2line or icon_mylocation. The two highlight
 * properties hand a region of the matching text block to TextHighlightUtil in the accent brush, or
 * clear it when set to null. PageOrientation moves the control into the visual state of the same
 * name.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Diagnostics;
using BRARIBEX.Common.Controls.Utils;
using Microsoft.Phone.Controls;

namespace BRARIBEX.Common.Controls
{
    public partial class CompCtrlText : CompCtrlBase
    {
        /// <summary>
        /// The callback does not run for the default "", so the main line keeps its XAML text until
        /// Text is first assigned.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(CompCtrlText), new PropertyMetadata("", OnTextChanged));

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CompCtrlText ctrl = d as CompCtrlText;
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
            // The value is assigned as given, including null; nothing here reapplies TextHighlight
            // after the text changes.
            List_string_large_1line.Text = newValue;
        }

        /// <summary>
        /// Null means no highlight; a HighlightRegion supplies BeginIndex and Length for the main
        /// line.
        /// </summary>
        public static readonly DependencyProperty TextHighlightProperty = DependencyProperty.Register(
            "TextHighlight", typeof(HighlightRegion), typeof(CompCtrlText), new PropertyMetadata(null, OnTextHighlightChanged));

        private static void OnTextHighlightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CompCtrlText ctrl = d as CompCtrlText;
            if (ctrl != null)
                ctrl.OnTextHighlightChanged(e.OldValue as HighlightRegion, e.NewValue as HighlightRegion);
        }

        public HighlightRegion TextHighlight
        {
            get { return GetValue(TextHighlightProperty) as HighlightRegion; }
            set { SetValue(TextHighlightProperty, value); }
        }

        private void OnTextHighlightChanged(HighlightRegion oldValue, HighlightRegion newValue)
        {
            // Only the newest region is passed on; oldValue is not used here, and any earlier
            // highlight is left to TextHighlightUtil.
            if (newValue != null)
            {
                // The brush is read from this control's own Resources by key and cast to
                // SolidColorBrush, so the key must resolve to a solid brush there.
                TextHighlightUtil.SetTextHighlight(List_string_large_1line, newValue.BeginIndex, newValue.Length, 
                    (SolidColorBrush)this.Resources["PhoneAccentBrush"]);
            }
            else
            {
                // Setting TextHighlight back to null is the only way shown here to remove the main
                // line's highlight.
                TextHighlightUtil.ClearTextHighlight(List_string_large_1line);
            }
        }

        public static readonly DependencyProperty SubTextProperty = DependencyProperty.Register(
            "SubText", typeof(string), typeof(CompCtrlText), new PropertyMetadata("", OnSubTextChanged));

        private static void OnSubTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CompCtrlText ctrl = d as CompCtrlText;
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
            // Written as given, like the main line; the sub line stays hidden until
            // IsSubTextVisible is true.
            List_string_large_2line.Text = newValue;
        }

        /// <summary>
        /// The default false does not run the callback, so the initial visibility of the second
        /// line comes from XAML.
        /// </summary>
        public static readonly DependencyProperty IsSubTextVisibleProperty = DependencyProperty.Register(
            "IsSubTextVisible", typeof(bool), typeof(CompCtrlText), new PropertyMetadata(false, OnIsSubTextVisibleChanged));

        private static void OnIsSubTextVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CompCtrlText ctrl = d as CompCtrlText;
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
            // Collapsed removes the second line from layout rather than leaving an empty gap.
            List_string_large_2line.Visibility = newValue ? Visibility.Visible : Visibility.Collapsed;
        }

        public static readonly DependencyProperty SubTextHighlightProperty = DependencyProperty.Register(
            "SubTextHighlight", typeof(HighlightRegion), typeof(CompCtrlText), new PropertyMetadata(null, OnSubTextHighlightChanged));

        private static void OnSubTextHighlightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CompCtrlText ctrl = d as CompCtrlText;
            if (ctrl != null)
                ctrl.OnSubTextHighlightChanged(e.OldValue as HighlightRegion, e.NewValue as HighlightRegion);
        }

        public HighlightRegion SubTextHighlight
        {
            get { return GetValue(SubTextHighlightProperty) as HighlightRegion; }
            set { SetValue(SubTextHighlightProperty, value); }
        }

        private void OnSubTextHighlightChanged(HighlightRegion oldValue, HighlightRegion newValue)
        {
            // Same rule as the main line: a region highlights part of List_string_large_2line in
            // the accent brush, null clears it.
            if (newValue != null)
            {
                TextHighlightUtil.SetTextHighlight(List_string_large_2line, newValue.BeginIndex, newValue.Length,
                    (SolidColorBrush)this.Resources["PhoneAccentBrush"]);
            }
            else
            {
                TextHighlightUtil.ClearTextHighlight(List_string_large_2line);
            }
        }

        /// <summary>
        /// Null by default; assigning null clears the icon's image.
        /// </summary>
        public static readonly DependencyProperty IconSourceProperty = DependencyProperty.Register(
            "IconSource", typeof(ImageSource), typeof(CompCtrlText), new PropertyMetadata(null, OnIconSourceChanged));

        private static void OnIconSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CompCtrlText ctrl = d as CompCtrlText;
            if (ctrl != null)
                ctrl.OnIconSourceChanged(e.OldValue as ImageSource, e.NewValue as ImageSource);
        }

        public ImageSource IconSource
        {
            get { return GetValue(IconSourceProperty) as ImageSource; }
            set { SetValue(IconSourceProperty, value); }
        }

        private void OnIconSourceChanged(ImageSource oldValue, ImageSource newValue)
        {
            icon_mylocation.Source = newValue;
        }

        /// <summary>
        /// Defaults to true, unlike IsSubTextVisible; the callback only runs once the value
        /// actually changes, e.g. on the first false.
        /// </summary>
        public static readonly DependencyProperty IsIconVisibleProperty = DependencyProperty.Register(
            "IsIconVisible", typeof(bool), typeof(CompCtrlText), new PropertyMetadata(true, OnIsIconVisibleChanged));

        private static void OnIsIconVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CompCtrlText ctrl = d as CompCtrlText;
            if (ctrl != null)
                ctrl.OnIsIconVisibleChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        public bool IsIconVisible
        {
            get { return (bool)GetValue(IsIconVisibleProperty); }
            set { SetValue(IsIconVisibleProperty, value); }
        }

        private void OnIsIconVisibleChanged(bool oldValue, bool newValue)
        {
            // A collapsed icon gives its space back to the text lines.
            icon_mylocation.Visibility = newValue ? Visibility.Visible : Visibility.Collapsed;
        }

        public static readonly DependencyProperty PageOrientationProperty = DependencyProperty.Register(
            "PageOrientation", typeof(PageOrientation), typeof(CompCtrlText), new PropertyMetadata(PageOrientation.PortraitUp, OnPageOrientationChanged));

        private static void OnPageOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CompCtrlText ctrl = d as CompCtrlText;
            if (ctrl != null)
                ctrl.OnPageOrientationChanged((PageOrientation)e.OldValue, (PageOrientation)e.NewValue);
        }

        /// <summary>
        /// Overrides the base property with storage of its own, so changes reach ChangeOrientation
        /// here.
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
                // The enum name doubles as the visual state name, e.g. PortraitUp selects the
                // state "PortraitUp".
                VisualStateManager.GoToState(this, orientation.ToString(), true);
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed so an orientation change cannot throw out of
                // the property setter.
                DebugUtil.LogError("[CompCtrlText] OnOrientedChanged exception raised: {0}, {1})", ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Initializes a new instance of the CompCtrlText class.
        /// </summary>
        public CompCtrlText()
        {
            // The named child elements used by every callback above exist only after
            // InitializeComponent has loaded the XAML.
            InitializeComponent();
        }
    }
}
