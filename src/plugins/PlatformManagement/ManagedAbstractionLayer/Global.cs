/*
 * Keeps one shared RegistryEmulator for the process: InitializeAbstractionLayer builds it once
 * under a data root, and GetEmulator hands it out, throwing until that has run.
 */
using torneTec.Common.ManagedAbstractionLayer.RegistryEmulator;
using System;
using torneTec.Common.ManagedAbstractionLayer.EventLogSubstitute;
using System.IO;

namespace torneTec.Common.ManagedAbstractionLayer
{
    public static class Global
    {
        static RegistryEmulator.RegistryEmulator registryEmulator = null;

        public static void InitializeAbstractionLayer(string appDataRootPath)
        {
            appDataRootPath = appDataRootPath.ToLower();

            // Later calls are ignored, even with a different root path.
            if (registryEmulator == null)
            {
                // Set up first because the emulator writes its key and value changes to EventLog.
                EventLog.Initialize(Path.Combine(appDataRootPath, "EventLog"));

                registryEmulator = new RegistryEmulator.RegistryEmulator(Path.Combine(appDataRootPath,"RegistryEmulator","wregemul.dat"));
            }
        }

        public static RegistryEmulator.RegistryEmulator GetEmulator()
        {
            if(registryEmulator == null)
                throw new Exception("AbstractionLayer was not initialized.");
            return registryEmulator;
        }

    }
}
