using System;
using System.Collections.ObjectModel;

namespace SourceCode.Workflow.ReferenceEvent
{
    /// <summary>
    /// The steps of a reference event in the order they run; each step knows the item it is in.
    /// </summary>
    [Serializable]
    public class ReferenceEventStepCollection : Collection<ReferenceEventStep>
    {
        private readonly ReferenceEventItem _item;

        public ReferenceEventStepCollection(ReferenceEventItem item)
        {
            _item = item;
        }

        protected override void InsertItem(int index, ReferenceEventStep item)
        {
            base.InsertItem(index, item);
            item.Parent = _item;
        }

        protected override void SetItem(int index, ReferenceEventStep item)
        {
            base.SetItem(index, item);
            item.Parent = _item;
        }
    }
}
