namespace BRARIBEX.Common.Controls
{
    /// <summary>
    /// Enum of control type of AddPage edit box
    /// </summary>
    public enum AddPageEditStyle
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
