using System;
using System.ComponentModel;

namespace SourceCode.Forms.Management
{
    #region Enums

    #region DataType

    /// <summary>
    /// Specifies the underlying data type of a <see cref="FormDefinition"/> item.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public enum DataType
    {
        /// <summary>
        /// The <see cref="FormDefinition"/> item is a text item.
        /// </summary>
        Text = 0x00,

        /// <summary>
        /// The <see cref="FormDefinition"/> item is a memo item.
        /// </summary>
        Memo = 0x01,

        /// <summary>
        /// The <see cref="FormDefinition"/> item is a number item.
        /// </summary>
        Number = 0x02,

        /// <summary>
        /// The <see cref="FormDefinition"/> item is a decimal item.
        /// </summary>
        Decimal = 0x03,

        /// <summary>
        /// The <see cref="FormDefinition"/> item is an autonumber item.
        /// </summary>
        AutoNumber = 0x04,

        /// <summary>
        /// The <see cref="FormDefinition"/> item is a yesno item.
        /// </summary>
        YesNo = 0x05,

        /// <summary>
        /// The <see cref="FormDefinition"/> item is a datetime item.
        /// </summary>
        DateTime = 0x06,

        /// <summary>
        /// The <see cref="FormDefinition"/> item is an image item.
        /// </summary>
        Image = 0x07,

        /// <summary>
        /// The <see cref="FormDefinition"/> item is a file item.
        /// </summary>
        File = 0x08,

        /// <summary>
        /// The <see cref="FormDefinition"/> item is a hyperlink item.
        /// </summary>
        Hyperlink = 0x09,

        /// <summary>
        /// The <see cref="FormDefinition"/> item is a multivalue item.
        /// </summary>
        MultiValue = 0x0A,

        /// <summary>
        /// The <see cref="FormDefinition"/> item is a xml item.
        /// </summary>
        Xml = 0x0B,

        /// <summary>
        /// The <see cref="FormDefinition"/> item is a guid item.
        /// </summary>
        Guid = 0x0C,

        /// <summary>
        /// The <see cref="FormDefinition"/> item is a autoguid item.
        /// </summary>
        AutoGuid = 0x0D,

        /// <summary>
        /// The <see cref="FormDefinition"/> item is a date item.
        /// </summary>
        Date = 0x0E,

        /// <summary>
        /// The <see cref="FormDefinition"/> item is a time item.
        /// </summary>
        Time = 0x0F,
    }

    #endregion DataType

    #endregion Enums
}
