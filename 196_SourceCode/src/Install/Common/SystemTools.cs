/*
 * Finds setspn.exe and returns its full path, or an empty string when it cannot be found. It tries
 * three places in order, stopping at the first hit: the "Support Tools" folder under Program
 * Files, System32 under the Windows directory, and then the component paths of an installed
 * product. That product's GUID comes from InstallChecker, matched on the name parts "Windows" and
 * "Support Tools".
 */
using System;
using System.IO;
using System.Management;
using System.ServiceProcess;
using SourceCode.Install.Common.Classes;
using SourceCode.Logging.Configuration;

namespace SourceCode.Install.Common
{
    public class SystemTools
    {
        public static string GetSetSPNPath()
        {
            var sSetSPN = string.Empty;
            var sSetSPNPath = System.IO.Path.Combine(Environment.GetEnvironmentVariable("ProgramFiles"), "Support Tools\\setspn.exe");

            if (File.Exists(sSetSPNPath))
            {
                sSetSPN = sSetSPNPath;
            }
            else
            {
                sSetSPNPath = System.IO.Path.Combine(Environment.GetEnvironmentVariable("WinDir"), "System32\\setspn.exe");
                if (File.Exists(sSetSPNPath))
                {
                    sSetSPN = sSetSPNPath;
                }
                else
                {
                    // Reached only when neither fixed location holds the file; an empty GUID
                    // leaves the result empty.
                    var sGuid = InstallChecker.GetGUIDfromNamePart(new[] {"Windows", "Support Tools"}, false);
                    if (string.IsNullOrEmpty(sGuid))
                    {
                        sSetSPN = string.Empty;
                    }
                    else
                    {
                        var colComponentsPath = InstallChecker.GetProductComponentPaths(sGuid);
                        foreach (string sComponentPath in colComponentsPath)
                        {
                            sSetSPNPath = string.Empty;

                            // A component path that already names setspn.exe (compared
                            // case-insensitively) is returned as is, without an existence check.
                            if (sComponentPath.ToLower().EndsWith("setspn.exe"))
                            {
                                sSetSPN = sComponentPath;
                                break;
                            }

                            // A path ending in a backslash is treated as a folder; if setspn.exe
                            // is not in it, the loop moves on to the next component.
                            if (sComponentPath.ToLower().EndsWith("\\"))
                            {
                                sSetSPNPath = System.IO.Path.Combine(sComponentPath, "setspn.exe");
                                if (!File.Exists(sSetSPNPath))
                                {
                                    continue;
                                }

                                sSetSPN = sSetSPNPath;
                                break;
                            }

                            // Any other path is normalised with GetFullPath and then joined with
                            // setspn.exe. If GetFullPath throws, the path becomes empty so the
                            // File.Exists check below fails and the loop continues.
                            try
                            {
                                sSetSPNPath = System.IO.Path.Combine(Path.GetFullPath(sComponentPath), "setspn.exe");
                            }
                            catch
                            {
                                sSetSPNPath = string.Empty;
                            }

                            if (File.Exists(sSetSPNPath))
                            {
                                sSetSPN = sSetSPNPath;
                                break;
                            }

                            // Clearing the result on each miss means it stays empty unless some
                            // later component matches.
                            sSetSPN = string.Empty;
                        }
                    }
                }
            }
            return sSetSPN;
        }
    }
}
