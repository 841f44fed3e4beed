/*
 * Describes a default load method for a reference, with a required method name and method type
 * plus an optional property list and names string. IReference holds one of these in its
 * defaultLoad member.
 */
using System.Collections.Generic;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;

namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.SmartWizards.References
{
    [GenerateCode("ObjectModel/Workflow/SmartWizards/smartWizardClasses.json")]
    [Component(LookupTypes.SmartWizardDefaultLoadMethod)]
    public interface IDefaultLoad : IValidatedComponent, IComponent
    {
        [RequiredProperty]
        string methodName { get; set; }

        [RequiredProperty]
        string methodType { get; set; }

        /// <summary>
        /// The list reuses ISmartWizardProperty from the SmartObjectMappings namespace, qualified
        /// here because that namespace is not imported. It is marked both as a component and as
        /// optional for TypeScript.
        /// </summary>
        [PropertyDefinition(IsComponent = true)]
        [TypeScriptOptional]
        List<SmartObjectMappings.ISmartWizardProperty> properties { get; set; }

        [TypeScriptOptional]
        string names { get; set; }
    }
}
