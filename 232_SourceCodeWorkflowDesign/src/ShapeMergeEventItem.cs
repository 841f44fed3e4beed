/*
 * Event shape item that flags whether it represents a merge action.
 */
using SourceCode.Framework;

namespace SourceCode.Workflow.Design
{
    public class ShapeMergeEventItem : ShapeEventItem
    {
        public bool IsMergeAction { get; set; }

        public ShapeMergeEventItem()
        {
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            
            // Always saved, so a false value is stored explicitly.
            content.SetProperty("IsMergeAction", IsMergeAction);
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            // Content lacking the key leaves the flag at its current value, which is false for a
            // new item.
            if(content.HasProperty("IsMergeAction"))
                IsMergeAction = content.GetPropertyAsBoolean("IsMergeAction");
        }
    }
}
