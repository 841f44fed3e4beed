/*
 * A summary view row for the post-deployment step that assigns itself to the summary view and
 * shows any failure message next to its label.
 */
using System;
using SourceCode.ComponentModel;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// Class representing node object in summary view for PostDeploymentCommand
    /// </summary>
    internal class SummaryViewPostDeploymentNode : SummaryViewNodeBase
    {
        public SummaryViewPostDeploymentNode(SummaryView summaryView)
        {
            if (summaryView == null)
            {
                throw new ArgumentNullException("summaryView");
            }

            Name = Resources.SummaryViewPostDeployment;
            summaryView.PostDeploymentNode = this;
        }

        public override void SetDeploymentResult(DeploymentResult result)
        {
            base.SetDeploymentResult(result);

            // A failed result shows as label and message joined by " : "; any other status resets
            // the plain label, dropping an earlier message.
            if (result.Result == DeploymentResultStatus.Failed)
            {
                Name = string.Format("{0} : {1}", Resources.SummaryViewPostDeployment, result.Message);
            }
            else
            {
                Name = string.Format("{0}", Resources.SummaryViewPostDeployment);
            }
        }
    }
}
