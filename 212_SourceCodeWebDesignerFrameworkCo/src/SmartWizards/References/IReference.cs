/*
 * Describes a named reference with a required name and system name. It also carries an optional
 * default load method and optional definition and static reference strings.
 */
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;

namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.SmartWizards.References
{
    [GenerateCode("ObjectModel/Workflow/SmartWizards/smartWizardClasses.json")]
    [Component(LookupTypes.SmartWizardReference)]
    public interface IReference : IValidatedComponent, IComponent
    {
        [RequiredProperty]
        string name { get; set; }

        [RequiredProperty]
        string systemName { get; set; }

        /// <summary>
        /// The default load is a single nested IDefaultLoad rather than a list. It is marked both
        /// as a component and as optional for TypeScript.
        /// </summary>
        [PropertyDefinition(IsComponent = true)]
        [TypeScriptOptional]
        IDefaultLoad defaultLoad { get; set; }

        [TypeScriptOptional]
        string definition { get; set; }

        [TypeScriptOptional]
        string staticReference { get; set; }
    }
}
