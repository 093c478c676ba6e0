using System.Globalization;
using System.Threading;

namespace BRARIBEX.Common.Controls
{
    /// <summary>
    /// The library's own strings (Lang/Generic/BRARIBEXCommonControls.resx), looked up by key.
    /// </summary>
    internal class LocalizedStrings
    {
        /// <summary>
        /// Looks a key up for the current thread's UI culture; an unknown key gives null.
        /// </summary>
        public static string GetResourceString(string key)
        {
            CultureInfo currentUICulture = Thread.CurrentThread.CurrentUICulture;
            return Lang.Generic.BRARIBEXCommonControls.ResourceManager.GetString(key, currentUICulture);
        }
    }
}
