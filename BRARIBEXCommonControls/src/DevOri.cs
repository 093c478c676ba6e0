namespace BRARIBEX.Common.Controls
{
    /// <summary>Enum of the orientation of device.</summary>
    public enum DevOri
    {
        /// <summary>The device rotates left.</summary>
        left,
        /// <summary>The device rotates right</summary>
        right    
    }
}
