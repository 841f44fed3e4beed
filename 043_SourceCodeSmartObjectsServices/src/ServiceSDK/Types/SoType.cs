using System;

namespace SourceCode.SmartObjects.Services.ServiceSDK.Types
{
    /// <summary>
    /// Marked Serializable; any new member should go at the end to keep existing values, since Time
    /// is 16.
    /// </summary>
    [Serializable]
    public enum SoType
    {
        Text,
        Memo,
        Number,
        Decimal,
        Autonumber,
        YesNo,
        DateTime,
        Image,
        File,
        MultiValue,
        Xml,
        Default,
        HyperLink,
        Guid,
        AutoGuid,
        Date,
        Time,
        /// <summary>
        /// A .NET type with no field type of its own, as the endpoint brokers map it.
        /// </summary>
        Unknown,
        // Field types the workflow importer maps to .NET types.
        Hyperlink,
        List,
        Password,
        Masked,
        Bit,
        Binary,
        // The type of a direction property, which the SharePoint brokers leave out of list field
        // values.
        Direction,
        // A money amount, as the Azure Active Directory broker reads it.
        Price,
        // The reference types the SmartBox broker stores as unique identifiers, and its auto guid.
        // AutonumberGuid stays a value of its own: as another name of AutoGuid it would change
        // the name written for AutoGuid.
        ListView,
        SmartObject,
        AutonumberGuid,
        // A single character, which the workflow reporting filter quotes like text.
        Char,
        // The SmartBox broker's names for these types. Keep them last: a member declared after
        // them would take their value plus one.
        AutoNumber = Autonumber,
        GUID = Guid
    }
}
