// Stand-in for Microsoft.Phone.InteropServices (native COM interop on the phone). Registration is
// recorded; the COM classes themselves are compiled into the parts from stubs/Device.
using System;
using System.Collections.Generic;

namespace Microsoft.Phone.InteropServices
{
    public static class ComBridge
    {
        private static readonly Dictionary<Guid, string> s_registered = new Dictionary<Guid, string>();

        /// <summary>Registers the native DLL for the class id; 0 = registered.</summary>
        public static uint RegisterComDll(string dllName, Guid clsid)
        {
            if (string.IsNullOrEmpty(dllName))
            {
                return 0x80070057; // E_INVALIDARG
            }
            lock (s_registered)
            {
                s_registered[clsid] = dllName;
            }
            return 0;
        }

        /// <summary>The DLL registered for a class id, or null.</summary>
        public static string GetRegisteredDll(Guid clsid)
        {
            lock (s_registered)
            {
                string dll;
                return s_registered.TryGetValue(clsid, out dll) ? dll : null;
            }
        }
    }

    public static class Devices
    {
        public static bool IsInitialized { get; private set; }

        public static void Initialize()
        {
            IsInitialized = true;
        }
    }
}
