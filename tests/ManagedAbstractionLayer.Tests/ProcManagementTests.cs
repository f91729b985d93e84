/*
 * Tests the Linux process list. A real sleep process with an unusual argument is started, found by
 * name and parameter in a fresh snapshot, and walked by 1-based index. Splitting a parameter
 * string by index is checked as well, including past-the-end, zero and null input.
 */
using System.Diagnostics;
using torneTec.Common.ManagedAbstractionLayer.XIL_LxSysCalls;
using Xunit;

namespace torneTec.Common.ManagedAbstractionLayer.Tests
{
    public class ProcManagementTests
    {
        [Fact]
        public void ProcessList_FindsStartedProcessAndItsParameter()
        {
            // 313.37 seconds is an argument unlikely on other sleep processes, and long enough for
            // the test to run.
            using (Process sleep = Process.Start("sleep", "313.37"))
            using (ProcManagement procManagement = new ProcManagement())
            {
                try
                {
                    // The queries below read this snapshot, so it has to be taken after the sleep
                    // process has started.
                    procManagement.getNewLxProcInfo();

                    string procId = string.Empty;
                    Assert.True(procManagement.getCount4Procs("sleep") >= 1);
                    // Parameter number 1 must equal "313.37". The matching process id is written
                    // into procId as a string.
                    Assert.True(procManagement.getProcIDWithSpecialParameter("sleep", 1, "313.37", ref procId));
                    Assert.Equal(sleep.Id.ToString(), procId);

                    string foundId = string.Empty;
                    string path = string.Empty;
                    string parameters = string.Empty;
                    int index = 1;
                    // Steps through the sleep processes by 1-based index. It stops when the call
                    // fails or the started process is reached, and the assert below tells the two
                    // apart.
                    while (procManagement.getProcIdAndPathForProcess("sleep", index, ref foundId, ref path, ref parameters) && foundId != procId)
                    {
                        index++;
                    }
                    Assert.Equal(procId, foundId);
                    Assert.StartsWith("/", path);
                    // The parameters come back followed by one trailing space.
                    Assert.Equal("313.37 ", parameters);
                    // An index far past the number of sleep processes returns false.
                    Assert.False(procManagement.getProcIdAndPathForProcess("sleep", index + 1000, ref foundId, ref path, ref parameters));
                }
                finally
                {
                    // Kill runs in finally so the sleep process does not outlive a failing assert.
                    sleep.Kill();
                }
            }
        }

        [Fact]
        public void GetParameterX_CountsFromOneAndStopsAtTheEnd()
        {
            ProcManagement procManagement = new ProcManagement();
            string parameter = "unset";

            // Parameters count from 1, so index 2 of "-a value " is "value".
            Assert.True(procManagement.getParameterX(2, "-a value ", ref parameter));
            Assert.Equal("value", parameter);
            // Past the end and at index 0 the call returns false and clears the output to "". A
            // null string instead yields the marker text.
            Assert.False(procManagement.getParameterX(3, "-a value ", ref parameter));
            Assert.Equal("", parameter);
            Assert.False(procManagement.getParameterX(0, "-a value ", ref parameter));
            Assert.Equal("", parameter);
            Assert.False(procManagement.getParameterX(1, null, ref parameter));
            Assert.Equal("[!!! NO MORE PARS !!!]", parameter);
        }
    }
}
