/*
 * Declares two enums of item kinds, one for context-browser data items and one for toolbox wizard
 * items. Each member carries a display-value key, and each enum names the same JSON source path.
 * Nothing here holds state or runs logic; the types are plain numbered values for other code to
 * read.
 */
namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.ItemProvider
{
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;

    /// <summary>
    /// Members start at 1, so default(WorkflowContextBrowserItemTypes), which is 0, matches no
    /// named member, and Enum.IsDefined returns false for it.
    /// </summary>
    [GenerateCodeAttribute("ObjectModel/Workflow/ItemProvider/WorkflowEnums.json")]
    public enum WorkflowContextBrowserItemTypes
    {
        [EnumDisplayValueAttribute("workflow_itemProviderItemType_string")]
        @string = 1,
        [EnumDisplayValueAttribute("workflow_itemProviderItemType_number")]
        number = 2,
        [EnumDisplayValueAttribute("workflow_itemProviderItemType_yesNo")]
        yesNo = 3,
        [EnumDisplayValueAttribute("workflow_itemProviderItemType_dateTime")]
        dateTime = 4,
        [EnumDisplayValueAttribute("workflow_itemProviderItemType_object")]
        @object = 5,
        [EnumDisplayValueAttribute("workflow_itemProviderItemType_identityUser")]
        identityUser = 6,
        [EnumDisplayValueAttribute("workflow_itemProviderItemType_identityGroup")]
        identityGroup = 7,
        [EnumDisplayValueAttribute("workflow_itemProviderItemType_identityRole")]
        identityRole = 8,
        [EnumDisplayValueAttribute("workflow_itemProviderItemType_decimal")]
        @decimal = 9,
        [EnumDisplayValueAttribute("workflow_itemProviderItemType_xml")]
        xml = 10,
    }

    [GenerateCodeAttribute("ObjectModel/Workflow/ItemProvider/WorkflowEnums.json")]
    public enum WorkflowToolboxItemTypes
    {
        [EnumDisplayValueAttribute("workflow_itemProviderItemType_pluginWizard")]
        pluginWizard = 1,
        [EnumDisplayValueAttribute("workflow_itemProviderItemType_smartWizard")]
        smartWizard = 2,
        [EnumDisplayValueAttribute("workflow_itemProviderItemType_smartObjectWizard")]
        smartObjectWizard = 3,
    }
}
