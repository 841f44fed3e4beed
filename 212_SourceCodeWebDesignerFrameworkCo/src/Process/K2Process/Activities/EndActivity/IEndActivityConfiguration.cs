/*
 * Declares the end activity's configuration, which adds to IActivityConfiguration an optional
 * endConfig choosing between the two EndConfig members.
 */
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;

namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.Process.K2Process.Activities.EndActivity
{
    [GenerateCode("ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(LookupTypes.ExpressionRuleActivityConfiguration, null)]
    public interface IEndActivityConfiguration : IActivityConfiguration
    {
        [TypeScriptOptional]
        EndConfig endConfig { get; set; }
    }

    [GenerateCode("ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    public enum EndConfig
    {
        /// <summary>
        /// Members start at 1, so an unset EndConfig value holds 0, which matches neither end nor
        /// terminate.
        /// </summary>
        end = 1,
        terminate = 2,
    }
}
