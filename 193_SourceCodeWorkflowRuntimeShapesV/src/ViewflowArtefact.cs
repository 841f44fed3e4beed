/*
 * A plain named, numbered node whose child list is created in the constructor, so Children is
 * never null and callers add to it directly.
 */
using System.Collections.Generic;

namespace SourceCode.Workflow.Runtime.ShapesView
{
    public class ViewflowArtefact : IViewflowArtefact
    {
        private List<IViewflowArtefact> _children;

        public ViewflowArtefact()
        {
            _children = new List<IViewflowArtefact>();
        }

        public string Name { get; set; }

        public int InternalId { get; set; }

        public List<IViewflowArtefact> Children
        {
            get
            {
                return _children;
            }
        }
    }
}
