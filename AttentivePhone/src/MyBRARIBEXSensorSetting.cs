/*
 * Declares the COM interface used to read and write sensor settings, read device and keyboard
 * state, wait for slide events and log. It also declares the device-info struct that interface
 * returns and the static fields holding the one shared COM object.
 */
using System;
using System.Runtime.InteropServices;
using AttentivePhone;

namespace AttentivePhone
{
    /// <summary>
    /// Marshalled in declaration order, so the field order must stay as it is.
    /// </summary>
    public struct DEVICE_INFO_STRUCTURE
    {
        public int iDeviceType;
        public int iCustomerType;
        public int iHasKeyboard;
        public int iHasDualSpeaker;
    }


    public partial class GetInterface
    {
       
        [ComImport()]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        [Guid("FBBC9FC0-E586-4926-A1E0-90E65D077C65")]
        public interface IMyBRARIBEXSensorSetting
        {
            void GetSensorState(UInt32 dwtype, ref UInt32 dwEnable, ref UInt32 dwResult);
            void SetSensorState(UInt32 dwtype, UInt32 dwEnable, ref UInt32 dwResult);
            void WaitEvent_QWERTY(out int iResultCode, out int iIsQWERTYSlideOut);
            void StartEvent(out int iResultCode);
            void EndEvent(out int iResultCode);
            void IOCTL_RegRead_DeviceInfo(out int iResultCode, out DEVICE_INFO_STRUCTURE DeviceInfo);
            void IOCTL_RegRead_QWERTYSlide(out int iResultCode, out int iIsQWERTYSlideOut);
            void DebugLog(string sz_Msg);
        }

        /// <summary>
        /// Set by MainPage's constructor; read by MainPage and by the slide listener's background
        /// thread.
        /// </summary>
        static public MyBRARIBEXSensorSetting comClass;
        static public IMyBRARIBEXSensorSetting comInterface;

    }
}
