/*
 * Defines a named grouping of smart object methods, held in ISmartObjectItem.groupings; unlike the
 * item interfaces here, it does not derive from IItemBase.
 */
namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.ItemProvider {
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
    
    
    /// <summary>
    /// 95963cfa-3819-4e35-8ddc-22350e998f62
    /// </summary>
    [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.GenerateCodeAttribute("ObjectModel/Workflow/ItemProvider/itemProviderWorkflowClasses.json")]
    public interface ISmartObjectMethodGrouping {
        /// <summary>
        /// sysName and title are both strings with no optional flag.
        /// </summary>
        string sysName {
            get;
            set;
        }
        
        string title {
            get;
            set;
        }
    }
}
