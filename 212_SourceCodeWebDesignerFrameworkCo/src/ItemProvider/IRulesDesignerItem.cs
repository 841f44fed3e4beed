/*
 * Defines the item that the rules designer's item provider supplies, typed by
 * RulesDesignerItemTypes (expression or statement). Its GenerateCodeAttribute names Rules.json
 * rather than the shared workflow classes file.
 */
namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.ItemProvider {
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
    using SourceCode.WebDesigner.Framework.CodeGen.Core.ItemProvider;
    
    
    /// <summary>
    /// An item which triggers a function in the rules designer.
    /// 3da1f3f9-d7fa-4888-8bee-7798a7c72ff2
    /// </summary>
    [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.GenerateCodeAttribute("ObjectModel/Workflow/ItemProvider/Rules.json")]
    public interface IRulesDesignerItem : SourceCode.WebDesigner.Framework.CodeGen.Core.ItemProvider.IItemBase<IRulesDesignerItem, RulesDesignerItemTypes> {
        /// <summary>
        /// Optional; this is the only member the interface adds on top of IItemBase.
        /// </summary>
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        string directiveName {
            get;
            set;
        }
    }
}
