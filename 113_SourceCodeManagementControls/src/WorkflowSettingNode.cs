/*
 * Governs when a workflow setting node is shown in the model tree and how its conflicts resolve. A
 * node with validation errors, checked only when a model is attached, or with direct errors
 * becomes visible and makes its parent re-check, so every ancestor up the chain gets a chance to
 * show.
 */
using SourceCode.ComponentModel;
using SourceCode.Deployment.Management;
using SourceCode.Management.Controls;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// Class representing node object in model view for workflow setting elements.
    /// </summary>
    internal class WorkflowSettingNode : ComplexTypeNode
    {
        public WorkflowSettingNode(ComplexType type) : base(type) { }

        /// <summary>
        /// See <see cref="ModelViewNodeBase"/>
        /// </summary>
        protected internal override void CheckVisibility()
        {
            if (Model != null)
            {
                //Display red triangle
                if (ValidationResults?.ErrorCount > 0)
                {
                    Visible = true;
                    Parent.CheckVisibility();
                    // Validation errors decide visibility alone; the direct error count is not
                    // read.
                    return;
                }
            }

            //Display blue triangle
            if (DirectErrorCount > 0)
            {
                Visible = true;
                Parent.CheckVisibility();
            }
            else
            {
                Visible = false;
            }

        }
        internal override void AutoResolve(ComparisonResult comparisonResult)
        {
            if (comparisonResult != null)
            {
                // A non-null result always takes the source.
                UseSource(comparisonResult.Source);
            }
            else
            {
                base.AutoResolve(comparisonResult);
            }
        }
    }
}
