/*
 * Declares the settings contract for a merge activity, extending IActivityConfiguration. It
 * carries the GenerateCode target file, a DynamicMergeActivityConfiguration component lookup type
 * and a getter binding. Its members are four optional check flags, a split-step selection and an
 * expire flag.
 */
using SourceCode.WebDesigner.Framework.CodeGen.Core;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;
using System;

namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.Process.K2Process.Activities.MergeActivity
{
    [GenerateCode(@"ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(Core.Deployment.LookupTypes.DynamicMergeActivityConfiguration)]
    [GetterBinding("selectedSplitStepReference", "title", TypeScriptTypes.@Array, "selectedSplitStepTitle", IsPropertyReference = true)]
    public interface IMergeActivityConfiguration : IActivityConfiguration
    {
        [TypeScriptOptional]
        bool checkWaitForAll { get; set; }

        [TypeScriptOptional]
        bool checkWaitForFirst { get; set; }

        [TypeScriptOptional]
        bool checkNoLogic { get; set; }

        [TypeScriptOptional]
        bool checkCustom { get; set; }

        /// <summary>
        /// The split step is held twice: as this tracked string reference, and as the IExpression
        /// in selectedSplitStep.
        /// </summary>
        [TypeScriptOptional]
        [TrackingReference]
        string selectedSplitStepReference { get; set; }
        
        IExpression selectedSplitStep { get; set; }

        [TypeScriptOptional]
        bool expireActivePath { get; set; }
    }
}
