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

        /// <summary>
        /// The last version. The latest version
        /// </summary>
        LatestVersion = 1
    }
}
