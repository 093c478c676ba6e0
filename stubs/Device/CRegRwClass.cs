// Stand-in for the device's native registry component (ComRegRw_<title>.dll, CLSID
// 020CF84D-5946-4C9B-A066-8C9EC348DEDD). Compiled into BRARIBEXShellRegistry in place of the COM
// class. It keeps one registry per process, as the device has one, and answers from the device's
// version texts and installed products, which the host and tests set. It is no BRARIBEX device.
using System;
using System.Collections.Generic;
using System.Text;

namespace BRARIBEX.Shell.Registry
{
    public class CRegRwClass : IRegRwInterface
    {
        private const uint ROOT_COUNT = 4;

        private static readonly object s_lock = new object();

        // (root ordinal, key path, value name) -> uint or string
        private static readonly Dictionary<string, object> s_values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The device's version texts by search key (the null key is stored as "").</summary>
        public static readonly Dictionary<string, string> VersionTexts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The product ids of the applications installed on the device.</summary>
        public static readonly HashSet<string> InstalledProducts = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The product ids launched so far, oldest first.</summary>
        public static readonly List<string> LaunchedProducts = new List<string>();

        /// <summary>Empties the registry, the version texts and the product lists.</summary>
        public static void ResetDevice()
        {
            lock (s_lock)
            {
                s_values.Clear();
                VersionTexts.Clear();
                InstalledProducts.Clear();
                LaunchedProducts.Clear();
            }
        }

        public void Init(out uint uResult)
        {
            uResult = 0;
        }

        public void Deinit(out uint uResult)
        {
            uResult = 0;
        }

        public void RegistryGetDword(uint uRootKey, string strSubKey, string strValueName, out uint uData, out uint uResult)
        {
            object value = Read(uRootKey, strSubKey, strValueName);
            uData = value is uint ? (uint)value : 0;
            uResult = value is uint ? 1u : 0u;
        }

        public void RegistrySetDword(uint uRootKey, string strSubKey, string strValueName, uint uData, out uint uResult)
        {
            uResult = Write(uRootKey, strSubKey, strValueName, uData);
        }

        public void RegistryGetString(uint uRootKey, string strSubKey, string strValueName, StringBuilder strData, out uint uResult)
        {
            string value = Read(uRootKey, strSubKey, strValueName) as string;
            uResult = Fill(strData, value);
        }

        public void RegistrySetString(uint uRootKey, string strSubKey, string strValueName, string strData, out uint uResult)
        {
            uResult = strData == null ? 0 : Write(uRootKey, strSubKey, strValueName, strData);
        }

        public void RegFlushKey(uint uRootKey, out uint uResult)
        {
            // The store lives in memory for the whole run: a flush of a valid root always succeeds.
            uResult = uRootKey < ROOT_COUNT ? 1u : 0u;
        }

        public void IsBRARIBEXDevice(out uint uResult)
        {
            // This stand-in is not a BRARIBEX device: it has no product code to answer.
            uResult = 0;
        }

        public void GetVersionInfo(string strSearchKey, StringBuilder strVersion, out uint uResult)
        {
            string text;
            lock (s_lock)
            {
                VersionTexts.TryGetValue(strSearchKey ?? "", out text);
            }
            uResult = Fill(strVersion, text);
        }

        public void IsAPExist(string strProductID, out uint uResult)
        {
            lock (s_lock)
            {
                uResult = strProductID != null && InstalledProducts.Contains(strProductID) ? 1u : 0u;
            }
        }

        public void LaunchAP(string strProductID, out uint uResult)
        {
            lock (s_lock)
            {
                uResult = 0;
                if (strProductID != null && InstalledProducts.Contains(strProductID))
                {
                    LaunchedProducts.Add(strProductID);
                    uResult = 1;
                }
            }
        }

        private static string Path(uint uRootKey, string strSubKey, string strValueName)
        {
            if (uRootKey >= ROOT_COUNT || strSubKey == null || strValueName == null)
            {
                return null;
            }
            return uRootKey + "\\" + strSubKey.Trim('\\') + "\\\\" + strValueName;
        }

        private static object Read(uint uRootKey, string strSubKey, string strValueName)
        {
            string path = Path(uRootKey, strSubKey, strValueName);
            object value = null;
            lock (s_lock)
            {
                if (path != null)
                {
                    s_values.TryGetValue(path, out value);
                }
            }
            return value;
        }

        private static uint Write(uint uRootKey, string strSubKey, string strValueName, object value)
        {
            string path = Path(uRootKey, strSubKey, strValueName);
            if (path == null)
            {
                return 0;
            }
            lock (s_lock)
            {
                s_values[path] = value;
            }
            return 1;
        }

        // Copies the text into the caller's buffer, cut to its capacity less the terminating NUL.
        private static uint Fill(StringBuilder buffer, string text)
        {
            if (buffer == null || text == null)
            {
                return 0;
            }
            buffer.Clear();
            buffer.Append(text.Length < buffer.Capacity ? text : text.Substring(0, buffer.Capacity - 1));
            return 1;
        }
    }
}
