namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.ItemProvider {
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
    
    
    /// <summary>
    /// The types of provider item for the item reference provider.
    /// f5902fe0-00b5-4514-b86a-63a2bc3569b6
    /// </summary>
    [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.GenerateCodeAttribute("ObjectModel/Workflow/ItemProvider/itemProviderWorkflowClasses.json")]
    public enum ItemReferenceItemTypes {

        /// <summary>
        /// Numbering starts at 1 and this is the only member; zero is not a defined value.
        /// </summary>
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.EnumDisplayValueAttribute("itemreference_itemprovidertype_smartobjectitem")]
        smartObjectItem = 1,
    }
}
