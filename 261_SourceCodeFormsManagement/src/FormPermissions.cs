using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace SourceCode.Forms.Management
{
    #region Enums

    #region FormPermissions

    /// <summary>
    /// Specifies runtime permissions on a form.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Obsolete("This member is not currently in use. It may be implemented in later releases.", false)]
    [SuppressMessage("Wintellect.Analyzers.Maintainability.CodeAnalyzers", "WI0001", Justification = "This message was valid.")]
    [Flags]
    public enum FormPermissions
    {
        /// <summary>
        /// No permissions are set.
        /// </summary>
        None = 0x00000000,

        /// <summary>
        /// Indicates the identity is an owner of the object.
        /// </summary>
        Owner = unchecked((int)0xFFFFFFFF)
    }

    #endregion FormPermissions

    #endregion Enums
}
