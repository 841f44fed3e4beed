/*
 * Decides when a conditional start rule node shows in the model tree and settles its comparison
 * conflicts. Validation errors or direct errors make it visible, and every visible outcome makes
 * the parent re-check itself, so the ancestors show as well.
 */
using SourceCode.ComponentModel;
using SourceCode.Deployment.Management;
using SourceCode.Management.Controls;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// Class representing node object in model view for conditional start rule elements.
    /// </summary>
    internal class ConditionalStartRuleNode : ComplexTypeNode
    {
        public ConditionalStartRuleNode(ComplexType type) : base(type) { }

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
                    // Returning here skips the direct error check, so validation errors alone keep
                    // the node shown.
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
                // Any non-null result resolves to the source item, whatever its status or conflict
                // type.
                UseSource(comparisonResult.Source);
            }
            else
            {
                base.AutoResolve(comparisonResult);
            }
        }
    }
}
