/*
 * Base type for event shape items. Its save and load only delegate to ShapeItemBase, and
 * subclasses add their own keys.
 */
using SourceCode.Workflow.Authoring;
using SourceCode.Framework;

namespace SourceCode.Workflow.Design
{
    public class ShapeEventItem : ShapeItemBase
    {
        #region PersistableObject

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
        }

        #endregion
    }
}
