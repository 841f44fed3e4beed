using System;
using System.ComponentModel;

namespace SourceCode.Forms.Management
{
    #region Enums

    #region ProcessMethodType

    /// <summary>
    /// Specifies the different types of methods.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public enum ProcessMethodType
    {
        /// <summary>
        /// All process methods.
        /// </summary>
        All = 0,

        /// <summary>
        /// Action process method.
        /// </summary>
        ActionProcess = 1,

        /// <summary>
        /// Start process method.
        /// </summary>
        StartProcess = 2,

        /// <summary>
        /// Load process method.
        /// </summary>
        LoadProcess = 3,
    }

    #endregion ProcessMethodType

    #endregion Enums
}
