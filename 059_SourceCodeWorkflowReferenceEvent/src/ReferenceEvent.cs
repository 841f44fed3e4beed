using System;
using SourceCode.Workflow.Design;

namespace SourceCode.Workflow.ReferenceEvent
{
    /// <summary>
    /// Server event that runs a list of reference steps (calls into referenced assemblies).
    /// </summary>
    [Serializable]
    public class ReferenceEvent : ServerEvent
    {
        public new ReferenceEventItem EventItem
        {
            get { return base.EventItem as ReferenceEventItem; }
            set { base.EventItem = value; }
        }

        public ReferenceEvent()
        {
            base.EventItem = new ReferenceEventItem();
        }
    }
}
