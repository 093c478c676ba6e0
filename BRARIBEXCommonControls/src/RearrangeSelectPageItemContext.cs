namespace BRARIBEX.Common.Controls
{
    /// <summary>
    /// Resuable drag item content.
    /// </summary>
    public class RearrangeSelectPageItemContext
    {
        /// <summary>
        /// Initializes a new instance of the RearrangeSelectPageItemContext class.
        /// </summary>
        /// <param name="text">The text.</param>
        public RearrangeSelectPageItemContext(string text)
            : this(text, false, true)
        {
        }

        /// <summary>
        /// Initializes a new instance of the RearrangeSelectPageItemContext class.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="selected">After rearranging, whether the item is selected.</param>
        public RearrangeSelectPageItemContext(string text, bool selected)
            : this(text, selected, true)
        {
        }

        /// <summary>
        /// Initializes a new instance of the RearrangeSelectPageItemContext class.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="selected">After rearranging, whether the item is selected.</param>
        /// <param name="enableSelected">Whether the item is able to select.</param>
        public RearrangeSelectPageItemContext(string text, bool selected, bool enableSelected)
        {
            // The shorter constructors default to not selected and selectable. Text is stored as
            // given, and may be null.
            this.Text = text;
            this.Selected = selected;
            // When false, the item cannot be selected, whatever value Selected holds.
            this.EnableSelected = enableSelected;
        }

        /// <summary>
        /// Gets or sets the item's text.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets whether the item is selected.
        /// </summary>
        public bool Selected { get; set; }

        /// <summary>
        /// Gets or sets whether the item is able to select.
        /// </summary>
        public bool EnableSelected { get; set; }
    }
}
