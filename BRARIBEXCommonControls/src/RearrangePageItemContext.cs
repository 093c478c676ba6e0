namespace BRARIBEX.Common.Controls
{
    /// <summary>Rearrange page item data structure</summary>
    public class RearrangePageItemContext
    {
        /// <summary>See the <see cref="RearrangePageItemContext"/> class for details</summary>
        /// <param name="text">Item display text</param>
        public RearrangePageItemContext(string text)
        {
            // Text may be null or empty; it is stored as given and only used for display.
            Text = text;
        }

        /// <summary>Item display text</summary>
        public string Text { get; set; }
    }
}
