/*
 * Tests the XML-backed registry emulator on its own store files. Values of several kinds are
 * written, then read back through a new instance on the same file. The checks cover
 * case-insensitive lookup with the original key name kept, the default value, removal, store paths
 * with uppercase letters or relative to the current directory, key names that are not valid XML
 * names, and argument type checks.
 */
using System;
using System.IO;
using System.Xml.Linq;
using torneTec.Common.ManagedAbstractionLayer.RegistryEmulator;
using Xunit;

namespace torneTec.Common.ManagedAbstractionLayer.Tests
{
    public class RegistryEmulatorTests
    {
        private static string NewRegistryFile()
        {
            // A fresh random file per test keeps these keys apart from other tests and from the
            // shared Global store.
            return Path.Combine(TestRoot.Path, "registrytests", Guid.NewGuid().ToString("N") + ".dat");
        }

        [Fact]
        public void KeysAndValues_AreKeptInTheFile()
        {
            string file = NewRegistryFile();
            RegistryEmulator.RegistryEmulator emulator = new RegistryEmulator.RegistryEmulator(file);
            XElement key = emulator.EnsureSubKey(emulator.OpenHKey(RegistryHKey.LocalMachine), "SOFTWARE\\torneTec\\Test");
            emulator.EnsureSubKey(key, "Child");
            emulator.EnsureSubKey(key, "Obsolete");
            emulator.SetValue(key, "Text", "hello");
            // 4,000,000,000 is above int.MaxValue (2,147,483,647), so a Dword must round-trip as
            // an unsigned 32-bit value.
            emulator.SetValue(key, "Count", (uint)4000000000, RegistryValueKind.Dword);
            emulator.SetValue(key, "Data", new byte[] { 0x0A, 0xFF }, RegistryValueKind.Binary);
            emulator.SetValue(key, "List", new string[] { "one", "two" }, RegistryValueKind.MultiString);
            // The name "@" sets the key's default value. GetValueNames lists it as "__default__".
            emulator.SetValue(key, "@", "default");
            emulator.SetValue(key, "Gone", "x");
            emulator.RemoveValue(key, "Gone");
            emulator.RemoveSubKey(key, "Obsolete");

            // No save call is made, yet a second instance on the same file sees every change, so
            // the changes are already on disk at this point.
            RegistryEmulator.RegistryEmulator reopened = new RegistryEmulator.RegistryEmulator(file);
            // The path is given in other casing and still resolves. GetOriginalKeyName returns the
            // casing used when the key was created.
            XElement readKey = reopened.OpenSubKey(RegistryHKey.LocalMachine, "software\\TORNETEC\\test");

            Assert.Equal("Test", reopened.GetOriginalKeyName(readKey));
            Assert.Equal(new string[] { "Child" }, reopened.GetSubKeyNames(readKey));
            // Names are listed in the order they were set. "Gone" is absent after its removal.
            Assert.Equal(new string[] { "Text", "Count", "Data", "List", "__default__" }, reopened.GetValueNames(readKey));
            Assert.Equal("hello", reopened.GetValue(readKey, "Text"));
            Assert.Equal(4000000000u, reopened.GetValue(readKey, "Count", RegistryValueKind.Dword));
            Assert.Equal(new byte[] { 0x0A, 0xFF }, reopened.GetValue(readKey, "Data", RegistryValueKind.Binary));
            Assert.Equal(new string[] { "one", "two" }, reopened.GetValue(readKey, "List", RegistryValueKind.MultiString));
            Assert.Equal("default", reopened.GetValue(readKey));
            // A missing value reads as an empty string.
            Assert.Equal(string.Empty, reopened.GetValue(readKey, "Gone"));

            // Copies the store into a directory with uppercase letters, then opens it by a bare
            // name relative to the current directory. Both must load the same data.
            string upperCaseFile = Path.Combine(TestRoot.Path, "registrytests", "Upper", "Store.dat");
            Directory.CreateDirectory(Path.GetDirectoryName(upperCaseFile));
            File.Copy(file, upperCaseFile);
            string currentDirectory = Directory.GetCurrentDirectory();
            // The current directory is changed so that the bare file name in the loop resolves to
            // the original store.
            Directory.SetCurrentDirectory(Path.GetDirectoryName(file));
            try
            {
                foreach (string storePath in new string[] { upperCaseFile, Path.GetFileName(file) })
                {
                    RegistryEmulator.RegistryEmulator copy = new RegistryEmulator.RegistryEmulator(storePath);
                    Assert.Equal("hello", copy.GetValue(copy.OpenSubKey(RegistryHKey.LocalMachine, "SOFTWARE\\torneTec\\Test"), "Text"));
                }
            }
            finally
            {
                // Restored in finally because the current directory is process-wide and shared
                // with the other tests.
                Directory.SetCurrentDirectory(currentDirectory);
            }
        }

        [Fact]
        public void KeyNames_NotValidInXml_KeepTheirOriginalName()
        {
            RegistryEmulator.RegistryEmulator emulator = new RegistryEmulator.RegistryEmulator(NewRegistryFile());
            XElement root = emulator.OpenHKey(RegistryHKey.CurrentUser);
            // "1st Key" starts with a digit and holds a space, neither allowed in an XML element
            // name. The key must still list and open under that name.
            emulator.EnsureSubKey(root, "1st Key");
            emulator.EnsureSubKey(root, "xmlKey");

            Assert.Equal(new string[] { "1st Key", "xmlKey" }, emulator.GetSubKeyNames(root));
            Assert.NotNull(emulator.OpenSubKey(root, "1st Key"));
        }

        [Fact]
        public void InvalidArguments_Throw()
        {
            RegistryEmulator.RegistryEmulator emulator = new RegistryEmulator.RegistryEmulator(NewRegistryFile());
            XElement key = emulator.EnsureSubKey(emulator.OpenHKey(RegistryHKey.LocalMachine), "SOFTWARE\\Child");

            // A Dword given as an int and Binary data given as a string are both rejected.
            Assert.Throws<ArgumentException>(() => emulator.SetValue(key, "Count", 5, RegistryValueKind.Dword));
            Assert.Throws<ArgumentException>(() => emulator.SetValue(key, "Data", "0A", RegistryValueKind.Binary));
            // Unlike the single name "Obsolete" removed in the first test, a path with a backslash
            // is rejected by RemoveSubKey.
            Assert.Throws<ArgumentException>(() => emulator.RemoveSubKey(emulator.OpenHKey(RegistryHKey.LocalMachine), "SOFTWARE\\Child"));
        }
    }
}
