/*
 * Defines a form-context item whose type comes from SmartFormContextItemTypes, the enum of field
 * kinds that runs from Text to View. All four strings it adds are flagged TypeScript-optional, so
 * none of them is marked as needed on an instance.
 */
namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.ItemProvider {
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
    using SourceCode.WebDesigner.Framework.CodeGen.Core.ItemProvider;
    
    
    /// <summary>
    /// 01da42b1-048a-466e-bde0-f8e44a180fb5
    /// </summary>
    [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.GenerateCodeAttribute("ObjectModel/Workflow/ItemProvider/itemProviderWorkflowClasses.json")]
    public interface ISmartFormContextItem : SourceCode.WebDesigner.Framework.CodeGen.Core.ItemProvider.IItemBase<ISmartFormContextItem, SmartFormContextItemTypes> {
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        string controlType {
            get;
            set;
        }
        
        /// <summary>
        /// sourceID and sourceType are separate strings; nothing in this type links their values to
        /// each other.
        /// </summary>
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        string sourceID {
            get;
            set;
        }
        
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        string sourceType {
            get;
            set;
        }
        
        /// <summary>
        /// Held as a string rather than System.Guid, so the type itself enforces no GUID format.
        /// </summary>
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        string viewGuid {
            get;
            set;
        }
    }
}
