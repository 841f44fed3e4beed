/*
 * Defines a general workflow context browser item, adding only a parent name to IItemBase.
 */
namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.ItemProvider {
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
    
    
    [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.GenerateCodeAttribute("ObjectModel/Workflow/ItemProvider/itemProviderWorkflowClasses.json")]
    public interface IWorkflowContextItem : SourceCode.WebDesigner.Framework.CodeGen.Core.ItemProvider.IItemBase<IWorkflowContextItem, WorkflowContextBrowserItemTypes> {
        /// <summary>
        /// Optional here, unlike ISmartObjectItem.parentName, which carries no flag.
        /// </summary>
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        string parentName {
            get;
            set;
        }
    }
}
