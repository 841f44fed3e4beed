using System;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.Forms.Enums;
using SourceCode.Workflow.Serialization;

namespace SourceCode.Workflow.Design.Forms.Interfaces
{
    /// <summary>
    /// 
    /// </summary>
    public interface IWizardData
    {
        /// <summary>
        /// Wizard data shared by the process and client event wizards.
        /// </summary>
        K2Field Form { get; set; }

        Guid StateID { get; set; }

        DateTime ModifiedDate { get; set; }

        Process CurrentProcess { get; }

        /// <summary>
        /// The mapping used for the item reference.
        /// </summary>
        WorkflowMapping ItemReferenceMapping { get; set; }

        /// <summary>
        /// Defines if the user should use the latest wizard or the Pre_102 one.
        /// </summary>
        WizardVersion Version { get; set; }
    }
}
