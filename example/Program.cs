/*
 * Exercises the abstraction layer with six command-line arguments. It initialises the layer on an
 * application-data root, applies a .reg file to the registry emulator and prints an online help
 * path. It then sets and reads back a Product Context between the coordinator's start-up and
 * shut-down, and lists the processes that match a name.
 */
using System;
using torneTec.Common.ManagedAbstractionLayer.PlatformManagement;
using torneTec.Common.ManagedAbstractionLayer.XIL_LxSysCalls;

namespace torneTec.Common.ManagedAbstractionLayer.Example
{
    /// <summary>
    /// Example host: plays the part of torneTec's platform, which loads the abstraction layer and the PMC plug-in.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Any other argument count prints the usage line and returns exit code 1 before
            // anything is initialised.
            if (args.Length != 6)
            {
                Console.WriteLine("usage: <appDataRoot> <file.reg> <releaseGuid> <helpKeyPath> <productContext> <processName>");
                return 1;
            }

            // Runs before every Global.GetEmulator call below.
            Global.InitializeAbstractionLayer(args[0]);
            Console.WriteLine("ApplyRegFile: " + Global.GetEmulator().ApplyRegFile(args[1]));
            Console.WriteLine("Online help path: " + PCmnDsConfiguration.CreateOnlineHelpPath(Global.GetEmulator(), args[2], args[3]));

            PlatformManagementCoordinatorWrapper coordinator = new PlatformManagementCoordinatorWrapper();
            coordinator.StartUp();
            Console.WriteLine("SetProductContext: " + coordinator.SetProductContext(args[4]));
            Console.WriteLine("Product context: " + coordinator.Name);
            coordinator.ShutDown();

            // The using block disposes procManagement even if the enumeration throws.
            using (ProcManagement procManagement = new ProcManagement())
            {
                procManagement.getNewLxProcInfo();
                int count = procManagement.getCount4Procs(args[5]);
                Console.WriteLine("Processes named " + args[5] + ": " + count);

                string procId = string.Empty;
                string path = string.Empty;
                string parameters = string.Empty;
                // Index i starts at 1 and grows until the lookup returns false, and each pass
                // overwrites the same three ref strings.
                for (int i = 1; procManagement.getProcIdAndPathForProcess(args[5], i, ref procId, ref path, ref parameters); i++)
                {
                    Console.WriteLine("  PID " + procId + ", path " + path + ", parameters " + parameters);
                }
            }

            return 0;
        }
    }
}
