/*
 * Declares the decision activity's configuration, which adds one optional flag,
 * useAutoConfiguredRule, to IActivityConfiguration and registers the result under a component
 * lookup type for code generation.
 */
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;

namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.Process.K2Process.Activities.DecisionActivity
{
    [GenerateCode("ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(LookupTypes.DecisionActivityUautomaticRuleConfiguration, null)]
    public interface IDecisionActivityConfiguration : IActivityConfiguration
    {
        [TypeScriptOptional]
        bool useAutoConfiguredRule { get; set; }
    }
}
