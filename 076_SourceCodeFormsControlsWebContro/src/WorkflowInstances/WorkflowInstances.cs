using System.Web.UI;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.ControlPack.Reporting.UtilityTemplates;
using SourceCode.Forms.Controls.Web.SDK;

namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.WorkflowInstances
{
    /// <summary>
    /// WorkflowInstances renders a chart control for workflow instances.
    /// </summary>
    [ControlTypeDefinition("SourceCode.Forms.Controls.Web.ControlPack.Reporting.WorkflowInstances.Register.xml")]
    internal class WorkflowInstances : Chart.BaseChart
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WorkflowInstances"/> class.
        /// </summary>
        public WorkflowInstances()
        {
            // The control type keeps this exact casing, which differs from the lower-case
            // "workflowtime".
            controltype = "WorkflowInstances";
            // Like WorkflowTime, this chart reads its values from "FullProcName".
            SetOption("valueProperty", "FullProcName", string.Empty);
        }
    }
}
