using System.ComponentModel;

namespace SourceCode.Forms.Management
{
    #region Enums

    #region ApiVersion

    /// <summary>
    /// Specifies the version of the Core client API that should be used when communicating with a CALRELIO server.
    /// </summary>
    /// <remarks>
    /// Multiple versions are included as Core goes through upgrades and changes.
    /// </remarks>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public enum ApiVersion
    {
        /// <summary>
        /// Use 4.6.11 variant of the API.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Version4611 = 1,

        /// <summary>
        /// Use 4.7 variant of the API.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Version47 = 2,

        /// <summary>
        /// Use 4.7.1 variant of the API.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Version47001 = 3
    }

    #endregion ApiVersion

    #endregion Enums
}
