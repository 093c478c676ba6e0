namespace BRARIBEX.Common.Controls
{
    /// <summary>
    /// Registry roots as the control panel names them. Callers cast them to
    /// BRARIBEXRegistry.E_HKEY, so each value is that enum's ordinal.
    /// </summary>
    public static class BRARIBEXControlPanel
    {
        public enum PlatformRegistry
        {
            BRARIBEX_LOCAL_MACHINE = 2
        }
    }
}
