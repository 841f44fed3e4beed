/*
 * Defines user preference settings, marked with GenerateSerializableAttribute like IUserOptionsTip
 * and not derived from IItemBase.
 */
namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.ItemProvider {
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
    using SourceCode.WebDesigner.Framework.CodeGen.Core.ItemProvider;
    
    
    [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.GenerateCodeAttribute("ObjectModel/Workflow/ItemProvider/itemProviderWorkflowClasses.json", IgnoredGenericParameters="ItemImplementation")]
    [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.GenerateSerializableAttribute()]
    public interface IUserPreferences {
        /// <summary>
        /// The single preference: an optional non-nullable bool that reads false when unset.
        /// </summary>
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        bool canvasSelectionInverted {
            get;
            set;
        }
    }
}
