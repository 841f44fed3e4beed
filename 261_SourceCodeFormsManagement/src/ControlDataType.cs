using System;

namespace SourceCode.Forms.Management
{
    #region Enums

    #region ControlDataType

    /// <summary>
    /// Specifies the underlying content type of a given control.
    /// </summary>
    public enum ControlDataType
    {
        /// <summary>
        /// The control is an auto-generated GUID control.
        /// </summary>
        AutoGuid = 0x00,

        /// <summary>
        /// The control is an auto-number <see cref="int"/> control.
        /// </summary>
        AutoNumber = 0x01,

        /// <summary>
        /// The control is a <see cref="string"/> datetime control.
        /// </summary>
        DateTime = 0x02,

        /// <summary>
        /// The control is a <see cref="decimal.MinValue"/> control.
        /// </summary>
        Decimal = 0x03,

        /// <summary>
        /// The control is a <see cref="byte[]"/> of arbitrary length.
        /// </summary>
        File = 0x04,

        /// <summary>
        /// The control is a GUID control.
        /// </summary>
        Guid = 0x05,

        /// <summary>
        /// The control is a <see cref="string"/> control.
        /// </summary>
        Hyperlink = 0x06,

        /// <summary>
        /// The control is a <see cref="byte"/>[] image control.
        /// </summary>
        Image = 0x07,

        /// <summary>
        /// The control is a <see cref="string"/> control.
        /// </summary>
        Memo = 0x08,

        /// <summary>
        /// The control is a <see cref="string"/> control.
        /// </summary>
        MultiValue = 0x09,

        /// <summary>
        /// The control is an <see cref="decimal"/> numeric control.
        /// </summary>
        Number = 0x0A,

        /// <summary>
        /// The control is a <see cref="string"/> control.
        /// </summary>
        Text = 0x0B,

        /// <summary>
        /// The control is an XML control.
        /// </summary>
        Xml = 0x0C,

        /// <summary>
        /// The control is a yes/no <see cref="bool"/> control.
        /// </summary>
        YesNo = 0x0D,

        /// <summary>
        /// The control is an association control.
        /// </summary>
        Association = 0x0E,

        /// <summary>
        /// The control is a label control.
        /// </summary>
        Label = 0x0F,

        /// <summary>
        /// The control is a list heading control.
        /// </summary>
        ListHeading = 0x10,

        /// <summary>
        /// The control is an associated list heading control.
        /// </summary>
        AssociatedListHeading = 0x11,

        /// <summary>
        /// The control is a method control.
        /// </summary>
        Method = 0x12,

        /// <summary>
        /// The control is a toolbar method control.
        /// </summary>
        ToolBarMethod = 0x13,

        /// <summary>
        /// The control is a datetime control.
        /// </summary>
        Date = 0x14,

        /// <summary>
        /// The control is a datetime control.
        /// </summary>
        Time = 0x15,
    }

    #endregion ControlDataType

    #endregion Enums
}
