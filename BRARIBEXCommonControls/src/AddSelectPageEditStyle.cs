namespace BRARIBEX.Common.Controls
{
    /// <summary>
    /// Enum of control type of AddSelectPage edit box
    /// </summary>
    public enum AddSelectPageEditStyle
    {
        /// <summary>
        /// Normal text box
        /// </summary>
        NORMAL,
        /// <summary>
        /// Search text box
        /// </summary>
        SERACH,
        /// <summary>
        /// Clear text box
        /// </summary>
        CLEAR
    }
}
