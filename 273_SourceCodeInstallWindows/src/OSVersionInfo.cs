using System;
using System.Linq;

namespace SourceCode.Install.Windows
{
    /// <summary>
    /// A Windows release: its name, version number and whether it is a client or a server edition.
    /// </summary>
    public class OSVersionInfo
    {
        static readonly OSVersionInfo[] KnownVersions =
        {
            new OSVersionInfo("Microsoft Windows Server 2003", OSVersion.Server2003, 5, 2, OSProductType.Server),
            new OSVersionInfo("Microsoft Windows Vista", OSVersion.Vista, 6, 0, OSProductType.Workstation),
            new OSVersionInfo("Microsoft Windows Server 2008", OSVersion.W2008, 6, 0, OSProductType.Server),
            new OSVersionInfo("Microsoft Windows 7", OSVersion.Windows7, 6, 1, OSProductType.Workstation),
            new OSVersionInfo("Microsoft Windows Server 2008 R2", OSVersion.W2008R2, 6, 1, OSProductType.Server),
            new OSVersionInfo("Microsoft Windows 8", OSVersion.Windows8, 6, 2, OSProductType.Workstation),
            new OSVersionInfo("Microsoft Windows Server 2012", OSVersion.Server2012, 6, 2, OSProductType.Server),
            new OSVersionInfo("Microsoft Windows 8.1", OSVersion.Windows81, 6, 3, OSProductType.Workstation),
            new OSVersionInfo("Microsoft Windows Server 2012 R2", OSVersion.Server2012R2, 6, 3, OSProductType.Server),
            new OSVersionInfo("Microsoft Windows 10", OSVersion.Windows10, 10, 0, OSProductType.Workstation),
            new OSVersionInfo("Microsoft Windows Server 2016", OSVersion.Server2016, 10, 0, OSProductType.Server),
            new OSVersionInfo("Microsoft Windows Server 2019", OSVersion.Server2019, 10, 0, OSProductType.Server),
        };

        public OSProductType _OSProductType;

        protected OSVersionInfo()
        {
        }

        OSVersionInfo(string name, OSVersion osVersion, int major, int minor, OSProductType productType)
        {
            OSVersionString = name;
            OSVersion = osVersion;
            Version = new Version(major, minor);
            _OSProductType = productType;
        }

        public OSProductType OSProductType
        {
            get { return _OSProductType; }
        }

        public OSVersion OSVersion { get; protected set; }

        public string OSVersionString { get; protected set; }

        /// <summary>
        /// Major and minor version only.
        /// </summary>
        public Version Version { get; protected set; }

        /// <summary>
        /// The release with this name, e.g. "Microsoft Windows Server 2016"; null for a name not known.
        /// </summary>
        public static OSVersionInfo GetOSVersionInfo(string name)
        {
            return KnownVersions.FirstOrDefault(v => v.OSVersionString.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The release with this version and edition, if it is known.
        /// </summary>
        protected static OSVersionInfo Find(Version version, OSProductType productType)
        {
            // Windows 10 and Server 2016/2019 share 10.0: the first server release with that number stands for them.
            return KnownVersions.FirstOrDefault(v => v.Version == version && v._OSProductType == productType);
        }

        public override string ToString()
        {
            return $"{OSVersionString ?? OSVersion.ToString()} ({Version}, {_OSProductType})";
        }
    }
}
