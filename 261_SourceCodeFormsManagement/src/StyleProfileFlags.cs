using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace SourceCode.Forms.Management
{
    #region Enums

    #region StyleProfileFlags

    /// <summary>
    /// Specifies flags (<bold>bit-mask</bold>) on <see cref="StyleProfile"/> and <see cref="StyleProfileDefinition"/>.
    /// </summary>
    [Flags]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [SuppressMessage("Wintellect.Analyzers.Maintainability.CodeAnalyzers", "WI0001", Justification = "This message was valid.")]
    public enum StyleProfileFlags
    {
        /// <summary>
        /// No flags are set.
        /// </summary>
        None = 0x0000,

        /// <summary>
        /// The style profile is used by the system.
        /// </summary>
        IsSystem = 0x0001,

        /// <summary>
        /// The style profile id internal.
        /// </summary>
        IsInternal = 0x0002,
    }

    #endregion StyleProfileFlags

    #endregion Enums
}
