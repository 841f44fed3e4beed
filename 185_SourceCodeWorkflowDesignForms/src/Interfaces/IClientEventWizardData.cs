using System;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.Forms.Enums;
using SourceCode.Workflow.Serialization;

namespace SourceCode.Workflow.Design.Forms.Interfaces
{
    /// <summary>
    /// Wizard Data interface 
    /// </summary>
    public interface IClientEventWizardData : IWizardData
    {
        WorkflowRule LoadRule { get; set; }

        WorkflowRule SubmitRule { get; set; }

        String SerialNumberParameter { get; set; }

        string ActivityName { get; }

        /// <summary>
        /// This is nullable, so no strip location may be set at all.
        /// </summary>
        WorkflowStripPosition? WorkflowStripLocation { get; set; }

        K2Field WorkflowMessage { get; set; }

        /// <summary>
        /// The id of what runs after submitting.
        /// </summary>
        Guid WorkflowAfterSubmitID { get; set; }

        /// <summary>
        /// Represents a link to a page after submitting. This can be a Form, Form Gallery, View or Report.
        /// </summary>
        K2Field WorkflowNavigateUrl { get; set; }

        K2Field WorkflowActionsControl { get; set; }

        /// <summary>
        /// Marks that the user sets up the rule rather than the wizard.
        /// </summary>
        Boolean ConfigureOwnRule { get; set; }
    }
}
