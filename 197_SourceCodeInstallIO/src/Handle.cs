/*
 * Asks the Windows Restart Manager which processes hold one file open. It starts a session,
 * registers the path, calls RmGetList once without a buffer to learn the entry count and again
 * with an array of that size, and then maps each process ID to a live Process. Once the session
 * has started, the finally block always ends it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace SourceCode.Install.IO
{
    /// <summary>
    /// Finds the processes holding a file open, through the Windows Restart Manager.
    /// </summary>
    public static class Handle
    {
        const int RmRebootReasonNone = 0;
        const int CCH_RM_MAX_APP_NAME = 255;
        const int CCH_RM_MAX_SVC_NAME = 63;
        /// <summary>
        /// Status RmGetList returns when processes exist but the supplied array cannot hold them.
        /// </summary>
        const int ERROR_MORE_DATA = 234;

        [StructLayout(LayoutKind.Sequential)]
        struct RM_UNIQUE_PROCESS
        {
            public int dwProcessId;
            public System.Runtime.InteropServices.ComTypes.FILETIME ProcessStartTime;
        }

        /// <summary>
        /// Field order, sizes and Unicode strings must match the native record, because RmGetList
        /// fills an array of them in place.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct RM_PROCESS_INFO
        {
            public RM_UNIQUE_PROCESS Process;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCH_RM_MAX_APP_NAME + 1)]
            public string strAppName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCH_RM_MAX_SVC_NAME + 1)]
            public string strServiceShortName;
            public int ApplicationType;
            public uint AppStatus;
            public uint TSSessionId;
            [MarshalAs(UnmanagedType.Bool)]
            public bool bRestartable;
        }

        [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
        static extern int RmStartSession(out uint pSessionHandle, int dwSessionFlags, string strSessionKey);

        [DllImport("rstrtmgr.dll")]
        static extern int RmEndSession(uint pSessionHandle);

        [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
        static extern int RmRegisterResources(uint pSessionHandle, uint nFiles, string[] rgsFilenames, uint nApplications,
            [In] RM_UNIQUE_PROCESS[] rgApplications, uint nServices, string[] rgsServiceNames);

        [DllImport("rstrtmgr.dll")]
        static extern int RmGetList(uint dwSessionHandle, out uint pnProcInfoNeeded, ref uint pnProcInfo,
            [In, Out] RM_PROCESS_INFO[] rgAffectedApps, ref uint lpdwRebootReasons);

        /// <summary>
        /// The processes that have the file open; processes that have ended since are left out.
        /// </summary>
        public static List<Process> WhatIsLocking(string path)
        {
            var processes = new List<Process>();
            uint handle;
            // Each Restart Manager call returns a Win32 error code; zero is success, and any other
            // value is thrown as a Win32Exception carrying it.
            var result = RmStartSession(out handle, 0, Guid.NewGuid().ToString());
            if (result != 0)
            {
                throw new Win32Exception(result);
            }

            try
            {
                // Registers only the one path, with zero applications and zero services, so those
                // arrays are null.
                result = RmRegisterResources(handle, 1, new[] { path }, 0, null, 0, null);
                if (result != 0)
                {
                    throw new Win32Exception(result);
                }

                uint needed;
                uint count = 0;
                uint rebootReasons = RmRebootReasonNone;
                // With a zero count and a null array, no lockers gives 0 and an empty list is
                // returned, while any lockers give ERROR_MORE_DATA with needed set.
                result = RmGetList(handle, out needed, ref count, null, ref rebootReasons);
                if (result == ERROR_MORE_DATA)
                {
                    var infos = new RM_PROCESS_INFO[needed];
                    // count is the array capacity going in and the number of entries written
                    // coming out; the loop reads only that many.
                    count = needed;
                    result = RmGetList(handle, out needed, ref count, infos, ref rebootReasons);
                    // Any failure is thrown, including a second ERROR_MORE_DATA if the file gained
                    // lockers between the two calls.
                    if (result != 0)
                    {
                        throw new Win32Exception(result);
                    }
                    for (var i = 0; i < count; i++)
                    {
                        try
                        {
                            // GetProcessById throws ArgumentException for an ID with no running
                            // process.
                            processes.Add(Process.GetProcessById(infos[i].Process.dwProcessId));
                        }
                        catch (ArgumentException)
                        {
                            // The process has ended.
                        }
                    }
                }
                else if (result != 0)
                {
                    throw new Win32Exception(result);
                }
            }
            finally
            {
                RmEndSession(handle);
            }

            return processes;
        }
    }
}
