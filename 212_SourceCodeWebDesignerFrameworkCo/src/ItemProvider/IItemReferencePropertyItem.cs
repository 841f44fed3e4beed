/*
 * Describes a smart object property that an item reference can point at, typed by
 * SmartObjectItemTypes just like ISmartObjectItem. Three strings carry RequiredPropertyAttribute:
 * systemName, smartObjectMethod and smartObjectPropertySystemName. Most of the others are flagged
 * TypeScript-optional, and smartObjectSystemName carries neither attribute. The attributes and the
 * GenerateCodeAttribute path are the only behavior here; the interface holds no logic of its own.
 */
namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.ItemProvider {
    using System.Collections.Generic;
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
    using SourceCode.WebDesigner.Framework.CodeGen.Core.ItemProvider;
    
    
    /// <summary>
    /// The item which provides a smart object property to reference.
    /// 88054279-0114-417f-b947-301d673f7b8f
    /// </summary>
    [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.GenerateCodeAttribute("ObjectModel/Workflow/ItemProvider/itemProviderWorkflowClasses.json")]
    public interface IItemReferencePropertyItem : SourceCode.WebDesigner.Framework.CodeGen.Core.ItemProvider.IItemBase<IItemReferencePropertyItem, SmartObjectItemTypes> {
        /// <summary>
        /// Marked with RequiredPropertyAttribute, one of the three members here that are, along
        /// with smartObjectMethod and smartObjectPropertySystemName.
        /// </summary>
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.RequiredPropertyAttribute()]
        string systemName {
            get;
            set;
        }
        
        /// <summary>
        /// Carries no attribute, so it is neither marked required nor flagged optional, unlike
        /// every other member of this interface.
        /// </summary>
        string smartObjectSystemName {
            get;
            set;
        }
        
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        string smartObjectDisplayName {
            get;
            set;
        }
        
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.RequiredPropertyAttribute()]
        string smartObjectMethod {
            get;
            set;
        }
        
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        string smartObjectMethodType {
            get;
            set;
        }
        
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.RequiredPropertyAttribute()]
        string smartObjectPropertySystemName {
            get;
            set;
        }
        
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        string definition {
            get;
            set;
        }
        
        /// <summary>
        /// objectTypes, objectNames and serviceTypes repeat the same three optional string lists
        /// found under the same names on ISmartObjectItem and IToolboxWizardItem.
        /// </summary>
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        System.Collections.Generic.List<string> objectTypes {
            get;
            set;
        }
        
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        System.Collections.Generic.List<string> objectNames {
            get;
            set;
        }
        
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        System.Collections.Generic.List<string> serviceTypes {
            get;
            set;
        }
    }
}
