using System.Text;

namespace BRARIBEX.Shell.Registry
{
    /// <summary>
    /// The interface of the native registry component (ComRegRw_&lt;title&gt;.dll, class
    /// CRegRwClass). Every call reports through its last out value: Init and Deinit give 0 for
    /// success, the others non-zero for success and 0 for failure or a missing value.
    /// </summary>
    internal interface IRegRwInterface
    {
        void Init(out uint uResult);

        void Deinit(out uint uResult);

        void RegistryGetDword(uint uRootKey, string strSubKey, string strValueName, out uint uData, out uint uResult);

        void RegistrySetDword(uint uRootKey, string strSubKey, string strValueName, uint uData, out uint uResult);

        void RegistryGetString(uint uRootKey, string strSubKey, string strValueName, StringBuilder strData, out uint uResult);

        void RegistrySetString(uint uRootKey, string strSubKey, string strValueName, string strData, out uint uResult);

        void RegFlushKey(uint uRootKey, out uint uResult);

        void IsBRARIBEXDevice(out uint uResult);

        void GetVersionInfo(string strSearchKey, StringBuilder strVersion, out uint uResult);

        void IsAPExist(string strProductID, out uint uResult);

        void LaunchAP(string strProductID, out uint uResult);
    }
}
