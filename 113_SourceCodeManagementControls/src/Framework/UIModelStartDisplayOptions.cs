using System;
using System.ComponentModel.Design;

namespace SourceCode.Management.Controls.Framework
{
    /// <summary>
    /// Defines a flagged enumeration which determines options used to display user interface.
    /// </summary>
    [Flags]
    public enum UIModelStartDisplayOptions
    {
        /// <summary>
        /// No UI display options are specified.
        /// </summary>
        None = 0x00,
        /// <summary>
        /// 0x0001 is the first flag bit. None is zero.
        /// </summary>
        EnableSigning = 0x0001,
    }
}
