/*
 * Checks that CreateOnlineHelpPath reads a value named by a GUID string under the given key of
 * HKEY_LOCAL_MACHINE, and that it returns an empty string when that key is missing.
 */
using System.IO;
using System.Xml.Linq;
using torneTec.Common.ManagedAbstractionLayer.RegistryEmulator;
using Xunit;

namespace torneTec.Common.ManagedAbstractionLayer.Tests
{
    public class OnlineHelpTests
    {
        [Fact]
        public void CreateOnlineHelpPath_ReadsReleaseValueOrEmpty()
        {
            string helpFile = Path.Combine(TestRoot.Path, "help", "index.html");
            RegistryEmulator.RegistryEmulator emulator = Global.GetEmulator();
            XElement key = emulator.EnsureSubKey(emulator.OpenHKey(RegistryHKey.LocalMachine), "SOFTWARE\\torneTec\\Help");
            // The help file path is stored under the GUID as the value name. It goes into the
            // shared Global store.
            emulator.SetValue(key, "{0a1b2c3d-0000-4000-8000-000000000001}", helpFile);

            Assert.Equal(helpFile, PCmnDsConfiguration.CreateOnlineHelpPath(emulator, "{0a1b2c3d-0000-4000-8000-000000000001}", "SOFTWARE\\torneTec\\Help"));
            // No key NoHelp exists, so the result is an empty string, not null or an exception.
            Assert.Equal(string.Empty, PCmnDsConfiguration.CreateOnlineHelpPath(emulator, "{0a1b2c3d-0000-4000-8000-000000000001}", "SOFTWARE\\torneTec\\NoHelp"));
        }
    }
}
