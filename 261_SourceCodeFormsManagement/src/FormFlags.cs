using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace SourceCode.Forms.Management
{
    #region Enums

    #region FormFlags

    /// <summary>
    /// Specifies flags (<bold>bit-mask</bold>) on <see cref="Form"/> and <see cref="FormDefinition"/>.
    /// </summary>
    [Flags]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [SuppressMessage("Wintellect.Analyzers.Maintainability.CodeAnalyzers", "WI0001", Justification = "This message was valid.")]
    public enum FormFlags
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
        /// The form is internal to a path.
        /// </summary>
        IsInternal = 0x0002,

        /// <summary>
        /// The form is anonymous and allows non-authenticated users to anonymously invoke it.
        /// </summary>
        IsAnonymous = 0x0004,

        /// <summary>
        /// The form is <c>CALRELIO</c> application compatible.
        /// </summary>
        IsApplication = 0x0008,

        /// <summary>
        /// The form is available offline.
        /// </summary>
        IsOffline = 0x0010,

        /// <summary>
        /// The form is auto-generated.
        /// These flags are only set/cleared when interacting with <see cref="Rule"/> and <see cref="View"/>.
        /// </summary>
        IsGenerated = 0x0040,

        /// <summary>
        /// The form is managed.
        /// These flags are only set/cleared when interacting with <see cref="Rule"/> and <see cref="View"/>.
        /// </summary>
        IsUserModified = 0x0080,
    }

    #endregion FormFlags

    #endregion Enums
}
