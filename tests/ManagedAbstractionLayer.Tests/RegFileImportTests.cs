/*
 * Tests ApplyRegFile, which imports .reg text into the shared emulator. A "Windows Registry Editor
 * Version 5.00" file is applied section by section, including value and key deletions. A REGEDIT4
 * file is refused without changes, and a missing file returns false.
 */
using System.IO;
using System.Xml.Linq;
using torneTec.Common.ManagedAbstractionLayer.RegistryEmulator;
using Xunit;

namespace torneTec.Common.ManagedAbstractionLayer.Tests
{
    public class RegFileImportTests
    {
        private static string WriteRegFile(string name, params string[] lines)
        {
            // The file is written with CRLF line ends and a final CRLF.
            string file = Path.Combine(TestRoot.Path, name);
            File.WriteAllText(file, string.Join("\r\n", lines) + "\r\n");
            return file;
        }

        [Fact]
        public void ApplyRegFile_ImportsKeysValuesAndDeletions()
        {
            // Covers the default value "@", a '#' line inside a section, escaped backslash and
            // quotes, a dword, a hex list continued by a trailing backslash onto an indented line,
            // and a hex(7) multi-string. It also repeats a section to delete a value, deletes a
            // key with [-...], and uses a second hive.
            string file = WriteRegFile("import.reg",
                "Windows Registry Editor Version 5.00",
                "",
                "[HKEY_LOCAL_MACHINE\\SOFTWARE\\RegImport\\Settings]",
                "@=\"default text\"",
                "\"Name\"=\"torneTec\"",
                "# comment inside the section",
                "\"Path\"=\"c:\\\\dir \\\"x\\\"\"",
                "\"Old\"=\"x\"",
                "\"Count\"=dword:0000001e",
                "\"Bin\"=hex:0a,0b,\\",
                "  0c",
                "\"List\"=hex(7):61,00,00,00,62,00,00,00,00,00",
                "",
                "[HKEY_LOCAL_MACHINE\\SOFTWARE\\RegImport\\Obsolete]",
                "\"Any\"=\"y\"",
                "",
                "[HKEY_LOCAL_MACHINE\\SOFTWARE\\RegImport\\Settings]",
                "\"Old\"=-",
                "",
                "[-HKEY_LOCAL_MACHINE\\SOFTWARE\\RegImport\\Obsolete]",
                "",
                "[HKEY_CLASSES_ROOT\\.regimport]",
                "@=\"regimportfile\"");
            // The keys under RegImport are used only by this test, so the shared store does not
            // disturb the checks.
            RegistryEmulator.RegistryEmulator emulator = Global.GetEmulator();

            Assert.True(emulator.ApplyRegFile(file));

            XElement key = emulator.OpenSubKey(RegistryHKey.LocalMachine, "SOFTWARE\\RegImport\\Settings");
            Assert.Equal("default text", emulator.GetValue(key));
            Assert.Equal("torneTec", emulator.GetValue(key, "Name"));
            // The .reg text c:\\dir \"x\" must unescape to c:\dir "x".
            Assert.Equal("c:\\dir \"x\"", emulator.GetValue(key, "Path"));
            // dword:0000001e is hexadecimal: 0x1e is 30, read back as a uint.
            Assert.Equal(30u, emulator.GetValue(key, "Count", RegistryValueKind.Dword));
            // The indented "0c" line is joined to the previous hex list, which gives three bytes.
            Assert.Equal(new byte[] { 0x0A, 0x0B, 0x0C }, emulator.GetValue(key, "Bin", RegistryValueKind.Binary));
            // hex(7) holds UTF-16LE text: 61 00, 00 00, 62 00, 00 00 and a closing 00 00 give "a"
            // and "b".
            Assert.Equal(new string[] { "a", "b" }, emulator.GetValue(key, "List", RegistryValueKind.MultiString));
            // "Old" was set in the first Settings section and removed by the repeated one, so the
            // sections are applied in file order.
            Assert.DoesNotContain("Old", emulator.GetValueNames(key));
            // Obsolete, together with its value, was removed by the [-...] line, so only Settings
            // is left.
            Assert.Equal(new string[] { "Settings" }, emulator.GetSubKeyNames(emulator.OpenSubKey(RegistryHKey.LocalMachine, "SOFTWARE\\RegImport")));
            Assert.Equal("regimportfile", emulator.GetValue(emulator.OpenSubKey(RegistryHKey.ClassesRoot, ".regimport")));
        }

        [Fact]
        public void ApplyRegFile_RefusesLegacyAndMissingFiles()
        {
            string file = WriteRegFile("legacy.reg",
                "REGEDIT4",
                "",
                "[HKEY_LOCAL_MACHINE\\SOFTWARE\\RegLegacy]",
                "\"Name\"=\"x\"");
            RegistryEmulator.RegistryEmulator emulator = Global.GetEmulator();

            // The REGEDIT4 header is refused before any key is created, as the null lookup below
            // confirms.
            Assert.False(emulator.ApplyRegFile(file));
            Assert.Null(emulator.OpenSubKey(RegistryHKey.LocalMachine, "SOFTWARE\\RegLegacy"));
            Assert.False(emulator.ApplyRegFile(Path.Combine(TestRoot.Path, "missing.reg")));
        }
    }
}
