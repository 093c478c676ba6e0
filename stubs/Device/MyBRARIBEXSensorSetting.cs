// Stand-in for the device's native sensor component (COMInter_AttentivePhone.dll, CLSID
// 786AF457-1202-47cf-A11E-C545A33D11E0). Compiled into AttentivePhone in place of the COM class,
// as the other half of GetInterface. It keeps the on/off state of each sensor, the device's
// description and its keyboard slide position (the host and tests set both), and a keyboard
// event session per object whose wait blocks until the slide changes or the session ends.
using System;
using System.Collections.Generic;
using System.Threading;

namespace AttentivePhone
{
    public partial class GetInterface
    {
        public class MyBRARIBEXSensorSetting : IMyBRARIBEXSensorSetting
        {
            private const int RESULT_SUCCESS = 0;
            private const int RESULT_FAILED = 1;

            // Sensor type ids: 0 mute, 1 be polite, 2 pocket mode, 0x64 in-call speaker.
            private static readonly uint[] s_types = { 0, 1, 2, 0x64 };

            private static readonly object s_lock = new object();
            private static readonly Dictionary<uint, bool> s_sensors = new Dictionary<uint, bool>();
            private static DEVICE_INFO_STRUCTURE s_deviceInfo;
            private static bool s_slideOut;
            private static int s_slideChanges;

            // This object's event session: opened by StartEvent, ended for good by EndEvent.
            private bool m_started;
            private bool m_ended;
            private int m_slideChangesSeen;
            private Thread m_listener;

            /// <summary>All sensors off, no keyboard, no dual speaker, keyboard slid in.</summary>
            public static void ResetDevice()
            {
                lock (s_lock)
                {
                    s_sensors.Clear();
                    s_deviceInfo = new DEVICE_INFO_STRUCTURE();
                    SetSlide(false);
                }
            }

            /// <summary>The device's description: type, customer, keyboard (0/1), dual speaker (0/1).</summary>
            public static DEVICE_INFO_STRUCTURE DeviceInfo
            {
                get { lock (s_lock) { return s_deviceInfo; } }
                set { lock (s_lock) { s_deviceInfo = value; } }
            }

            /// <summary>The keyboard's slide position; a change releases the waiting sessions.</summary>
            public static bool SlideOut
            {
                get { lock (s_lock) { return s_slideOut; } }
                set { lock (s_lock) { SetSlide(value); } }
            }

            /// <summary>Whether the sensor of the type is on.</summary>
            public static bool IsSensorOn(uint dwtype)
            {
                lock (s_lock)
                {
                    bool on;
                    return s_sensors.TryGetValue(dwtype, out on) && on;
                }
            }

            /// <summary>Turns the sensor of the type on or off, as the device's own settings do.</summary>
            public static void SetSensor(uint dwtype, bool on)
            {
                lock (s_lock)
                {
                    s_sensors[dwtype] = on;
                }
            }

            /// <summary>True from StartEvent until EndEvent.</summary>
            public bool IsSessionOpen
            {
                get { lock (s_lock) { return m_started && !m_ended; } }
            }

            /// <summary>The thread that opened the event session, or null.</summary>
            public Thread ListenerThread
            {
                get { lock (s_lock) { return m_listener; } }
            }

            public void GetSensorState(UInt32 dwtype, ref UInt32 dwEnable, ref UInt32 dwResult)
            {
                if (Array.IndexOf(s_types, dwtype) < 0)
                {
                    dwResult = 0;
                    return;
                }
                dwEnable = IsSensorOn(dwtype) ? 1u : 0u;
                dwResult = 1;
            }

            public void SetSensorState(UInt32 dwtype, UInt32 dwEnable, ref UInt32 dwResult)
            {
                if (Array.IndexOf(s_types, dwtype) < 0)
                {
                    dwResult = 0;
                    return;
                }
                SetSensor(dwtype, dwEnable == 1);
                dwResult = 1;
            }

            public void WaitEvent_QWERTY(out int iResultCode, out int iIsQWERTYSlideOut)
            {
                lock (s_lock)
                {
                    while (m_started && !m_ended && m_slideChangesSeen == s_slideChanges)
                    {
                        Monitor.Wait(s_lock);
                    }
                    iIsQWERTYSlideOut = s_slideOut ? 1 : 0;
                    if (!m_started || m_ended)
                    {
                        iResultCode = RESULT_FAILED;
                        return;
                    }
                    m_slideChangesSeen = s_slideChanges;
                    iResultCode = RESULT_SUCCESS;
                }
            }

            public void StartEvent(out int iResultCode)
            {
                lock (s_lock)
                {
                    // A session that has ended cannot be opened again.
                    if (m_ended)
                    {
                        iResultCode = RESULT_FAILED;
                        return;
                    }
                    m_started = true;
                    m_slideChangesSeen = s_slideChanges;
                    m_listener = Thread.CurrentThread;
                    iResultCode = RESULT_SUCCESS;
                }
            }

            public void EndEvent(out int iResultCode)
            {
                lock (s_lock)
                {
                    m_ended = true;
                    Monitor.PulseAll(s_lock);
                }
                iResultCode = RESULT_SUCCESS;
            }

            public void IOCTL_RegRead_DeviceInfo(out int iResultCode, out DEVICE_INFO_STRUCTURE DeviceInfo)
            {
                DeviceInfo = MyBRARIBEXSensorSetting.DeviceInfo;
                iResultCode = RESULT_SUCCESS;
            }

            public void IOCTL_RegRead_QWERTYSlide(out int iResultCode, out int iIsQWERTYSlideOut)
            {
                iIsQWERTYSlideOut = SlideOut ? 1 : 0;
                iResultCode = RESULT_SUCCESS;
            }

            public void DebugLog(string sz_Msg)
            {
                Console.Error.WriteLine(sz_Msg);
            }

            // Called with s_lock held.
            private static void SetSlide(bool slideOut)
            {
                if (s_slideOut != slideOut)
                {
                    s_slideOut = slideOut;
                    s_slideChanges++;
                    Monitor.PulseAll(s_lock);
                }
            }
        }
    }
}
