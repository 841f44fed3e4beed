/*
 * Defines a recently used toolbox entry, derived from IToolboxItem with itself as the generic
 * argument. Its members overlap with the favorite and wizard items, holding template, wizard and
 * smart object details together. Every member it declares is flagged TypeScript-optional.
 */
namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.ItemProvider {
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
    using SourceCode.WebDesigner.Framework.CodeGen.Core.ItemProvider;
    
    
    [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.GenerateCodeAttribute("ObjectModel/Workflow/ItemProvider/itemProviderWorkflowClasses.json", IgnoredGenericParameters="ItemImplementation")]
    public interface IToolboxRecentItem : SourceCode.WebDesigner.Framework.CodeGen.Workflow.ItemProvider.IToolboxItem<IToolboxRecentItem> {
        /// <summary>
        /// Non-nullable int, so it reads 0 when unset; that cannot be told apart from a real id of
        /// 0.
        /// </summary>
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        int wizardId {
            get;
            set;
        }
        
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        string templateName {
            get;
            set;
        }
        
        /// <summary>
        /// Declared as an int here, unlike the string uniqueIdentifier on IToolboxFavoriteItem, so
        /// a value cannot move between the two without conversion.
        /// </summary>
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        int uniqueIdentifier {
            get;
            set;
        }
        
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        string url {
            get;
            set;
        }
        
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        string description {
            get;
            set;
        }

        /// <summary>
        /// smartObjectName, smartObjectDisplayName and smartObjectDefaultLoadMethod use the same
        /// names as the matching members on ISmartObjectItem and IToolboxWizardItem.
        /// </summary>
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        string smartObjectName {
            get;
            set;
        }

        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        string smartObjectDisplayName {
            get;
            set;
        }

        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        string smartObjectDefaultLoadMethod {
            get;
            set;
        }

        /// <summary>
        /// Non-nullable bool that defaults to false, kept next to customStepUniqueId as on the
        /// favorite and wizard items.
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
    }
}
