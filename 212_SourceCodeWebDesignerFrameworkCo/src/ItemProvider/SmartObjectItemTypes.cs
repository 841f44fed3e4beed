/*
 * Lists every kind a smart object item can be, used as the type argument of ISmartObjectItem and
 * IItemReferencePropertyItem. The members fall into two groups: structural kinds (unknown at 1,
 * then 6 to 11) and field data kinds from 12 to 29. Each member carries a display key. The field
 * kinds from 12 to 23 use the workflow_configuredSmartFieldType_ prefix, while the structural
 * kinds and the field kinds from 24 to 29 use workflow_itemProviderItemType_.
 */
namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.ItemProvider {
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
    
    
    /// <summary>
    /// A collection of different smart object entities.
    /// 
    /// e843f2d3-bb27-4372-84ad-5a5bbd8db293
    /// </summary>
    [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.GenerateCodeAttribute("ObjectModel/Workflow/ItemProvider/WorkflowEnums.json")]
    public enum SmartObjectItemTypes {

        /// <summary>
        /// Numbering starts at 1 and jumps from 1 to 6, so 0 and 2 to 5 name no member; casting
        /// those numbers yields unnamed values.
        /// </summary>
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.EnumDisplayValueAttribute("workflow_itemProviderItemType_unknown")]
        unknown = 1,

        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.EnumDisplayValueAttribute("workflow_itemProviderItemType_smartObject")]
        smartObject = 6,

        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.EnumDisplayValueAttribute("workflow_itemProviderItemType_smartObjectCategory")]
        smartObjectCategory = 7,

        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.EnumDisplayValueAttribute("workflow_itemProviderItemType_smartObjectMethod")]
        smartObjectMethod = 8,

        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.EnumDisplayValueAttribute("workflow_itemProviderItemType_smartObjectExecution")]
        smartObjectExecution = 9,

        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.EnumDisplayValueAttribute("workflow_itemProviderItemType_smartObjectTypes")]
        smartObjectTypes = 10,

        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.EnumDisplayValueAttribute("workflow_itemProviderItemType_smartObjectServiceObjectNames")]
        smartObjectServiceObjectNames = 11,
        
        /// <summary>
        /// Field data kinds begin here at 12, right after the last structural kind at 11, and
        /// switch to the configuredSmartFieldType display prefix.
        /// </summary>
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.EnumDisplayValueAttribute("workflow_configuredSmartFieldType_AutoGuid")]
        autoGuid = 12,

        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.EnumDisplayValueAttribute("workflow_configuredSmartFieldType_AutoNumber")]
        autoNumber = 13,
        
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.EnumDisplayValueAttribute("workflow_configuredSmartFieldType_Date")]
        date = 14,

        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.EnumDisplayValueAttribute("workflow_configuredSmartFieldType_File")]
        file = 15,

        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.EnumDisplayValueAttribute("workflow_configuredSmartFieldType_Guid")]
        guid = 16,

        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.EnumDisplayValueAttribute("workflow_configuredSmartFieldType_Hyperlink")]
        hyperlink = 17,

        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.EnumDisplayValueAttribute("workflow_configuredSmartFieldType_Image")]
        image = 18,

        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.EnumDisplayValueAttribute("workflow_configuredSmartFieldType_Memo")]
        memo = 19,
        
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.EnumDisplayValueAttribute("workflow_configuredSmartFieldType_Multivalue")]
        multivalue = 20,

        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.EnumDisplayValueAttribute("workflow_configuredSmartFieldType_Time")]
        time = 21,

        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.EnumDisplayValueAttribute("workflow_configuredSmartFieldType_Xml")]
        xml = 22,

        /// <summary>
        /// The @ prefix lets the C# keyword default serve as a member name; the member is still
        /// named default.
        /// </summary>
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.EnumDisplayValueAttribute("workflow_configuredSmartFieldType_Default")]
        @default = 23,
        
        /// <summary>
        /// The member is named text, while its display key ends in string.
        /// </summary>
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.EnumDisplayValueAttribute("workflow_itemProviderItemType_string")]
        text = 24,

        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.EnumDisplayValueAttribute("workflow_itemProviderItemType_object")]
        @object = 25,

        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.EnumDisplayValueAttribute("workflow_itemProviderItemType_number")]
        number = 26,

        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.EnumDisplayValueAttribute("workflow_itemProviderItemType_yesNo")]
        yesNo = 27,

        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.EnumDisplayValueAttribute("workflow_itemProviderItemType_dateTime")]
        dateTime = 28,

        /// <summary>
        /// At 29, decimal is the highest value in the enum.
        /// </summary>
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.EnumDisplayValueAttribute("workflow_itemProviderItemType_decimal")]
        @decimal = 29,
    }
}
