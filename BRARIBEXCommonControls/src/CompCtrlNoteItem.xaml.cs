/*
 * A display control for a note entry that shows a title, a publish string and an optional icon,
 * and switches its visual state with the page orientation. Each of its four dependency properties
 * takes the same path: a static change callback casts the sender to this class, an instance
 * handler receives the new value, and a setter method writes it into a named element from the XAML
 * part (txtTitle, txtPublish, imgIcon) or hands it to VisualStateManager. The property values are
 * the only state, and the setters dereference the named elements, so InitializeComponent has to
 * have run first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BRARIBEX.Common.Controls.Utils;

namespace BRARIBEX.Common.Controls
{
    public partial class CompCtrlNoteItem : CompCtrlBase
    {
        #region Title
        /// <summary>
        /// The default is an empty string, and the change callback runs only when the value
        /// actually changes, so txtTitle keeps the text its XAML gives it until Title is set to
        /// something other than "".
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register("Title",
        typeof(string),
        typeof(CompCtrlNoteItem),
        new PropertyMetadata("", OnTitleChanged));

        private static void OnTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var item = d as CompCtrlNoteItem;
            if (item != null)
            {
                item.OnTitleChanged(e.OldValue as string, e.NewValue as string);
            }
        }

        public string Title
        {
            get
            {
                return this.GetValue(CompCtrlNoteItem.TitleProperty) as string;
            }
            set
            {
                this.SetValue(CompCtrlNoteItem.TitleProperty, value);
            }
        }

        private void OnTitleChanged(string oldValue, string newValue)
        {
            this.SetTitle(newValue);
        }

        /// <summary>
        /// Null and empty both leave txtTitle empty, so either value clears the label; any other
        /// string is shown unchanged.
        /// </summary>
        private void SetTitle(string title)
        {
            if (string.IsNullOrEmpty(title))
            {
                this.txtTitle.Text = "";
            }
            else
            {
                this.txtTitle.Text = title;
            }
        }
        #endregion

        #region Icon
        /// <summary>
        /// SetIcon runs only on a change, so until Icon is first set, the image's visibility is
        /// whatever the XAML declares, not the Collapsed state that a null icon would give.
        /// </summary>
        public static readonly DependencyProperty IconProperty =
        DependencyProperty.Register("Icon",
        typeof(ImageSource),
        typeof(CompCtrlNoteItem),
        new PropertyMetadata(null, OnIconChanged));

        private static void OnIconChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var item = d as CompCtrlNoteItem;
            if (item != null)
            {
                item.OnIconChanged(e.OldValue as ImageSource, e.NewValue as ImageSource);
            }
        }

        public ImageSource Icon
        {
            get
            {
                return this.GetValue(CompCtrlNoteItem.IconProperty) as ImageSource;
            }
            set
            {
                this.SetValue(CompCtrlNoteItem.IconProperty, value);
            }
        }

        private void OnIconChanged(ImageSource oldValue, ImageSource newValue)
        {
            this.SetIcon(newValue);
        }

        private void SetIcon(ImageSource imageSource)
        {
            this.imgIcon.Source = imageSource;
            // Collapsed takes the image out of layout, so a null icon frees its space: null gives
            // Collapsed, and any ImageSource gives Visible.
            this.imgIcon.Visibility = (null == imageSource) ? Visibility.Collapsed : Visibility.Visible;
        }
        #endregion

        #region Publish date
        /// <summary>
        /// Held as a plain string; no date parsing or formatting happens here, and SetPublish
        /// treats null and empty just as SetTitle does.
        /// </summary>
        public static readonly DependencyProperty PublishProperty =
        DependencyProperty.Register("Publish",
        typeof(string),
        typeof(CompCtrlNoteItem),
        new PropertyMetadata("", OnPublishChanged));

        private static void OnPublishChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var item = d as CompCtrlNoteItem;
            if (item != null)
            {
                item.OnPublishChanged(e.OldValue as string, e.NewValue as string);
            }
        }

        public string Publish
        {
            get
            {
                return this.GetValue(CompCtrlNoteItem.PublishProperty) as string;
            }
            set
            {
                this.SetValue(CompCtrlNoteItem.PublishProperty, value);
            }
        }

        private void OnPublishChanged(string oldValue, string newValue)
        {
            this.SetPublish(newValue);
        }

        private void SetPublish(string publish)
        {
            if (string.IsNullOrEmpty(publish))
            {
                this.txtPublish.Text = "";
            }
            else
            {
                this.txtPublish.Text = publish;
            }
        }
        #endregion

        #region PageOrientation
        /// <summary>
        /// With PortraitUp as the default, no visual state is requested until the orientation is
        /// set to a different value.
        /// </summary>
        public static readonly DependencyProperty PageOrientationProperty =
        DependencyProperty.Register("PageOrientation",
        typeof(Microsoft.Phone.Controls.PageOrientation),
        typeof(CompCtrlNoteItem),
        new PropertyMetadata(Microsoft.Phone.Controls.PageOrientation.PortraitUp, OnPageOrientationChanged));

        private static void OnPageOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var item = d as CompCtrlNoteItem;
            if (item != null)
            {
                item.OnPageOrientationChanged((Microsoft.Phone.Controls.PageOrientation)e.OldValue, (Microsoft.Phone.Controls.PageOrientation)e.NewValue);
            }
        }

        /// <summary>
        /// Overrides the base property but stores the value in this class's own
        /// PageOrientationProperty, so the callback registered above is what reacts to it.
        /// </summary>
        public override Microsoft.Phone.Controls.PageOrientation PageOrientation
        {
            get
            {
                return (Microsoft.Phone.Controls.PageOrientation)this.GetValue(CompCtrlNoteItem.PageOrientationProperty);
            }
            set
            {
                this.SetValue(CompCtrlNoteItem.PageOrientationProperty, value);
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
                // The state name is the enum member's name, so LandscapeLeft asks for a state
                // called "LandscapeLeft"; GoToState's boolean result is not checked, so a state
                // that is not defined passes silently.
                VisualStateManager.GoToState(this, orientation.ToString(), true);
            }
            catch (Exception ex)
            {
                // Any exception is logged with its message and stack trace and then swallowed, so
                // a failed state change never escapes the property setter.
                DebugUtil.LogError("[CompCtrlNoteItem] ChangeOrientation exception raised: {0}, {1})", ex.Message, ex.StackTrace);
            }
        }
        #endregion

        public CompCtrlNoteItem()
        {
            this.InitializeComponent();
        }
    }
}
