/*
 * Caches installer release metadata in static fields. ReleaseSet is read lazily from a
 * Version.json file found next to the running assembly or in the install Setup folder, and falls
 * back to a resource embedded in the executing assembly. ThisRelease is the first release in that
 * set, MinimumUpdateableRelease is the last, and InstalledRelease is the first one whose Installed
 * check passes. CanUpdate compares these versions to decide whether an update may proceed. Setting
 * VersionFile calls ClearCache, which drops the cached values and the install-check and component
 * caches so the next read reloads them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using SourceCode.Install.Logging;
using static SourceCode.Install.Logging.CommonAttribute;
using SourceCode.Install.Windows;
using SourceCode.Install.Reflection;
using SourceCode.Install.Windows.InstallChecking;

namespace SourceCode.Install
{
    public static class VersionData
    {
        private static ReleaseSet _releaseSet;
        private static Release _installedRelease;
        private static Release _thisRelease;
        private static string _versionFile;
        /// <summary>
        /// Keeps the first non-null value assigned. ClearCache does not reset it; only
        /// ClearPreviousInstalled does.
        /// </summary>
        private static Release _previousInstalled;

        public static Release MinimumUpdateableRelease
        {
            // The order of entries in the file decides this value and ThisRelease, which takes the
            // first entry. Last throws on an empty list.
            get { return ReleaseSet.Releases.Last(); }
        }

        #region Properties

        public static string VersionFile
        {
            get
            {
                // Null or empty means not resolved yet, so the lookup runs again on every read
                // until a file is found.
                if (string.IsNullOrEmpty(_versionFile))
                {
                    _versionFile = Path.Combine(DefaultFolderPaths.CurrentAssemblyDirectory, "Version.json");
                    // A file beside the assembly wins; otherwise the path under the install
                    // directory's Setup folder is used.
                    if (!File.Exists(_versionFile))
                        _versionFile = Path.Combine(DefaultFolderPaths.InstallDir, "Setup", "Version.json");
                    else
                    {                        
                        // In some cases, (Installing new version of CALRELIO after migrating from CALRELIO 2003), there is a Version.json file
                        // in InstallDir and it gets the correct values so we try to delete it.
                        if (!File.Exists(Path.Combine(DefaultFolderPaths.CurrentAssemblyDirectory, "SourceCode.SetupManager.exe"))
                            && !File.Exists(Path.Combine(DefaultFolderPaths.CurrentAssemblyDirectory, "Update.exe")))
                        {
                            // This block runs only when the assembly folder has neither setup
                            // executable. If the delete fails, the file is still ignored, because
                            // the path is cleared below.
                            try
                            {
                                File.Delete(_versionFile);
                            }
                            catch (Exception)
                            {
                                Log.Write($"Unable to remove old version.json file, {_versionFile} remove manually.");
                            }

                            // File.Exists on an empty string is false, so the check below turns
                            // this into null and ReleaseSet falls back to the embedded resource.
                            _versionFile = string.Empty;
                        }
                    }

                    // Returns null when neither location has a file.
                    if (!File.Exists(_versionFile))
                        _versionFile = null;
                    else
                        Log.Write(string.Format("Using Vesion info from: {0}", _versionFile));

                }
                return _versionFile;
            }
            set
            {
                // ClearCache nulls _versionFile, so it must run before the assignment or the new
                // path would be wiped.
                ClearCache();
                _versionFile = value;
            }
        }

        [AvailableAsVariable]
        public static string ThisAppVersion { get { return ThisRelease.AppVersion.ToString(); } }

        public static ReleaseSet ReleaseSet
        {
            get
            {
                if (_releaseSet == null)
                {
                    string contents;

                    // File.Exists returns false for a null path, so a missing Version.json leads
                    // to the embedded copy.
                    if (!File.Exists(VersionFile))
                    {
                        using (var reader = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("SourceCode.Install.Version.json")))
                            contents = reader.ReadToEnd();
                    }
                    else
                        contents = File.ReadAllText(VersionFile);

                    // Deserialized once and reused until ClearCache.
                    _releaseSet = JsonConvert.DeserializeObject<ReleaseSet>(contents);
                }

                return _releaseSet;
            }
        }

        public static Release PreviousInstalled
        {
            get { return _previousInstalled; }
            set { 
                // Later assignments, including null, are ignored, but each one still logs the
                // current value.
                if(_previousInstalled == null && value != null)
                {
                    _previousInstalled = value;
                }
                string previousInstalled = _previousInstalled != null ? _previousInstalled.Name : "None";
                Log.Write($"Previous installed CALRELIO : {previousInstalled}");
            }
        }

        public static Release ThisRelease
        {
            get
            {
                if (_thisRelease == null)
                {
                    // Defaults to the first release in the set unless the setter has supplied one.
                    _thisRelease = ReleaseSet.Releases.First();
                }
                return _thisRelease;
            }
            set { _thisRelease = value; }
        }

        public static Release InstalledRelease
        {
            get
            {
                if (_installedRelease == null)
                {
                    // Null also marks a cache miss, so when nothing is installed the whole scan
                    // repeats on every read.
                    _installedRelease = ReleaseSet.Releases.FirstOrDefault(r => r.Installed());
                }
                if (_installedRelease != null)
                {
                    Log.Write(String.Format("Installed Release: {0}", _installedRelease.Name));
                }
                else
                {
                    Log.Write("No installed release detected.");
                }
                return _installedRelease;
            }
            set { _installedRelease = value; }
        }

        [AvailableAsVariable("IsCloudVersion", "IsCloudBuild")]
        public static bool IsCloud { get { return ThisRelease.InternalVersion.Platform == PlatformType.K2Cloud; } }

        [AvailableAsVariable("IsOnPremVersion", "IsOnPremBuild")]
        public static bool IsOnPrem { get { return ThisRelease.InternalVersion.Platform == PlatformType.K2Five; } }

        /// <summary>
        /// Not cached here; each read asks ComponentData again.
        /// </summary>
        [AvailableAsVariable()]
        public static bool ServerInstalled { get { return ComponentData.AnyServerComponentInstalled(); } }

        [AvailableAsVariable()]
        public static bool WebInstalled { get { return ComponentData.AnyWebComponentInstalled(); } }

        public static bool ClientComponentsInstalled { get { return ComponentData.AnyClientComponentInstalled(); } }

        public static bool PackageAndDeploymentInstalled { get { return ComponentData.AnyPackageAndDeploymentComponentInstalled(); } }
        
        public static bool DatabaseInstalled { get { return ComponentData.AnyDatabaseComponentInstalled();  } }
        #endregion

        public static void ClearCache()
        {
            Log.Write("Reset version data cache");

            _releaseSet = null;
            _versionFile = null;
            _installedRelease = null;
            _thisRelease = null;
            // The install checker and component caches are cleared too, so Installed results are
            // recomputed against the reloaded release set.
            InstallCheckingService.InstallChecker.ClearCache();
            ComponentData.ClearCache();
        }

        /// <summary>
        /// A null target is refused. A blocked target is refused. The target's database base
        /// version must be at least that of MinimumUpdateableRelease, and a missing database or
        /// base version on either side refuses. Only then are the internal versions compared.
        /// </summary>
        public static bool CanUpdate(Release targetedRelease, bool canRerun = false)
        {
            if (targetedRelease == null)
            {
                Log.Write("Targeted release not in version.json. Cannot update.");
                return false;
            }

            Log.Write($"Checking Version: {targetedRelease.InternalVersion}");
            Log.Write($"Is greater or equal to version: {MinimumUpdateableRelease.InternalVersion}");
            Log.Write($"Compared to version: {ThisRelease.InternalVersion}");

            if (targetedRelease?.Block == true)
            {
                Log.Write("Target version is flagged as blocking.  Do not allow update.");
                return false;
            }

            if ((targetedRelease.DatabaseVersion != null && MinimumUpdateableRelease.DatabaseVersion != null) &&
                (targetedRelease.DatabaseVersion.BaseVersion != null && MinimumUpdateableRelease.DatabaseVersion.BaseVersion != null) &&
                targetedRelease.DatabaseVersion.BaseVersion >= MinimumUpdateableRelease.DatabaseVersion.BaseVersion)
            {
                // Example: when ThisRelease and the target share the same internal version,
                // canRerun false gives false because nothing newer would be applied, while
                // canRerun true gives true.
                return canRerun
                    ? (ThisRelease == targetedRelease || (ThisRelease.InternalVersion >= targetedRelease.InternalVersion))
                    : ThisRelease.InternalVersion > targetedRelease.InternalVersion;
            }

            return false;
        }

        [AvailableAsVariable("UpdatingFromOrBefore")]
        public static bool IsPreviousInstalledReleaseOnOrBefore(string version)
        {
            // With no recorded previous release the answer is false, whatever version is passed.
            if(PreviousInstalled == null)
            {
                return false;
            }
            // The argument is parsed into a K2Version and compared with the previous release's
            // internal version.
            return (PreviousInstalled?.InternalVersion <= new K2Version(version));
        }

        /// <summary>
        /// A null release or an empty DisplayName gives "Unknown". A whitespace-only DisplayName is
        /// not empty, so trimming returns an empty string; for example, "  " becomes "".
        /// </summary>
        public static string GetFullProductString(Release release)
        {
            string fullString = string.Empty;
            if (release != null)
                fullString = release.DisplayName;

            if (string.IsNullOrEmpty(fullString))
                fullString = "Unknown";

            return fullString.Trim();
        }

        public static Release FindReleaseForVersion(string version)
        {
            try
            {
                Log.Write(string.Format("Find release for version: {0}", version));
                // The match is an exact string comparison with DisplayVersion.ToString(). First
                // throws when nothing matches, and the catch turns that, or a failure while
                // loading ReleaseSet, into null.
                return ReleaseSet.Releases.First(release => release.DisplayVersion.ToString() == version);
            }
            catch (Exception exp)
            {
                Log.Write(string.Format("Could not find release for version. Exception: {0}", exp.Message));
                return null;
            }
        }

        public static void ClearPreviousInstalled()
        {
            _previousInstalled = null;
        }

        /// <summary>
        /// Survives ClearCache, so components added here stay for the life of the process.
        /// </summary>
        private static List<String> _dynamicComponents = new List<string>();
        public static void AddDynamicComponent(string comName)
        {
            // Only names absent from ThisRelease.Components are recorded. Calling twice with the
            // same name adds it twice, but CombineDynamicComponents skips names already present.
            if(!ThisRelease.Components.Contains(comName))
            {
                _dynamicComponents.Add(comName);

                //Mark the existing Release for it to clear its installed state caches.
               
                ThisRelease.ResetInstalledState = true;
            }
        }

        /// <summary>
        /// Mutates the list passed in and returns that same instance, appending each missing
        /// dynamic name in the order it was added.
        /// </summary>
        public static List<string> CombineDynamicComponents(List<string> components)
        {
            foreach (var c in _dynamicComponents)
            {
                if (!components.Contains(c))
                    components.Add(c);
            }
            return components;
        }
    }
}
