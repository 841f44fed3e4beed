using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace SourceCode.Forms.Management
{
    #region Enums

    #region ThemeFlags

    /// <summary>
    /// Specifies flags (<bold>bit-mask</bold>) on <see cref="Theme"/>.
    /// </summary>
    [Flags]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [SuppressMessage("Wintellect.Analyzers.Maintainability.CodeAnalyzers", "WI0001", Justification = "This message was valid.")]
    public enum ThemeFlags
    {
        /// <summary>
        /// No flags are set.
        /// </summary>
        None = 0x0000,

        /// <summary>
        /// The theme is used by the system.
        /// </summary>
        IsSystem = 0x0001,

        /// <summary>
        /// The theme id internal.
        /// </summary>
        IsInternal = 0x0002,

        /// <summary>
        /// The theme is not available for use.
        /// </summary>
        IsDisabled = 0x0003,
    }

    #endregion ThemeFlags

    #endregion Enums
}
