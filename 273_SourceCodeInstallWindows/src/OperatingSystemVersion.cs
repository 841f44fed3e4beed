using System;
using Microsoft.Win32;

namespace SourceCode.Install.Windows
{
    /// <summary>
    /// The operating system this installer runs on.
    /// </summary>
    public class OperatingSystemVersion : OSVersionInfo
    {
        static OperatingSystemVersion _current;

        public int OSMajorVersion { get; private set; }

        public int OSMinorVersion { get; private set; }

        /// <summary>
        /// The installed service pack, e.g. "Service Pack 1"; empty when there is none.
        /// </summary>
        public string OSCSDVersion { get; private set; }

        public int OSServicePackMajor { get; private set; }

        public static OperatingSystemVersion Current
        {
            get
            {
                if (_current == null)
                {
                    var os = Environment.OSVersion;
                    var current = new OperatingSystemVersion
                    {
                        OSMajorVersion = os.Version.Major,
                        OSMinorVersion = os.Version.Minor,
                        _OSProductType = ReadProductType(),
                        OSCSDVersion = os.ServicePack
                    };
                    var servicePack = os.ServicePack.Split(' ');
                    int servicePackMajor;
                    current.OSServicePackMajor = int.TryParse(servicePack[servicePack.Length - 1], out servicePackMajor) ? servicePackMajor : 0;
                    current.Version = new Version(current.OSMajorVersion, current.OSMinorVersion);
                    var known = Find(current.Version, current._OSProductType);
                    current.OSVersion = known?.OSVersion ?? OSVersion.Unknown;
                    current.OSVersionString = known?.OSVersionString ?? os.VersionString;
                    _current = current;
                }
                return _current;
            }
        }

        /// <summary>
        /// With exact, the current major.minor version must equal version; otherwise it must be at least version.
        /// </summary>
        public static bool IsValid(bool exact, string version)
        {
            var required = new Version(version);
            var current = Current.Version;
            return exact ? current == new Version(required.Major, required.Minor) : current >= required;
        }

        /// <summary>
        /// True when this system is the release named in slot 1 of a dependency's slots, e.g.
        /// "Microsoft Windows Server 2012 R2"; a name not known never matches.
        /// </summary>
        public static bool EqualsCurrentOperatingSystem(string[] dependant)
        {
            var named = GetOSVersionInfo(dependant[1]);
            return named != null && named.Version == Current.Version && named.OSProductType == Current.OSProductType;
        }

        static OSProductType ReadProductType()
        {
            // WinNT is a workstation; ServerNT and LanmanNT (a domain controller) are servers.
            using (var key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\ProductOptions"))
            {
                var productType = key?.GetValue("ProductType") as string;
                return productType == null || productType.Equals("WinNT", StringComparison.OrdinalIgnoreCase)
                    ? OSProductType.Workstation
                    : OSProductType.Server;
            }
        }
    }
}
