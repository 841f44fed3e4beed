/*
 * Defines one tip setting as a pair of tip kind and on/off flag. It is marked with
 * GenerateSerializableAttribute and does not derive from IItemBase.
 */
namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.ItemProvider {
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
    using SourceCode.WebDesigner.Framework.CodeGen.Core.ItemProvider;
    
    
    [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.GenerateCodeAttribute("ObjectModel/Workflow/ItemProvider/itemProviderWorkflowClasses.json", IgnoredGenericParameters="ItemImplementation")]
    [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.GenerateSerializableAttribute()]
    public interface IUserOptionsTip {
        /// <summary>
        /// Carries no optional flag; its values are the UserOptionsTipTypes members, numbered 1 to
        /// 5.
        /// </summary>
        UserOptionsTipTypes tipType {
            get;
            set;
        }
        
        /// <summary>
        /// Optional non-nullable bool; reads false when unset.
        /// </summary>
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        bool tipValue {
            get;
            set;
        }
    }
}
