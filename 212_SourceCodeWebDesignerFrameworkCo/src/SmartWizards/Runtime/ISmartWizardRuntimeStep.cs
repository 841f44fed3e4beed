/*
 * Describes one runtime step with three required members: an integer id, a name and a target
 * string.
 */
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;

namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.SmartWizards.Runtime
{
    [GenerateCode("ObjectModel/Workflow/SmartWizards/smartWizardClasses.json")]
    [Component(LookupTypes.SmartWizardRuntimeStep)]
    public interface ISmartWizardRuntimeStep : IValidatedComponent, IComponent
    {
        /// <summary>
        /// The id is the only int member in these smart wizard interfaces. The name and target are
        /// plain strings with no reference type or resolver attached.
        /// </summary>
        [RequiredProperty]
        int id { get; set; }

        [RequiredProperty]
        string name { get; set; }

        [RequiredProperty]
        string target { get; set; }
    }
}
