/*
 * The constructor resets the registry, the phone and the sensor device, and Start sets the device
 * info before creating App, raising Launch and navigating to the DefaultTask page named in
 * WMAppManifest.xml. Checkbox taps are checked against the sensor state and the SensorFramework
 * registry values, read back through BRARIBEXRegistry as a caller would. The keyboard-slide tests
 * change Sensor.SlideOut and wait for the app's listening thread to deliver the change through the
 * dispatcher. Dispose closes any app still open so that its thread ends with the test.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using BRARIBEX.Common.Controls;
using BRARIBEX.Shell.Registry;
using Microsoft.Phone.Controls;
using WindowsPhone.StandIn;
using Xunit;
using Sensor = AttentivePhone.GetInterface.MyBRARIBEXSensorSetting;

namespace AttentivePhone.Tests
{
    /// <summary>
    /// AttentivePhone started as the phone starts it (App created, Launching raised, the manifest's
    /// first page navigated to) on a fresh stand-in device, then used through the touch screen,
    /// the keyboard slide and the phone's lifetime events.
    /// </summary>
    [Collection("Device")]
    public class AttentivePhoneTests : IDisposable
    {
        /// <summary>
        /// Sensor ids as the tests pass them to SetSensor and IsSensorOn.
        /// </summary>
        private const uint MUTE = 0, BE_POLITE = 1, POCKET = 2, SPEAKER = 0x64;
        private const string SUBKEY = @"ControlPanel\SensorFramework";
        /// <summary>
        /// Caps every wait on the listening thread and the dispatcher.
        /// </summary>
        private static readonly TimeSpan TIMEOUT = TimeSpan.FromSeconds(5);

        private App m_app;
        /// <summary>
        /// Set by Close so that Dispose never closes the same run twice.
        /// </summary>
        private bool m_closed;

        public AttentivePhoneTests()
        {
            // Every test starts from an empty registry, a reset phone and a reset sensor device.
            CRegRwClass.ResetDevice();
            Phone.Reset();
            Sensor.ResetDevice();
        }

        public void Dispose()
        {
            // Ends the run, so that the app's listening thread ends too.
            if (m_app != null && !m_closed)
            {
                Close();
            }
        }

        [Fact]
        public void StartShowsTheSettingsAsTheDeviceReportsThem()
        {
            // Sensors are set before Start, because the page reads them when it is shown.
            Sensor.SetSensor(BE_POLITE, true);
            Sensor.SetSensor(SPEAKER, true);

            Start(0, 0);

            List<string> texts = ScreenTexts();
            Assert.Contains("attentive phone", texts);
            Assert.Contains("SETTINGS", texts);
            Assert.Equal(new[] { "Quiet ring on pick-up", "Pocket mode", "Flip over for speaker", "Flip over to mute" },
                CheckBoxes().Select(Label));
            // The ticks follow the label order: the first box reflects BE_POLITE and the third
            // reflects SPEAKER.
            Assert.Equal(new bool?[] { true, false, true, false }, CheckBoxes().Select(b => b.IsChecked));
            Assert.Contains("Lower the ring volume when you pick up the phone.", texts);
            Assert.Contains("Ring louder while the phone is in a pocket or a bag.", texts);
            Assert.Contains("Turn the phone face down during a call to switch to the speaker.", texts);
            Assert.Contains("Turn the phone face down to mute the ring of an incoming call.", texts);
        }

        [Fact]
        public void PocketModeWritesPSNRSettingWhole()
        {
            Start(0, 0);

            Tap("Pocket mode");
            Assert.True(Sensor.IsSensorOn(POCKET));
            // PSNRSetting is written as a whole value: 1 when on and 0 when off.
            Assert.Equal(1u, ReadRegistry("PSNRSetting"));

            Tap("Pocket mode");
            Assert.False(Sensor.IsSensorOn(POCKET));
            Assert.Equal(0u, ReadRegistry("PSNRSetting"));
        }

        [Fact]
        public void BePoliteSpeakerAndMuteChangeOnlyTheirOwnGSNRBit()
        {
            // Presets a bit that no checkbox owns. The checkboxes set 0x2, then 0x4, then 0x1,
            // giving 0x8 → 0xA → 0xE → 0xF, and unticking clears them in the same order, giving
            // 0xD, 0x9, 0x8, while the preset bit stays.
            WriteRegistry("GSNRSetting", 0x8);
            Start(0, 0);

            Tap("Quiet ring on pick-up");
            Assert.Equal(0xAu, ReadRegistry("GSNRSetting"));
            Tap("Flip over for speaker");
            Assert.Equal(0xEu, ReadRegistry("GSNRSetting"));
            Tap("Flip over to mute");
            Assert.Equal(0xFu, ReadRegistry("GSNRSetting"));
            Assert.True(Sensor.IsSensorOn(BE_POLITE) && Sensor.IsSensorOn(SPEAKER) && Sensor.IsSensorOn(MUTE));

            Tap("Quiet ring on pick-up");
            Assert.Equal(0xDu, ReadRegistry("GSNRSetting"));
            Tap("Flip over for speaker");
            Assert.Equal(0x9u, ReadRegistry("GSNRSetting"));
            Tap("Flip over to mute");
            Assert.Equal(0x8u, ReadRegistry("GSNRSetting"));
            Assert.False(Sensor.IsSensorOn(BE_POLITE) || Sensor.IsSensorOn(SPEAKER) || Sensor.IsSensorOn(MUTE));
        }

        [Fact]
        public void SlidingTheKeyboardTurnsThePage()
        {
            MainPage page = Start(1, 0);
            // The session must be open before the slide moves, so that the change is heard.
            WaitFor(() => GetInterface.comClass.IsSessionOpen);
            Assert.False(IsLandscape(page));

            Sensor.SlideOut = true;
            RunSlideChange();
            Assert.True(IsLandscape(page));

            Sensor.SlideOut = false;
            RunSlideChange();
            Assert.False(IsLandscape(page));
        }

        [Fact]
        public void DeviceWithoutKeyboardOrDualSpeakerStaysPortrait()
        {
            MainPage page = Start(0, 0);

            // Without a keyboard or a dual speaker the page allows only portrait, and no listening
            // thread is started.
            Assert.Equal(SupportedPageOrientation.Portrait, page.SupportedOrientations);
            Assert.False(IsLandscape(page));
            Assert.Null(GetInterface.comClass.ListenerThread);
        }

        [Fact]
        public void ComingBackToThePageReadsTheSlidePositionAgain()
        {
            MainPage page = Start(1, 0);
            Deactivate();

            // The slide moves while the app is deactivated, so only the read made on Activate can
            // turn the page.
            Sensor.SlideOut = true;
            Activate();

            Assert.True(IsLandscape(page));
        }

        [Fact]
        public void DeactivateAndCloseEndTheSlideSession()
        {
            // Each way of leaving runs on its own fresh start, with the same checks.
            foreach (Action leave in new Action[] { Deactivate, Close })
            {
                Start(1, 0);
                GetInterface.MyBRARIBEXSensorSetting session = GetInterface.comClass;
                WaitFor(() => session.ListenerThread != null);
                // A wait still blocked does not keep the closed app's process alive.
                Assert.True(session.ListenerThread.IsBackground);

                leave();

                Assert.False(session.IsSessionOpen);
                // After leaving, the thread has to end by itself within TIMEOUT.
                Assert.True(session.ListenerThread.Join(TIMEOUT));
            }
        }

        [Fact]
        public void ListeningStartedAgainOnTheKeptInstanceGetsEachSlideOnce()
        {
            GetInterface.comClass = new GetInterface.MyBRARIBEXSensorSetting();
            // Puts a fresh instance in both fields, so comClass refers to this session.
            GetInterface.comInterface = GetInterface.comClass;
            GetInterface.MyBRARIBEXSensorSetting session = GetInterface.comClass;
            int slides = 0;
            QWERTYSlideEvents.QWERTYEventHandler counted = (sender, e) => Interlocked.Increment(ref slides);
            QWERTYSlideEvents events = QWERTYSlideEvents.GetInst();
            events.StartListening(counted);
            WaitFor(() => session.ListenerThread != null);
            Thread first = session.ListenerThread;

            events.StopListening();
            events.StartListening(counted);
            // Stopping and starting again on the same instance must replace the first thread with
            // a new one.
            WaitFor(() => session.ListenerThread != first);
            Sensor.SlideOut = true;
            WaitFor(() => slides > 0);

            int iResultCode;
            // The session's event is ended before listening stops, and then both threads have to
            // finish within TIMEOUT.
            session.EndEvent(out iResultCode);
            events.StopListening();
            Assert.True(first.Join(TIMEOUT) && session.ListenerThread.Join(TIMEOUT));
            // Listening was started twice, yet the one slide is counted exactly once.
            Assert.Equal(1, slides);
        }

        [Fact]
        public void GermanTextGetsTallerFlipItemsAndALargerMuteGap()
        {
            CultureInfo culture = CultureInfo.CurrentUICulture;
            CultureInfo.CurrentUICulture = new CultureInfo("de-DE");
            try
            {
                Start(0, 0);
            }
            finally
            {
                // The culture is restored in finally so later tests are unaffected; the layout
                // chosen at start stays.
                CultureInfo.CurrentUICulture = culture;
            }

            List<CompCtrlCheckBox> items = TestTree.Find<CompCtrlCheckBox>(m_app.RootVisual);
            // In German the two flip items are 123 high instead of 98, and the mute item's sub
            // text gets 75 instead of 65.
            Assert.Equal(new double[] { 98, 98, 123, 123 }, items.Select(i => i.Height));
            Assert.Equal(new double[] { 65, 65, 65, 75 }, items.Select(i => i.CustomSubTextHeight));
        }

        // ---- the phone ----

        private MainPage Start(int hasKeyboard, int hasDualSpeaker)
        {
            DEVICE_INFO_STRUCTURE device = new DEVICE_INFO_STRUCTURE();
            device.iHasKeyboard = hasKeyboard;
            device.iHasDualSpeaker = hasDualSpeaker;
            // Device info has to be in place before App is created.
            Sensor.DeviceInfo = device;

            // Reads the start page from the manifest copied beside the test binary, as the phone
            // would.
            XElement task = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Properties", "WMAppManifest.xml"))
                .Descendants().First(e => e.Name.LocalName == "DefaultTask");
            m_app = new App();
            m_closed = false;
            // Launch is raised before the first navigation, and DoEvents lets the navigation
            // finish before Content is read.
            Lifetime.Launch();
            m_app.RootFrame.Navigate(new Uri("/" + (string)task.Attribute("NavigationPage"), UriKind.Relative));
            Phone.DoEvents();
            return (MainPage)m_app.RootFrame.Content;
        }

        private void Deactivate()
        {
            Lifetime.Deactivate();
            Phone.DoEvents();
        }

        private void Activate()
        {
            Lifetime.Activate();
            Phone.DoEvents();
        }

        private void Close()
        {
            Lifetime.Close();
            Phone.DoEvents();
            m_closed = true;
        }

        // The slide change reaches the page from the app's listening thread through the dispatcher.
        private static void RunSlideChange()
        {
            // Blocks until the listening thread queues work, and fails if none comes within
            // TIMEOUT.
            Assert.True(Phone.WaitForWork(TIMEOUT));
            Phone.DoEvents();
        }

        private static void WaitFor(Func<bool> condition)
        {
            // Polls every 10 ms and fails with "timed out" once TIMEOUT has passed.
            DateTime end = DateTime.UtcNow + TIMEOUT;
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < end, "timed out");
                Thread.Sleep(10);
            }
        }

        private static bool IsLandscape(PhoneApplicationPage page)
        {
            // Orientation is a flag set, so any landscape variant counts.
            return (page.Orientation & PageOrientation.Landscape) != 0;
        }

        // ---- the screen ----

        private void Tap(string label)
        {
            // DoEvents lets the checkbox's handlers reach the sensor and the registry before the
            // test reads them.
            TouchScreen.Tap(CheckBoxes().Single(b => Label(b) == label));
            Phone.DoEvents();
        }

        private List<CheckBox> CheckBoxes()
        {
            return TestTree.Find<CheckBox>(m_app.RootVisual);
        }

        private static string Label(CheckBox box)
        {
            return ((TextBlock)box.Content).Text;
        }

        private List<string> ScreenTexts()
        {
            return TestTree.Find<TextBlock>(m_app.RootVisual).Select(t => t.Text).ToList();
        }

        // ---- the registry, as a library caller reads and writes it ----

        private static uint ReadRegistry(string name)
        {
            uint value;
            // The result is asserted so that a failed read fails the test instead of returning 0.
            Assert.True(new BRARIBEXRegistry("Tests").RegistryGetDWORD(BRARIBEXRegistry.E_HKEY.E_HKEY_LOCAL_MACHINE, SUBKEY, name, out value));
            return value;
        }

        private static void WriteRegistry(string name, uint value)
        {
            Assert.True(new BRARIBEXRegistry("Tests").RegistrySetDWORD(BRARIBEXRegistry.E_HKEY.E_HKEY_LOCAL_MACHINE, SUBKEY, name, value));
        }
    }
}
