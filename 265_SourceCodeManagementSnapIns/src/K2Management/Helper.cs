/*
 * Builds host server file paths from the install folder recorded in the local machine registry.
 */
using Microsoft.Win32;

namespace SourceCode.Management.SnapIns.CalraRia
{
    internal class Helper
    {
        internal const string HostServerKeyPath = @"SOFTWARE\SourceCode\BelbeRa\BelbeRa Host Server";
        internal const string HostServerPath = @"Host Server\Bin";
        internal const string HostServerConfigFile = "K2HostServer.config";
        internal const string NewHostServerConfigFile = "K2HostServer.exe.config";

        public static string GetInstallPath()
        {
            RegistryKey regkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(HostServerKeyPath);
            // When the key is absent the install path is empty, so both config paths start with a
            // bare backslash.
            if (regkey != null)
            {
                // InstallDir is joined with no separator, so it needs a trailing backslash:
                // C:\App\ gives C:\App\Host Server\Bin.
                string path = ((string)regkey.GetValue("InstallDir")) + HostServerPath;
                return path;
            }
            else
                return string.Empty;
        }

        public static string GetHostServerConfigPath()
        {
            return string.Format(@"{0}\{1}", GetInstallPath(), HostServerConfigFile);
        }

        public static string GetHostServerConfigPath(bool newFormat)
        {
            return string.Format(@"{0}\{1}", GetInstallPath(), NewHostServerConfigFile);
        }
    }
}
