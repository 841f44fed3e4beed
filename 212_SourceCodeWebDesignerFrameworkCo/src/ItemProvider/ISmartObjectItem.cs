/*
 * Defines the general smart object item used by the workflow item provider. One shape covers
 * categories, objects, methods, executions and field types, all told apart by the item's
 * SmartObjectItemTypes type. Because one interface serves every kind, most members are flagged
 * TypeScript-optional and filled only where they apply; parentName, sysName, parentGroupings and
 * groupings carry no flag. The groupings list links to ISmartObjectMethodGrouping, and result
 * links to the configured smart object result model.
 */
namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.ItemProvider {
    using System.Collections.Generic;
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
    using SourceCode.WebDesigner.Framework.CodeGen.Core.ItemProvider;
    
    
    /// <summary>
    /// 7348b0e4-339c-4dc4-a460-54460cb214ce
    /// </summary>
    [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.GenerateCodeAttribute("ObjectModel/Workflow/ItemProvider/itemProviderWorkflowClasses.json")]
    public interface ISmartObjectItem : SourceCode.WebDesigner.Framework.CodeGen.Core.ItemProvider.IItemBase<ISmartObjectItem, SmartObjectItemTypes> {
        /// <summary>
        /// Nullable int, so an unknown count (null) stays distinct from an item with zero children.
        /// </summary>
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        System.Nullable<int> childrenCount {
            get;
            set;
        }
        
        /// <summary>
        /// Nullable int; null means no category id is set, which is separate from a category id of
        /// 0.
        /// </summary>
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        System.Nullable<int> catId {
            get;
            set;
        }
        
        /// <summary>
        /// Three-state: null leaves requiredness unstated, apart from an explicit true or false.
        /// </summary>
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        System.Nullable<bool> isRequired {
            get;
            set;
        }
        
        /// <summary>
        /// parentName and sysName are unflagged, unlike the optional fields around them.
        /// </summary>
        string parentName {
            get;
            set;
        }
        
        string sysName {
            get;
            set;
        }
        
        /// <summary>
        /// A plain bool, so it cannot be null; when it is never set in C# it reads false.
        /// </summary>
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        bool returnInputProperties {
            get;
            set;
        }
        
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        string targetControl {
            get;
            set;
        }

        /// <summary>
        /// inputs and returns are separate optional string lists; nothing here ties their lengths
        /// or order together.
        /// </summary>
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        System.Collections.Generic.List<string> inputs {
            get;
            set;
        }

        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        System.Collections.Generic.List<string> returns {
            get;
            set;
        }

        /// <summary>
        /// Typed by the configured smart object result interface, the only member here whose type
        /// comes from another namespace.
        /// </summary>
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        SourceCode.WebDesigner.Framework.CodeGen.Workflow.ConfiguredSmartObjectResult.ISmartObjectResult result {
            get;
            set;
        }
        
        /// <summary>
        /// objectTypes, objectNames and serviceTypes appear under the same names on
        /// IItemReferencePropertyItem and IToolboxWizardItem.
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
        
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        string url {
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
        string smartObjectDescription {
            get;
            set;
        }
        
        /// <summary>
        /// smartObjectMethod, smartObjectDefaultLoadMethod and smartObjectMethodType are separate
        /// strings; the type does not check that the default load method is one of the object's
        /// methods.
        /// </summary>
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
        
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        string referenceMethod {
            get;
            set;
        }
        
        /// <summary>
        /// methodNameFilter and methodTypeFilter are each held as a single string, not as a list.
        /// </summary>
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        string methodNameFilter {
            get;
            set;
        }
        
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        string methodTypeFilter {
            get;
            set;
        }
        
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        string methodMetadataKey {
            get;
            set;
        }
        
        /// <summary>
        /// definition also appears as an optional string on IItemReferencePropertyItem.
        /// </summary>
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        string definition {
            get;
            set;
        }
        
        /// <summary>
        /// parentGroupings holds plain strings, while groupings holds ISmartObjectMethodGrouping
        /// entries that carry sysName and title; neither list is flagged optional.
        /// </summary>
        System.Collections.Generic.List<string> parentGroupings {
            get;
            set;
        }
        
        System.Collections.Generic.List<ISmartObjectMethodGrouping> groupings {
            get;
            set;
        }
        
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        string smartObjectPath {
            get;
            set;
        }

        /// <summary>
        /// isParameter and isUnique are non-nullable bools, so they read false when never set.
        /// </summary>
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        bool isParameter {
            get;
            set;
        }
        
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.TypeScriptOptionalAttribute()]
        bool isUnique {
            get;
            set;
        }
    }
}
