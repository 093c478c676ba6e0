/*
 * Displays one news entry made of a title, an optional icon, a summary and a publish text, and
 * follows the page orientation through visual states. Each value is a dependency property whose
 * static change callback casts the sender to this control and forwards the new value to an
 * instance setter, which writes it to the matching template element. Text values that are null or
 * empty are shown as empty strings, a null icon collapses the image, and orientation changes go to
 * the visual state named after the orientation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using BRARIBEX.Common.Controls.Utils;

namespace BRARIBEX.Common.Controls
{
    public partial class CompCtrlNewsItem : CompCtrlBase
    {
        #region For Title
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(
            "Title",
            typeof(string),
            typeof(CompCtrlNewsItem),
            new PropertyMetadata("", new PropertyChangedCallback(OnTitleChanged)));

        /// <summary>
        /// Senders of other types are ignored. The as-cast turns a non-string value into null,
        /// which SetTitle shows as empty.
        /// </summary>
        private static void OnTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as CompCtrlNewsItem;
            if (null != control)
            {
                control.OnTitleChanged(e.OldValue as string, e.NewValue as string);
            }
        }

        public string Title
        {
            get { return (string)base.GetValue(TitleProperty); }
            set { base.SetValue(TitleProperty, value); }
        }

        private void OnTitleChanged(string oldValue, string newValue)
        {
            SetTitle(newValue);
        }

        /// <summary>
        /// The callback fires only on a change, so the initial empty default never reaches this
        /// method; setting Title back to empty after a non-empty value is what clears the text.
        /// </summary>
        private void SetTitle(string title)
        {
            if (string.IsNullOrEmpty(title))
            {
                txtTitle.Text = "";
                return;
            }

            txtTitle.Text = title;
        }
        #endregion

        #region For Icon
        /// <summary>
        /// Defaults to null and fires only on change, so the image keeps its XAML visibility until
        /// an icon is first set.
        /// </summary>
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register(
            "Icon",
            typeof(ImageSource),
            typeof(CompCtrlNewsItem),
            new PropertyMetadata(null, new PropertyChangedCallback(OnIconChanged)));

        private static void OnIconChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as CompCtrlNewsItem;
            if (null != control)
            {
                control.OnIconChanged(e.OldValue as ImageSource, e.NewValue as ImageSource);
            }
        }

        public ImageSource Icon
        {
            get { return (ImageSource)base.GetValue(IconProperty); }
            set { base.SetValue(IconProperty, value); }
        }

        private void OnIconChanged(ImageSource oldValue, ImageSource newValue)
        {
            SetIcon(newValue);
        }

        /// <summary>
        /// A missing icon is collapsed rather than hidden, so it takes no layout space. Source is
        /// assigned even when null, which clears a previous image.
        /// </summary>
        private void SetIcon(ImageSource imageSource)
        {
            imgIcon.Source = imageSource;
            imgIcon.Visibility = (null != imageSource ? Visibility.Visible : Visibility.Collapsed);
        }
        #endregion

        #region For Summary
        public static readonly DependencyProperty SummaryProperty =
            DependencyProperty.Register(
            "Summary",
            typeof(string),
            typeof(CompCtrlNewsItem),
            new PropertyMetadata("", new PropertyChangedCallback(OnSummaryChanged)));

        private static void OnSummaryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as CompCtrlNewsItem;
            if (null != control)
            {
                control.OnSummaryChanged(e.OldValue as string, e.NewValue as string);
            }
        }

        public string Summary
        {
            get { return (string)base.GetValue(SummaryProperty); }
            set { base.SetValue(SummaryProperty, value); }
        }

        private void OnSummaryChanged(string oldValue, string newValue)
        {
            SetSummary(newValue);
        }

        private void SetSummary(string summary)
        {
            if (string.IsNullOrEmpty(summary))
            {
                txtSummary.Text = "";
                return;
            }

            txtSummary.Text = summary;
        }
        #endregion

        #region For Publish
        public static readonly DependencyProperty PublishProperty =
            DependencyProperty.Register(
            "Publish",
            typeof(string),
            typeof(CompCtrlNewsItem),
            new PropertyMetadata("", new PropertyChangedCallback(OnPublishChanged)));

        private static void OnPublishChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as CompCtrlNewsItem;
            if (null != control)
            {
                control.OnPublishChanged(e.OldValue as string, e.NewValue as string);
            }
        }

        public string Publish
        {
            get { return (string)base.GetValue(PublishProperty); }
            set { base.SetValue(PublishProperty, value); }
        }

        private void OnPublishChanged(string oldValue, string newValue)
        {
            SetPublish(newValue);
        }

        private void SetPublish(string publish)
        {
            if (string.IsNullOrEmpty(publish))
            {
                txtPublish.Text = "";
                return;
            }

            txtPublish.Text = publish;
        }
        #endregion

        #region For PageOrientation
        public static readonly DependencyProperty PageOrientationProperty =
            DependencyProperty.Register(
            "PageOrientation",
            typeof(PageOrientation),
            typeof(CompCtrlNewsItem),
            new PropertyMetadata(PageOrientation.PortraitUp, OnPageOrientationChanged));

        private static void OnPageOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as CompCtrlNewsItem;
            if (null != control)
            {
                control.OnPageOrientationChanged((PageOrientation)e.OldValue, (PageOrientation)e.NewValue);
            }
        }

        /// <summary>
        /// Replaces the base property with this control's own dependency property, so the
        /// orientation callback runs only for values set on this control; the default PortraitUp
        /// does not trigger a state change.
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
        /// Exceptions from GoToState are logged and swallowed, so an orientation change cannot
        /// throw out of the setter. A state name with no matching visual state only makes GoToState
        /// return false.
        /// </summary>
        private void ChangeOrientation(PageOrientation orientation)
        {
            try
            {
                VisualStateManager.GoToState(this, orientation.ToString(), true);
            }
            catch (Exception ex)
            {
                DebugUtil.LogError("[CompCtrlNewsItem] ChangeOrientation exception raised: {0}, {1})",
                    ex.Message,
                    ex.StackTrace);
            }
        }
        #endregion

        /// <summary>
        /// InitializeComponent creates txtTitle, imgIcon, txtSummary and txtPublish, which the
        /// setters above write to.
        /// </summary>
        public CompCtrlNewsItem()
        {
            InitializeComponent();
        }
    }
}
