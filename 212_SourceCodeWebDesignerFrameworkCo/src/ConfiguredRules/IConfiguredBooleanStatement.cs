/*
 * Declares a rule statement that adds one read-write Boolean to IConfiguredStatement. It is tagged
 * with the shared rules JSON path and the exact-match lookup type.
 */
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredRules;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;



namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.ConfiguredRules
{
    [GenerateCode(@"ObjectModel/Workflow/ConfiguredRules/configuredWorkflowRulesClasses.json")]
    [Component(LookupTypes.ExactMatch)]
    public interface IConfiguredBooleanStatement : IConfiguredStatement
    {
        bool Value { get; set; }

    }
}
