/*
 * Activity item for a split shape that records whether custom logic is used.
 */
using SourceCode.Framework;

namespace SourceCode.Workflow.Design
{
    public class ShapeSplitActivityItem : ShapeActivityItem
    {
        public bool CustomLogic { get; set; }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // Written even when false; loading without the key keeps the current value.
            content.SetProperty("CustomLogic", CustomLogic);
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("CustomLogic"))
                CustomLogic = content.GetPropertyAsBoolean("CustomLogic");
        }
    }
}
