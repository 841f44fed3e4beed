using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace SourceCode.Forms.Management
{
    #region Enums

    #region ControlTypeFlags

    /// <summary>
    /// Specifies flags (<bold>bit-mask</bold>) on <see cref="ControlTypeExplorer"/>.
    /// </summary>
    [Flags]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [SuppressMessage("Wintellect.Analyzers.Maintainability.CodeAnalyzers", "WI0001", Justification = "This message was valid.")]
    public enum ControlTypeFlags
    {
        /// <summary>
        /// No flags are set.
        /// </summary>
        None = 0x0000,

        /// <summary>
        /// The <see cref="ControlType"/> is not available on the form level.
        /// </summary>
        UnavailableOnFormLevel = 0x0001,

        /// <summary>
        /// The <see cref="ControlType"/> is internal.
        /// </summary>
        IsInternal = 0x0002,
    }

    #endregion ControlTypeFlags

    #endregion Enums
}
