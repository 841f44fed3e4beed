using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace SourceCode.Forms.Management
{
    #region Enums

    #region MethodReturnType

    /// <summary>
    /// Specifies the different method parameter data types.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [SuppressMessage("Wintellect.Analyzers.Maintainability.CodeAnalyzers", "WI0003", Justification = "This message was valid.")]
    public enum MethodReturnType
    {
        /// <summary>
        /// The method does not have a return value.
        /// </summary>
        None = -1,

        /// <summary>
        /// The method parameter is a string.
        /// </summary>
        Text = 0,

        /// <summary>
        /// The method parameter is a boolean.
        /// </summary>
        Boolean = 0x0001,

        /// <summary>
        /// The method parameter is a datetime.
        /// </summary>
        DateTime = 0x0002,

        /// <summary>
        /// The method parameter is a numeric value.
        /// </summary>
        Number = 0x0003,
    }

    #endregion MethodReturnType

    #endregion Enums
}
