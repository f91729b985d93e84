using torneTec.Common.ManagedAbstractionLayer.RegistryEmulator;
using System.Xml.Linq;

namespace torneTec.Common.ManagedAbstractionLayer
{     /// <summary>
      /// Provides a set of handy functions that is used by different configuration interfaces.
      /// </summary>
    public static class PCmnDsConfiguration
    {

        /// <summary>
        /// Reads the value named releaseGuid from key pathString under HKEY_LOCAL_MACHINE. The
        /// result is an empty string when the key or the value is missing. Opening the hive can
        /// still add its element and save the file.
        /// </summary>
        public static string CreateOnlineHelpPath(RegistryEmulator.RegistryEmulator emulator, string releaseGuid, string pathString)
        {
            // Retrieve the online help path
            string onlineHelpPath = string.Empty;
            XElement elem = emulator.OpenSubKey(RegistryHKey.LocalMachine, pathString);
            if (elem != null)
            {
                onlineHelpPath = emulator.GetValue(elem, releaseGuid);
            }

            return onlineHelpPath;
        }
    }
}
