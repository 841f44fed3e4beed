using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace SourceCode.Forms.Management
{
    #region Enums

    #region ViewFlags

    /// <summary>
    /// Specifies flags (<bold>bit-mask</bold>) on <see cref="View"/> and <see cref="ViewDefinition"/>.
    /// </summary>
    [Flags]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [SuppressMessage("Wintellect.Analyzers.Maintainability.CodeAnalyzers", "WI0001", Justification = "This message was valid.")]
    public enum ViewFlags
    {
        /// <summary>
        /// No flags are set.
        /// </summary>
        None = 0x0000,

        /// <summary>
        /// The view is used by the system.
        /// </summary>
        IsSystem = 0x0001,

        /// <summary>
        /// The view is internal.
        /// </summary>
        IsInternal = 0x0002,

        /// <summary>
        /// The view is anonymous and allows non-authenticated users to anonymously invoke it.
        /// </summary>
        IsAnonymous = 0x0004,

        /// <summary>
        /// The view can be used standalone with no.
        /// </summary>
        AllowStandalone = 0x0008,

        /// <summary>
        /// The view is available offline.
        /// </summary>
        IsOffline = 0x0010,

        /// <summary>
        /// The view is managed.
        /// These flags are only set/cleared when interacting with <see cref="Form"/> and <see cref="View"/>.
        /// </summary>
        IsGenerated = 0x0040,

        /// <summary>
        /// The view is managed.
        /// These flags are only set/cleared when interacting with <see cref="Form"/> and <see cref="View"/>.
        /// </summary>
        IsUserModified = 0x0080,
    }

    #endregion ViewFlags

    #endregion Enums
}
