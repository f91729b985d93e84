using System.Xml.Linq;
using torneTec.Common.ManagedAbstractionLayer;
using torneTec.Common.ManagedAbstractionLayer.EventLogSubstitute;
using torneTec.Common.ManagedAbstractionLayer.RegistryEmulator;

namespace torneTec.PlatformManagement.Coordinator
{
    /// <summary>
    /// Platform management coordinator: keeps the current Product Context in the registry
    /// and reports its start and shut-down to the event log.
    /// </summary>
    public class PlatformManagementCoordinator
    {
        /// <summary>
        /// Key below HKEY_LOCAL_MACHINE that holds the coordinator's values.
        /// </summary>
        private const string keyPath = "SOFTWARE\\torneTec\\PlatformManagement";

        private const string productContextValueName = "ProductContext";

        private const string eventSource = "PlatformManagement";

        // constructor:
        public PlatformManagementCoordinator()
        {
        }

        /// <summary>
        /// Writes the given Product Context into the registry
        /// </summary>
        /// <param name="productContext">The Product Context.</param>
        /// <returns>TRUE when written, FALSE for a null or empty Product Context.</returns>
        public bool SetProductContext(string productContext)
        {
            if (string.IsNullOrEmpty(productContext))
                return false;

            RegistryEmulator emulator = Global.GetEmulator();
            XElement key = emulator.EnsureSubKey(emulator.OpenHKey(RegistryHKey.LocalMachine), keyPath);
            emulator.SetValue(key, productContextValueName, productContext);
            return true;
        }

        /// <summary>
        /// Property that returns the name of current Product Context, string.Empty when none was set.
        /// </summary>
        public string Name
        {
            get
            {
                RegistryEmulator emulator = Global.GetEmulator();
                XElement key = emulator.OpenSubKey(RegistryHKey.LocalMachine, keyPath);
                return (key != null) ? emulator.GetValue(key, productContextValueName) : string.Empty;
            }
        }

        /// <summary>
        /// Function to start the PMC.
        /// </summary>
        public void StartUp()
        {
            EventLog.WriteEntry(eventSource, "Platform management coordinator started, product context: " + Name, EventLogEntryType.Information);
        }

        /// <summary>
        /// Function to shut-down the PMC.
        /// </summary>
        public void ShutDown()
        {
            EventLog.WriteEntry(eventSource, "Platform management coordinator shut down, product context: " + Name, EventLogEntryType.Information);
        }
    }
}
