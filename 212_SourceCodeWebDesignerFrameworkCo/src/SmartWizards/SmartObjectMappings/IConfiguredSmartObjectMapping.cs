/*
 * Describes a configured smart object mapping as a plain interface. Unlike the other interfaces
 * here, it has no Component attribute and extends neither IValidatedComponent nor IComponent. Only
 * methodName and methodType are required; every other member is marked optional for TypeScript.
 */
using System.Collections.Generic;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;

namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.SmartWizards.SmartObjectMappings
{
    [GenerateCode("ObjectModel/Workflow/SmartWizards/smartWizardClasses.json")]
    public interface IConfiguredSmartObjectMapping
    {
        [TypeScriptOptional]
        string smartObjectName { get; set; }

        [RequiredProperty]
        string methodName { get; set; }

        [RequiredProperty]
        string methodType { get; set; }

        [TypeScriptOptional]
        string targetControlName { get; set; }

        [TypeScriptOptional]
        string definition { get; set; }

        /// <summary>
        /// isLoadReference is the only bool here, and as a non-nullable bool it reads as false when
        /// unset.
        /// </summary>
        [TypeScriptOptional]
        bool isLoadReference { get; set; }

        [TypeScriptOptional]
        string referenceMethod { get; set; }

        [TypeScriptOptional]
        string referenceName { get; set; }

        [TypeScriptOptional]
        string referenceSmartbject { get; set; }

        /// <summary>
        /// inputs, returns and propertiesToExclude are lists of plain strings. By contrast,
        /// ISmartObjectMappingMethod.properties holds ISmartWizardProperty components.
        /// </summary>
        [TypeScriptOptional]
        List<string> inputs { get; set; }

        [TypeScriptOptional]
        List<string> returns { get; set; }

        [TypeScriptOptional]
        List<string> propertiesToExclude { get; set; }

        [TypeScriptOptional]
        string methodNameFilter { get; set; }

        [TypeScriptOptional]
        string methodTypeFilter { get; set; }

        [TypeScriptOptional]
        string methodMetadataKey { get; set; }

        [TypeScriptOptional]
        string appendValues { get; set; }
    }
}
