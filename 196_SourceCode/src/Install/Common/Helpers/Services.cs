/*
 * Thin static wrappers that forward service stop, start, existence and status queries to the
 * installer's Windows service control. The only added logic fills in the local machine and a
 * default wait for the short stop overload, and converts a start timeout to whole seconds.
 */
using System;
using System.ServiceProcess;

namespace SourceCode.Install.Common.Helpers
{
    /// <summary>
    /// The service calls of the update model and the SQL agent check, made through the installer's
    /// Windows service control (SourceCode.Install.Windows.Services).
    /// </summary>
    public static class Services
    {
        /// <summary>
        /// Wait used by the single-argument stop overload, in seconds.
        /// </summary>
        private const int MaxWaitSeconds = 60;

        public static bool StopService(string serviceName)
        {
            // Always targets the local machine by its NetBIOS name.
            return SourceCode.Install.Windows.Services.StopService(Environment.MachineName, serviceName, MaxWaitSeconds);
        }

        public static bool StopService(string computer, string serviceName, int maxWaitSeconds)
        {
            return SourceCode.Install.Windows.Services.StopService(computer, serviceName, maxWaitSeconds);
        }

        public static bool StartService(string computer, string serviceName, TimeSpan timeout)
        {
            // The timeout is cut to whole seconds, so 1.9 seconds becomes 1 and anything under one
            // second becomes 0.
            return SourceCode.Install.Windows.Services.StartService(computer, serviceName, (int)timeout.TotalSeconds);
        }

        public static bool Exists(string computer, string serviceName)
        {
            return SourceCode.Install.Windows.Services.Exists(computer, serviceName);
        }

        public static ServiceControllerStatus ServiceStatus(string computer, string serviceName)
        {
            return SourceCode.Install.Windows.Services.ServiceStatus(computer, serviceName);
        }

        public static bool IsServiceRunning(string computer, string serviceName)
        {
            return SourceCode.Install.Windows.Services.IsServiceRunning(computer, serviceName);
        }
    }
}
