using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace SourceCode.Forms.Management
{
    #region Enums

    #region ParameterDataType

    /// <summary>
    /// Specifies the different service parameter data types.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [SuppressMessage("Wintellect.Analyzers.Maintainability.CodeAnalyzers", "WI0003", Justification = "This message was valid.")]
    public enum ParameterDataType
    {
        /// <summary>
        /// The service parameter is a string.
        /// </summary>
        Text = 0,

        /// <summary>
        /// The service parameter is a boolean.
        /// </summary>
        Boolean = 0x0001,

        /// <summary>
        /// The service parameter is a datetime.
        /// </summary>
        DateTime = 0x0002,

        /// <summary>
        /// The service parameter is a numeric value.
        /// </summary>
        Number = 0x0003,
    }

    #endregion ParameterDataType

    #endregion Enums
}
