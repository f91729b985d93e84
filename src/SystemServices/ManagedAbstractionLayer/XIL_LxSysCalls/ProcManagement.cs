/*
 * Runs a process-listing command, keeps its raw output in a static string and splits each output
 * line into whitespace-separated columns held in parallel static arrays, one slot per line. The
 * query methods then search the command column by substring and return the matching process ID,
 * the directory of its command and its remaining arguments. getNewLxProcInfo runs "ps -afe" and
 * splits the result; either that or getLxProcInfo followed by splitLxProcInfo must run before any
 * query, because until then the arrays are null. All of this state is static, so every instance
 * shares the latest snapshot. Dispose has no resources to release.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace torneTec.Common.ManagedAbstractionLayer.XIL_LxSysCalls
{
    internal class ProcManagement : IDisposable
    {
        #region "Members"

        /// <summary>
        /// Column order of each line: the tokens fill UID, PID, PPID, C, STIME, TTY, time and CMD
        /// in turn, and every later token is gathered as parameters.
        /// </summary>
        private enum ListItems
        {
            C_UID = 1,
            C_PID,
            C_PPID,
            C_C,
            C_STIME,
            C_TTY,
            C_PTIME,
            C_CMD,
            C_CMD_P,
        }

        private static string[] aUID;
        private static string[] aPID;
        private static string[] aPPID;
        private static string[] aCMD;
        private static string[] aC;
        private static string[] aSTIME;
        private static string[] aPTIME;
        private static string[] aTTY;
        private static string[] aPARS;

        /// <summary>
        /// Raw output of the most recent getLxProcInfo call, read by splitLxProcInfo.
        /// </summary>
        private static string sPSList = "";

        #endregion


        /// <summary>
        /// Starts the command directly, without a shell, reads all of standard output and stores it
        /// for splitting. Standard error is not captured.
        /// </summary>
        public string getLxProcInfo(string sLXCallCmd, string sLXCallPars)
        {
            string sListOfProcs = "";

            Process ps = new Process();

            ps.StartInfo.FileName = sLXCallCmd;
            ps.StartInfo.UseShellExecute = false;
            ps.StartInfo.Arguments = sLXCallPars;
            ps.StartInfo.RedirectStandardOutput = true;
            ps.Start();

            // ReadToEnd blocks until the child closes its output, so the whole listing is in hand
            // before Close.
            sListOfProcs = ps.StandardOutput.ReadToEnd();
            ps.Close();

            sPSList = sListOfProcs;

            return sListOfProcs;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing) return; // always call this if called from our user code, not via the destructor
            // Nothing to dispose here
        }

        public void splitLxProcInfo()
        {
            // Output ending in a newline yields a final empty element: "A B\nx y\n" splits into
            // three lines. That is why the queries stop before the last index.
            string[] asLines = sPSList.Split('\n');
            int iListLines = asLines.Length;
            aUID = new string[iListLines];
            aPID = new string[iListLines];
            aPPID = new string[iListLines];
            aCMD = new string[iListLines];
            aC = new string[iListLines];
            aSTIME = new string[iListLines];
            aPTIME = new string[iListLines];
            aTTY = new string[iListLines];
            aPARS = new string[iListLines];

            for (int k = 0; k < iListLines; k++)
            {
                // Runs of spaces produce empty tokens, which are skipped, so columns are counted
                // by non-empty tokens only.
                string[] asParameters = asLines[k].Split(' ');
                ListItems whichList = ListItems.C_UID;
                foreach (string s in asParameters)
                {
                    if (s != "")
                    {
                        switch (whichList)
                        {
                            case ListItems.C_UID:
                                {
                                    aUID.SetValue(s, k);
                                    whichList = ListItems.C_PID;
                                }
                                break;
                            case ListItems.C_PID:
                                {
                                    aPID.SetValue(s, k);
                                    whichList = ListItems.C_PPID;
                                }
                                break;
                            case ListItems.C_PPID:
                                {
                                    aPPID.SetValue(s, k);
                                    whichList = ListItems.C_C;
                                }
                                break;
                            case ListItems.C_C:
                                {
                                    aC.SetValue(s, k);
                                    whichList = ListItems.C_STIME;
                                }
                                break;
                            case ListItems.C_STIME:
                                {
                                    aSTIME.SetValue(s, k);
                                    whichList = ListItems.C_TTY;
                                }
                                break;
                            case ListItems.C_TTY:
                                {
                                    aTTY.SetValue(s, k);
                                    whichList = ListItems.C_PTIME;
                                }
                                break;
                            case ListItems.C_PTIME:
                                {
                                    aPTIME.SetValue(s, k);
                                    whichList = ListItems.C_CMD;
                                }
                                break;
                            case ListItems.C_CMD:
                                {
                                    aCMD.SetValue(s, k);
                                    whichList = ListItems.C_CMD_P;
                                    // aPARS is set only once a line reaches its CMD column, so
                                    // lines with fewer than eight tokens keep null CMD and
                                    // parameters.
                                    aPARS.SetValue("", k);
                                }
                                break;
                            // Each extra token is appended with a trailing space: "dotnet app.dll
                            // --x" gives CMD "dotnet" and parameters "app.dll --x ".
                            case ListItems.C_CMD_P:
                                {
                                    string sPars = aPARS[k];
                                    sPars += s + ' ';
                                    aPARS.SetValue(sPars, k);
                                }
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the iNdx-th (1-based) token of sParameters; for "app.dll --x " index 2 gives
        /// "--x". Index 0 fails with an empty result, null input fails with a marker text, and any
        /// empty token (a leading or doubled space) ends the search with false.
        /// </summary>
        public bool getParameterX(int iNdx, string sParameters, ref string sParX)
        {
            int procCounter = 1;

            if (iNdx == 0)
            {
                sParX = "";
                return false;
            }
            if (sParameters == null)
            {
                sParX = "[!!! NO MORE PARS !!!]";
                return false;
            }

            string[] asPars = sParameters.Split(' ');
            foreach (string s in asPars)
            {
                if (s != "")
                {
                    if (procCounter == iNdx)
                    {
                        sParX = s;
                        return true;
                    }
                    procCounter++;
                }
                else
                {
                    sParX = "";
                    return false;
                }
            }
            sParX = "";
            return false;
        }

        public void getNewLxProcInfo()
        {
            getLxProcInfo("ps", "-afe");
            splitLxProcInfo();
        }

        /// <summary>
        /// Finds the iNdx-th (1-based) process whose command contains "dotnet" and splits its first
        /// parameter at the last '/'. For example, "/opt/app/svc.dll" gives path "/opt/app/" and
        /// name "svc.dll". It fails when no match exists or when no '/' appears after position 0.
        /// </summary>
        public bool getDotnetDLLAndPath4Ndx(int iNdx, ref string sDLLPath, ref string sDLLName)
        {
            int procCounter = 1;
            string sProcId = "";
            string sPath4Cmd = "";
            string sPars = "";
            string sParX = "";

            sDLLPath = "";
            sDLLName = "";

            while (getProcIdAndPathForProcess("dotnet", procCounter, ref sProcId, ref sPath4Cmd, ref sPars))
            {
                if (iNdx == procCounter)
                {
                    if (getParameterX(1, sPars, ref sParX))
                    {
                        int k = sParX.Length - 1;
                        while (sParX[k] != '/')
                        {
                            k--;
                            if (k <= 0) return false;
                        }
                        if (k > 0)
                        {
                            sDLLName = sParX.Substring(k + 1);
                            sDLLPath = sParX.Remove(k) + '/';
                            return true;
                        }
                    }
                }
                procCounter++;
            }
            return false;
        }

        /// <summary>
        /// Counts substring matches in the command column, skipping index 0 (the header) and the
        /// last index (the empty trailing line).
        /// </summary>
        public int getCount4Procs(string sProcname)
        {
            int procCounter = 0;
            int iListLines = 1;  // skip first!
            int iLines = aCMD.Length;
            while (iListLines < iLines - 1) // skip last!
            {
                if (aCMD[iListLines].Contains(sProcname))
                {
                    procCounter++;
                }
                iListLines++;
            }
            return procCounter;
        }

        /// <summary>
        /// Returns data for the iNdx-th (1-based) line whose command contains sProcessName,
        /// scanning from index 0 and stopping before the last index. On false the output arguments
        /// are left unchanged.
        /// </summary>
        public bool getProcIdAndPathForProcess(string sProcessName, int iNdx, ref string sProcId, ref string sPath4Cmd, ref string sParameters)
        {
            int procCounter = 0;
            int iListLines = 0; // maybe first
            int iLines = aCMD.Length;
            while (iListLines < iLines - 1) // skip last!
            {
                if (aCMD[iListLines].Contains(sProcessName))
                {
                    procCounter++;
                    if (procCounter == iNdx)
                    {
                        sProcId = aPID[iListLines];
                        string sFoundPath = "";
                        bool bSyscall = false;
                        analyse_path(aCMD[iListLines], sProcessName, ref sFoundPath, ref bSyscall);
                        sPath4Cmd = sFoundPath;
                        sParameters = aPARS[iListLines];
                        return true;
                    }
                }
                iListLines++;
            }
            return false;
        }

        /// <summary>
        /// Walks matches in order and returns the PID of the first one whose iParNdx-th parameter
        /// contains sSearchedParameter.
        /// </summary>
        public bool getProcIDWithSpecialParameter(string sProcessName, int iParNdx, string sSearchedParameter, ref string sProcId)
        {
            int iProcNdx = 1;
            string sParTmp = "";
            string sParsTmp = "";
            string sProcIdTmp = "";
            string sPathTmp = "";

            try
            {
                while (getProcIdAndPathForProcess(sProcessName, iProcNdx, ref sProcIdTmp, ref sPathTmp, ref sParsTmp))
                {
                    if (getParameterX(iParNdx, sParsTmp, ref sParTmp))
                    {
                        if (sParTmp.Contains(sSearchedParameter))
                        {
                            sProcId = sProcIdTmp;
                            return true;
                        }
                    }
                    iProcNdx++;
                }
            }
            catch { throw; }
            return false;
        }

        /// <summary>
        /// A command that starts with sCmd gives directory "/" with bSyscall false. A bracketed
        /// command gives "/" with bSyscall true. Otherwise the text up to the last '/' is used,
        /// e.g. "/usr/bin/dotnet" gives "/usr/bin/"; a command with no '/' after position 0 gives
        /// "/" with bSyscall true.
        /// </summary>
        private static void analyse_path(string sPath, string sCmd, ref string sFoundPath, ref bool bSyscall)
        {
            int iNdx = sPath.IndexOf(sCmd);

            if (iNdx == 0)
            {
                sFoundPath = "/";
                bSyscall = false;
            }
            else
            {
                if (sPath[0] == '[')
                {
                    sFoundPath = "/";
                    bSyscall = true;
                }
                else
                {
                    int k = sPath.Length - 1;
                    if (k <= 0)
                    {
                        sFoundPath = "/";
                        bSyscall = true;
                    }
                    else
                    {
                        while (sPath[k] != '/')
                        {
                            k--;
                            if (k <= 0)
                            {
                                sFoundPath = "/";
                                bSyscall = true;
                                return;
                            }
                        }
                        // On this path bSyscall keeps whatever value the caller passed in.
                        sFoundPath = sPath.Remove(k) + '/';
                    }
                }
            }
        }
    }
}
