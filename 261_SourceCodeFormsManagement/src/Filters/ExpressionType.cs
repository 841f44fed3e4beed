using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace SourceCode.Forms.Management.Filters
{
    #region Filters

    #region ExpressionType

    /// <summary>
    /// Specifies valid expression types.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [SuppressMessage("Wintellect.Analyzers.Maintainability.CodeAnalyzers", "WI0001", Justification = "This message was valid.")]
    public enum ExpressionType
    {
        /// <summary>
        /// An unknown type.
        /// </summary>
        Unknown = 0x0000,

        /// <summary>
        /// A <see cref="bool"/> type.
        /// </summary>
        Boolean = 0x0001,

        /// <summary>
        /// A <see cref="string"/> type.
        /// </summary>
        Text = 0x0002,

        /// <summary>
        /// A <see cref="decimal"/> type.
        /// </summary>
        Number = 0x0004,

        /// <summary>
        /// A <see cref="DateTime"/> type.
        /// </summary>
        DateTime = 0x0008,

        /// <summary>
        /// A <see cref="Guid"/> type.
        /// </summary>
        Guid = 0x0010,

        /// <summary>
        /// An <see cref="System.Xml.XmlDocument"/> type.
        /// </summary>
        Xml = 0x0020,

        /// <summary>
        /// A <see cref="DateTime"/> date type.
        /// </summary>
        Date = 0x0040,

        /// <summary>
        /// A <see cref="DateTime"/> date type.
        /// </summary>
        Time = 0x0080,

        /// <summary>
        /// A <see cref="byte[]"/> file type.
        /// </summary>
        File = 0x0100,

        /// <summary>
        /// Represents the inverse of the <see cref="Text"/>, <see cref="Number"/>, <see cref="DateTime"/>, <see cref="Guid"/>, and <see cref="Xml"/> types.
        /// </summary>
        Any = ~(Text | Number | DateTime | Guid | Xml),
    }

    #endregion ExpressionType

    #endregion Filters
}
