/*
 * Lists the two item kinds of the rules designer item provider, each with a display key. It is
 * used as the type argument of IRulesDesignerItem.
 */
namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.ItemProvider {
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
    
    
    /// <summary>
    /// The types of provider item for the rules designer item provider.
    /// 5EC1B394-34CB-4990-B426-05F8EBE5DB0F
    /// </summary>
    [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.GenerateCodeAttribute("ObjectModel/Workflow/ItemProvider/Rules.json")]
    public enum RulesDesignerItemTypes {

        /// <summary>
        /// Numbering starts at 1, so the enum's default value of 0 names no member.
        /// </summary>
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.EnumDisplayValueAttribute("rulesDesigner_itemProviderItemType_expression")]
        expression = 1,

        /// <summary>
        /// Its display key uses the same rulesDesigner_itemProviderItemType_ prefix as expression.
        /// </summary>
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.EnumDisplayValueAttribute("rulesDesigner_itemProviderItemType_statement")]
        statement = 2,
    }
}
