/*
 * Lists field kinds for form context items, numbered 0 to 17, and serves as the type of
 * ISmartFormContextItem. Unlike the other enums here, its members carry no display key attribute.
 */
namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.ItemProvider {
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
    
    
    /// <summary>
    /// A collection of different smart form context types./
    /// 
    ///  88b18ad4-309a-4137-b8d8-a256e5c248fc
    /// </summary>
    [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.GenerateCodeAttribute("ObjectModel/Workflow/ItemProvider/WorkflowEnums.json")]
    public enum SmartFormContextItemTypes {
        /// <summary>
        /// Numbering starts at 0, so an unset value of this enum reads as Text.
        /// </summary>
        Text = 0,
        Memo = 1,
        Number = 2,
        Decimal = 3,
        AutoNumber = 4,
        YesNo = 5,
        DateTime = 6,
        Image = 7,
        File = 8,
        Hyperlink = 9,
        MultiValue = 10,
        Xml = 11,
        Guid = 12,
        AutoGuid = 13,
        Date = 14,
        Time = 15,
        Boolean = 16,
        /// <summary>
        /// View closes the list at 17.
        /// </summary>
        View = 17,
    }
}
