/*
 * Describes a smart wizard runtime as a required, component-marked list of runtime steps. Each
 * step is an ISmartWizardRuntimeStep with an id, a name and a target.
 */
using System.Collections.Generic;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;

namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.SmartWizards.Runtime
{
    [GenerateCode("ObjectModel/Workflow/SmartWizards/smartWizardClasses.json")]
    [Component(LookupTypes.SmartWizardRuntime)]
    public interface ISmartWizardRuntime : IValidatedComponent, IComponent
    {
        /// <summary>
        /// This list is the interface's only member, and it keeps the steps in list order.
        /// </summary>
        [PropertyDefinition(IsComponent = true)]
        [RequiredProperty]
        List<ISmartWizardRuntimeStep> steps { get; set; }
    }
}
