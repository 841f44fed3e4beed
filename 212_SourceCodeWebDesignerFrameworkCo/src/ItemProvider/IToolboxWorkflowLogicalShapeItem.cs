/*
 * Defines a logical shape entry in the workflow toolbox, derived from IToolboxItem with itself as
 * the generic argument.
 */
namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.ItemProvider {
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
    
    
    [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.GenerateCodeAttribute("ObjectModel/Workflow/ItemProvider/itemProviderWorkflowClasses.json")]
    public interface IToolboxWorkflowLogicalShapeItem : SourceCode.WebDesigner.Framework.CodeGen.Workflow.ItemProvider.IToolboxItem<IToolboxWorkflowLogicalShapeItem> {

        /// <summary>
        /// templateName carries no optional flag here, unlike on the favorite and recent items.
        /// </summary>
        string templateName {
            get;
            set;
        }

        /// <summary>
        /// Optional non-nullable int; reads 0 when unset.
        /// </summary>
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        int uniqueIdentifier {
            get;
            set;
        }
    }
}
