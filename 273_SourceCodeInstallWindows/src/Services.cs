/*
 * Wraps the Windows Service Control Manager for install tooling. It stops, starts, restarts and
 * queries services through ServiceController, and polls once a second up to a caller-given limit.
 * It registers new services through native Service Control Manager calls, looks services up by
 * name or display name, reads a service's logon account through WMI, and kills a named host
 * process. The class holds no state, so each call opens its own controller or handles. Most
 * methods log through Log, and many turn errors into a false, Stopped or empty result rather than
 * throwing.
 */
namespace SourceCode.Install.Windows
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Management;
    using System.Runtime.InteropServices;
    using System.ServiceProcess;
    using System.Threading;
    using SourceCode.Install.Logging;
    using static SourceCode.Install.Logging.CommonAttribute;

    /// <summary>
    /// Static helpers for service control, grouped into the "Service Object" and "Service helpers"
    /// regions. The Category and Description attributes label members for whatever reads them, and
    /// AvailableAsVariable marks the members that are exposed as variables.
    /// </summary>
    public static class Services
    {
        /// <summary>
        /// Selects which property GetServices matches against: the internal service name or the
        /// display name shown to users.
        /// </summary>
        public enum ServiceProperties
        {
            ServiceName,
            DisplayName
        }

        #region Service Object

        [Category("Service Object")]
        [Description("Tries to stop the service in the allotted time returns true if successful otherwise false")]
        public static bool StopService(string sComputer, string sService, int iMaxWaitTime)
        {
            Log.Write("Stop service: {0} on {1}", sService, sComputer);
            try
            {
                var oServiceController = new ServiceController
                {
                    MachineName = sComputer,
                    ServiceName = sService,
                };

                // A service that is already stopped counts as success at once, with no Stop call
                // and no wait.
                if (oServiceController.Status == ServiceControllerStatus.Stopped)
                    return true;

                // A service that is running but refuses stop requests returns false right away
                // instead of waiting out the timeout.
                if (!oServiceController.CanStop)
                    return false;

                oServiceController.Stop();
                oServiceController.Refresh();

                int counter;
                // iMaxWaitTime is roughly a number of seconds, because each round refreshes the
                // status and then sleeps 1000 ms. For example, 3 gives at most three rounds, about
                // 3 seconds. A value of 0 or less skips the wait, so the result depends only on
                // the single Refresh after Stop.
                for (counter = 0; counter < iMaxWaitTime && oServiceController.Status != ServiceControllerStatus.Stopped; counter++)
                {
                    oServiceController.Refresh();
                    Thread.Sleep(1000);
                }

                if (oServiceController.Status == ServiceControllerStatus.Stopped)
                    return true;

                return false;
            }
            catch (Exception ex)
            {
                // Any failure here, such as an unknown service or machine or a refused Stop, is
                // logged and reported as false, so callers cannot tell it apart from a timeout.
                Log.Write("Could not stop service: {0}", ex.ToString());
                return false;
            }
        }

        [Category("Service Object")]
        [Description("Tries to start the service in the allotted time returns true if successful otherwise false")]
        public static bool StartService(string sComputer, string sService, int maxWaitTime)
        {
            // Delegates with minWaitTime 0, so no extra settle delay follows the poll.
            return StartService(sComputer, sService, maxWaitTime, 0);
        }

        [Category("Service Object")]
        [Description("Tries to start the service in the allotted time returns true if successful otherwise false")]
        public static bool StartService(string sComputer, string sService, int maxWaitTime, int minWaitTime)
        {
            // Unlike StopService, this method has no try/catch, so exceptions from the controller
            // or from Start reach the caller.
            var oServiceController = new ServiceController
            {
                MachineName = sComputer,
                ServiceName = sService,
            };
            Log.Write("Start service: {0}", sService);

            if (oServiceController.Status == ServiceControllerStatus.Running)
                return true;

            oServiceController.Start();
            oServiceController.Refresh();

            // This uses the same polling as StopService, at about one second per round for up to
            // maxWaitTime rounds. It ends early once the refreshed status reads Running.
            for (var counter = 0; counter < maxWaitTime && oServiceController.Status != ServiceControllerStatus.Running; counter++)
            {
                oServiceController.Refresh();
                Thread.Sleep(1000);
            }

            // minWaitTime is an extra delay in seconds, applied whether or not the service reached
            // Running. For example, 5 sleeps 5000 ms before the final status is read.
            if (minWaitTime > 0)
                Thread.Sleep(minWaitTime * 1000);

            return oServiceController.Status == ServiceControllerStatus.Running;
        }

        [Category("Service Object")]
        [Description("Tries to restart the service in the allotted time returns true if successful otherwise false")]
        public static bool RestartService(string sComputer, string sService, int iMaxWaitTime)
        {
            // Start runs only when the stop succeeded, because && short-circuits. Each phase gets
            // the full iMaxWaitTime, so the total can reach about twice that.
            bool bAnswer = StopService(sComputer, sService, iMaxWaitTime);
            bAnswer = bAnswer && StartService(sComputer, sService, iMaxWaitTime);
            return bAnswer;
        }

        [Category("Service Object")]
        [Description("Returns the status of the service")]
        [AvailableAsVariable]
        public static ServiceControllerStatus ServiceStatus(string sComputer, string sService)
        {
            try
            {
                var oServiceController = new ServiceController
                {
                    MachineName = sComputer,
                    ServiceName = sService,
                };
                return oServiceController.Status;
            }
            catch
            {
                // Any failure, including a service that does not exist, is reported as Stopped. A
                // missing service therefore looks stopped to IsServiceStopped.
                return ServiceControllerStatus.Stopped;
            }
        }

        /// <summary>
        /// Registers a service with the Service Control Manager and returns false on any failure,
        /// after logging it as a warning. The service is created but not started. userName is
        /// required only when serviceAccount is User. password is passed through for any account
        /// type.
        /// </summary>
        public static bool InstallService(string serviceName, string displayName, string description, string executablePath, ServiceStartMode startType = ServiceStartMode.Automatic, ServiceAccount serviceAccount = ServiceAccount.LocalService, string userName = null, string password = null, IEnumerable<string> dependsOn = null)
        {
            Log.WriteIndent("Start.");
            Log.Write("serviceName: {0}", serviceName);
            Log.Write("displayName: {0}", displayName);
            Log.Write("description: {0}", description);
            Log.Write("executablePath: {0}", executablePath);
            Log.Write("startType: {0}", startType);
            Log.Write("serviceAccount: {0}", serviceAccount);

            bool success = true;

            IntPtr serviceHandle = IntPtr.Zero;

            try
            {
                // ConvertServiceAccount object
                string servicesStartName = null;
                // The built-in accounts map to their NT AUTHORITY names. Any other value, such as
                // LocalSystem, leaves the name null, and a null start name makes the new service
                // run as LocalSystem, which is what the log line reports.
                switch (serviceAccount)
                {
                    case ServiceAccount.LocalService:
                        servicesStartName = "NT AUTHORITY\\LocalService";
                        break;
                    case ServiceAccount.NetworkService:
                        servicesStartName = "NT AUTHORITY\\NetworkService";
                        break;
                    case ServiceAccount.User:
                        if (userName == null)
                            throw new Exception("No user value supplied.  Value needs to be present when using the User type.");
                        servicesStartName = userName;
                        break;
                }
                Log.Write("servicesStartName: {0}", servicesStartName ?? "LocalSystem");

                // Build servicesDependedOn string
                string servicesDependedOn = null;
                // The native call expects dependencies as a list in which each name ends in a null
                // character and the list ends in one more. For example, ["A","B"] becomes
                // "A\0B\0\0", and an empty sequence becomes "\0". A null dependsOn passes null,
                // meaning no dependencies.
                if (dependsOn != null)
                {
                    Log.Write("Load dependency list");
                    var buildDependTrip = new System.Text.StringBuilder();

                    foreach (string service in dependsOn)
                    {
                        Log.Write("Add dependant service: {0}", service);
                        buildDependTrip.Append(service);
                        buildDependTrip.Append('\0');
                    }
                    buildDependTrip.Append('\0');
                    servicesDependedOn = buildDependTrip.ToString();
                }

                // Create the service manger handle
                IntPtr sductHandle = NativeMethods.OpenSCManager(null, null, 0xF003F);
                // Win32Exception with no arguments picks up the last Win32 error from the failed
                // open. The outer catch turns it into a false result.
                if (sductHandle == IntPtr.Zero)
                {
                    Log.Write("Could not open Service manager");
                    throw new Win32Exception();
                }
                Log.Write("Got service manager instance");

                try
                {
                    // Quoting keeps a path that contains spaces from being split when the Service
                    // Control Manager parses the command line. For example, C:\Program Files\x.exe
                    // is stored as "C:\Program Files\x.exe". A path that already starts with a
                    // quote is left unchanged.
                    if (!executablePath.StartsWith("\""))
                        executablePath = "\"" + executablePath + "\"";

                    serviceHandle = NativeMethods.CreateService(
                        sductHandle, serviceName, displayName, 0xF01FF, 0x10,
                        (int)startType, 1,
                        executablePath, null, IntPtr.Zero,
                        servicesDependedOn, servicesStartName, password);

                    if (serviceHandle == IntPtr.Zero)
                    {
                        Log.Write("Service register failed.");
                        throw new Win32Exception("Service register failed.");
                    }
                    Log.Write("service registered");

                    // The description is set in a separate step after creation. If this step
                    // fails, the service stays registered, but the method still returns false.
                    if (string.IsNullOrEmpty(description) == false)
                    {
                        Log.Write("Update service description");
                        var serviceDES = new NativeMethods.SERVICE_DESCRIPTION
                        {
                            description = Marshal.StringToHGlobalUni(description)
                        };

                        bool descriptionChanged = NativeMethods.ChangeServiceConfig2(serviceHandle, 1, ref serviceDES);

                        // The unmanaged copy of the description is freed right after the call,
                        // whether or not the call succeeded, and before the result is checked.
                        Marshal.FreeHGlobal(serviceDES.description);

                        if (!descriptionChanged)
                        {
                            Log.Write("Could not update service description.");
                            throw new Win32Exception("Could not update service description.");
                        }
                    }
                }
                finally
                {
                    // This finally block closes both handles on success and on each failure after
                    // the manager was opened. The service handle is closed only if CreateService
                    // returned one.
                    if (serviceHandle != IntPtr.Zero)
                    {
                        NativeMethods.CloseServiceHandle(serviceHandle);
                    }
                    NativeMethods.CloseServiceHandle(sductHandle);
                    Log.Write("Closed service manager handle");
                }
            }
            catch (Exception ex)
            {
                Log.WriteWarning("Could not register service: {0}", ex.ToString());
                success = false;
            }

            Log.WriteUnindent("Service install complete, Success: {0}", success);

            return success;
        }

        [Category("Service Object")]
        [Description("Returns true if the service is running")]
        public static bool IsServiceRunning(string sService)
        {
            return IsServiceRunning(".", sService);
        }

        [Category("Service Object")]
        [Description("Returns true if the service is running")]
        public static bool IsServiceRunning(string sComputer, string sService)
        {
            // Exists is checked first, so a missing service returns false instead of the Stopped
            // fallback from ServiceStatus.
            if (Exists(sComputer, sService))
            {
                if (ServiceStatus(sComputer, sService) == ServiceControllerStatus.Running)
                    return true;

                return false;
            }

            return false;
        }

        public static bool IsServiceStarting(string sComputer, string sService)
        {
            if (Exists(sComputer, sService))
            {
                if (ServiceStatus(sComputer, sService) == ServiceControllerStatus.StartPending)
                    return true;

                return false;
            }

            return false;
        }

        [Category("Service Object")]
        [Description("Returns true if the service is paused")]
        public static bool IsServicePaused(string sService)
        {
            return IsServicePaused(".", sService);
        }

        [Category("Service Object")]
        [Description("Returns true if the service is paused")]
        public static bool IsServicePaused(string sComputer, string sService)
        {
            // There is no Exists check here. Because ServiceStatus falls back to Stopped, a
            // missing service always yields false.
            if (ServiceStatus(sComputer, sService) == ServiceControllerStatus.Paused)
                return true;

            return false;
        }

        [Category("Service Object")]
        [Description("Returns true if the service is stopped")]
        public static bool IsServiceStopped(string sComputer, string sService)
        {
            // Without an Exists check, this returns true for a service that does not exist,
            // because ServiceStatus maps the lookup failure to Stopped.
            if (ServiceStatus(sComputer, sService) == ServiceControllerStatus.Stopped)
                return true;

            return false;
        }

        [AvailableAsVariable("ServiceExists")]
        public static bool Exists(string sComputer, string sService)
        {
            try
            {
                Log.Write("Check if service exists: {0}", sService);
                // Reading Status forces the controller to look the service up, so a missing
                // service throws here and ends in the false branch. The status value itself is
                // used only for logging.
                var status = new ServiceController
                {
                    MachineName = sComputer,
                    ServiceName = sService
                }.Status;

                Log.Write("Found service status: {0}", status);

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Could not find service: {0}", ex.Message));
                return false;
            }
        }

        public static void EnsureServerIsStopped()
        {
            Log.Write("Start.");

            // Kills the first process whose name matches, ignoring case, and then returns. If a
            // kill throws, the error is logged and the scan continues with later processes. The
            // final message is logged only when no match could be killed.
            foreach (Process p in Process.GetProcesses())
            {
                try
                {
                    if (string.Equals(p.ProcessName, "K2HostServer", StringComparison.InvariantCultureIgnoreCase))
                    {
                        p.Kill();
                        Log.Write("Killed\u00A0K2Hostserver.exe\u00A0process");
                        return;
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteDebug(string.Format("Could not kill process: {0}", ex.Message));
                }
            }
            Log.Write("Could not kill K2HostServer process.");
        }

        #endregion

        #region Service helpers

        public static ServiceController GetService(string name, bool namepart, ServiceProperties nameProperty)
        {
            // Returns the first match in the order the services are listed, or null when nothing
            // matches.
            return GetServices(name, namepart, nameProperty).FirstOrDefault();
        }

        public static List<ServiceController> GetServices(string name, bool namePart, ServiceProperties property)
        {
            var services = new List<ServiceController>();

            // Only services on the local machine are enumerated. Matching uses case-sensitive
            // Contains or Equals, so "sql" does not match "SQL". A partial match with an empty
            // name matches every service.
            foreach (ServiceController service in ServiceController.GetServices())
            {
                switch (property)
                {
                    case ServiceProperties.ServiceName:
                        if (namePart)
                        {
                            if (service.ServiceName.Contains(name))
                                services.Add(service);
                        }
                        else
                        {
                            if (service.ServiceName.Equals(name))
                                services.Add(service);
                        }

                        break;

                    case ServiceProperties.DisplayName:
                        if (namePart)
                        {
                            if (service.DisplayName.Contains(name))
                                services.Add(service);
                        }
                        else
                        {
                            if (service.DisplayName.Equals(name))
                                services.Add(service);
                        }
                        break;
                }
            }

            return services;
        }

        public static string GetServiceUser(string serviceName)
        {
            Log.Write(string.Format("Get User for Service: {0} ", serviceName));

            try
            {
                // The service name is placed straight into the WMI object path, and Get() loads
                // the instance. An unknown name makes Get() throw, so the method returns an empty
                // string.
                ManagementObject wmiService = new ManagementObject(string.Format("Win32_Service.Name='{0}'", serviceName));

                wmiService.Get();

                string user = wmiService["startname"].ToString();
                // A local account written as ".\name" is qualified with this machine's name. For
                // example, ".\svc" on machine PC1 becomes "PC1\svc". Domain and NT AUTHORITY names
                // pass through unchanged.
                user = user.Replace(@".\", string.Format(@"{0}\", Environment.MachineName));

                Log.Write(string.Format("User found: {0}", user));

                return user;
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Could not determine service user: {0}", ex));
            }

            // An empty string means the user could not be read. A null result is never returned.
            return string.Empty;
        }

        #endregion
    }
}
