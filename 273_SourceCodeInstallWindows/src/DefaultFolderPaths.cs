/*
 * Finds and caches the folder paths, registry values and connection strings an installer needs on
 * Windows. It reads them from environment variables, the HKLM registry, shell32 and XML config
 * files on disk. InstallDir is the root that SetupDir, StateDir, the build number and the cached
 * host connection string all derive from, so whatever it caches, or whatever its setter stores,
 * flows into each of them. Cached values are recomputed only while empty, and the two Reset
 * methods clear them so the next read goes back to the registry or file. Several lookups catch
 * exceptions and return a default or an empty string instead of throwing.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Xml;
using SourceCode.Install.Logging;
using static SourceCode.Install.Logging.CommonAttribute;
using Microsoft.Win32;
#pragma warning disable 1591

namespace SourceCode.Install.Windows
{
    /// <summary>
    /// Static class to hold default folder patch, since these normally never changes.
    /// </summary>
    public static class DefaultFolderPaths
    {
        /// <summary>
        /// Evaluated once, when the type is initialized, from SystemDrive: "C:" becomes "C:\" and
        /// then "C:\Documents and Settings\All Users\Start Menu\Programs\". If SystemDrive is
        /// unset, null + "\\" is just "\", so the path is rooted on the current drive.
        /// </summary>
        public static string Server2003StartMenuPath = Path.Combine(Environment.GetEnvironmentVariable("SystemDrive") + "\\", "Documents and Settings\\All Users\\Start Menu\\Programs\\");

        /// <summary>
        /// Built the same way as the start menu path above, once at type initialization.
        /// </summary>
        public static string Server2003DesktopPath = Path.Combine(Environment.GetEnvironmentVariable("SystemDrive") + "\\", "Documents and Settings\\All Users\\Desktop\\");

        /// <summary>
        /// Built the same way, once at type initialization; the paths differ only in their fixed
        /// relative part.
        /// </summary>
        public static string Server2008StartMenuPath = Path.Combine(Environment.GetEnvironmentVariable("SystemDrive") + "\\", "ProgramData\\Microsoft\\Windows\\Start Menu\\Programs\\");

        /// <summary>
        /// HostServerConnectionString
        /// </summary>
        private static string _hostServerConnectionString = string.Empty;

        /// <summary>
        /// Cached InstallDir
        /// </summary>
        private static string _installDir = string.Empty;

        /// <summary>
        /// Cached Connect installdir
        /// </summary>
        private static string _connectInstalldir = string.Empty;

        /// <summary>
        /// Cached connect connection string
        /// </summary>
        private static string _connectConnectionString = string.Empty;



        #region Const & Enums


        /// <summary>
        /// Values passed as nFolder to SHGetSpecialFolderPath; GetAllUsersProgramMenu passes
        /// COMMON_PROGRAMS.
        /// </summary>
        enum CSIDL
        {
            COMMON_STARTMENU = 0x16,  // All users Start Menu
            COMMON_PROGRAMS = 0x0017, // All Users Start Menu\Programs
        } ;

        /// <summary>
        /// SHGetSpecialFolderPath
        /// http://www.pinvoke.net/default.aspx/shell32.shgetspecialfolderpath
        /// </summary>
        /// <param name="hwndOwner"></param>
        /// <param name="lpszPath"></param>
        /// <param name="nFolder"></param>
        /// <param name="fCreate"></param>
        /// <returns></returns>
        [DllImport("shell32.dll")]
        private static extern bool SHGetSpecialFolderPath(IntPtr hwndOwner,
                                                         StringBuilder lpszPath, CSIDL nFolder, bool fCreate);

        /// <summary>
        /// 
        /// </summary>
        public enum DotNetVersion
        {
            /// <summary>
            /// 
            /// </summary>
            Net20,
            // ReSharper disable once InconsistentNaming
            /// <summary>
            /// 
            /// </summary>
            Net30,
            /// <summary>
            /// 
            /// </summary>
            Net35,
            /// <summary>
            /// 
            /// </summary>
            Net40,
            /// <summary>
            /// 
            /// </summary>
            Net45,
            /// <summary>
            /// The full .NET 4 framework, beside the client profile (Net40): the same folder.
            /// </summary>
            Net40Full,
        }

        #endregion

        /// <summary>
        /// Cache for SpnExePath. It stays empty when setspn.exe is not found, so the file search
        /// and its logging run again on each read.
        /// </summary>
        private static string _spnExePath;

        /// <summary>
        /// Cache for CurrentFolder, filled on the first read and never cleared.
        /// </summary>
        private static string _currentFolder;

        /// <summary>
        /// Root folder path for IIS
        /// </summary>
        [AvailableAsVariable]
        public static string IisRootFolder
        {
            get
            {
                // Returned whenever the registry read below throws.
                string result = @"C:\inetpub\wwwroot\";
                try
                {
                    // A missing InetStp key makes OpenSubKey return null, and a missing
                    // PathWWWRoot value makes GetValue return null. Either way the chained call
                    // throws NullReferenceException, which the catch turns into the default.
                    result = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\InetStp").GetValue("PathWWWRoot").ToString();
                }
                catch (Exception x)
                {
                    Log.Write(string.Format("Could not detect key path, using default. Exception{0}", x));
                }
                return result;
            }
        }

        /// <summary>
        /// Reads the installed build number from Setup\product.config under InstallDir and returns
        /// "Unknown" when the file, element or attribute is missing.
        /// </summary>
        public static string GetInstalledBuildNumber()
        {
            string returnValue = "Unknown";
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // If InstallDir is empty, Path.Combine leaves the relative "Setup\product.config",
                // which resolves against the process working directory.
                xmlDoc.Load(Path.Combine(InstallDir, "Setup\\product.config"));


                // The XPath matches the buildnumber attribute of a product element anywhere in the
                // document. No match gives null, and .Value then throws into the catch.
                returnValue = xmlDoc.SelectSingleNode("//product/@buildnumber").Value;
            }
            catch (Exception ex)
            {
                Log.Write("Exception getting connection string: {0}", ex.ToString());
            }
            return returnValue;
        }


        /// <summary>
        /// Exposed as a variable and also used to build the default host connection string.
        /// </summary>
        [AvailableAsVariable]
        public static string GetEnvironmentMachineName()
        {
            return Environment.MachineName;
        }


        /// <summary>
        /// Resets the host server connection string.
        /// </summary>
        public static void ResetHostServerConnectionString()
        {
            // Because the getter caches even its fallback value, this is the only way to make
            // GetHostServerConnectionString read Configuration.config again.
            _hostServerConnectionString = String.Empty;
        }

        /// <summary>
        /// Gets the host server connection string.
        /// </summary>
        /// <returns></returns>
        [AvailableAsVariable("GetInstalledConnectionStr")]
        public static string GetHostServerConnectionString()
        {
            // The cache is checked for empty, not null, and it starts as string.Empty, so the
            // first call always detects.
            if (String.IsNullOrEmpty(_hostServerConnectionString))
            {
                // The default is assigned before the file is read, so it survives any failure
                // below. On a machine named SRV01 it becomes "server=SRV01;..." with integrated
                // security. Because that value is non-empty, a failed detection is not retried
                // until ResetHostServerConnectionString is called.
                _hostServerConnectionString = string.Format("server={0};database=K2;integrated security=sspi;Pooling=True;", GetEnvironmentMachineName());
                try
                {
                    // SetupDir goes through InstallDir, so this path follows whatever InstallDir
                    // currently caches.
                    string configPath = Path.Combine(SetupDir, "Configuration.config");

                    Log.Write("Detecting connection string from: {0}", configPath);

                    XmlDocument xml = new XmlDocument();
                    xml.Load(configPath);
                    // This takes the first add element anywhere whose key is connectionString. A
                    // missing node or value attribute throws before the assignment, so the default
                    // from above is kept.
                    _hostServerConnectionString = xml.DocumentElement.SelectSingleNode(@"//add[@key='connectionString']").Attributes["value"].Value;

                    // The detected string is registered with RedactionStore, together with a
                    // placeholder label, before the next line writes it to the log.
                    RedactionStore.AddRedaction(_hostServerConnectionString, String.Format("*Redacted: {0}*", "Installed Connection String"));

                    Log.Write("Detected connection string: {0}", _hostServerConnectionString);
                }
                catch (Exception ex)
                {
                    Log.Write("Could not detect connection string: {0}", ex.Message);
                }
            }
            return _hostServerConnectionString;
        }



        /// <summary>
        /// The host server connection string in the Configuration.config of a setup folder: the value
        /// of its first connectionString entry, or empty when it has none.
        /// </summary>
        public static string GetInstalledConnectionStr(string setupDir)
        {
            // Unlike GetHostServerConnectionString, this does not cache and has no catch, so a
            // missing or malformed file throws to the caller.
            XmlDocument xml = new XmlDocument();
            xml.Load(Path.Combine(setupDir, "Configuration.config"));
            XmlNode node = xml.DocumentElement.SelectSingleNode(@"//add[@key='connectionString']");
            // The null-conditional chain turns a missing node or a missing value attribute into an
            // empty string rather than an exception.
            return node?.Attributes["value"]?.Value ?? string.Empty;
        }

        /// <summary>
        /// True when the installed Configuration.config, which holds the host server connection string, is there.
        /// </summary>
        public static bool ConfigurationConfigExists()
        {
            // This depends on the current InstallDir. When that is empty, the check is against
            // "Setup\Configuration.config" relative to the working directory.
            return File.Exists(Path.Combine(SetupDir, "Configuration.config"));
        }

        /// <summary>
        /// Gets the users folder. Standard is C:\Users
        /// </summary>
        /// <value>The users folder.</value>
        public static string UsersFolder
        {
            // Built from SystemDrive alone, so "C:" gives "C:\Users"; the folder's existence is
            // not checked.
            get { return String.Format("{0}\\Users", Environment.GetEnvironmentVariable("SystemDrive")); }
        }

        /// <summary>
        /// Gets the IDE13 path.
        /// </summary>
        /// <returns></returns>
        public static string GetIDE13path()
        {
            // This hard-coded folder is returned unless the environment variable below leads to an
            // existing folder.
            string result = @"C:\Program Files (x86)\Microsoft Visual Studio 12.0\Common7\IDE\";

            // default to VS2013
            string IDE_Path = string.Empty;
            // The variable is expected to point at a Common7\Tools folder. "..\IDE\" is resolved
            // against it.
            string VS_Path = Environment.GetEnvironmentVariable("VS120COMNTOOLS");
            // The Trim check rejects values made only of spaces, which IsNullOrEmpty alone would
            // let through.
            if (!String.IsNullOrEmpty(VS_Path) && VS_Path.Trim().Length != 0)
            {
                // GetFullPath collapses the "..": "D:\X\Common7\Tools\" becomes
                // "D:\X\Common7\IDE\".
                string folder = Path.GetFullPath(Path.Combine(VS_Path, @"..\IDE\"));

                if (Directory.Exists(folder))
                {
                    IDE_Path = folder;
                }
            }
            // IDE_Path is set only when the derived folder exists, so a stale variable still falls
            // back to the default.
            result = (IDE_Path != string.Empty) ? IDE_Path : result;
            return result;
        }


        /// <summary>
        /// Gets the IDE14 path.
        /// </summary>
        [AvailableAsVariable]
        public static string GetIDE14path()
        {
            // Same lookup as GetIDE13path but driven by VS140COMNTOOLS, with its own hard-coded
            // fallback folder.
            string result = @"C:\Program Files (x86)\Microsoft Visual Studio 14.0\Common7\IDE\";

            string IDE_Path = string.Empty;
            string VS_Path = Environment.GetEnvironmentVariable("VS140COMNTOOLS");
            if (!String.IsNullOrEmpty(VS_Path) && VS_Path.Trim().Length != 0)
            {
                // As in GetIDE13path, "..\IDE\" from the tools folder is normalized and used only
                // if the folder exists.
                string folder = Path.GetFullPath(Path.Combine(VS_Path, @"..\IDE\"));

                if (Directory.Exists(folder))
                {
                    IDE_Path = folder;
                }
            }
            result = (IDE_Path != string.Empty) ? IDE_Path : result;
            return result;
        }

        /// <summary>
        /// Resets the install dir.
        /// </summary>
        public static void ResetInstallDir()
        {
            // The next InstallDir read scans the registry again, and SetupDir, StateDir and
            // ConfigurationConfigExists follow the new value.
            _installDir = String.Empty;
        }

        /// <summary>
        /// 
        /// </summary>
        [AvailableAsVariable]
        public static string ConnectInstallDir
        {
            get
            {
                // An empty result is cached as empty, so when nothing is found the registry is
                // read again, with logging, on every access.
                if (String.IsNullOrEmpty(_connectInstalldir))
                {
                    string key = string.Empty;
                    // Either the native path or the WOW6432Node path, or null when neither exists.
                    RegistryKey tmpKey = GetConnectRegisteryKey();

                    if (tmpKey != null)
                    {
                        // Settings live under the Configuration subkey. A missing subkey logs "No
                        // key found" and leaves the result empty.
                        tmpKey = tmpKey.OpenSubKey("Configuration");
                        if (tmpKey != null)
                        {
                            var repository = tmpKey?.GetValue("ComponentRepository")?.ToString();
                            if (!String.IsNullOrEmpty(repository))
                                {
                                // This takes the parent of the ComponentRepository folder:
                                // "D:\App\Repository" gives "D:\App\". The trailing separator is
                                // kept.
                                var dir = Path.GetFullPath(repository + "\\..\\");
                                Log.Write($"Connect InstallDir set to: {dir}");
                                key = dir;
                            }
                        }
                        else
                        {
                            Log.Write("No key found");
                        }
                    }
                    _connectInstalldir = key;
                }
                // Logged on every read, whether the value was cached or not.
                Log.Write($"Connect Install dir: {_connectInstalldir}");
                return _connectInstalldir;
            }
        }




        /// <summary>
        /// Gets the connect registry key.
        /// </summary>
        /// <returns></returns>
        public static RegistryKey GetConnectRegisteryKey()
        {
            // The plain path is tried first. The explicit WOW6432Node path is opened only when
            // that yields null, and null is returned when both are missing.
            RegistryKey tmpKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\SourceCode\connect\");
            if (tmpKey == null)
            {
                tmpKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\SourceCode\connect\");
            }
            Log.Write($"Connect registry key found: {tmpKey != null}");
            return tmpKey;
        }

        [AvailableAsVariable]
        public static string ConnectConnectionString
        {
            get
            {
                if (String.IsNullOrEmpty(_connectConnectionString))
                {
                    var key = string.Empty;
                    // Unlike ConnectInstallDir, this opens only the plain path and does not try
                    // WOW6432Node.
                    RegistryKey tmpKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\SourceCode\connect\");
                    if (tmpKey != null)
                    {
                        tmpKey = tmpKey.OpenSubKey("Configuration");
                        if (tmpKey != null)
                        {
                            var connStr = tmpKey?.GetValue("SqlConnectionString")?.ToString();
                            // A missing or empty SqlConnectionString leaves the result empty.
                            if (!String.IsNullOrEmpty(connStr)) { key = connStr; }
                        }
                        else
                        {
                            Log.Write("No key found");
                        }
                    }
                    // Empty is cached as-is, so a later read retries the registry.
                    _connectConnectionString = key;
                }
                return _connectConnectionString;
            }
        }

        /// <summary>
        /// Gets the install dir.
        /// </summary>
        /// <value>The install dir.</value>
        [AvailableAsVariable("K2_InstallDir")]
        public static string InstallDir
        {
            get
            {
                // When the cache is empty, including after ResetInstallDir or setting it to empty,
                // the registry is scanned again.
                if (String.IsNullOrEmpty(_installDir))
                {
                    var key = string.Empty;
                    RegistryKey tmpKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\SourceCode");
                    if (tmpKey != null)
                    {
                        // BelbeRa is tried first and BlackPoint is read only when BelbeRa is
                        // absent.
                        tmpKey = tmpKey.OpenSubKey("BelbeRa") ?? tmpKey.OpenSubKey("BlackPoint");
                        if (tmpKey != null)
                        {
                            // Subkeys are visited in the order GetSubKeyNames returns them. The
                            // first one with a non-empty InstallDir value wins and the loop stops.
                            for (var i = 0; i < tmpKey.SubKeyCount; i++)
                            {
                                // A subkey that cannot be opened, or that has no InstallDir value,
                                // yields null through the null-conditionals and is skipped.
                                var value = tmpKey.OpenSubKey(tmpKey.GetSubKeyNames()[i])?.GetValue("InstallDir")?.ToString();
                                if (!String.IsNullOrEmpty(value))
                                {
                                    Log.Write($"InstallDir set to: {value}");
                                    key = value;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            Log.Write("No key found");
                        }
                    }
                    // If no subkey supplies a value, empty is cached and the next read scans
                    // again.
                    _installDir = key;
                }
                // Logged on every read, cached or not.
                Log.Write($"Install dir: {_installDir}");
                return _installDir;
            }

            set
            {
                // Any value set here is returned until it is overwritten or reset, and SetupDir,
                // StateDir and the config lookups all follow it.
                _installDir = value;
            }
        }


        /// <summary>
        /// Gets the setup dir.
        /// </summary>
        /// <value>The setup dir.</value>
        [AvailableAsVariable]
        public static string SetupDir
        {
            get
            {
                // With InstallDir "C:\App\" this gives "C:\App\Setup". With an empty InstallDir it
                // is just the relative "Setup".
                return Path.Combine(InstallDir, "Setup");
            }
        }

        /// <summary>
        /// Gets the state dir.
        /// </summary>
        /// <value>The state dir.</value>
        [AvailableAsVariable]
        public static string StateDir
        {
            get
            {
                // One level below SetupDir: "C:\App\Setup\State".
                return Path.Combine(SetupDir, "State");
            }
        }

        [AvailableAsVariable]
        public static string WindowsDirectory
        {
            get
            {
                // Read from the process environment each time; Gac and Gac4 combine onto it.
                return Environment.GetEnvironmentVariable("windir");
            }
        }

        [AvailableAsVariable]
        public static string Gac
        {
            get
            {
                // The assembly folder directly under the Windows directory.
                return Path.Combine(WindowsDirectory, "Assembly");
            }
        }

        [AvailableAsVariable]
        public static string Gac4
        {
            get
            {
                // A separate assembly folder under Microsoft.NET, distinct from Gac.
                return Path.Combine(WindowsDirectory, @"Microsoft.NET\assembly\");
            }
        }

        [AvailableAsVariable]
        public static string ExecutingFileName
        {
            get
            {
                // GetCallingAssembly returns the assembly whose code read this property, not this
                // class's assembly, unlike CurrentFolder.
                return Assembly.GetCallingAssembly().Location;
            }
        }

        /// <summary>
        /// Gets all user program menu.
        /// </summary>
        /// <returns></returns>
        public static string GetAllUsersProgramMenu()
        {
            // A 255-character buffer for the path written by the native call.
            StringBuilder _builder = new StringBuilder(255);
            // With fCreate false the folder is not created. The bool result is not checked, so the
            // returned text is whatever the call wrote into the buffer.
            SHGetSpecialFolderPath(IntPtr.Zero, _builder, CSIDL.COMMON_PROGRAMS, false);

            return _builder.ToString();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="netVersion"></param>
        /// <param name="x64"></param>
        /// <returns></returns>
        public static string GetFrameworkPath(DotNetVersion netVersion, bool x64)
        {
            // The base depends only on windir and bitness: "C:\Windows" with x64 true gives
            // "C:\Windows\Microsoft.NET\Framework64".
            string result = Path.Combine(Environment.GetEnvironmentVariable("windir"), "Microsoft.NET", x64 ? "Framework64" : "Framework");
            string version = string.Empty;
            switch (netVersion)
            {
                case DotNetVersion.Net20:
                    version = "v2.0.50727";
                    break;

                case DotNetVersion.Net30:
                    version = "v3.0";
                    break;

                case DotNetVersion.Net35:
                    version = "v3.5";
                    break;

                // Net40, Net40Full and Net45 all resolve to the same v4.0.30319 folder.
                case DotNetVersion.Net40:
                case DotNetVersion.Net40Full:
                    version = "v4.0.30319";
                    break;

                case DotNetVersion.Net45:
                    version = "v4.0.30319";
                    break;

                // Reached only for a value outside the named members, for example an integer cast
                // to DotNetVersion. The empty result tells GetFrameworkMachineConfig to skip
                // appending.
                default:
                    return String.Empty;
            }

            // Net35 without x64 gives "C:\Windows\Microsoft.NET\Framework\v3.5"; the folder's
            // existence is not checked.
            result = Path.Combine(result, version);

            Log.WriteDebug("Path for .Net {0} x64: {1}: {2}", version, x64, result);

            return result;
        }

        public static string CommonFiles
        {
            get
            {
                // Resolved through the SpecialFolder API rather than an environment variable.
                return Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
            }
        }




        /// <summary>
        /// Gets the framework machine config.
        /// </summary>
        /// <param name="dotNetVersion">The dot net version.</param>
        /// <param name="x64">if set to <c>true</c> [x64].</param>
        /// <returns></returns>
        public static string GetFrameworkMachineConfig(DotNetVersion dotNetVersion, bool x64)
        {
            // An empty result here comes only from GetFrameworkPath's default branch.
            string result = GetFrameworkPath(dotNetVersion, x64);

            if (!String.IsNullOrEmpty(result))
            {
                // Net40 with x64 gives "...\Framework64\v4.0.30319\CONFIG\machine.config". An
                // empty path is logged and returned unchanged.
                result = Path.Combine(result, "CONFIG", "machine.config");
            }

            Log.Write("Got path to machine.config: {0}", result);

            return result;
        }

        /// <summary>
        /// Gets the start menu programs dir.
        /// </summary>
        /// <returns></returns>
        [AvailableAsVariable]
        public static string GetStartMenuProgramsDir()
        {
            String value = String.Empty;
            try
            {
                // Reads the all-users programs folder from the Shell Folders key in HKLM, while
                // GetAllUsersProgramMenu asks shell32 instead.
                RegistryKey cu = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders");
                if (cu == null)
                    value = "";
                else
                    value = cu.GetValue("Common Programs").ToString();
            }
            catch
            {
                value = "";
            }
            return value;
        }


        /// <summary>
        /// Gets the host server config xml.
        /// </summary>
        /// <param name="installDir">The install dir.</param>
        /// <returns></returns>
        public static XmlDocument GetHostServerConfigXml(string installDir)
        {
            // An empty path from GetHostServerConfig fails File.Exists, so an unloaded XmlDocument
            // with no DocumentElement is returned; callers need to check for that.
            String config = GetHostServerConfig(installDir);
            XmlDocument xml = new XmlDocument();
            if (File.Exists(config))
                xml.Load(config);
            return xml;
        }

        /// <summary>
        /// Gets the host server config.
        /// </summary>
        /// <param name="installDir">The install dir.</param>
        /// <returns></returns>
        public static string GetHostServerConfig(string installDir)
        {
            // The ".exe.config" name is tried first and the ".config" name second. Empty is
            // returned when neither file exists.
            String tempFile = Path.Combine(installDir, @"Host Server\Bin\K2HostServer.exe.config");
            if (!File.Exists(tempFile))
            {
                tempFile = Path.Combine(installDir, @"Host Server\Bin\K2HostServer.config");
                if (!File.Exists(tempFile))
                    tempFile = String.Empty;
            }
            return tempFile;
        }

        /// <summary>
        /// Gets the temp internet path.
        /// </summary>
        /// <returns></returns>
        [AvailableAsVariable]
        public static string GetTempInternetPath()
        {
            String returnvalue = String.Empty;
            try
            {
                // Exceptions from resolving the cache folder are swallowed, leaving an empty
                // result.
                returnvalue = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.InternetCache), "Content.IE5");
            }
            catch
            { }
            return returnvalue;
        }

        /// <summary>
        /// Gets the system temp path.
        /// </summary>
        /// <returns></returns>
        [AvailableAsVariable("GetTempPath")]
        public static string GetSystemTempPath()
        {
            String returnvalue = String.Empty;
            try
            {
                // SpecialFolder.Windows resolves to the Windows folder, so the result ends in
                // "Windows\Temp".
                returnvalue = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Temp");
            }
            catch
            {
            }
            return returnvalue;
        }

        /// <summary>
        /// Gets the users temp path.
        /// </summary>
        /// <returns></returns>
        [AvailableAsVariable]
        public static string GetUsersTempPath()
        {
            String returnvalue = String.Empty;
            try
            {
                // Path.GetTempPath follows the current user's TMP or TEMP, so this differs from
                // GetSystemTempPath and MachineTempPath.
                returnvalue = Path.GetTempPath();
            }
            catch
            {
            }
            return returnvalue;
        }

        /// <summary>
        /// Gets the machine temp path.
        /// </summary>
        /// <value>The machine temp path.</value>
        [AvailableAsVariable]
        public static String MachineTempPath
        {
            get
            {
                // This reads the machine-level TEMP, not the process's own environment, and
                // returns null when it is not defined there.
                return Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.Machine);
            }
        }

        /// <summary>
        /// Program Files(x86)
        /// </summary>
        public static String ProgramFilesx86
        {
            get
            {
                String programFiles = Environment.GetEnvironmentVariable("ProgramFiles");
                // On a system without ProgramFiles(x86) the variable is null and
                // Directory.Exists(null) returns false, so ProgramFiles is returned.
                if (Directory.Exists(Environment.GetEnvironmentVariable("ProgramFiles(x86)")))
                {
                    programFiles = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
                }
                return programFiles;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        [AvailableAsVariable]
        public static string SpnExePath 
        {
            get
            {
                // Only a non-empty result is kept, so a failed search repeats on each read.
                if (string.IsNullOrEmpty(_spnExePath))
                {
                    _spnExePath = GetSpnExePath();
                }
                return _spnExePath;
            }
        }

        [AvailableAsVariable]
        public static string CurrentFolder
        {
            get
            {
                if (String.IsNullOrEmpty(_currentFolder))
                {
                    // This uses this class's own assembly location, cached for the life of the
                    // process.
                    _currentFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    Log.Write(string.Format("CurrentFolder: {0}", _currentFolder));
                }
                return _currentFolder;
            }
        }

/// <summary>
/// 
/// </summary>
/// <returns></returns>
public static string GetSpnExePath()
        {
            // The indent opened here is closed by WriteUnindent before returning, bracketing the
            // log lines in between.
            Log.WriteIndent("Start Get SPNPath");
            string returnValue = string.Empty;


            // ProgramFiles\Support Tools is checked first and WinDir\System32 second. Empty is
            // returned if setspn.exe is in neither.
            String spnFile = Path.Combine(Environment.GetEnvironmentVariable("ProgramFiles"), "Support Tools\\setspn.exe");

            if (File.Exists(spnFile))
            {
                Log.Write(string.Format("File setspn.exe exists at: {0}", spnFile));
                returnValue = spnFile;
            }
            else
            {
                spnFile = Path.Combine(Environment.GetEnvironmentVariable("WinDir"), "System32\\setspn.exe");
                if (File.Exists(spnFile))
                {
                    Log.Write(string.Format("File setspn.exe exists at: {0}", spnFile));
                    returnValue = spnFile;
                }
            }

            Log.WriteUnindent("End Get SPNPath");
            return returnValue;
        }


        /// <summary>
        /// [CONST]
        /// </summary>
        [AvailableAsVariable]
        public static string LegacyWorkspacePhysicalLocation
        {
            get
            {
                // Plain concatenation, not Path.Combine, so InstallDir must end with a separator:
                // "C:\App\" gives "C:\App\Workspace\Site".
                return InstallDir + @"Workspace\Site";
            }
        }

        private static string _directory;

        public static string CurrentAssemblyDirectory
        {
            get
            {
                if (string.IsNullOrEmpty(_directory))
                {
                    // CodeBase is a file URI. UriBuilder exposes its escaped path, and
                    // UnescapeDataString turns sequences such as %20 back into spaces before the
                    // directory is taken.
                    var urib = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                    _directory = Path.GetDirectoryName(Uri.UnescapeDataString(urib.Path));
                    Log.Write(string.Format("CurrentAssemblyDirectory: {0}", _directory));
                }
                return _directory;
            }
        }


        /// <summary>
        /// Gets the temp install location. Something like c:\Windows\temp\K2 Setup Log.
        /// </summary>
        /// <value>The temp install dir.</value>
        [AvailableAsVariable]
        public static String K2TempPath
        {
            get
            {
                // Built on Path.GetTempPath, so it follows the current user's TMP or TEMP rather
                // than MachineTempPath. The folder is not created here.
                return Path.Combine(Path.GetTempPath(), "K2 Setup Log");
            }
        }
    }
}
