/*
 * Adds an optional free-text note to a shape item and persists it alongside the base item's data.
 */
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design
{
    public class ShapeActivityItem : ShapeItemBase
    {
        public string Note { get; set; }

        #region PersistableObject

        protected override void OnSave(SourceCode.Framework.ISerializationInfo content)
        {
            base.OnSave(content);

            // A null or empty note is not written, so it loads back as null.
            if (!string.IsNullOrEmpty(Note))
                content.SetProperty("Note", Note);
        }

        protected override void OnLoad(SourceCode.Framework.ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("Note"))
                Note = content.GetPropertyAsString("Note");
        }

        #endregion
    }
}
