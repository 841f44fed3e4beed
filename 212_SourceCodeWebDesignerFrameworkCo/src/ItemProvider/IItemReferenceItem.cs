/*
 * Declares the shape of an item-reference item for code generation. It is bound to IItemBase with
 * ItemReferenceItemTypes as its type enum, and that enum has one member, smartObjectItem. The
 * class-level GetterBindingAttribute ties a generated string getter, itemReferenceTitle, to the
 * title property reached through itemReferenceDefinitionReference, so the title is read through
 * the reference rather than stored on the item.
 */
namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.ItemProvider {
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
    using SourceCode.WebDesigner.Framework.CodeGen.Core.ItemProvider;
    
    
    /// <summary>
    /// The item which handles client side reference resolution.
    /// 0a4bedb7-fc59-4bff-9e83-64eeac7b4a0c
    /// </summary>
    [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.GenerateCodeAttribute("ObjectModel/Workflow/ItemProvider/itemProviderWorkflowClasses.json")]
    [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.GetterBindingAttribute("itemReferenceDefinitionReference", "title", SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptTypes.@string, "itemReferenceTitle", IsPropertyReference=true)]
    public interface IItemReferenceItem : SourceCode.WebDesigner.Framework.CodeGen.Core.ItemProvider.IItemBase<IItemReferenceItem, ItemReferenceItemTypes> {
        /// <summary>
        /// TrackingReferenceAttribute marks this string as a reference to another definition; the
        /// getter binding on the interface reads its title through it.
        /// </summary>
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TrackingReferenceAttribute()]
        string itemReferenceDefinitionReference {
            get;
            set;
        }
        
        string smartObjectPropertyReference {
            get;
            set;
        }
        
        /// <summary>
        /// Flagged TypeScript-optional, unlike the other two strings declared here, which carry no
        /// such flag.
        /// </summary>
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        string customItemReferenceTitle {
            get;
            set;
        }
    }
}
