using System.Collections.Generic;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.ReferenceEvent
{
    /// <summary>
    /// Event item holding the steps of a reference event in the order they run.
    /// </summary>
    public class ReferenceEventItem : EventItem
    {
        private readonly List<ReferenceEventStep> _steps = new List<ReferenceEventStep>();

        public ReferenceEventItem()
        {
            this.Extender = new WindowsWorkflowExtender();
        }

        public List<ReferenceEventStep> Steps
        {
            get { return _steps; }
        }
    }
}
