using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace SourceCode.Forms.Management
{
    #region Enums

    #region FileFlags

    /// <summary>
    /// Specifies flags (<bold>bit-mask</bold>) on <see cref="File"/>.
    /// </summary>
    [Flags]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [SuppressMessage("Wintellect.Analyzers.Maintainability.CodeAnalyzers", "WI0001", Justification = "This message was valid.")]
    public enum FileFlags
    {
        /// <summary>
        /// No flags are set.
        /// </summary>
        None = 0x0000,

        /// <summary>
        /// The form is used by the system.
        /// </summary>
        IsSystem = 0x0001,

        /// <summary>
        /// The view is internal.
        /// </summary>
        IsInternal = 0x0002,

        /// <summary>
        /// The file is ready.
        /// </summary>
        IsReady = 0x0004,

        // A file the forms runtime has queued for upload, and one whose content it holds.
        Queued = 0x0008,

        ContentAvailable = 0x0010,

        /// <summary>
        /// The file is temporary.
        /// </summary>
        IsTemporary = 0x0200,
    }

    #endregion FileFlags

    #endregion Enums
}
