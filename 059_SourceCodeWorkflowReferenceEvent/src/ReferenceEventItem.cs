using SourceCode.Workflow.Design;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.ReferenceEvent
{
    /// <summary>
    /// Event item holding the steps of a reference event in the order they run.
    /// </summary>
    public class ReferenceEventItem : EventItem
    {
        private readonly ReferenceEventStepCollection _steps;

        public ReferenceEventItem()
        {
            this.Extender = new WindowsWorkflowExtender();
            _steps = new ReferenceEventStepCollection(this);
        }

        public ReferenceEventStepCollection Steps
        {
            get { return _steps; }
        }
    }
}
