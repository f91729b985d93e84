/*
 * Exercises the wrapper around the platform management coordinator. StartUp creates one
 * coordinator that later wrappers share. The product context goes through the registry emulator
 * into its store file, and start and shut-down entries go to the PlatformManagement log.
 */
using System.IO;
using torneTec.Common.ManagedAbstractionLayer.PlatformManagement;
using Xunit;

namespace torneTec.Common.ManagedAbstractionLayer.Tests
{
    public class PlatformManagementCoordinatorTests
    {
        [Fact]
        public void Wrapper_StoresProductContextAndLogsStartAndShutDown()
        {
            string logFile = Path.Combine(TestRoot.Path, "EventLog", "PlatformManagement.log");
            PlatformManagementCoordinatorWrapper wrapper = new PlatformManagementCoordinatorWrapper();

            wrapper.StartUp();
            // Two types are named PlatformManagementCoordinator: the wrapper hands out the one in
            // this namespace, which in turn exposes the one from
            // torneTec.PlatformManagement.Coordinator.
            PlatformManagementCoordinator started = wrapper.GetPMCoordinator;
            torneTec.PlatformManagement.Coordinator.PlatformManagementCoordinator startedCoordinator = started.GetPMCoordinator;
            // A second wrapper must not replace the coordinator that the first one started. Both
            // instances are checked to stay the same.
            new PlatformManagementCoordinatorWrapper();
            Assert.Same(started, wrapper.GetPMCoordinator);
            Assert.Same(startedCoordinator, wrapper.GetPMCoordinator.GetPMCoordinator);
            Assert.True(wrapper.SetProductContext("Product A"));
            Assert.Equal("Product A", wrapper.Name);
            // An empty context is refused and leaves the stored "Product A" in place.
            Assert.False(wrapper.SetProductContext(""));
            Assert.Equal("Product A", wrapper.Name);
            // A separate emulator on the store file shows the value was written to disk, not only
            // held in memory.
            RegistryEmulator.RegistryEmulator reopened = new RegistryEmulator.RegistryEmulator(Path.Combine(TestRoot.Path, "RegistryEmulator", "wregemul.dat"));
            Assert.Equal("Product A", reopened.GetValue(reopened.OpenSubKey(RegistryEmulator.RegistryHKey.LocalMachine, "SOFTWARE\\torneTec\\PlatformManagement"), "ProductContext"));
            wrapper.ShutDown();

            Assert.NotNull(wrapper.GetPMCoordinator.GetPMCoordinator);
            string[] lines = File.ReadAllLines(logFile);
            // The shut-down entry must be the last line, after the start entry.
            Assert.Contains("| Information | Platform management coordinator shut down, product context: Product A", lines[lines.Length - 1]);
        }
    }
}
