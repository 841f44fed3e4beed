/*
 * Defines a user entry in the workflow context browser, typed by WorkflowContextBrowserItemTypes
 * like ISmartFormsItem and IWorkflowContextItem. All five strings it declares are flagged
 * TypeScript-optional, so any of them may be left unset.
 */
namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.ItemProvider {
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
    using SourceCode.WebDesigner.Framework.CodeGen.Core.ItemProvider;
    
    
    [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.GenerateCodeAttribute("ObjectModel/Workflow/ItemProvider/itemProviderWorkflowClasses.json")]
    public interface IUserItem : SourceCode.WebDesigner.Framework.CodeGen.Core.ItemProvider.IItemBase<IFormsItem, WorkflowContextBrowserItemTypes> {
        /// <summary>
        /// Plain string; the type enforces no address format.
        /// </summary>
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        string email {
            get;
            set;
        }
        
        /// <summary>
        /// systemName, label and displayName are separate strings; nothing here derives one from
        /// another.
        /// </summary>
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        string systemName {
            get;
            set;
        }
        
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        string label {
            get;
            set;
        }
        
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        string displayName {
            get;
            set;
        }
        
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        string description {
            get;
            set;
        }
    }
}
