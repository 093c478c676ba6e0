namespace BRARIBEX.Common.Controls
{
    /// <summary>
    /// Enum of the position of icon in SelectPage item
    /// </summary>
    public enum SelectPageIconAlignment
    {
        /// <summary>
        /// Align to left
        /// </summary>
        IA_LEFT,
        /// <summary>
        /// Align to right
        /// </summary>
        IA_RIGHT
    }
}
