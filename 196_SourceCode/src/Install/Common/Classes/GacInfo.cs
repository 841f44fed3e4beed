/*
 * Decides whether an assembly needs installing into the Global Assembly Cache and installs it if
 * so. It searches the GAC folders on disk and uses two helper executables found in the current
 * working directory, which report assembly versions and perform the install. GacAssembly calls
 * AssemblyShouldBeInstalled, which calls AssemblyExistsInGac, GetAllVersionsForAssembly and
 * GetAssemblyVersion, before running the installer. Most failures are caught and logged, and
 * produce false, null or an empty dictionary.
 */
namespace SourceCode.Install.Common.Classes
{
    using System.Diagnostics;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using SourceCode.Install.Windows;

    public static class GacInfo
    {

        /// <summary>
        /// Returns true when a directory named after the assembly (extension stripped) exists
        /// directly under any GAC* subfolder of a searched GAC root. Any exception is logged and
        /// yields false.
        /// </summary>
        public static bool AssemblyExistsInGac(string assemblyName, bool net4only = false)
        {
            bool _retValue = false;

            try
            {
                // net4only limits the search to the .NET 4 GAC root; otherwise both roots are
                // searched.
                List<string> gacLocations = GacLocations(net4only);

                // GAC folders are named without the extension, so "Foo.dll" or a full path to it
                // becomes "Foo".
                assemblyName = Path.GetFileNameWithoutExtension(assemblyName);

                foreach (string location in gacLocations)
                {
                    if (!Directory.Exists(location))
                    {
                        SC_Trace.Write($"GAC directory does not exist: {location}, skipping check");
                        continue;
                    }

                    var paths = Directory.GetDirectories(location);
                    foreach (var path in paths)
                    {
                        // Only the last path segment is tested, so subfolders such as GAC_MSIL,
                        // GAC_32 and GAC_64 match.
                        var dir = path.Split('\\').Last();
                        if(dir.StartsWith("GAC"))
                        {
                            // The assembly name is used as a search pattern, so wildcard
                            // characters in it would match other folders.
                            var dlls = Directory.GetDirectories(path, assemblyName, SearchOption.TopDirectoryOnly);
                            if (dlls.Length > 0)
                            {
                                SC_Trace.Write("Assembly exists in gac");
                                _retValue = true;
                                // The break leaves only the inner loop; the outer loop keeps
                                // scanning the remaining roots, but the result stays true.
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SC_Trace.Write("Could not check if assembly exists in GAC: {0}", ex.ToString());
            }

            return _retValue;

        }

        /// <summary>
        /// Returns both the classic and the .NET 4 GAC folder, or only the .NET 4 folder when
        /// net4only is set.
        /// </summary>
        private static List<string> GacLocations(bool net4only)
        {
            List<string> gacLocations = new List<string>()
                {
                    DefaultFolderPaths.Gac,
                    DefaultFolderPaths.Gac4
                };

            if (net4only)
            {
                gacLocations = new List<string>()
                {
                    DefaultFolderPaths.Gac4
                };
            }

            return gacLocations;
        }


        /// <summary>
        /// Maps each matching assembly file path found in the GAC to the version the helper tool
        /// reports for it (null when it cannot). Unlike AssemblyExistsInGac, the file name keeps
        /// its extension, because it is matched against files.
        /// </summary>
        public static Dictionary<string, Version> GetAllVersionsForAssembly(string assemblyName, bool net4only = false)
        {
            Dictionary<string, Version> _retValue = new Dictionary<string, Version>();
            try
            {
                List<string> gacLocations = GacLocations(net4only);
                // GetFileName keeps the extension, so "Foo.dll" matches files named exactly
                // Foo.dll at any depth under each GAC* folder.
                assemblyName = Path.GetFileName(assemblyName);

                foreach (string location in gacLocations)
                {
                    if (!Directory.Exists(location))
                    {
                        SC_Trace.Write($"GAC directory does not exist: {location}, skipping check");
                        continue;
                    }

                    List<string> assemblies = new List<string>();

                    var paths = Directory.GetDirectories(location);
                    foreach (var path in paths)
                    {
                        var dir = path.Split('\\').Last();
                        if(dir.StartsWith("GAC"))
                        {
                            assemblies.AddRange(Directory.GetFiles(path, assemblyName, SearchOption.AllDirectories).ToList());
                        }
                    }

                    foreach (string assembly in assemblies)
                    {
                        // Full file paths are unique, so Add does not hit duplicate keys. An
                        // exception here or earlier ends the scan and leaves only the entries
                        // added so far.
                        _retValue.Add(assembly, GetAssemblyVersion(assembly));
                    }
                }
            }
            catch (Exception ex)
            {
                SC_Trace.Write("Could not check if assembly exists in GAC: {0}", ex.ToString());
            }

            return _retValue;
        }

        /// <summary>
        /// Returns false only when the GAC already holds a copy with the same assembly version as
        /// the candidate and a file version greater than or equal to the candidate's file version;
        /// in every other case it returns true.
        /// </summary>
        public static bool AssemblyShouldBeInstalled(string assembly)
        {
            SC_Trace.Write("Check if assembly should be installed: {0}", assembly);
            // Only the file name is checked for presence; the full path is still used below to
            // read the candidate's versions.
            if (AssemblyExistsInGac(Path.GetFileName(assembly)))
            {
                // The Version constructor throws if FileVersion is null or not in numeric dotted
                // form, and that exception propagates from this method.
                Version checkAgainstVersion = new Version(FileVersionInfo.GetVersionInfo(assembly).FileVersion);
                Version assemblyVersion = GetAssemblyVersion(assembly);

                SC_Trace.Write("File version: {0}", checkAgainstVersion.ToString());
                SC_Trace.Write("Assembly version: {0}", assemblyVersion?.ToString());

                Dictionary<string, Version> versions = GetAllVersionsForAssembly(assembly, false);
                SC_Trace.Write("Versions found for assembly: {0}", versions.Count);

                foreach (var assemblyAndFiles in versions)
                {
                    Version ver = assemblyAndFiles.Value;
                    SC_Trace.Write("Check version: {0}", ver?.ToString());
                    // Version's == operator treats two nulls as equal, so when neither the
                    // candidate nor a GAC copy could be versioned, they still count as a match.
                    if (ver == assemblyVersion)
                    {
                        SC_Trace.Write("Assembly version match found.");

                        Version fileVersion = new Version(FileVersionInfo.GetVersionInfo(assemblyAndFiles.Key).FileVersion);
                        SC_Trace.Write("File version: {0}", fileVersion.ToString());
                        if (fileVersion >= checkAgainstVersion)
                        {
                            SC_Trace.Write("Gac file version higher or equal to given version {0} >= {1}", fileVersion.ToString(), checkAgainstVersion.ToString());
                            return false;
                        }
                    }
                }
            }
            else
            {
                SC_Trace.Write("Assembly not in gac");
            }
            SC_Trace.Write("No higher version found, assembly can be installed");
            return true;
        }
        
        /// <summary>
        /// Asks each helper tool in turn, the .NET 4 one first, for the assembly version with "-i"
        /// and parses its trimmed standard output as a Version. Returns null if no tool exists or
        /// none succeeds.
        /// </summary>
        private static Version GetAssemblyVersion(string assembly)
        {
            SC_Trace.WriteIndent("Get version for assembly: {0}", assembly);
            try
            {
                List<string> gacUtils = new List<string>();
                gacUtils.Add("SourceCode.Configuration.GAC.Net4.exe");
                gacUtils.Add("SourceCode.Configuration.GAC.exe");
                
                foreach (string gacUtilName in gacUtils)
                {
                    string gacUtilPath = Path.Combine(Environment.CurrentDirectory, gacUtilName);

                    SC_Trace.Write("Checking assembly {0} with {1}", assembly, gacUtilName);
                    if (File.Exists(gacUtilPath))
                    {
                        // The path is wrapped in quotes so that paths containing spaces reach the
                        // tool as one argument.
                        var startInfo = new ProcessStartInfo(gacUtilPath) { RedirectStandardOutput = true, CreateNoWindow = true, UseShellExecute = false, Arguments = "-i \"" + assembly + "\"" };
                        var process = new Process() { StartInfo = startInfo };

                        process.Start();
                        process.WaitForExit();

                        string stdOut = process.StandardOutput.ReadToEnd().Trim();
                        SC_Trace.Write(stdOut);

                        // A non-zero exit code moves on to the next tool instead of parsing the
                        // output.
                        if (process.ExitCode != 0)
                            continue;

                        SC_Trace.WriteUnindent("Got version");
                        // Output that is not a valid version string throws here; the catch below
                        // logs it and the method returns null without trying the remaining tool.
                        return new Version(stdOut);
                    }
                    else
                    {
                        SC_Trace.Write("Could not find gac util: {0}", gacUtilName);
                    }
                }

                
            }
            catch (Exception ex)
            {
                SC_Trace.Write("Could not get assembly version: {0}", ex);
            }
            SC_Trace.WriteUnindent("Could not get assembly version");
            return null;
        }

        /// <summary>
        /// Returns true when the GAC already has an equal or newer copy, or when a helper tool
        /// exits with code 0 and the assembly is afterwards found in the GAC. Otherwise it returns
        /// false.
        /// </summary>
        public static bool GacAssembly(string assembly)
        {
            SC_Trace.WriteIndent("Start GAC Assembly");
            bool _retValue = false;

            // Returns true without running any tool, since the existing GAC copy already satisfies
            // the install.
            if(!AssemblyShouldBeInstalled(assembly))
            {
                SC_Trace.Write("Current assembly is higher/same than installer assembly");
                return true;
            }
            try
            {
                List<string> gacUtils = new List<string>();
                gacUtils.Add("SourceCode.Configuration.GAC.Net4.exe");
                gacUtils.Add("SourceCode.Configuration.GAC.exe");

                foreach (string gacUtilName in gacUtils)
                {
                    string gacUtilPath = Path.Combine(Environment.CurrentDirectory, gacUtilName);

                    SC_Trace.Write("Gacing {0} with {1}", assembly, gacUtilName);
                    if (File.Exists(gacUtilPath))
                    {
                        // Without "-i" the tool installs the assembly instead of reporting its
                        // version.
                        var startInfo = new ProcessStartInfo(gacUtilPath) { RedirectStandardOutput = true, CreateNoWindow = true, UseShellExecute = false, Arguments = "\"" + assembly + "\"" };
                        var process = new Process() { StartInfo = startInfo };

                        process.Start();
                        process.WaitForExit();
                        SC_Trace.Write(process.StandardOutput.ReadToEnd());

                        // Success requires both a zero exit code and the assembly actually
                        // appearing in the GAC; otherwise the next tool is tried.
                        if (process.ExitCode == 0
                            && AssemblyExistsInGac(assembly))
                        {
                            _retValue = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SC_Trace.Write("Could not GAC assembly, reason: {0}", ex);
            }
            SC_Trace.WriteUnindent("End GAC Assembly, Result: {0}", _retValue);
            // false means neither tool ran successfully, or an exception was caught and logged
            // above.
            return _retValue;
        }
    
    }
}
