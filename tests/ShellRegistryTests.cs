using System.Text;
using BRARIBEX.Shell.Registry;
using WindowsPhone.StandIn;
using Xunit;

namespace AttentivePhone.Tests
{
    [Collection("Device")]
    public class ShellRegistryTests
    {
        private const string SUBKEY = "Software\\Tests";
        private static readonly BRARIBEXRegistry.E_HKEY HKLM = BRARIBEXRegistry.E_HKEY.E_HKEY_LOCAL_MACHINE;

        private static BRARIBEXRegistry Open()
        {
            CRegRwClass.ResetDevice();
            Phone.Reset();
            BRARIBEXRegistry registry = new BRARIBEXRegistry("Tests");
            Assert.Equal(0u, registry.Init());
            return registry;
        }

        [Fact]
        public void DwordWrittenIsReadBack()
        {
            BRARIBEXRegistry registry = Open();
            // The value is above int.MaxValue, so the round trip checks the whole unsigned 32-bit
            // range.
            Assert.True(registry.RegistrySetDWORD(HKLM, SUBKEY, "Count", 0xB9D548DCu));
            uint data;
            Assert.True(registry.RegistryGetDWORD(HKLM, SUBKEY, "Count", out data));
            Assert.Equal(0xB9D548DCu, data);
            // Another root is another store.
            Assert.False(registry.RegistryGetDWORD(BRARIBEXRegistry.E_HKEY.E_HKEY_CURRENT_USER, SUBKEY, "Count", out data));
            Assert.Equal(0u, registry.Deinit());
        }

        [Fact]
        public void StringWrittenIsReadBackAndFlushed()
        {
            BRARIBEXRegistry registry = Open();
            Assert.True(registry.RegistrySetString(HKLM, SUBKEY, "Name", "attentive"));
            // Flushing the root between the write and the read shows the value is still there
            // after a flush.
            Assert.True(registry.RegFlushKey(HKLM));
            StringBuilder data;
            Assert.True(registry.RegistryGetString(HKLM, SUBKEY, "Name", out data));
            Assert.Equal("attentive", data.ToString());
        }

        [Fact]
        public void MissingValueReadsFalseWithZero()
        {
            BRARIBEXRegistry registry = Open();
            Assert.True(registry.RegistrySetString(HKLM, SUBKEY, "Name", "text"));
            // Starting at 7 lets the next assert prove that a miss writes 0 into the out value
            // rather than leaving it alone.
            uint data = 7;
            Assert.False(registry.RegistryGetDWORD(HKLM, SUBKEY, "Missing", out data));
            Assert.Equal(0u, data);
            // A string value is no DWORD.
            Assert.False(registry.RegistryGetDWORD(HKLM, SUBKEY, "Name", out data));
            StringBuilder text;
            Assert.False(registry.RegistryGetString(HKLM, SUBKEY, "Missing", out text));
            // On a miss the out builder is an empty StringBuilder, not null, so ToString can be
            // called safely.
            Assert.Equal("", text.ToString());
        }

        [Fact]
        public void NamesLongerThanMaxStrlenAreRefused()
        {
            BRARIBEXRegistry registry = Open();
            // The limit is inclusive: MAX_STRLEN characters are accepted and MAX_STRLEN + 1 are
            // refused, whether in the subkey, the value name or the string data.
            string longest = new string('k', BRARIBEXRegistry.MAX_STRLEN);
            string tooLong = longest + "k";
            uint data;

            Assert.False(registry.RegistrySetDWORD(HKLM, tooLong, "Value", 1));
            Assert.False(registry.RegistrySetDWORD(HKLM, SUBKEY, tooLong, 1));
            Assert.False(registry.RegistrySetString(HKLM, SUBKEY, "Value", tooLong));
            // Reads under SUBKEY, so it shows that none of the refused writes left a DWORD named
            // Value there.
            Assert.False(registry.RegistryGetDWORD(HKLM, SUBKEY, "Value", out data));

            // Uses the longest allowed subkey and value name in one call to show that both limits
            // can be met at the same time.
            Assert.True(registry.RegistrySetDWORD(HKLM, longest, longest, 5));
            Assert.True(registry.RegistryGetDWORD(HKLM, longest, longest, out data));
            Assert.Equal(5u, data);
            Assert.True(registry.RegistrySetString(HKLM, SUBKEY, "Value", longest));
        }

        [Fact]
        public void IsBRARIBEXDeviceActsByActionType()
        {
            BRARIBEXRegistry registry = Open();
            string notice = LocalizedStrings.GetResourceString("AutoTranslated_IDS_NOT_BRARIBEX_DEVICE");

            Assert.False(registry.IsBRARIBEXDevice(BRARIBEXRegistry.ACTION_TYPE.AT_NOACTION));
            Assert.Empty(Phone.Messages);
            Assert.False(Phone.HasExited);

            Assert.False(registry.IsBRARIBEXDevice(BRARIBEXRegistry.ACTION_TYPE.AT_NOTIFY));
            Assert.Equal(new[] { notice }, Phone.Messages);
            Assert.False(Phone.HasExited);

            // Clears the messages and the exit flag so each case is checked on its own.
            Phone.Reset();
            Assert.False(registry.IsBRARIBEXDevice(BRARIBEXRegistry.ACTION_TYPE.AT_CLOSEAP));
            Assert.Empty(Phone.Messages);
            Assert.True(Phone.HasExited);

            Phone.Reset();
            // With no argument, the failed check both shows the notice and exits, the same as
            // AT_NOTIFY together with AT_CLOSEAP.
            Assert.False(registry.IsBRARIBEXDevice());
            Assert.Equal(new[] { notice }, Phone.Messages);
            Assert.True(Phone.HasExited);
        }

        [Fact]
        public void GetVersionInfoAnswersTheDeviceText()
        {
            BRARIBEXRegistry registry = Open();
            CRegRwClass.VersionTexts["OSVersion"] = "7.10.8107";
            StringBuilder version;
            Assert.True(registry.GetVersionInfo("OSVersion", out version));
            Assert.Equal("7.10.8107", version.ToString());
            Assert.False(registry.GetVersionInfo("Unknown", out version));
        }

        [Fact]
        public void InstalledApplicationExistsAndLaunches()
        {
            BRARIBEXRegistry registry = Open();
            const string product = "{5B04B775-356B-4AA0-AAF8-6491FFEA5611}";
            Assert.False(registry.IsAPExist(product));
            Assert.False(registry.LaunchAP(product));

            CRegRwClass.InstalledProducts.Add(product);
            Assert.True(registry.IsAPExist(product));
            Assert.True(registry.LaunchAP(product));
            Assert.Equal(new[] { product }, CRegRwClass.LaunchedProducts);
        }

        [Fact]
        public void LocalizedStringsReadTheLibraryResources()
        {
            Assert.False(string.IsNullOrEmpty(LocalizedStrings.GetResourceString("AutoTranslated_IDS_NOT_BRARIBEX_DEVICE")));
            // An unknown key answers null rather than an empty string.
            Assert.Null(LocalizedStrings.GetResourceString("NoSuchKey"));
        }
    }
}
