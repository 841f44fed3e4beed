/*
 * Keeps a static catalogue of installable components and answers whether they are installed, and
 * models the dotted version strings that releases carry. ComponentData maps component names to
 * IDs, short codes, type codes and aliases, and groups them into client, server and web lists. It
 * checks installation by passing name patterns to InstallCheckingService and keeps each answer in
 * a static cache until ClearCache is called. K2Version splits a four-part version string into
 * major, platform, update, public, revision and release-number segments and orders versions
 * segment by segment. Release holds a display name, its K2Version values and its component list;
 * its Installed method calls ComponentData.ComponentInstalled for each component with itself as
 * the release, so every release shares one cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using SourceCode.Install.Logging;
using SourceCode.Install.Windows.InstallChecking;
namespace SourceCode.Install
{
    /// <summary>
    /// Plain holder of an app name with separate version strings in AppVersionOnPrem and
    /// AppVersionOnline; ReleaseSet carries one.
    /// </summary>
    public class AppInfo
    {
        public string AppVersionOnPrem { get; set; }
        public string AppVersionOnline { get; set; }
        public string AppName { get; set; }
    }
}
namespace SourceCode.Install
{
    /// <summary>
    /// Holds version parts as strings with no parsing or checking; ReleaseSet carries one.
    /// </summary>
    public class AssemblyVersionInfo
    {
        public string MajorVersion { get; set; }

        public string MinorVersion { get; set; }

        public string ClientBinVersion { get; set; }

        public string BuildVersionNumber { get; set; }

        public string RevisionNumber { get; set; }
    }
}
namespace SourceCode.Install
{
    /// <summary>
    /// All members are static, so the install cache is shared by every caller and every Release in
    /// the process.
    /// </summary>
    public static class ComponentData
    {        
        /// <summary>
        /// Keys are unique but IDs are not: Server and belbera Server share one ID, as do Site
        /// and Workspace.
        /// </summary>
        public static readonly Dictionary<string, string> ComponentIdPairs = new Dictionary<string, string>()
        {
            { "CALRELIO Core", "052B5AC5-7EA7-0904-4691-4B060109AFFF" },
            { "CALRELIO Server", "052B5AC5-7EA7-0904-4691-4B060107E78E" },
            { "CALRELIO belbera Server", "052B5AC5-7EA7-0904-4691-4B060107E78E" },
            { "CALRELIO Database", "052B5AC5-7EA7-AAAA-4691-4B060107E78E" },
            { "CALRELIO for Visual Studio 2010", "052B5AC5-7EA7-0904-4691-4B0601087100" },
            { "CALRELIO for Visual Studio 2012", "052B5AC5-7EA7-0904-4691-4B0601087120" },
            { "CALRELIO for Visual Studio 2013", "052B5AC5-7EA7-0904-4691-4B0601087130" },
            { "CALRELIO for Visual Studio 2015", "052B5AC5-7EA7-0904-4691-4B0601087150" },
            { "CALRELIO Studio", "052B5AC5-7EA7-0904-4691-4B0601062788" },
            { "CALRELIO for SharePoint 2010", "052B5AC5-7EA7-0904-4691-4B0601006100" },
            { "CALRELIO Designer for SharePoint 2010", "052B5AC5-7EA7-0904-4691-4B060109E100" },
            { "CALRELIO for SharePoint 2013 in SharePoint 2010 mode", "052B5AC5-7EA7-0904-4691-4B0601002013" },
            { "CALRELIO Site", "052B5AC5-7EA7-0904-4691-4B0601096757" },
            { "CALRELIO Workspace", "052B5AC5-7EA7-0904-4691-4B0601096757" },
            { "CALRELIO for Reporting Services", "052B5AC5-7EA7-0904-4691-4B060107E767" },
            { "CALRELIO belbera Setup Manager", "052B5AC5-7EA7-0904-4691-4B06010C66F4" },
            { "CALRELIO Package and Deployment", "052B5AC5-7EA7-0000-4691-DDDDDDDDDDD3" },
            { "CALRELIO Server for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC1" },
            { "CALRELIO Workspace for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC4" },
            { "CALRELIO smartforms for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC3" },
            { "CALRELIO Client for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC5" },
            { "CALRELIO Setup Manager for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC6" },
            { "CALRELIO Designer", "052B5AC5-7EA7-0046-0109-4A02000CAAB2" },
            { "CALRELIO smartforms Runtime", "052B5AC5-7EA7-0046-0109-4A02000CAAB6" },
            { "CALRELIO smartforms Process Wizards", "052B5AC5-7EA7-0046-0109-4A02000CAAB4" },
            { "CALRELIO smartforms Setup Manager", "052B5AC5-7EA7-0046-0109-4A02000CAAB5" },
            { "CALRELIO smartforms for SharePoint", "052B5AC5-7EA7-0046-0109-4A02000CAAB3" },
            { "CALRELIO smartforms Control Pack Server", "052B5AC5-7EA7-AA46-C106-4A02000CAAB1" },
            { "CALRELIO smartforms Control Pack Designer", "052B5AC5-7EA7-AA46-C106-4A02000CAAB2" },
            { "CALRELIO smartforms Control Pack Runtime", "052B5AC5-7EA7-AA46-C106-4A02000CAAB3" },
            { "CALRELIO smartforms Control Pack Setup", "052B5AC5-7EA7-AA46-C106-4A02000CAAB4" },
            { "CALRELIO Configuration Service", "7410FD4B-3AF0-450E-A99D-C23FB5985355" },
        };

        /// <summary>
        /// Keyed by the exact name or pattern string sent to the install check, not by component
        /// name, so one component checked for two releases takes two entries. False results are
        /// kept as well as true ones, so a component keeps its first answer until ClearCache runs.
        /// </summary>
        private static readonly Dictionary<string, bool> ComponentInstallCache = new Dictionary<string, bool>();

        /// <summary>
        /// Maps short type codes to component names; GetComponentNameFromType reads it forward and
        /// GetComponentTypeFromName searches its values. WORKSPACE points to CALRELIO Site, not
        /// CALRELIO Workspace.
        /// </summary>
        private static readonly Dictionary<string, string> ComponentTypeNameLookup = new Dictionary<string, string>()
        {
            { "SERVER", "CALRELIO Server" },
            { "CORE", "CALRELIO Core" },
            { "DATABASE", "CALRELIO Database" },
            { "VS2013", "CALRELIO for Visual Studio 2013" },
            { "VS2015", "CALRELIO for Visual Studio 2015" },
            { "MELNELIN", "CALRELIO Studio" },
            { "CLIENT_PD", "CALRELIO Package and Deployment" },
            { "WORKSPACE", "CALRELIO Site" }
        };

        /// <summary>
        /// Maps an alias name to the component it stands for. Every target here is also a value of
        /// ComponentTypeNameLookup, which GetComponentTypeFromName relies on when it resolves an
        /// alias.
        /// </summary>
        private static readonly Dictionary<string, string> ComponentAlliases = new Dictionary<string, string>()
        {
            { "CALRELIO belbera Server", "CALRELIO Server" },
            { "CALRELIO Workspace", "CALRELIO Site" },
            { "CALRELIO Designer", "CALRELIO Site" },
            { "CALRELIO smartforms Runtime", "CALRELIO Site" }
        };

        /// <summary>
        /// Maps component names to short IDs for GetDefaultComponentID; paired names such as Server
        /// and belbera Server, or Site and Workspace, share one ID.
        /// </summary>
        private static readonly Dictionary<string, string> ComponentNameIdLookup = new Dictionary<string, string>()
        {
            { "CALRELIO Designer", "DES" },
            { "CALRELIO smartforms Process Wizards", "WIZ" },
            { "CALRELIO smartforms Server", "SFS" },
            { "CALRELIO smartforms Setup Manager", "SFI" },
            { "CALRELIO belbera Server", "BPS" },
            { "CALRELIO Server", "BPS" },
            { "CALRELIO Database", "KDB" },
            { "CALRELIO belbera Setup Manager", "BPI" },
            { "CALRELIO Core", "COR" },
            { "CALRELIO Designer for SharePoint 2010", "D14" },
            { "CALRELIO for Reporting Services", "RPT" },
            { "CALRELIO for SharePoint 2010", "S14" },
            { "CALRELIO for SharePoint 2013 in SharePoint 2010 mode", "S15" },
            { "CALRELIO for Visual Studio", "VSC" },
            { "CALRELIO for Visual Studio 2010", "V10" },
            { "CALRELIO for Visual Studio 2012", "V12" },
            { "CALRELIO for Visual Studio 2013", "V13" },
            { "CALRELIO for Visual Studio 2015", "V15" },
            { "CALRELIO Package and Deployment", "PDC" },
            { "CALRELIO Workspace", "WEB" },
            { "CALRELIO Site", "WEB" },
            { "CALRELIO Studio", "STU" },
            { "CALRELIO smartforms for SharePoint", "SFSP" }
        };

        /// <summary>
        /// Checked by AnyClientComponentInstalled; every entry of CurrentClientComponents below
        /// also appears here.
        /// </summary>
        public static readonly List<string> ClientComponents = new List<string>()
        {
            "CALRELIO for Visual Studio 2010",
            "CALRELIO for Visual Studio 2012",
            "CALRELIO for Visual Studio 2013",
            "CALRELIO for Visual Studio 2015",
            "CALRELIO Studio",
            "CALRELIO Client for SharePoint 2013",
            "CALRELIO smartforms Process Wizards",
            "CALRELIO Package and Deployment"
        };

        public static readonly List<string> CurrentClientComponents = new List<string>()
        {
            "CALRELIO for Visual Studio 2013",
            "CALRELIO for Visual Studio 2015",
            "CALRELIO Studio",
            "CALRELIO Package and Deployment"
        };

        /// <summary>
        /// Checked by AnyServerComponentInstalled; CALRELIO Database is listed here and is also
        /// checked on its own by AnyDatabaseComponentInstalled.
        /// </summary>
        public static readonly List<string> ServerComponents = new List<string>()
        {
            "CALRELIO Server",
            "CALRELIO belbera Server",
            "CALRELIO Server for SharePoint 2013",
            "CALRELIO smartforms Control Pack Server",
            "CALRELIO Database"
        };

        public static readonly List<string> WebComponents = new List<string>()
        {
            "CALRELIO Site",
            "CALRELIO Designer",
            "CALRELIO Workspace",
            "CALRELIO smartforms for SharePoint 2013",
            "CALRELIO Workspace for SharePoint 2013",
            "CALRELIO for SharePoint 2010",
            "CALRELIO for Reporting Services",
            "CALRELIO for SharePoint 2013 in SharePoint 2010 mode"
        };

        /// <summary>
        /// Both strings equal entries already held in ClientComponents and ServerComponents.
        /// </summary>
        private static string PackageAndDeployment = "CALRELIO Package and Deployment";
        private static string K2Database = "CALRELIO Database";

        /// <summary>
        /// Makes the next ComponentInstalled call for any string query InstallCheckingService
        /// again. Setting Release.ResetInstalledState does not clear this cache.
        /// </summary>
        internal static void ClearCache()
        {
            Log.Write("Reset component cache");
            ComponentInstallCache.Clear();
        }

        public static List<string> AllComponents
        {
            get
            {
                // Builds a new list on each read, so callers may change it without touching the
                // static lists. Names can appear twice, because Package and Deployment and
                // Database are added again after the client and server lists that already hold
                // them.
                var allComponents = new List<string>();
                allComponents.AddRange(ServerComponents);
                allComponents.AddRange(ClientComponents);
                allComponents.AddRange(WebComponents);
                allComponents.Add(PackageAndDeployment);
                allComponents.Add(K2Database);
                return allComponents;
            }
        }

        /// <summary>
        /// Returns the short ID for a listed name, or the name itself otherwise: CALRELIO Core
        /// gives COR, and an unlisted name comes back unchanged. A null name makes the dictionary
        /// lookup throw.
        /// </summary>
        public static string GetDefaultComponentID(string name)
        {
            if (ComponentNameIdLookup.ContainsKey(name))
            {
                return ComponentNameIdLookup[name];
            }

            return name;
        }

        /// <summary>
        /// Without a release the bare component name is checked; with one, the name is joined with
        /// that release's versions so only that release's install counts. Returns true on the first
        /// string found installed.
        /// </summary>
        public static bool ComponentInstalled(string componentName, Release release = null)
        {
            // Null or empty names are never looked up or cached.
            if (string.IsNullOrEmpty(componentName))
            {
                return false;
            }

            Log.WriteDebug($"Check if component '{componentName}' is installed");
            var idsToCheck = new List<string>();
            if (release != null)
            {
                Log.WriteDebug($"For release {release}");
                // A normal release checks two strings, such as CALRELIO Server (5.1) and CALRELIO
                // Server (5.0001.1000.2), built from DisplayVersion and
                // InternalVersion.ToString(). Regex.Escape escapes the spaces, dots and
                // parentheses of each whole string.
                if (!release.InternalVersion.IsCumulativeUpdate)
                {
                    idsToCheck.Add(Regex.Escape($"{componentName} ({release.DisplayVersion})"));
                    idsToCheck.Add(Regex.Escape($"{componentName} ({release.InternalVersion})"));
                }
                else
                {
                    // In a cumulative update each X matches any one digit. For example, display
                    // version 5.X becomes the pattern CALRELIO Server \(5\.[0-9]\).
                    idsToCheck.Add($"{componentName} \\({Regex.Escape(release.DisplayVersion).Replace("X","[0-9]")}\\)");
                }
            }
            else
            {
                idsToCheck.Add(componentName);
            }


            // Distinct drops the second string when DisplayVersion and InternalVersion produce the
            // same text, so it is neither checked nor cached twice.
            foreach (var id in idsToCheck.Distinct())
            {
                if (!ComponentInstallCache.ContainsKey(id))
                {
                    // InstallCheckingService is called only on a cache miss; its answer, true or
                    // false, is stored under the exact string.
                    var isCompInstalled = InstallCheckingService.IsProductInstalledfromNamePart(new[] { id }, false, true);
                    ComponentInstallCache.Add(id, isCompInstalled);
                }

                // A string that is not installed falls through to the next one, and if every
                // string fails the method returns false.
                if (ComponentInstallCache[id])
                {
                    Log.Write($"{id} component is installed");
                    return true;
                }
            }

            return false;
        }

        

        /// <summary>
        /// These Any checks use bare names with no release, so an install of any version counts.
        /// Any stops at the first component found, and every name checked is cached as a side
        /// effect.
        /// </summary>
        public static bool AnyClientComponentInstalled()
        {
            return ClientComponents.Any(c => ComponentInstalled(c));
        }

        public static bool AnyServerComponentInstalled()
        {
            return ServerComponents.Any(c => ComponentInstalled(c));
        }

        public static bool AnyWebComponentInstalled()
        {
            return WebComponents.Any(c => ComponentInstalled(c));
        }

        public static bool AnyPackageAndDeploymentComponentInstalled()
        {
            return ComponentInstalled(PackageAndDeployment);
        }

        public static bool AnyDatabaseComponentInstalled()
        {
            return ComponentInstalled(K2Database);
        }

        /// <summary>
        /// Reverse of GetComponentTypeFromName: SERVER gives CALRELIO Server, and an unknown code
        /// is returned as given. The default dictionary comparer is case-sensitive, so the code
        /// must match the key's case.
        /// </summary>
        public static string GetComponentNameFromType(string type)
        {
            if (ComponentTypeNameLookup.ContainsKey(type))
            {
                return ComponentTypeNameLookup[type];
            }

            return type;
        }

        /// <summary>
        /// A name that aliases point to yields only those aliases, not itself. For example, CALRELIO
        /// Site yields Workspace, Designer and smartforms Runtime. Any other name is returned
        /// unchanged. The results are produced lazily.
        /// </summary>
        public static IEnumerable<string> GetComponentAliasesFromName(string name)
        {
            // The alias dictionary is read only when the sequence is enumerated, and enumerating
            // it again repeats the search.
            if (ComponentAlliases.ContainsValue(name))
            {
                foreach (var kvp in ComponentAlliases.Where(kvp => kvp.Value == name))
                {
                    yield return kvp.Key;
                }
            }
            else
            {
                yield return name;
            }
        }

        /// <summary>
        /// Finds the type code in three steps. A direct value match comes first, so CALRELIO Server
        /// gives SERVER. Next an alias is resolved through its target. Otherwise the name itself is
        /// returned. No two type codes share a name, so First finds a single match.
        /// </summary>
        public static string GetComponentTypeFromName(string name)
        {
            if (ComponentTypeNameLookup.ContainsValue(name))
            {
                return ComponentTypeNameLookup.First(kvp => kvp.Value == name).Key;
            }

            if (ComponentAlliases.ContainsKey(name))
            {
                // An alias resolves through its target. For example, CALRELIO Workspace maps to
                // CALRELIO Site and so to WORKSPACE.
                return ComponentTypeNameLookup.First(kvp => kvp.Value == ComponentAlliases[name]).Key;
            }

            return name;
        }
    }
}
namespace SourceCode.Install
{
    /// <summary>
    /// Reads a four-part version string. The first digit of the second part picks the platform and
    /// the rest is the update. The first digit of the third part is the public flag and the rest is
    /// the revision. Ordering and equality use major, update, public and revision, and use the
    /// release number only when the left operand has ReleaseNumberIsComparable set.
    /// </summary>
    public class K2Version : IComparable, IComparable<K2Version>, IEquatable<K2Version>
    {
        #region Variables

        /// <summary>
        /// Parsed form of BaseVersionString, filled lazily by BaseVersion.
        /// </summary>
        private Version _baseVersion;

        #endregion Variables

        #region Constructors

        public K2Version(string version)
        {
            BaseVersionString = version; // set raw version string
            // Reading BaseVersion here makes a string that System.Version cannot parse throw from
            // the constructor instead of on first use.
            BaseVersion.ToString(); // force processing of version
            ReleaseNumberIsComparable = false;
        }

        /// <summary>
        /// The flag is set after the chained constructor, which has already set it to false.
        /// </summary>
        public K2Version(string version, bool releaseNumberIsCompareable) : this(version)
        {
            ReleaseNumberIsComparable = releaseNumberIsCompareable;
        }

        #endregion Constructors

        #region Properties

        public Version BaseVersion
        {
            get
            {
                // Each X is read as 9 before parsing, so 5.0001.10X0.0 parses as 5.1.1090.0. The
                // result is cached on first read.
                if (_baseVersion == null)
                {
                    _baseVersion = new Version(BaseVersionString.Replace('X', '9'));
                }
                return _baseVersion;
            }
        }

        /// <summary>
        /// Gets the base version string.
        /// </summary>
        /// <value>
        /// The base version string.
        /// </value>
        public string BaseVersionString { get; private set; }

        /// <summary>
        /// IsOnPrem and IsOnline both depend on the first digit of the second part, read through
        /// GetSegment and Enum.Parse.
        /// </summary>
        public bool IsOnPrem
        {
            get { return Platform == PlatformType.K2Five; }
        }

        public bool IsOnline
        {
            get { return Platform == PlatformType.K2Cloud; }
        }

        /// <summary>
        /// Reads the third part as written, without GetSegment's padding. Fewer than three parts
        /// gives false. A revision that does not parse as an integer, such as the 1X00 in
        /// 5.0001.1X00.0, gives true. Otherwise the version must be public with a revision above
        /// zero: 5.0001.1002.0 has public 1 and revision 2, so it gives true, while 5.0001.0002.0
        /// is not public and gives false.
        /// </summary>
        public bool IsCumulativeUpdate 
        { 
            get
            {
                int dummy;
                var parts = BaseVersionString.Split('.');
                if (parts.Length > 2)
                {
                    if (!int.TryParse(parts[2].Substring(1), out dummy))
                    {
                        return true;
                    }
                }
                else
                {
                    return false;
                }
                return IsPublic && dummy > 0;
            }
        }

        public string MajorVersion
        {
            get { return GetSegment(VersionSegment.Major); }
        }

        /// <summary>
        /// Enum.Parse turns the platform name returned by GetSegment back into the enum value.
        /// </summary>
        public PlatformType Platform
        {
            get { return (PlatformType)Enum.Parse(typeof(PlatformType), GetSegment(VersionSegment.Platform)); }
        }

        public string Public
        {
            get { return GetSegment(VersionSegment.Public); }
        }

        public bool IsPublic
        {
            // Public is the first digit of the padded third part, so 5.0001.0005.0 is not public
            // and 5.0001.1005.0 is.
            get { return Public != "0";}
        }

        public string ReleaseNumber
        {
            get { return GetSegment(VersionSegment.ReleaseNumber); }
        }

        public string Revision
        {
            get { return GetSegment(VersionSegment.Revision); }
        }

        public string Update
        {
            get { return GetSegment(VersionSegment.Update); }
        }

        /// <summary>
        /// Read on the instance whose CompareTo runs, which is the left operand of the operators.
        /// When it is false, versions that differ only in release number compare as equal.
        /// </summary>
        public bool ReleaseNumberIsComparable { get; set; }

        #endregion Properties

        #region Operators

        /// <summary>
        /// Compares the specified left.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns></returns>
        public static int Compare(K2Version left, K2Version right)
        {
            // Two references to one object, or two nulls, compare as 0. A null left side gives -1,
            // and a null right side also reaches -1 through CompareTo.
            if (ReferenceEquals(left, right))
                return 0;
            if (ReferenceEquals(left, null))
                return -1;

            return left.CompareTo(right);
        }

        /// <summary>
        /// Performs an implicit conversion from <see cref="SourceCode.Install.K2Version"/> to <see cref="System.String"/>.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns>The result of the conversion.</returns>
        public static implicit operator string(K2Version input)
        {
            // Returns BaseVersionString; a null input throws NullReferenceException.
            return input.ToString();
        }

        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator !=(K2Version left, K2Version right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Implements the operator &lt;.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator <(K2Version left, K2Version right)
        {
            return Compare(left, right) < 0;
        }

        /// <summary>
        /// Implements the operator &lt;=.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator <=(K2Version left, K2Version right)
        {
            if (left == right)
                return true;

            return Compare(left, right) < 0;
        }

        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator ==(K2Version left, K2Version right)
        {
            // Null on the left is handled here because calling Equals on a null reference would
            // throw. Otherwise equality means CompareTo returns 0: 5.0001.1000.2 == 5.0001.1000.3
            // is true unless the left operand has ReleaseNumberIsComparable set.
            if (ReferenceEquals(left, null))
            {
                return ReferenceEquals(right, null);
            }
            return left.Equals(right);
        }

        /// <summary>
        /// Implements the operator &gt;.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator >(K2Version left, K2Version right)
        {
            return Compare(left, right) > 0;
        }

        /// <summary>
        /// Implements the operator &gt;=.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator >=(K2Version left, K2Version right)
        {
            if (left == right)
                return true;

            return Compare(left, right) > 0;
        }

        #endregion Operators

        #region Static Methods

        /// <summary>
        /// These string helpers build two versions with ReleaseNumberIsComparable false, so release
        /// numbers never affect the result, and a malformed string throws from the constructor.
        /// </summary>
        [Logging.CommonAttribute.AvailableAsVariable]
        public static bool VersionGreater(string left, string right)
        {
            return new K2Version(left) > new K2Version(right);
        }

        [Logging.CommonAttribute.AvailableAsVariable]
        public static bool VersionGreaterOrEqual(string left, string right)
        {
            return new K2Version(left) >= new K2Version(right);
        }

        [Logging.CommonAttribute.AvailableAsVariable]
        public static bool VersionMatches(string left, string right)
        {
            return new K2Version(left) == new K2Version(right);
        }

        [Logging.CommonAttribute.AvailableAsVariable]
        public static bool VersionSmaller(string left, string right)
        {
            return new K2Version(left) < new K2Version(right);
        }

        #endregion Static Methods

        #region Interface Methods

        public int CompareTo(object obj)
        {
            // Accepts a K2Version, a System.Version or a string; anything else, null included,
            // throws NotSupportedException. A Version such as 5.1.1000.2 becomes the string
            // 5.1.1000.2, and GetSegment later pads its second part to 0001.
            var input = obj as K2Version ??
                        (obj is Version ? new K2Version(((Version)obj).ToString()) :
                            (obj is string ? new K2Version((string)obj) :
                            throw new NotSupportedException("Unsupported type, expected Version, string or K2Version")));

            return CompareTo(input);
        }

        /// <summary>
        /// Compares segments from most to least weight: major, update, public, revision, then
        /// release number when enabled. The platform digit is not compared. A differing segment
        /// returns the integer difference, not just its sign, so 5.0001.1000.0 against
        /// 5.0003.1000.0 returns -2.
        /// </summary>
        public int CompareTo(K2Version other)
        {
            if (ReferenceEquals(other, null))
                return -1;

            // GetSegment returns normalized integer text or a single digit, so string inequality
            // means the numbers differ.
            if (MajorVersion != other.MajorVersion)
            {
                return (int.Parse(MajorVersion) - int.Parse(other.MajorVersion));
            }
            if (Update != other.Update)
            {
                return (int.Parse(Update) - int.Parse(other.Update));
            }
            if (Public != other.Public)
            {
                return (int.Parse(Public) - int.Parse(other.Public));
            }
            if (Revision != other.Revision)
            {
                return (int.Parse(Revision) - int.Parse(other.Revision));
            }
            if (ReleaseNumberIsComparable && ReleaseNumber != other.ReleaseNumber)
            {
                return (int.Parse(ReleaseNumber) - int.Parse(other.ReleaseNumber));
            }
            return 0;
        }

        public bool Equals(K2Version other)
        {
            if (ReferenceEquals(this, null))
                return ReferenceEquals(other, null);

            // Equality is the same test as CompareTo returning 0, so it follows the same rules for
            // release number and platform.
            return (CompareTo(other) == 0);
        }

        #endregion Interface Methods

        #region Methods

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Only exact K2Version types can be equal here, even though CompareTo accepts strings
            // and System.Version.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((K2Version) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplies the hash of the parsed version by 397 and XORs it with the hash of
                // the raw string; unchecked lets the multiplication wrap instead of throwing.
                return ((_baseVersion != null ? _baseVersion.GetHashCode() : 0) * 397) ^ (BaseVersionString != null ? BaseVersionString.GetHashCode() : 0);
            }
        }

        /// <summary>
        /// Gets the string for the specified segment of the version
        /// </summary>
        /// <param name="segment">The segment.</param>
        /// <returns>The version segment in a displayable format</returns>
        public string GetSegment(VersionSegment segment)
        {
            string displayValue = string.Empty;

            var versionParts = BaseVersionString.Split('.');
            for (int i = 1; i < versionParts.Length - 1; i++)
            {
                versionParts[i] = versionParts[i].PadLeft(4, '0');
            }

            switch (segment)
            {
                case VersionSegment.Major:
                    displayValue = BaseVersion.Major.ToString();
                    break;
                case VersionSegment.Platform:
                    // A leading 0 in the second part means K2Five; any other digit means K2Cloud.
                    displayValue = versionParts[1][0] == '0' ? PlatformType.K2Five.ToString() : PlatformType.K2Cloud.ToString();
                    break;
                case VersionSegment.Update:
                    // Drops the platform digit and parses the rest, so 0012 gives update 12.
                    displayValue = int.Parse(versionParts[1].Substring(1)).ToString();
                    break;
                case VersionSegment.Public:
                    displayValue = versionParts[2][0].ToString();
                    break;
                case VersionSegment.Revision:
                    displayValue = int.Parse(versionParts[2].Substring(1)).ToString();
                    break;
                case VersionSegment.ReleaseNumber:
                    // The release number is the fourth component of the parsed System.Version, so
                    // any X in it has already been read as 9.
                    displayValue = BaseVersion.Revision.ToString();
                    break;
            }

            return displayValue;
        }

        /// <summary>
        /// Increments the update version and updates BaseVersionString and BaseVersion.
        /// </summary>
        /// <param name="incrementAmount">The increment amount.</param>
        public void IncrementUpdateVersion(int incrementAmount)
        {
            // Rebuilds the second part from its first character as written plus the new update
            // padded to three digits, so 5.0001.1000.2 incremented by 1 becomes 5.0002.1000.2. An
            // update above 999 is not truncated, so the part grows to five characters. The string
            // needs four parts, or reading versionParts[3] throws IndexOutOfRangeException.
            var updateVersion = int.Parse(GetSegment(VersionSegment.Update)) + incrementAmount;
            var versionParts = BaseVersionString.Split('.');
            BaseVersionString = $"{versionParts[0]}.{versionParts[1][0]}{updateVersion.ToString().PadLeft(3, '0')}.{versionParts[2]}.{versionParts[3]}";
        }

        public override string ToString()
        {
            return BaseVersionString;
        }
        public bool IsSameUpdate(K2Version targetVersion)
        {
            // True when platform and update match, whatever the major, public, revision or release
            // number; a null target throws.
            return this.Platform == targetVersion.Platform && this.Update == targetVersion.Update;
        }

        #endregion Methods

        /// <summary>
        /// Selects which part GetSegment returns.
        /// </summary>
        public enum VersionSegment
        {
            Major = 0,
            Platform = 1,
            Update = 2,
            Public = 3,
            Revision = 4,
            ReleaseNumber = 5
        }
    }
}
namespace SourceCode.Install
{
    /// <summary>
    /// Describes one release: its names, versions and component list, plus a cached record of which
    /// of those components were found installed.
    /// </summary>
    public class Release
    {
        #region Member Variables

        #endregion Member Variables

        #region Properties
        public string Name { get; set; }

        public string DisplayName { get; set; }

        public string DisplayVersion { get; set; }

        public K2Version InternalVersion { get; set; }

        public K2Version DatabaseVersion { get; set; }

        public K2Version AppVersion { get; set; }

        private List<string> _components;
        public List<string> Components
        {
            get
            {
                // When this is VersionData.ThisRelease, each read stores and returns the list from
                // VersionData.CombineDynamicComponents, so the backing field can change on every
                // read. Other releases return the list as it was set.
                return this == VersionData.ThisRelease ? _components = VersionData.CombineDynamicComponents(_components) : _components;
            }
            set { _components = value; }
        }

        public bool ResetInstalledState { get; set; }

        /// <summary>
        /// Filled only by Installed, and null until Installed first runs.
        /// </summary>
        public List<string> InstalledComponents { get; private set; }

        #region Serialized Properties

        /// <summary>
        /// DefaultValueHandling.Include makes Newtonsoft.Json write Block even when it is false,
        /// the default for bool.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Include)]
        public bool Block { get; set; }

        public bool BypassAddRemovePrograms { get; set; }

        #endregion Serialized Properties

        #endregion Properties

        #region Constructors

        public Release(string name, string displayName, string displayVersion, string internalVersion, string databaseVersion, string appVersion, List<string> components)
        {
            Name = name;
            DisplayName = displayName;
            DisplayVersion = displayVersion;
            // internalVersion must be a string System.Version can parse, because K2Version throws
            // from its constructor otherwise.
            InternalVersion = new K2Version(internalVersion);
            Components = components;

            // A null or empty database or app version falls back to the InternalVersion instance
            // itself, so the properties then share one object.
            DatabaseVersion = !string.IsNullOrEmpty(databaseVersion) ? new K2Version(databaseVersion) : InternalVersion;
            AppVersion = !string.IsNullOrEmpty(appVersion) ? new K2Version(appVersion) : InternalVersion;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Attempts to determine if the install is complete.
        /// </summary>
        /// <returns>true if completed; otherwise false.</returns>
        public bool Installed()
        {
            Log.WriteDebug($"Check if {DisplayName} is installed");
            // Components are checked only on the first call or after ResetInstalledState is set;
            // later calls reuse InstalledComponents. A reset reruns only this loop:
            // ComponentData's cache still answers for strings already checked until
            // ComponentData.ClearCache runs.
            if (InstalledComponents == null || ResetInstalledState)
            {
                // The flag is cleared before the loop, so one reset causes one re-check.
                ResetInstalledState = false;
                Log.WriteDebug("Checking components");
                InstalledComponents = new List<string>();
                foreach (var comp in Components)
                {
                    // Passing this release makes the check look for this release's versioned
                    // names, not for any install of the component.
                    if (ComponentData.ComponentInstalled(comp, this))
                        InstalledComponents.Add(comp);
                }
            }

            // One installed component is enough for the release to count as installed; an empty
            // Components list gives false.
            var isInstalled = InstalledComponents.Any();
            Log.Write($"{DisplayName} installed: {isInstalled}");

            return isInstalled;
        }

        public override string ToString()
        {
            return DisplayName;
        }

        #endregion Methods
    }
}
namespace SourceCode.Install
{
    /// <summary>
    /// Groups releases with their assembly version and app details, all settable and held without
    /// checks.
    /// </summary>
    public class ReleaseSet
    {
        public List<Release> Releases { get; set; }

        public AssemblyVersionInfo AssemblyVersionInfo { get; set; }

        public AppInfo AppInfo { get; set; }
    }
}
