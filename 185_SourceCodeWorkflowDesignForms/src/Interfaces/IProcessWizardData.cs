/*
 * Wizard data for a process: whether to make the state the default, its start rule, and the
 * read-only process name.
 */
using System;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Serialization;

namespace SourceCode.Workflow.Design.Forms.Interfaces
{
    /// <summary>
    /// 
    /// </summary>
    public interface IProcessWizardData : IWizardData
    {
        Boolean MakeDefaultState { get; set; }

        WorkflowRule StartRule { get; set; }

        String ProcessName { get; }
    }
}
