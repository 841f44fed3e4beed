/*
 * Defines a wizard entry in the workflow toolbox, derived from IToolboxItem. Unlike the favorite
 * and recent items, its GenerateCodeAttribute sets no IgnoredGenericParameters. wizardId,
 * categoryId and description are unflagged, while every other member is flagged
 * TypeScript-optional. It repeats the smart object fields and lists from ISmartObjectItem and adds
 * a service type, a service object and a service method.
 */
namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.ItemProvider {
    using System.Collections.Generic;
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
    
    
    [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.GenerateCodeAttribute("ObjectModel/Workflow/ItemProvider/itemProviderWorkflowClasses.json")]
    public interface IToolboxWizardItem : SourceCode.WebDesigner.Framework.CodeGen.Workflow.ItemProvider.IToolboxItem<IToolboxWizardItem> {
        /// <summary>
        /// wizardId and categoryId are non-nullable ints with no optional flag, so an unset value
        /// reads as 0.
        /// </summary>
        int wizardId {
            get;
            set;
        }
        
        int categoryId {
            get;
            set;
        }
        
        /// <summary>
        /// Optional URL string; the type does not check its format.
        /// </summary>
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        string url {
            get;
            set;
        }
        
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        string resource {
            get;
            set;
        }
        
        /// <summary>
        /// Non-nullable bool; reads false when not set.
        /// </summary>
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        bool isCustom {
            get;
            set;
        }
        
        /// <summary>
        /// The only string here without the optional flag; on IToolboxFavoriteItem and
        /// IToolboxRecentItem, description is flagged optional.
        /// </summary>
        string description {
            get;
            set;
        }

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
        string smartObjectMethod {
            get;
            set;
        }

        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        string smartObjectDefaultLoadMethod {
            get;
            set;
        }

        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        string smartObjectMethodType {
            get;
            set;
        }

        /// <summary>
        /// Declared as List&lt;string&gt; through the using directive rather than the full name
        /// used in the other files; the type is the same.
        /// </summary>
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        List<string> objectTypes {
            get;
            set;
        }

        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        List<string> objectNames {
            get;
            set;
        }

        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        List<string> serviceTypes {
            get;
            set;
        }

        /// <summary>
        /// smartObjectPath and toolboxPath are separate strings; nothing here derives one from the
        /// other.
        /// </summary>
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        string smartObjectPath {
            get;
            set;
        }

        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        string toolboxPath {
            get;
            set;
        }

        /// <summary>
        /// serviceType, serviceObject and serviceMethod are single strings, whereas serviceTypes is
        /// a list.
        /// </summary>
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        string serviceType {
            get;
            set;
        }

        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        string serviceObject {
            get;
            set;
        }

        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        string serviceMethod {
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
