namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.SmartObjects
{
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
    using System;

    /// <summary>
    /// Represents a smartobject property item
    /// </summary>
    [GenerateCode("ObjectModel/Workflow/SmartObjects/smartObjectClasses.json")]
    public interface ISmartObjectPropertyItem
    {
        /// <summary>
        /// Gets or sets a name.
        /// </summary>
        string name { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether me a key or not.
        /// </summary>
        bool isKey { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether required or not.
        /// </summary>
        bool isRequired { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether unique or not.
        /// </summary>
        bool isUnique { get; set; }

        /// <summary>
        /// Gets or sets the type of the property for SmartObjectWizards
        /// </summary>
        SmartObjectPropertyItemType type { get; set; }
    }

    /// <summary>
    /// Smart Object Property Types, should always match CALRELIO UI in OptionalAttributes.cs
    /// </summary>
    [GenerateCode("ObjectModel/Workflow/SmartObjects/SmartObjectEnums.json")]
    public enum SmartObjectPropertyItemType
    {
        /// <summary>
        /// The member order gives the underlying integer values starting at zero, so AutoGuid is 0
        /// and YesNo is 13. Inserting or reordering members shifts every later value in the
        /// generated enum and in any stored numbers.
        /// </summary>
        AutoGuid,
        AutoNumber,
        Date,
        DateTime,
        Decimal,
        File,
        Guid,
        Hyperlink,
        Image,
        Memo,
        Multivalue,
        Text,
        Time,
        YesNo
    }
}
