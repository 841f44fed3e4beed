using SourceCode.ComponentModel;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// Tree node representing a control ComplexType.
    /// </summary>
    internal class ControlNode : ComplexTypeNode
    {
        /// <summary>
        /// Initializes a new instance of the ControlNode class.
        /// </summary>
        /// <param name="type">ComplexType to create the control node for.</param>
        public ControlNode(ComplexType type)
            : base(type)
        {
        }

        /// <summary>
        /// Updates the UI to reflect the status of the comparison on this node.
        /// </summary>
        protected override void OnCompare()
        {
            // The base runs first, so the status set below overrides whatever it chose.
            base.OnCompare();

            // Only result code 1003 replaces the status. The text then becomes a hyperlink; other
            // codes keep the base status.
            if (ComparisonResult != null &&
                ComparisonResult.Code == 1003)
            {
                Status = Resources.IncompatibleCustomization;
                StatusIsHyperlink = true;
            }
        }
    }
}
