/*
 * Decides when an event receiver setting node is shown in the model tree and how its conflicts
 * resolve. Validation errors (read only when a model is attached) or a positive direct error count
 * make it visible and make the parent re-check, so its ancestors show too.
 */
using SourceCode.ComponentModel;
using SourceCode.Deployment.Management;
using SourceCode.Management.Controls;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// Class representing node object in model view for event receiver setting elements.
    /// </summary>
    internal class EventReceiverSettingNode : ComplexTypeNode
    {
        public EventReceiverSettingNode(ComplexType type) : base(type) { }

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
                // The parent is re-checked only when this node turns visible, not when it hides.
                Visible = false;
            }

        }

        internal override void AutoResolve(ComparisonResult comparisonResult)
        {
            if (comparisonResult != null)
            {
                // Every non-null result takes the source; a null result goes to the base.
                UseSource(comparisonResult.Source);
            }
            else
            {
                base.AutoResolve(comparisonResult);
            }
        }
    }
}
