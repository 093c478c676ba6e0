/*
 * Passes the shell registry to DebugUtil so logging is configured from it.
 */
using BRARIBEX.Shell.Registry;

namespace BRARIBEX.Common.Controls.Utils
{
    public partial class Util
    {
        public static void Init(BRARIBEXRegistry registry)
        {
            DebugUtil.Init(registry);
        }
    }
}
