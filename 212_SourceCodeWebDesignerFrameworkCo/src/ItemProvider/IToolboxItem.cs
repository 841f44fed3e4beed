/*
 * Generic base for the toolbox items. IImplementation is passed through to IItemBase together with
 * WorkflowToolboxItemTypes, so each derived interface names itself as the argument.
 */
namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.ItemProvider {
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
    using SourceCode.WebDesigner.Framework.CodeGen.Core.ItemProvider;
    
    
    [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.GenerateCodeAttribute("ObjectModel/Workflow/ItemProvider/itemProviderWorkflowClasses.json", IgnoredGenericParameters="ItemImplementation")]
    public interface IToolboxItem<IImplementation> : SourceCode.WebDesigner.Framework.CodeGen.Core.ItemProvider.IItemBase<IImplementation, WorkflowToolboxItemTypes> {
        /// <summary>
        /// Optional; the one member this base adds for all four derived toolbox items.
        /// </summary>
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        string section {
            get;
            set;
        }
    }
}
