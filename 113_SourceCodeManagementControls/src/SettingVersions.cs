namespace SourceCode.Management.Controls
{
    /// <summary>
    /// Defines versions of the settings structure
    /// </summary>
    public enum SettingVersions
    {
        /// <summary>
        /// No version
        /// </summary>
        None = 0,
        /// <summary>
        /// 4.6.12
        /// </summary>
        K2_4612 = 1,
        // Auto-analyse settings stored from this version on are read back (DeploySelectPackage).
        VersionRel2014_12_6 = K2_4612,

        /// <summary>
        /// The last version. The latest version
        /// </summary>
        LatestVersion = 1
    }
}
