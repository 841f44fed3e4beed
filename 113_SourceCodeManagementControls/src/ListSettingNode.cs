/*
 * Controls visibility and conflict resolution for a workflow setting list node, and forwards
 * changes in its direct error count to the reference nodes that subscribe to it. Errors make the
 * node and, through the parent re-check, its ancestors visible; any non-null comparison result
 * takes the source. Error count changes are pushed only to ListSettingNodeRef subscribers that do
 * not sit under another list setting node.
 */
using SourceCode.ComponentModel;
using SourceCode.Deployment.Management;
using System.Linq;
using SourceCode.Management.Controls;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// Class representing node object in model view for workflow setting list elements.
    /// </summary>
    internal class ListSettingNode : ComplexTypeNode
    {
        public ListSettingNode(ComplexType type) : base(type) { }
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
                 UseSource(comparisonResult.Source);
      
            }
            else
            {
                base.AutoResolve(comparisonResult);
            }
        }

        /// <summary>
        /// Each subscribed ref loses one error unless its nearest deployable ancestor is a
        /// ListSettingNode or ListSettingNodeRef; a ref with no such ancestor (null) is still
        /// updated.
        /// </summary>
        protected override void OnDecrementDirectErrorCount()
        {
            var refs = Model.GetNodesSubscribedToNodeId(Id).OfType<ListSettingNodeRef>().ToList();
            foreach (var refe in refs)
            {
                var parent = refe.FindParentNode(true, x => x.IsDeployable) as ModelViewNodeBase;
                if (parent == null || (!(parent is ListSettingNode) && !(parent is ListSettingNodeRef)))
                {
                    refe.DecrementDirectErrorCount();
                }
            }
        }

        /// <summary>
        /// Mirror of the decrement path, so increments and decrements reach the same refs and their
        /// counts stay balanced.
        /// </summary>
        protected override void OnIncrementDirectErrorCount()
        {
            var refs = Model.GetNodesSubscribedToNodeId(Id).OfType<ListSettingNodeRef>().ToList();
            foreach (var refe in refs)
            {
                var parent = refe.FindParentNode(true, x => x.IsDeployable) as ModelViewNodeBase;
                if (parent == null || (!(parent is ListSettingNode) && !(parent is ListSettingNodeRef)))
                {
                    refe.IncrementDirectErrorCount();
                }
            }
        }
    }
}
