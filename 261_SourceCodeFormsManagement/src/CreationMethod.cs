using System.ComponentModel;

namespace SourceCode.Forms.Management
{
    #region Enums

    #region CreationMethod

    /// <summary>
    /// Specifies how an item was initially created.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public enum CreationMethod
    {
        /// <summary>
        /// The creation method is unknown.
        /// </summary>
        /// <remarks>
        /// <para>This is the value when not otherwise set, and items were created prior to v4.5.9.</para>
        /// </remarks>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Unknown = 0,

        /// <summary>
        /// The flag is set on generated content.
        /// </summary>
        Generated = 1,

        /// <summary>
        /// The flag is set on user-modified content.
        /// </summary>
        UserModified = 2,
    }

    #endregion CreationMethod

    #endregion Enums
}
