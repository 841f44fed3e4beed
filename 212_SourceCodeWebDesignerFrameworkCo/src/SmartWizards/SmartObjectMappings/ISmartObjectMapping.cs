/*
 * Describes a named mapping to a smart object. It has a required name and smart object name, an
 * optional allowMultipleExecutions string, and a required, component-marked list of
 * ISmartObjectMappingMethod entries.
 */
using System.Collections.Generic;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;

namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.SmartWizards.SmartObjectMappings
{
    [GenerateCode("ObjectModel/Workflow/SmartWizards/smartWizardClasses.json")]
    [Component(LookupTypes.SmartWizardSmartObject)]
    public interface ISmartObjectMapping : IValidatedComponent, IComponent
    {
        [RequiredProperty]
        string name { get; set; }

        /// <summary>
        /// smartObjectName carries TrackingReference in addition to RequiredProperty, as does
        /// ISmartObjectMappingMethod.name.
        /// </summary>
        [RequiredProperty]
        [TrackingReference]
        string smartObjectName { get; set; }

        [TypeScriptOptional]
        string allowMultipleExecutions { get; set; }

        [PropertyDefinition(IsComponent = true)]
        [RequiredProperty]
        List<ISmartObjectMappingMethod> methods { get; set; }
    }
}
