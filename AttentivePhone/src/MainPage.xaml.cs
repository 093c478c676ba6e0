/*
 * Builds a settings page of four check boxes, one per sensor feature, reads each one's current
 * state from a COM object at start, and saves each toggle both to a registry value and through
 * that COM object. The constructor registers and creates the COM object into static fields that
 * the slide listener also uses. It then reads the device traits and builds the page. Those traits
 * decide whether the page orientation is fixed to portrait or follows the keyboard slide state.
 * That state is read directly on navigation and pushed by a background listener thread.
 * Deactivation or closing ends the COM event and stops the listener.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using BRARIBEX.Shell.Registry;

using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Threading;

using BRARIBEX.Common.Controls;
using Microsoft.Phone.InteropServices;
namespace AttentivePhone
{
    public partial class MainPage : PhoneApplicationPage
    {

        /// <summary>
        /// Identifies the COM class that the constructor registers together with ComAssemblyName;
        /// registration happens before the class is instantiated.
        /// </summary>
        public const string ComGuid = "786AF457-1202-47cf-A11E-C545A33D11E0";
        public const string ComAssemblyName = "COMInter_AttentivePhone.dll";

        /// <summary>
        /// The registry key under BRARIBEX_LOCAL_MACHINE that holds both sensor values. GSNRSetting is a
        /// bit field and PSNRSetting holds the pocket-mode value as a whole DWORD.
        /// </summary>
        public const string REGPATH_ATTENTIVE_PHONE = @"ControlPanel\SensorFramework";
        /// <summary>
        /// Holds three on/off features as bits (see the *_MASK constants); setStatus reads this
        /// value, changes one bit and writes it back.
        /// </summary>
        public const string REG_KEYNAME_GSNR = "GSNRSetting";
        /// <summary>
        /// Written whole by setStatus for pocket mode, with the 0 or 1 it is given and with no read
        /// first.
        /// </summary>
        public const string REG_KEYNAME_PSNR = "PSNRSetting";

        public const uint CONTROL_GAP = 65; //height in between top and sub_category label
        public const uint CONTROL_HEIGHT = 98;
        public const uint EXTRA_HEIGHT = 25;
        public const uint EXTRA_SUBHEIGHT = 10;
        /// <summary>
        /// Sensor type codes passed to GetSensorState and SetSensorState; setStatus also uses them
        /// to choose the registry value and the bit.
        /// </summary>
        public const uint SENSOR_INCOMING_MUTE = 0;
        public const uint SENSOR_BE_POLITE = 1;
        public const uint SENSOR_POCKET_MODE = 2;
        public const uint SENSOR_DRUING_CALL_SPEAKER = 0x64;
        /// <summary>
        /// Bits within the GSNRSetting DWORD: incoming mute is bit 0, be-polite is bit 1 and
        /// in-call speaker is bit 2.
        /// </summary>
        public const uint INCOMING_BEPOLITE_MASK = 0x2;
        public const uint INCALL_SPEAKER_MASK = 0x4;
        public const uint INCOMING_MUTE_MASK = 0x1;
        /// <summary>
        /// Slide states as reported by the COM object, both by the direct read and in slide events.
        /// </summary>
        public const int QWERTY_SLIDE_IN = 0;
        public const int QWERTY_SLIDE_OUT = 1;

        public const int DEVICE_WITHOUT_QWERTY = 0;
        public const int DEVICE_WITH_QWERTY = 1;
        public const int DEVICE_WITHOUT_DUALSPEAKER = 0;
        public const int DEVICE_WITH_DUALSPEAKER = 1;

        /// <summary>
        /// Compared with COM out-values and with the result of the registry's Init.
        /// </summary>
        public const int RESULT_SUCCESS = 0;
        public const int RESULT_FAILED = 1;
        public const int RESULT_REG_READ_FAIL = 2;

        // Member variables
        SettingPage settingPage;
        /// <summary>
        /// Created only inside the constructor's Content == null block, together with the
        /// OrientationChanged subscription that calls each of them.
        /// </summary>
        CompCtrlCheckBox quietRingOnPickup, poketMode, flipOverSpeaker, flipOverMute;
        /// <summary>
        /// These four are copied from the COM device info by getDeviceType and compared with the
        /// DEVICE_* constants.
        /// </summary>
        int m_iDeviceType;
        int m_iCustomerType;
        int m_iHasKeyboard;
        int m_iHasDualSpeaker;
        /// <summary>
        /// Set only when SetOrientaion starts listening and null otherwise, which stopHandling
        /// checks.
        /// </summary>
        private QWERTYSlideEvents QWERTYSlideEvent;

        // braribex.common.shell.registry
        private BRARIBEXRegistry m_braribexRegistry = null;

        /// <summary>
        /// Asks the COM object for one sensor's state, which arrives in dwResult; the feature
        /// counts as on only when that value is exactly 1, so 0 or any other value reads as off.
        /// </summary>
        private bool getStatus(uint type)
        {
            bool bRes = false;
            uint regResult = 0;
            uint dwResult = 0;

            GetInterface.comInterface.GetSensorState(type, ref dwResult, ref regResult);

            if (dwResult == 1)
                bRes = true;

            return bRes;
        }

        /// <summary>
        /// if device without dual speaker, the portrait and landscape only can be show on the device with keyboard
        /// if device with dual speaker, the portrait and landscape can be show on device with and without keyboard
        /// </summary>
        private void SetOrientaion()
        {
            // Four cases. No dual speaker and no keyboard fixes the page to portrait. A keyboard
            // (any value other than DEVICE_WITHOUT_QWERTY) starts slide listening whether or not
            // there is a dual speaker. Dual speaker without keyboard leaves SupportedOrientations
            // as it already was.
            if (m_iHasDualSpeaker == DEVICE_WITHOUT_DUALSPEAKER) // execute whether has keyboard on device
            {
                if (m_iHasKeyboard == DEVICE_WITHOUT_QWERTY)
                {
                    SupportedOrientations = SupportedPageOrientation.Portrait;
                }
              
                else
                {
                    // StartListening on the shared instance subscribes SlideEventHandler and
                    // starts the waiting thread if that instance has none yet.
                    QWERTYSlideEvent = QWERTYSlideEvents.GetInst();
                    QWERTYSlideEvent.StartListening(SlideEventHandler);
                }
            }
            else
            {
                if (m_iHasKeyboard != DEVICE_WITHOUT_QWERTY)
                {
                    QWERTYSlideEvent = QWERTYSlideEvents.GetInst();
                    QWERTYSlideEvent.StartListening(SlideEventHandler);
                }
            }
        }

        private void GetQWERTYSlideStatus()
        {
            int iResultCode = 0;
            int iIsQWERTYSlideOut = 0;

            // Reads the current slide state once so that the orientation matches the keyboard even
            // before any slide event arrives.
            GetInterface.comInterface.IOCTL_RegRead_QWERTYSlide(out iResultCode, out iIsQWERTYSlideOut);
            if (iResultCode == RESULT_SUCCESS)
            {
                // A value of 1 gives landscape; any other value gives portrait.
                if (iIsQWERTYSlideOut == QWERTY_SLIDE_OUT)
                {
      
                    SupportedOrientations = SupportedPageOrientation.Landscape;
                }
               
                else
                {
                    SupportedOrientations = SupportedPageOrientation.Portrait;
                }
            }
            else
            {
                // On a failed read, only devices without a dual speaker are forced to portrait;
                // with a dual speaker the current setting stays.
                if (m_iHasDualSpeaker == DEVICE_WITHOUT_DUALSPEAKER)
                {
                    SupportedOrientations = SupportedPageOrientation.Portrait;
                }
            }
        }

        /// <summary>
        /// decided the visible device
        /// </summary>
        private void getDeviceType()
        {
            int iResultCode = 0;
            DEVICE_INFO_STRUCTURE DeviceInfo = new DEVICE_INFO_STRUCTURE();

            // All four traits are copied from the returned struct; SetOrientaion,
            // GetQWERTYSlideStatus and OnNavigatedTo later compare them with the 0/1 DEVICE_*
            // constants.
            GetInterface.comInterface.IOCTL_RegRead_DeviceInfo(out iResultCode, out DeviceInfo);
            m_iHasDualSpeaker = DeviceInfo.iHasDualSpeaker;
            m_iDeviceType = DeviceInfo.iDeviceType;
            m_iCustomerType = DeviceInfo.iCustomerType;
            m_iHasKeyboard = DeviceInfo.iHasKeyboard;
            GetInterface.comInterface.DebugLog("[AttentivePhone] Speaker=" + m_iHasDualSpeaker + " Dtype=" + m_iDeviceType + "CType=" + m_iCustomerType + "kb=" + m_iHasKeyboard);
        }

        /// <summary>
        /// Saves one feature's on/off state in two places: first in the registry, when the registry
        /// object exists and Init answers RESULT_SUCCESS, then through the COM object's
        /// SetSensorState. The return value reflects only the COM call, true when it reports 1,
        /// while the registry results are only logged.
        /// </summary>
        private bool setStatus(uint type, uint dwEnable)
        {
            bool bRes = false;
            bool bStatus = false;

            uint regResult = 0;
            uint dwResult = 0;
            uint bitMask = 0;
            uint uGSNR = 0;
            uint uRegResult = 0;

            // Initialize BRARIBEX Registry. Init answers 0 (RESULT_SUCCESS) for success, and the
            // registry is read, written and deinitialized below only then.
            if (null != m_braribexRegistry)
            {
                // Init is called on each save and is paired with Deinit at the end only when it
                // succeeded.
                uRegResult = m_braribexRegistry.Init();
                GetInterface.comInterface.DebugLog("[AttentivePhone]: uRegInit=" + uRegResult);
            }

            if (type == SENSOR_POCKET_MODE) // Pocket mode save to PSNRSetting directly
            {
                if (null != m_braribexRegistry && uRegResult == RESULT_SUCCESS)
                {
                    bStatus = m_braribexRegistry.RegistrySetDWORD(
                        (BRARIBEXRegistry.E_HKEY)BRARIBEX.Common.Controls.BRARIBEXControlPanel.PlatformRegistry.BRARIBEX_LOCAL_MACHINE,
                        REGPATH_ATTENTIVE_PHONE,
                        REG_KEYNAME_PSNR,
                        dwEnable);
                    GetInterface.comInterface.DebugLog("[AttentivePhone]pocket RegistrySetDWORD=" + dwEnable + ";ret=" + bStatus);
                }

            }
            else // quetring on pick, speaker on and mute on flip
            {
                if (null != m_braribexRegistry && uRegResult == RESULT_SUCCESS)
                {
                    // Reads the current bit field so that changing one feature keeps the other two
                    // bits; if Init failed, uGSNR stays 0 and nothing is written.
                    bStatus = m_braribexRegistry.RegistryGetDWORD(
                        (BRARIBEXRegistry.E_HKEY)BRARIBEX.Common.Controls.BRARIBEXControlPanel.PlatformRegistry.BRARIBEX_LOCAL_MACHINE,
                        REGPATH_ATTENTIVE_PHONE,
                        REG_KEYNAME_GSNR, out uGSNR);
                    GetInterface.comInterface.DebugLog("[AttentivePhone]: RegistryGetDWORD=" + uGSNR + ";ret=" + bStatus);
                }
                // Maps the sensor type to its bit; a type not listed leaves bitMask at 0, so the
                // OR or AND below leaves uGSNR unchanged.
                switch (type)
                {
                    case SENSOR_BE_POLITE:
                        bitMask = INCOMING_BEPOLITE_MASK;
                        break;
                    case SENSOR_DRUING_CALL_SPEAKER:
                        bitMask = INCALL_SPEAKER_MASK;
                        break;
                    case SENSOR_INCOMING_MUTE:
                        bitMask = INCOMING_MUTE_MASK;
                        break;
                    default:
                        break;
                }
                // Example: with uGSNR 0x5 (mute and speaker on), enabling be-polite gives 0x5 |
                // 0x2 = 0x7, and disabling the speaker then gives 0x7 & ~0x4 = 0x3. Any dwEnable
                // other than 1 clears the bit.
                if (dwEnable == 1)
                {
                    uGSNR |= bitMask;
                }
                else
                {
                    uGSNR &= ~bitMask;
                }
                if (null != m_braribexRegistry && uRegResult == RESULT_SUCCESS)
                {
                    bStatus = m_braribexRegistry.RegistrySetDWORD(
                        (BRARIBEXRegistry.E_HKEY)BRARIBEX.Common.Controls.BRARIBEXControlPanel.PlatformRegistry.BRARIBEX_LOCAL_MACHINE,
                        REGPATH_ATTENTIVE_PHONE,
                        REG_KEYNAME_GSNR,
                        uGSNR);
                    GetInterface.comInterface.DebugLog("[AttentivePhone]: RegistrySetDWORD=" + uGSNR + ";ret=" + bStatus);
                }
            }
            // Deintialize BRARIBEX Registry
            if (null != m_braribexRegistry && uRegResult == RESULT_SUCCESS)
            {
                // Runs only when Init succeeded, matching the guard on each registry access above.
                uRegResult = m_braribexRegistry.Deinit();
                GetInterface.comInterface.DebugLog("[AttentivePhone]: Reg Deinit=" + uRegResult);
            }

            // Runs whether or not the registry steps ran, so the COM object still receives the
            // setting when there is no registry object.
            GetInterface.comInterface.SetSensorState(type, dwEnable, ref regResult);
            if (regResult == 1)
                bRes = true;

            return bRes;
        }

        /// <summary>
        /// Called on both deactivation and closing: it ends the COM-side event, then detaches the
        /// slide listener. Each step is skipped when its object is null, and QWERTYSlideEvent is
        /// null when SetOrientaion never started listening.
        /// </summary>
        private void stopHandling()
        {
            int iResultCode = 0;
            if (GetInterface.comInterface != null)
            {
                GetInterface.comInterface.DebugLog("[AttentivePhone] stopHandling....");
                GetInterface.comInterface.EndEvent(out iResultCode);
            }
            if (QWERTYSlideEvent != null)
            {
                QWERTYSlideEvent.StopListening();
            }
        }

        // Constructor
        public MainPage()
        {
            // Order matters: the COM DLL is registered under ComGuid before the class is created,
            // and both static GetInterface fields must be set before getDeviceType, getStatus or
            // the slide listener use them.
            InitializeComponent();
            Microsoft.Phone.InteropServices.Devices.Initialize();
            ComBridge.RegisterComDll(ComAssemblyName, new Guid(ComGuid));
            GetInterface.comClass = new GetInterface.MyBRARIBEXSensorSetting();
            GetInterface.comInterface = (GetInterface.IMyBRARIBEXSensorSetting)GetInterface.comClass;
            // When no COM object was created, the constructor stops here with no device info, no
            // registry, no lifecycle handlers and no page content.
            if (GetInterface.comClass == null)
                return;
            getDeviceType();

            try
            {
                 // A failure to create the registry object is caught; setStatus then skips every
                 // registry step but still calls the COM object.
                 m_braribexRegistry = new BRARIBEXRegistry("AttentivePhone");
            }
            catch (Exception)
            {
                m_braribexRegistry = null;
            }
            // These tear down the COM event and the slide listener when the app leaves the
            // foreground or closes.
            PhoneApplicationService.Current.Deactivated += phoneAppService_Deactivated;
            PhoneApplicationService.Current.Closing += phoneAppService_Closing;
           
            bool status = true;
            // The page is built only while no content has been set yet.
            if (Content == null)
            {
                settingPage = new SettingPage();
                settingPage.SetAppName(AttentivePhone.AutoTranslated_AppName);
                settingPage.SetTitle(AttentivePhone.AutoTranslated_AppTitle);

                quietRingOnPickup = new CompCtrlCheckBox(CONTROL_HEIGHT, true, true);
                // Each box's state is read and applied before its Checked and Unchecked handlers
                // are attached, so setting the starting state does not reach setStatus.
                status = getStatus(SENSOR_BE_POLITE);
                quietRingOnPickup.SetChecked(status);
                quietRingOnPickup.SetText(AttentivePhone.AutoTranslated_QuietRingTitle);
                quietRingOnPickup.SetSubTextHeight(CONTROL_GAP);
                quietRingOnPickup.SetSubTextWrap(true);
                quietRingOnPickup.SetSubText(AttentivePhone.AutoTranslated_QuietRingDescription);
                quietRingOnPickup.Checked += quietRingOnPickup_Checked;
                quietRingOnPickup.Unchecked += quietRingOnPickup_Unchecked;
                settingPage.AddItem(quietRingOnPickup);

                poketMode = new CompCtrlCheckBox(CONTROL_HEIGHT, true, true);
                status = getStatus(SENSOR_POCKET_MODE);
                poketMode.SetChecked(status);
                poketMode.SetText(AttentivePhone.AutoTranslated_PocketModeTitle);
                poketMode.SetSubTextHeight(CONTROL_GAP);
                poketMode.SetSubTextWrap(true);
                poketMode.SetSubText(AttentivePhone.AutoTranslated_PocketModeDescription);
                poketMode.Checked += poketMode_Checked;
                poketMode.Unchecked += poketMode_Unchecked;
                settingPage.AddItem(poketMode);

                uint subControlHeight = CONTROL_HEIGHT;
                // For the de-DE UI culture, the two flip rows get a height of 123 instead of
                // CONTROL_HEIGHT (98), and the mute row's sub-text height becomes 75 instead of
                // 65.
                if (CultureInfo.CurrentUICulture.Name == "de-DE")
                {
                    subControlHeight = 123;
                }
                flipOverSpeaker = new CompCtrlCheckBox(subControlHeight, true, true);
                status = getStatus(SENSOR_DRUING_CALL_SPEAKER);
                flipOverSpeaker.SetChecked(status);
                flipOverSpeaker.SetText(AttentivePhone.AutoTranslated_FlipSpeakerTitle);
                flipOverSpeaker.SetSubTextHeight(CONTROL_GAP);
                flipOverSpeaker.SetSubTextWrap(true);
                flipOverSpeaker.SetSubText(AttentivePhone.AutoTranslated_FlipSpeakerDescription);
                flipOverSpeaker.Checked += flipOverSpeaker_Checked;
                flipOverSpeaker.Unchecked += flipOverSpeaker_Unchecked;
                settingPage.AddItem(flipOverSpeaker);

                uint contralgap = CONTROL_GAP;
                if (CultureInfo.CurrentUICulture.Name == "de-DE")
                {
                    contralgap = 75;
                }
                flipOverMute = new CompCtrlCheckBox(subControlHeight, true, true);
                status = getStatus(SENSOR_INCOMING_MUTE);
                flipOverMute.SetChecked(status);
                flipOverMute.SetText(AttentivePhone.AutoTranslated_FlipMuteTitle);
                flipOverMute.SetSubTextHeight(contralgap);
                flipOverMute.SetSubTextWrap(true);
                flipOverMute.SetSubText(AttentivePhone.AutoTranslated_FlipMuteDescription);
                flipOverMute.Checked += flipOverMute_Checked;
                flipOverMute.Unchecked += flipOverMute_Unchecked;
                settingPage.AddItem(flipOverMute);

                // Subscribed only after all four boxes exist, since the handler calls each of
                // them.
                this.OrientationChanged += SettingsPageOrientedChanged;

                // Orientation is decided after the device traits were read by getDeviceType.
                SetOrientaion();
                Content = settingPage;      
            }
        }
        private void phoneAppService_Deactivated(object sender, DeactivatedEventArgs args)
        {
            stopHandling();
        }
        private void phoneAppService_Closing(object sender, ClosingEventArgs args)
        {
            stopHandling();
        }
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Only a value of exactly DEVICE_WITH_QWERTY polls the current slide state here, on
            // each navigation to the page.
            if (m_iHasKeyboard == DEVICE_WITH_QWERTY)
            {
                GetQWERTYSlideStatus();
            }
        }

        public void SettingsPageOrientedChanged(Object sender, OrientationChangedEventArgs e)
        {
            // Forwards the same event to the page and then to each check box in turn.
            settingPage.SettingsPageOrientedChanged(sender, e);
            quietRingOnPickup.OnOrientedChanged(sender, e);
            poketMode.OnOrientedChanged(sender, e);
            flipOverSpeaker.OnOrientedChanged(sender, e);
            flipOverMute.OnOrientedChanged(sender, e);
        }
        /// <summary>
        /// Each check box handler passes its sensor type to setStatus, with 1 for checked and 0 for
        /// unchecked.
        /// </summary>
        private void quietRingOnPickup_Checked(object sender, RoutedEventArgs e)
        {
            setStatus(SENSOR_BE_POLITE, 1);
        }
        private void quietRingOnPickup_Unchecked(object sender, RoutedEventArgs e)
        {
            setStatus(SENSOR_BE_POLITE, 0);
        }
        private void poketMode_Checked(object sender, RoutedEventArgs e)
        {
            setStatus(SENSOR_POCKET_MODE, 1);
        }
        private void poketMode_Unchecked(object sender, RoutedEventArgs e)
        {
            setStatus(SENSOR_POCKET_MODE, 0);
        }
        private void flipOverSpeaker_Checked(object sender, RoutedEventArgs e)
        {
            setStatus(SENSOR_DRUING_CALL_SPEAKER, 1);
        }
        private void flipOverSpeaker_Unchecked(object sender, RoutedEventArgs e)
        {
            setStatus(SENSOR_DRUING_CALL_SPEAKER, 0);
        }
        private void flipOverMute_Checked(object sender, RoutedEventArgs e)
        {
            setStatus(SENSOR_INCOMING_MUTE, 1);
        }
        private void flipOverMute_Unchecked(object sender, RoutedEventArgs e)
        {
            setStatus(SENSOR_INCOMING_MUTE, 0);
        }
       
        /// <summary>
        /// Called from the listener's background thread, so the change is queued through the page's
        /// Dispatcher, because SupportedOrientations belongs to the page.
        /// </summary>
        public void SlideEventHandler(object sender, QWERTYEventArgs e)
        {
            switch (e.IsQWERTYSlideOut)
            {
                // A value of 1 means slid out and gives landscape; any other value is treated as
                // slid in.
                case QWERTY_SLIDE_OUT: //qwerty slide out
                    Dispatcher.BeginInvoke(() => { SupportedOrientations = SupportedPageOrientation.Landscape; });

                    break;
                default: //qwerty slide in
                    Dispatcher.BeginInvoke(() => { SupportedOrientations = SupportedPageOrientation.Portrait; });

                    break;
            }
        }
    }
}
