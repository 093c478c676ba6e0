namespace BRARIBEX.Common.Controls
{
    /// <summary>Provide a quick way of defining system themes - light and dark</summary>
    internal enum PhoneTheme
    {
        /// <summary>The system use light theme as its theme</summary>
        PT_LIGHT,
        /// <summary>The system use dark theme as its theme</summary>
        PT_DARK
    }
}
