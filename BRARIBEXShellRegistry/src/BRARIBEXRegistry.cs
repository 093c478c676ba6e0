using System;
using System.Text;
using System.Windows;

using Microsoft.Phone.InteropServices;

namespace BRARIBEX.Shell.Registry
{
    public class BRARIBEXRegistry
    {
        /// <summary>
        /// The REG_ROOT_KEY that the registry will be read or saved
        /// </summary>
        public enum E_HKEY
        {
            /// <summary>HKEY_CLASSES_ROOT</summary>
            E_HKEY_CLASSES_ROOT,
            /// <summary>HKEY_CURRENT_USER</summary>
            E_HKEY_CURRENT_USER,
            /// <summary>HKEY_LOCAL_MACHINE</summary>
            E_HKEY_LOCAL_MACHINE,
            /// <summary>HKEY_USERS</summary>
            E_HKEY_USERS,
        };

        /// <summary>
        /// Actions for notifying processing
        /// </summary>
        public enum ACTION_TYPE
        {
            /// <summary>
            /// NO action
            /// </summary>
            AT_NOACTION = 0,

            /// <summary>
            ///  Pop up notification if not BRARIBEX device
            /// </summary>
            AT_NOTIFY = 1,

            /// <summary>
            /// Auto closed the AP if not BRARIBEX device
            /// </summary>
            AT_CLOSEAP = 2,
        };

        /// <summary>
        /// Max path size.
        /// </summary>
        public const int MAX_PATH = 260;

        /// <summary>
        /// Max length of strings.
        /// </summary>
        public const int MAX_STRLEN = 256;

        /// <summary>
        /// The ComType GUID for the proper system.
        /// </summary>
        private const string m_ComGuid = "020CF84D-5946-4C9B-A066-8C9EC348DEDD";

        /// <summary>
        /// COM class object.
        /// </summary>
        private IRegRwInterface m_RegRwObject;

        /// <summary>
        /// Localized message shown when not on BRARIBEX device.
        /// </summary>
        private readonly string m_szNotBRARIBEXDevice = LocalizedStrings.GetResourceString("AutoTranslated_IDS_NOT_BRARIBEX_DEVICE");

        /// <summary>
        /// The native DLL name is derived from the title, e.g. "Foo" gives "ComRegRw_Foo.dll". The
        /// COM class is registered under m_ComGuid before CRegRwClass is created, so registration
        /// must succeed first.
        /// </summary>
        public BRARIBEXRegistry(string szAPTitle)
        {
            // Interop devices are initialized before any COM registration call.
            Microsoft.Phone.InteropServices.Devices.Initialize();
            uint uComRet = 1;
            String szPath = "ComRegRw_" + szAPTitle + ".dll";
            uComRet = Microsoft.Phone.InteropServices.ComBridge.RegisterComDll(szPath, new Guid(m_ComGuid));

            // Any nonzero result from RegisterComDll aborts construction, so an instance never
            // exists without m_RegRwObject set.
            if (uComRet != 0)
            {
                throw new Exception("Register COM Dll Fail.");
            }
            m_RegRwObject = (IRegRwInterface)new CRegRwClass();
        }

        /// <summary>
        /// Init Registry RW Interface
        /// </summary>
        /// <returns>0: success, other fail</returns>
        public UInt32 Init()
        {
            // uRet starts at 0 and is filled only by the native call.
            uint uRet = 0;
            m_RegRwObject.Init(out uRet);
            return uRet;
        }

        /// <summary>
        /// Deinit Registry RW Interface
        /// </summary>
        /// <returns>0: success, other fail</returns>
        public UInt32 Deinit()
        {
            uint uRet = 0;
            m_RegRwObject.Deinit(out uRet);
            return uRet;
        }

        /// <summary>
        /// Get registry DWORD(uint).
        /// </summary>
        /// <param name="eKey">REG_ROOT_KEY</param>
        /// <param name="strSubKey">SubKey Name</param>
        /// <param name="strValueName">Value name</param>
        /// <param name="uData">out: Data</param>
        /// <returns>true: success, false: fail</returns>
        public Boolean RegistryGetDWORD(E_HKEY eKey, string strSubKey, string strValueName, out UInt32 uData)
        {
            UInt32 uRet = 0;
            // uData is cleared first, so it reads 0 whenever a string check fails and the native
            // call is skipped.
            uData = 0;

            // When either name fails the length check, uRet stays 0 and Return maps it to false
            // without calling the native object. A null name throws on Length.
            if (StringValid(strSubKey) && StringValid(strValueName))
            {
                m_RegRwObject.RegistryGetDword((uint)eKey, strSubKey, strValueName, out uData, out uRet);
            }
            return Return(uRet);
        }

        /// <summary>
        /// Set registry DWORD(uint)
        /// </summary>
        /// <param name="eKey">REG_ROOT_KEY</param>
        /// <param name="strSubKey">SubKey Name</param>
        /// <param name="strValueName">Value name</param>
        /// <param name="uData">Data</param>
        /// <returns>true: success, false: fail</returns>
        public Boolean RegistrySetDWORD(E_HKEY eKey, string strSubKey, string strValueName, UInt32 uData)
        {
            UInt32 uRet = 0;

            // Same pattern as the getter: a name longer than MAX_STRLEN leaves uRet at 0 and the
            // method returns false.
            if (StringValid(strSubKey) && StringValid(strValueName))
            {
                m_RegRwObject.RegistrySetDword((uint)eKey, strSubKey, strValueName, uData, out uRet);
            }

            return Return(uRet);
        }

        /// <summary>
        /// Get registry string
        /// </summary>
        /// <param name="eKey">REG_ROOT_KEY</param>
        /// <param name="strSubKey">SubKey Name</param>
        /// <param name="strValueName">Value name</param>
        /// <param name="strData">out: Data</param>
        public Boolean RegistryGetString(E_HKEY eKey, string strSubKey, string strValueName, out StringBuilder strData)
        {
            UInt32 uRet = 0;
            // The buffer is created with MAX_PATH capacity for the native side to fill. A new
            // builder is handed out even when the lookup is skipped.
            strData = new StringBuilder(BRARIBEXRegistry.MAX_PATH);

            if (StringValid(strSubKey) && StringValid(strValueName))
            {
                m_RegRwObject.RegistryGetString((uint)eKey, strSubKey, strValueName, strData, out uRet);
            }
            return Return(uRet);
        }

        /// <summary>
        /// Set registry string
        /// </summary>
        /// <param name="eKey">REG_ROOT_KEY</param>
        /// <param name="strSubKey">SubKey Name</param>
        /// <param name="strValueName">Value name</param>
        /// <param name="pszData">Data</param>
        public Boolean RegistrySetString(E_HKEY eKey, string strSubKey, string strValueName, string pszData)
        {
            UInt32 uRet = 0;

            // The data string must also be within MAX_STRLEN (256 chars). Longer data skips the
            // write and returns false.
            if (StringValid(strSubKey) && StringValid(strValueName) && StringValid(pszData))
            {
                m_RegRwObject.RegistrySetString((uint)eKey, strSubKey, strValueName, pszData, out uRet);
            }

            return Return(uRet);
        }



        /// <summary>
        /// RegFlushKey for update registry data.
        /// </summary>
        /// <param name="eKey">REG_ROOT_KEY</param>
        public Boolean RegFlushKey(E_HKEY eKey)
        {
            UInt32 uRet = 0;
            // The root key is passed as the enum's ordinal (0 to 3), not as a native HKEY handle.
            m_RegRwObject.RegFlushKey((uint)eKey, out uRet);
            return Return(uRet);
        }

        /// <summary>
        /// IsBRARIBEXDevice: Check Product ID to check whether we are at BRARIBEX device or not.
        /// </summary>
        /// <param name="ActionType">
        /// AT_NOACTION: return result only.
        /// AT_NOTIFY: Pop up notification if not BRARIBEX device.
        /// AT_CLOSEAP: Close AP if not BRARIBEX device.
        /// AT_NOTIFY | AT_CLOSEAP: Pop up notification and close AP if not BRARIBEX device.
        /// </param>
        /// <returns>
        /// True: is BRARIBEX device
        /// False: Not BRARIBEX device
        /// </returns>
        public Boolean IsBRARIBEXDevice(ACTION_TYPE ActionType = ACTION_TYPE.AT_NOTIFY | ACTION_TYPE.AT_CLOSEAP)
        {
            // The raw native result decides device identity; it is compared only with the fixed
            // constant below and never passed through Return.
            UInt32 uRet = 0;
            m_RegRwObject.IsBRARIBEXDevice(out uRet);
            // Modes are matched by exact value, not by testing flags. AT_NOTIFY | AT_CLOSEAP is
            // the value 3, which has no named member, so it needs its own branch.
            if (ActionType == ACTION_TYPE.AT_NOACTION)
            {
                if (uRet == 3117762780u)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else if (ActionType == ACTION_TYPE.AT_NOTIFY)
            {
                if (uRet == 3117762780u)
                {
                    return true;
                }
                else
                {
                    // The message box comes before the return, so the caller sees false only after
                    // it is dismissed.
                    MessageBox.Show(m_szNotBRARIBEXDevice);
                    return false;
                }
            }
            else if (ActionType == ACTION_TYPE.AT_CLOSEAP)
            {
                if (uRet == 3117762780u)
                {
                    return true;
                }
                else
                {
                    QuitProgram.ExitProgram();
                    return false;
                }
            }
            else if (ActionType == (ACTION_TYPE.AT_NOTIFY | ACTION_TYPE.AT_CLOSEAP))
            {
                if (uRet == 3117762780u)
                {
                    return true;
                }
                else
                {
                    // The notice is shown before exiting so the user sees it before the
                    // application closes.
                    MessageBox.Show(m_szNotBRARIBEXDevice);
                    QuitProgram.ExitProgram();
                    return false;
                }
            }
            // Reached only for values outside the four handled modes. It returns false without
            // acting, whatever the native result.
            return false;
        }


        /// <summary>
        /// Get Version string
        /// </summary>
        /// <param name="szSearchKey">Search key for request.</param>
        /// <param name="szRequestVersion">Request version</param>
        public Boolean GetVersionInfo(string szSearchKey, out StringBuilder szRequestVersion)
        {
            UInt32 uRet = 0;
            // The version text is written into this MAX_PATH-capacity buffer. szSearchKey is
            // passed through with no length check.
            szRequestVersion = new StringBuilder(BRARIBEXRegistry.MAX_PATH);

            m_RegRwObject.GetVersionInfo(szSearchKey, szRequestVersion, out uRet);

            return Return(uRet);
        }



        /// <summary>
        /// Check whether AP is exist or not
        /// </summary>
        /// <param name="szProductID">The product UUID.</param>
        public Boolean IsAPExist(string szProductID)
        {
            UInt32 uRet = 0;

            // No length check is applied to the product ID before it reaches the native side.
            m_RegRwObject.IsAPExist(szProductID, out uRet);

            return Return(uRet);
        }

        /// <summary>
        /// Launch AP
        /// </summary>
        /// <param name="szProductID">The product UUID.</param>
        public Boolean LaunchAP(string szProductID)
        {
            UInt32 uRet = 0;

            // The result reflects the native call's code only. Nothing here waits for the launched
            // app.
            m_RegRwObject.LaunchAP(szProductID, out uRet);

            return Return(uRet);
        }

        /// <summary>
        /// Check whether string length is not larger than MAX_STRLEN
        /// </summary>
        /// <param name="strCheck">The checked string.</param>
        private Boolean StringValid(String strCheck)
        {
            // Only the upper bound can reject: a string of exactly 256 characters passes, and the
            // empty string passes too.
            if (MAX_STRLEN < strCheck.Length || 0 > strCheck.Length)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Check Return Value
        /// </summary>
        private bool Return(uint uRet)
        {
            // Every wrapper funnels its native code through here: 0 maps to false, any other value
            // to true.
            if (uRet != 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
