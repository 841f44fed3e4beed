using System.ComponentModel;

namespace SourceCode.Forms.Management
{
    #region Enums

    #region RenderVersion

    /// <summary>
    /// Specifies the version of the rendering engine used to generate the web form.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public enum RenderVersion
    {
        /// <summary>
        /// RenderVersion 0 -- Beta
        /// </summary>
        V0 = 0,

        /// <summary>
        /// Original DefaultNavigation.
        /// </summary>
        V1 = 1,

        /// <summary>
        /// Added a local event handler to capture master detail events before they're sent to the server.
        /// </summary>
        V2 = 2,

        /// <summary>
        /// Implemented, in full, the RenderVersion.V2 pieces.
        /// </summary>
        V3 = 3,
    }

    #endregion RenderVersion

    #endregion Enums
}
