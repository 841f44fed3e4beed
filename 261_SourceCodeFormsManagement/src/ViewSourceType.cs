using System;

namespace SourceCode.Forms.Management
{
    #region Enums

    #region ViewSourceType

    /// <summary>
    /// Specifies the type of the view source.
    /// </summary>
    public enum ViewSourceType
    {
        /// <summary>
        /// A SmartObject.
        /// </summary>
        Object = 0,

        /// <summary>
        /// A Process.
        /// </summary>
        Process = 2,

        /// <summary>
        /// A WorklistItem.
        /// </summary>
        WorklistItem = 3,
    }

    #endregion ViewSourceType

    #endregion Enums
}
