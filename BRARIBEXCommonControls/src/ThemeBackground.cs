namespace BRARIBEX.Common.Controls
{
    /// <summary>
    /// Enum of the color type of background
    /// </summary>
    public enum ThemeBackground
    {
        /// <summary>
        /// indicate this background is dark
        /// </summary>
        DARK,
        /// <summary>
        /// indicate this background is light
        /// </summary>
        LIGHT
    }
}
