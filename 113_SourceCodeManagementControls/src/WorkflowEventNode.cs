/*
 * Governs visibility and conflict resolution for a workflow event node in the model tree.
 * Validation errors (looked at only with a model attached) or direct errors show the node and make
 * the parent re-check, so its ancestors show too; a null validation result set counts as no errors
 * because the lifted comparison is false.
 */
using SourceCode.ComponentModel;
using SourceCode.Deployment.Management;
using SourceCode.Management.Controls;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// Class representing node object in model view for workflow event elements.
    /// </summary>
    internal class WorkflowEventNode : ComplexTypeNode
    {
        public WorkflowEventNode(ComplexType type) : base(type) { }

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
                // Any non-null result is settled by taking the source.
                UseSource(comparisonResult.Source);
            }
            else
            {
                base.AutoResolve(comparisonResult);
            }
        }
    }
}
