/*
 * Checks, starts and stops the host server process on the local machine or a remote host through
 * WMI queries against root\cimv2. The constructor probes once for a process with that executable
 * name and caches the result, and Start and Stop then set the cached flag themselves, so IsRunning
 * reports the last known state rather than a fresh query. Each operation branches on IsRemoteHost:
 * remote hosts get the host name and a "Username\Domain" string from UserManager, while the local
 * machine uses the namespace alone.
 */
namespace SourceCode.Management.SnapIns.CalraRia
{
    using System;
    using System.Management;
    using SourceCode.Management.SnapIns.Common;
    using System.IO;

    /// <summary>
    /// ProcessController class
    /// </summary>
    public sealed class ProcessController : IDisposable
    {
        /// <summary>
        /// Cached running state; it stays false unless Initialize finds the process or Start
        /// succeeds.
        /// </summary>
        bool _isRunning;
        string _host;

        /// <summary>
        /// Matches on process name only, so any process with that executable name on the target
        /// host counts as the server.
        /// </summary>
        private const string ProcessQueryHostServer = "Select * From Win32_Process Where Name = 'K2HostServer.exe'";
        private const string ProcessQuery = "Select * From Win32_Process";

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessController"/> class.
        /// </summary>
        /// <param name="host">The server host name.</param>
        public ProcessController(string host)
        {
            _host = host;
            Initialize();
        }


        private void Initialize()
        {
            if (this.IsRemoteHost)
            {
                try
                {
                    // A null result means no process matched, which leaves the flag false.
                    using (ManagementObject managementObject = new WMIHelper(@"root\cimv2",
                        _host, String.Format(@"{0}\{1}", UserManager.Username, UserManager.Domain))
                        .ExecuteQuerySingle(ProcessQueryHostServer))
                    {
                        if (managementObject != null)
                        {
                            _isRunning = true;
                        }
                    }
                }
                catch (Exception)
                {
                    // Any failure of the probe, such as a host that cannot be reached, is treated
                    // as not running.
                    _isRunning = false;
                }
            }
            else
            {
                try
                {
                    using (ManagementObject managementObject = new WMIHelper(@"root\cimv2")
                        .ExecuteQuerySingle(ProcessQueryHostServer))
                    {
                        if (managementObject != null)
                        {
                            _isRunning = true;
                        }
                    }
                }
                catch (Exception)
                {
                    _isRunning = false;
                }
            }

        }

        /// <summary>
        /// Starts the process.
        /// </summary>
        public void Start()
        {
            if (this.IsRemoteHost)
            {
                try
                {
                    using (ManagementClass managementClass = new WMIHelper(@"root\cimv2",
                        _host, String.Format(@"{0}\{1}", UserManager.Username, UserManager.Domain))
                        .GetClassInstance("Win32_Process"))
                    {
                        // Win32_Process.Create receives a command line built from the install path
                        // returned by Helper plus the executable name.
                        var methodParams = managementClass.GetMethodParameters("Create");

                        methodParams["CommandLine"] = Path.Combine(Helper.GetInstallPath(), "K2HostServer.exe");

                        // The output parameters of Create are not inspected, so the flag below is
                        // set as soon as the call returns without an exception; if anything
                        // throws, the flag keeps its previous value.
                        managementClass.InvokeMethod("Create", methodParams, null);

                        _isRunning = true;
                    }
                }
                catch (Exception)
                {
                }
            }
            else
            {
                try
                {
                    using (ManagementClass managementClass = new WMIHelper(@"root\cimv2")
                        .GetClassInstance("Win32_Process"))
                    {
                        var methodParams = managementClass.GetMethodParameters("Create");

                        methodParams["CommandLine"] = Path.Combine(Helper.GetInstallPath(), "K2HostServer.exe");

                        managementClass.InvokeMethod("Create", methodParams, null);

                        _isRunning = true;
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Stops the process.
        /// </summary>
        public void Stop()
        {
            if (this.IsRemoteHost)
            {
                // Unlike Start, failures here are not caught; a null result from the query
                // means no process is running, so Terminate is skipped.
                using (ManagementObject managementObject = new WMIHelper(@"root\cimv2",
                    _host, String.Format(@"{0}\{1}", UserManager.Username, UserManager.Domain))
                    .ExecuteQuerySingle(ProcessQueryHostServer))
                {
                    // Terminate gets a one-element argument array whose single entry is null.
                    object[] parameters = new object[1];

                    if (managementObject != null)
                        managementObject.InvokeMethod("Terminate", parameters);

                    // The flag is cleared even when no matching process was found.
                    _isRunning = false;
                }
            }
            else
            {
                using (ManagementObject managementObject = new WMIHelper(@"root\cimv2")
                    .ExecuteQuerySingle(ProcessQueryHostServer))
                {
                    object[] parameters = new object[1];

                    if (managementObject != null)
                        managementObject.InvokeMethod("Terminate", parameters);

                    _isRunning = false;
                }
            }
        }

        private bool IsRemoteHost
        {
            get
            {
                // "localhost" and the machine name are compared case-insensitively by upper-casing
                // both sides, and "." also counts as local; for example, a host of "srv01" on
                // machine "SRV01" is local. A null host makes this throw.
                if (_host.ToUpper() == "LOCALHOST" || _host.ToUpper() == Environment.MachineName.ToUpper() || _host == ".")
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is running.
        /// </summary>
        /// <value><c>true</c> if this instance is running; otherwise, <c>false</c>.</value>
        public bool IsRunning
        {
            get { return _isRunning; }
        }

        #region IDisposable Members

        public void Dispose()
        {
            // No resources are held here, so Dispose only suppresses finalization.
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
