/*
 * Pairs the link and node artefacts of a process view; both stay null until assigned.
 */
using System.Collections.Generic;

namespace SourceCode.Workflow.Runtime.ShapesView
{
    public class JsonProcessData
    {
        #region Properties

        public IEnumerable<IViewflowArtefact> Links { get; set; }

        public IEnumerable<IViewflowArtefact> Nodes { get; set; }

        #endregion Properties
    }
}
