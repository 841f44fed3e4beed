using System;
using System.ComponentModel;

namespace SourceCode.Forms.Management
{
    #region Enums

    #region ControlTypeType

    /// <summary>
    /// Specifies the underlying category of a <see cref="ControlType"/>.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public enum ControlTypeCategory
    {
        /// <summary>
        /// The <see cref="ControlType"/> is an input type used on forms.
        /// </summary>
        Input = 0x00,

        /// <summary>
        /// The <see cref="ControlType"/> is a listing type control used on views.
        /// </summary>
        Listing = 0x01,

        /// <summary>
        /// The <see cref="ControlType"/> is a display type control used on views.
        /// </summary>
        Display = 0x02,

        /// <summary>
        /// The <see cref="ControlType"/> is an action control used on views.
        /// </summary>
        Action = 0x03,

        /// <summary>
        /// The <see cref="ControlType"/> is a layout control used on both forms and views.
        /// </summary>
        Layout = 0x04,

        /// <summary>
        /// The <see cref="ControlType"/> is a renderer control used on views.
        /// </summary>
        Renderer = 0x05,

        /// <summary>
        /// The <see cref="ControlType"/> is a layout control used on both forms and views.
        /// </summary>
        Canvas = 0x06,

        /// <summary>
        /// The <see cref="ControlType"/> is a process execution control used on both forms and views.
        /// </summary>
        Execution = 0x07,
    }

    #endregion ControlTypeType

    #endregion Enums
}
