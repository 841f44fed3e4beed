/*
 * Checks, installs and removes assemblies in the Global Assembly Cache by scanning its folders on
 * disk and by running GAC helper executables. GacAssembly first asks AssemblyShouldBeInstalled,
 * which compares the assembly and file versions of each cached copy found by
 * GetAllGacLocationsForAssembly and GetAssemblyVersion. Only if no copy has the same assembly
 * version and an equal or higher file version does it run the helpers, trying the .NET 4 one
 * first, and then re-check the cache. GacRemove builds the GAC folder path, deletes matching files
 * and releases the installer's registry reference. Most lookups log and swallow exceptions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using SourceCode.Install.Logging;
using SourceCode.Install.Windows;

namespace SourceCode.Install.IO
{
    public static class GacHelper
    {
        /// <summary>
        /// Deletes every value under the Windows Installer global assemblies key, opened for
        /// writing, whose name starts with the display name directly followed by ",Version". Any
        /// failure, including a missing key (null here, so GetValueNames throws), is rethrown as an
        /// InvalidOperationException carrying the original exception text.
        /// </summary>
        public static void ReleaseAssembly(string displayName)
        {
            Log.Write("Release Assembly, DisplayName: {0}", displayName);
            RegistryKey key = null;
            try
            {
                key = Registry.ClassesRoot.OpenSubKey("Installer\\Assemblies\\Global", true);
                {
                    // Get the name value pairs.
                    string[] valueNames = key.GetValueNames();
                    foreach (string currentName in valueNames)
                    {
                        if (currentName.StartsWith(displayName + ",Version"))
                        {
                            key.DeleteValue(currentName);
                            Log.Write("Assembly Released: {0}", currentName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Could not release assembly: " + ex);
            }
            finally
            {
                if (key != null)
                {
                    // The key is closed whether the deletions succeeded or threw.
                    key.Close();
                }
            }
        }

        /// <summary>
        /// Returns both the classic and the .NET 4 GAC roots, or only the .NET 4 root when net4only
        /// is set.
        /// </summary>
        private static List<string> GetGacLocations(bool net4only)
        {
            var gacLocations = new List<string>
            {
                DefaultFolderPaths.Gac,
                DefaultFolderPaths.Gac4
            };
            if (net4only)
            {
                gacLocations = new List<string> { DefaultFolderPaths.Gac4 };
            }
            return gacLocations;
        }

        public static bool AssemblyExistsInGac(string assemblyName, bool net4only = false)
        {
            Log.Write("Start");
            var found = false;
            try
            {
                var gacLocations = GetGacLocations(net4only);
                // Only the base name is used, e.g. "C:\\x\\Foo.dll" becomes "Foo", because the GAC
                // keeps each assembly in a folder of that name.
                var name = Path.GetFileNameWithoutExtension(assemblyName);
                foreach (string gacLocation in gacLocations)
                {
                    Log.Write($"Check {assemblyName} in {gacLocation}");
                    if (!Directory.Exists(gacLocation))
                    {
                        Log.Write("GAC directory does not exist: {0}, skipping check", gacLocation);
                        continue;
                    }

                    //  gac_msil
                    var subdirectories = Directory.GetDirectories(gacLocation);
                    foreach (string subdirectory in subdirectories)
                    {
                        Log.WriteDebug($"Looking in {subdirectory}");
                        var folderName = subdirectory.Split('\\').Last();
                        // Only subfolders whose names start with "GAC", such as GAC_MSIL or
                        // GAC_32, are searched.
                        if (!folderName.StartsWith("GAC"))
                            continue;
                        var dirs = Directory.GetDirectories(subdirectory, name, SearchOption.TopDirectoryOnly);
                        // The break leaves only this root's subfolder loop. The next root is still
                        // scanned, but found stays true.
                        if (dirs.Length != 0)
                        {
                            Log.Write("Assembly exists in gac");
                            found = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An IO error part way keeps whatever found was, so a scan that hit a match before
                // failing still reports true.
                Log.Write("Could not check if assembly exists in GAC: {0}", ex.ToString());
            }
            Log.Write($"Result: {found}");
            return found;
        }

        /// <summary>
        /// Unlike AssemblyExistsInGac, this keeps the extension and searches all depths. It returns
        /// the full path of each file with that name, e.g. one per version folder under
        /// GAC_MSIL\\Foo. On an exception it returns the paths gathered so far.
        /// </summary>
        private static List<string> GetAllGacLocationsForAssembly(string assemblyName, bool net4only = false)
        {
            var results = new List<string>();
            try
            {
                var gacLocations = GetGacLocations(net4only);
                var name = Path.GetFileName(assemblyName);
                foreach (string gacLocation in gacLocations)
                {                    
                    if (!Directory.Exists(gacLocation))
                    {
                        Log.Write("GAC directory does not exist: {0}, skipping check", gacLocation);
                        continue;
                    }

                    var subdirectories = Directory.GetDirectories(gacLocation);
                    foreach (string subdirectory in subdirectories)
                    {
                        var folderName = subdirectory.Split('\\').Last();
                        if (!folderName.StartsWith("GAC"))
                            continue;
                        // Files in non-GAC subfolders of a root are never included.
                        results.AddRange(Directory.GetFiles(subdirectory, name, SearchOption.AllDirectories).ToList());
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write("Could not check if assembly exists in GAC: {0}", ex.ToString());
            }
            return results;
        }

        /// <summary>
        /// Returns the assembly version of every copy of the assembly found in the GAC.
        /// </summary>
        /// <param name="assemblyName"></param>
        /// <param name="net4only"></param>
        /// <returns></returns>
        private static Dictionary<string, Version> GetAllAssemblyVersionsForAssembly(string assemblyName, bool net4only = false)
        {
            var results = new Dictionary<string, Version>();
            try
            {
                var foundFiles = GetAllGacLocationsForAssembly(assemblyName, net4only);
                foreach (string file in foundFiles)
                {
                    // Each found path is mapped to the version GetAssemblyVersion reports, which
                    // is null when neither helper tool could read it. An exception returns the
                    // entries added so far.
                    results.Add(file, GetAssemblyVersion(file));
                }
            }
            catch (Exception ex)
            {
                Log.Write("Could not check if assembly exists in GAC: {0}", ex.ToString());
            }
            return results;
        }

        /// <summary>
        /// Returns the file version of every copy of the assembly found in the GAC.
        /// </summary>
        /// <param name="assemblyName"></param>
        /// <param name="net4only"></param>
        /// <returns></returns>
        public static Dictionary<string, string> GetAllFileVersionsForAssembly(string assemblyName, bool net4only = false)
        {
            var results = new Dictionary<string, string>();
            try
            {
                var foundFiles = GetAllGacLocationsForAssembly(assemblyName, net4only);
                foreach (string file in foundFiles)
                {
                    // The value is the Win32 file version resource text, which may be null for a
                    // file without one.
                    results.Add(file, FileVersionInfo.GetVersionInfo(file).FileVersion);
                }
            }
            catch (Exception ex)
            {
                Log.Write("Could not check if assembly exists in GAC: {0}", ex.ToString());
            }
            return results;
        }

        /// <summary>
        /// Compare version of assembly to be gac'ed with any of the version of the assembly in the gac
        /// </summary>
        /// <param name="assembly"></param>
        /// <returns>True if assembly version is higher than any of the gac'ed assemblies</returns>
        public static bool AssemblyShouldBeInstalled(string assembly)
        {
            Log.Write("Check if assembly should be installed: {0}", assembly);

            // Only the file name is passed, so a path and a bare name are checked the same way.
            if (AssemblyExistsInGac(Path.GetFileName(assembly)))
            {
                // The Version constructor throws if the file version text is not in
                // major.minor[.build[.revision]] form. This call is outside any try here and in
                // GacAssembly, so the exception reaches GacAssembly's caller.
                var assemblyFileVersion = new Version(FileVersionInfo.GetVersionInfo(assembly).FileVersion);
                var assemblyVersion = GetAssemblyVersion(assembly);
                Log.Write("File version: {0}", assemblyFileVersion.ToString());
                Log.Write("Assembly version: {0}", assemblyVersion);

                var versionsFound = GetAllAssemblyVersionsForAssembly(assembly);
                Log.Write("Versions found for assembly: {0}", versionsFound.Count);
                foreach (var version in versionsFound)
                {
                    var versionInGac = version.Value;
                    Log.Write("Check version: {0}", versionInGac);
                    if (versionInGac != assemblyVersion) continue;
                    Log.Write("Assembly version match found.");
                    var gacFileVersion = new Version(FileVersionInfo.GetVersionInfo(version.Key).FileVersion);
                    Log.Write("File version: {0}", gacFileVersion.ToString());
                    if (gacFileVersion < assemblyFileVersion) continue;
                    Log.Write("Gac file version higher or equal to given version {0} >= {1}", gacFileVersion.ToString(), assemblyFileVersion.ToString());
                    return false;
                }
            }
            else
            {
                Log.Write("Assembly not in gac");
            }
            Log.Write("No higher version found, assembly can be installed");
            return true;
        }

        /// <summary>
        /// Runs each helper with "-i" and the quoted path and parses the output of the first one
        /// that exits with code zero as a Version. Returns null when neither tool exists in the
        /// current directory, both fail, or running or parsing throws. Both return paths undo the
        /// log indent.
        /// </summary>
        private static Version GetAssemblyVersion(string assembly)
        {
            Log.WriteIndent("Get version for assembly: {0}", assembly);
            try
            {
                var utils = new List<string>();
                utils.Add("SourceCode.Configuration.GAC.Net4.exe");
                utils.Add("SourceCode.Configuration.GAC.exe");
                foreach (var gacExe in utils)
                {
                    var exe = Path.Combine(Environment.CurrentDirectory, gacExe);
                    Log.Write("Checking assembly {0} with {1}", assembly, gacExe);
                    if (File.Exists(exe))
                    {
                        var wrapper = new ProcessWrapper
                        {
                            ProcessFilename = exe,
                            Arguments = $"-i \"{assembly}\""
                        };
                        wrapper.Execute();
                        if (wrapper.ExitCode == 0)
                        {
                            Log.WriteUnindent("Got version");
                            return new Version(wrapper.Output);
                        }
                        continue;
                    }
                    Log.Write("Could not find gac util: {0}", gacExe);
                }
            }
            catch (Exception ex)
            {
                Log.Write("Could not get assembly version: {0}", ex);
            }
            Log.WriteUnindent("Could not get assembly version");
            return null;
        }

        /// <summary>
        /// Gac Assembly. Tries the available gac tools in turn until the assembly
        /// has been installed and verified.
        /// </summary>
        /// <param name="assembly">The assembly to install</param>
        /// <returns>True if gac success, else false</returns>
        public static bool GacAssembly(string assembly)
        {
            Log.WriteIndent("Start GAC Assembly");
            var returnValue = false;
            if (string.IsNullOrEmpty(assembly))
                return false;

            // Returning true when a same-or-newer copy is already cached lets callers treat that
            // case as a successful install.
            if (!AssemblyShouldBeInstalled(assembly))
            {
                Log.Write("Current assembly is higher/same than installer assembly");
                return true;
            }

            try
            {
                var utils = new List<string>();
                utils.Add("SourceCode.Configuration.GAC.Net4.exe");
                utils.Add("SourceCode.Configuration.GAC.exe");
                foreach (var gacExe in utils)
                {
                    var exe = Path.Combine(DefaultFolderPaths.CurrentFolder, gacExe);
                    Log.Write("Gacing {0} with {1}", assembly, gacExe);
                    if (File.Exists(exe))
                    {
                        var wrapper = new ProcessWrapper
                        {
                            ProcessFilename = gacExe,
                            Arguments = $"\"{assembly}\"",
                            WorkingDirectory = Environment.CurrentDirectory,
                            Timeout = Settings.LongProcessTimeOutInSeconds,
                        };
                        var gaccedSuccessfully = wrapper.Execute();
                        // Verify assembly
                        var verified = gaccedSuccessfully && AssemblyExistsInGac(assembly);
                        if (gaccedSuccessfully && verified)
                        {
                            returnValue = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception from starting a tool ends the attempts and returns false rather
                // than trying the remaining tool.
                Log.Write("Could not GAC assembly, reason: {0}", ex);
            }
            Log.WriteUnindent("End GAC Assembly, Result: {0}", returnValue);
            return returnValue;
        }

        /// <summary>
        /// Removes an assembly from the GAC without gacutil.
        /// </summary>
        /// <param name="tempPath"></param>
        /// <returns></returns>
        public static bool GacRemove(string tempPath)
        {
            // Reads the name, version, culture and public key token from the file's metadata, then
            // delegates to the four-part overload.
            AssemblyName testAssembly = AssemblyName.GetAssemblyName(tempPath);
            // Get the public key token.
            byte[] testArray = testAssembly.GetPublicKeyToken();
            // Start with an empty string.
            string token = string.Empty;
            // Iterate the array.
            testArray.ToList().ForEach(i => token += i.ToString("x2"));
            return GacRemove(Path.GetFileName(tempPath), testAssembly.Version.ToString(), testAssembly.CultureInfo.ToString(), token);
        }

        /// <summary>
        /// Removes an assembly from the GAC without gacutil.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="version"></param>
        /// <param name="culture"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public static bool GacRemove(string name, string version, string culture, string token)
        {
            Log.WriteIndent("Start GacRemove");
            var fi = Path.Combine(version + "_" + culture + "_" + token, name);
            Log.Write($"Remove: {fi}");

            bool removed = false;
            foreach (string gacLocation in IOHelper.GacLocations)
            {
                Log.Write("Check gac location: {0}", gacLocation);
                var search = fi;
                // GAC roots under the Microsoft.NET folder (the .NET 4 cache) prefix each version
                // folder with "v4.0_".
                if (gacLocation.Contains("Microsoft.NET"))
                {
                    search = "v4.0_" + fi;
                    Log.Write("Net4 gac location");
                }
                search = Path.Combine(Path.GetFileNameWithoutExtension(fi), search);
                search = Path.Combine(gacLocation, search);

                Log.Write("Check if gac file exists: {0}", search);
                if (File.Exists(search))
                {
                    // The installer reference for "Foo" is released before the file is deleted.
                    // ReleaseAssembly throws if that fails, which stops the removal before any
                    // file is touched in this root.
                    ReleaseAssembly(Path.GetFileNameWithoutExtension(search));
                    Log.Write("File found, remove.");
                    IOHelper.DeleteFile(search, false, true);
                    // Deletes the version folder that held the file, leaving any other versions
                    // under root\Foo.
                    IOHelper.DeleteFolder(Path.GetDirectoryName(search));
                    // removed ends true if at least one root held the file, even if another did
                    // not.
                    removed = true;
                }
            }
            Log.WriteUnindent("End GacRemove");
            return removed;
        }
    }
}
