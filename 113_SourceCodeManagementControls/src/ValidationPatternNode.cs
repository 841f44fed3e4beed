/*
 * Auto-resolves validation pattern nodes. When the status says the target links only to target
 * items and a target exists, the target is used; otherwise, including when the target is null, the
 * source is kept.
 */
using SourceCode.ComponentModel;
using System.Windows.Forms;

namespace SourceCode.Management.Controls
{
    internal class ValidationPatternNode : ComplexTypeNode
    {
        public ValidationPatternNode(ComplexType type) : base(type)
        {
        }

        internal override void AutoResolve(ComparisonResult comparisonResult)
        {
            if (comparisonResult.Status == ComparisonResultStatus.TargetLinksToTargetOnly &&
                comparisonResult.Target != null)
            {
                UseTarget(comparisonResult.Target);
            }
            else
            {
                UseSource(comparisonResult.Source);
            }
        }
    }
}
