/*
 * Describes one method within a smart object mapping. Only name and methodType are required. The
 * rest are optional strings naming controls, references, mapping names, filters and fields, plus
 * an optional component-marked list of ISmartWizardProperty entries. Several members repeat those
 * of IConfiguredSmartObjectMapping, such as the method name and type filters, the metadata key,
 * definition and appendValues.
 */
using System.Collections.Generic;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;

namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.SmartWizards.SmartObjectMappings
{
    [GenerateCode("ObjectModel/Workflow/SmartWizards/smartWizardClasses.json")]
    [Component(LookupTypes.SmartWizardSmartObjectMethod)]
    public interface ISmartObjectMappingMethod : IValidatedComponent, IComponent
    {
        /// <summary>
        /// The name carries TrackingReference, as does ISmartObjectMapping.smartObjectName.
        /// </summary>
        [RequiredProperty]
        [TrackingReference]
        string name { get; set; }

        [RequiredProperty]
        string methodType { get; set; }

        [TypeScriptOptional]
        string execute { get; set; }

        [TypeScriptOptional]
        string listControl { get; set; }

        /// <summary>
        /// Each entry is an ISmartWizardProperty, the same type IDefaultLoad uses for its property
        /// list.
        /// </summary>
        [PropertyDefinition(IsComponent = true)]
        [TypeScriptOptional]
        List<ISmartWizardProperty> properties { get; set; }

        /// <summary>
        /// saveReference, loadReference and useReference are strings here, whereas
        /// IConfiguredSmartObjectMapping uses a bool isLoadReference.
        /// </summary>
        [TypeScriptOptional]
        string saveReference { get; set; }

        [TypeScriptOptional]
        string loadReference { get; set; }

        [TypeScriptOptional]
        string useReference { get; set; }

        [TypeScriptOptional]
        string inputControl { get; set; }

        [TypeScriptOptional]
        string returnControl { get; set; }

        [TypeScriptOptional]
        string saveMappingName { get; set; }

        [TypeScriptOptional]
        string loadMappingName { get; set; }

        [TypeScriptOptional]
        string methodNameFilter { get; set; }

        [TypeScriptOptional]
        string methodTypeFilter { get; set; }

        [TypeScriptOptional]
        string methodMetadataKey { get; set; }

        [TypeScriptOptional]
        string removeExpression { get; set; }

        [TypeScriptOptional]
        string definition { get; set; }

        [TypeScriptOptional]
        string indexField { get; set; }

        [TypeScriptOptional]
        string resultField { get; set; }

        [TypeScriptOptional]
        string appendValues { get; set; }

        [TypeScriptOptional]
        string filter { get; set; }

        [TypeScriptOptional]
        string listOptions { get; set; }

        /// <summary>
        /// autoMap is a string, not a bool, like the other optional members of this interface.
        /// </summary>
        [TypeScriptOptional]
        string autoMap { get; set; }
    }
}
