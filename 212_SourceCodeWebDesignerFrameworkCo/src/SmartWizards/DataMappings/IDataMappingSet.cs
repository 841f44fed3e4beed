/*
 * Named group of IDataMapping entries, held by the smart wizard definition in its dataMappingSets
 * list. Both members are marked RequiredProperty.
 */
namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.SmartWizards.DataMappings
{
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;
    using System.Collections.Generic;

    /// <summary>
    /// Interface definition for the SmartDataFieldMappingSet
    /// </summary>
    [GenerateCode("ObjectModel/Workflow/SmartWizards/smartWizardClasses.json")]
    [Component(LookupTypes.SmartDataFieldMappingSet)]
    public interface IDataMappingSet : IValidatedComponent
    {
        /// <summary>
        /// Flagged IsComponent = true, whereas ISmartWizardDefinition flags every one of its own
        /// collections false.
        /// </summary>
        [RequiredProperty]
        [PropertyDefinition(IsComponent = true)]
        List<IDataMapping> dataMappings { get; set; }

        [RequiredProperty]
        string name { get; set; }
    }
}
