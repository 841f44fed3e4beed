/*
 * Activity item for a placeholder shape that also records whether its title is empty, saved after
 * the base note.
 */
using SourceCode.Framework;

namespace SourceCode.Workflow.Design
{
    public class ShapePlaceholderActivityItem : ShapeActivityItem
    {
        public bool HasEmptyTitle { get; set; }

        #region PersistableObject

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // Stored even when false; on load, the current value is kept if the key is missing.
            content.SetProperty("HasEmptyTitle", HasEmptyTitle);
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("HasEmptyTitle"))
                HasEmptyTitle = content.GetPropertyAsBoolean("HasEmptyTitle");
        }

        #endregion
    }
}
