/*
 * Defines a forms item in the workflow context browser, sharing WorkflowContextBrowserItemTypes
 * with IWorkflowContextItem and IUserItem.
 */
namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.ItemProvider {
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
    using SourceCode.WebDesigner.Framework.CodeGen.Core.ItemProvider;
    
    
    /// <summary>
    /// 34C4BD80-09D8-4c53-A81B-7DCEBFE9A296
    /// </summary>
    [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.GenerateCodeAttribute("ObjectModel/Workflow/ItemProvider/itemProviderWorkflowClasses.json")]
    public interface ISmartFormsItem : SourceCode.WebDesigner.Framework.CodeGen.Core.ItemProvider.IItemBase<ISmartFormsItem, WorkflowContextBrowserItemTypes> {
        /// <summary>
        /// Both identifiers are plain strings with no optional flag, so the type does not check
        /// GUID format.
        /// </summary>
        string formGuid {
            get;
            set;
        }
        
        string smoGuid {
            get;
            set;
        }
    }
}
