/*
 * Defines a favorite entry in the workflow toolbox. It derives from IToolboxItem, so it inherits
 * the section string and the WorkflowToolboxItemTypes type.
 */
namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.ItemProvider {
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
    
    
    [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.GenerateCodeAttribute("ObjectModel/Workflow/ItemProvider/itemProviderWorkflowClasses.json", IgnoredGenericParameters="ItemImplementation")]
    public interface IToolboxFavoriteItem : SourceCode.WebDesigner.Framework.CodeGen.Workflow.ItemProvider.IToolboxItem<IToolboxFavoriteItem> {
        /// <summary>
        /// Declared as a string here, while IToolboxRecentItem and IToolboxWorkflowLogicalShapeItem
        /// declare uniqueIdentifier as an int.
        /// </summary>
        string uniqueIdentifier {
            get;
            set;
        }
        
        string config {
            get;
            set;
        }
        
        /// <summary>
        /// The name begins with two underscores and is used as it stands; it carries no optional
        /// flag.
        /// </summary>
        string __dataProviderName {
            get;
            set;
        }
        
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        string templateName {
            get;
            set;
        }

        /// <summary>
        /// Non-nullable bool that reads false when unset, kept beside the optional
        /// customStepUniqueId as it is on the recent and wizard items.
        /// </summary>
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        bool isCustom {
            get;
            set;
        }

        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        string customStepUniqueId {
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
