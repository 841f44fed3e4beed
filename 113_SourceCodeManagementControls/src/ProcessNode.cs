using System.Linq;
using SourceCode.ComponentModel;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// A process in the model view.
    /// </summary>
    internal class ProcessNode : ComplexTypeNode
    {
        public ProcessNode(ComplexType type) : base(type) { }

        /// <summary>
        /// True when a web process refers to this process, which then shows under it.
        /// </summary>
        public bool HasThinClient
        {
            get { return Model.GetNodesSubscribedToNodeId(Id).OfType<ProcessNodeRef>().Any(x => x.WebProcessNode != null); }
        }
    }
}
