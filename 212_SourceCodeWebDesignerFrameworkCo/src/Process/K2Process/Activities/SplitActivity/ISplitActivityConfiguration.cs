/*
 * Declares the settings contract for a split activity, under the DynamicSplitActivityConfiguration
 * lookup type and the same GenerateCode target as the merge activity. Beyond
 * IActivityConfiguration it adds one optional flag, doCustomLogic.
 */
using SourceCode.WebDesigner.Framework.CodeGen.Core;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredRules;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;

namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.Process.K2Process.Activities.SplitActivity
{
    [GenerateCode(@"ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(Core.Deployment.LookupTypes.DynamicSplitActivityConfiguration)]
    public interface ISplitActivityConfiguration : IActivityConfiguration
    {      

        [TypeScriptOptional]
        bool doCustomLogic { get; set; }       
    }
}
