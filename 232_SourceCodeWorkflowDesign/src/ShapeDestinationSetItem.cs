/*
 * Marks a destination-set shape item as a recipient or not, and persists that flag.
 */
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design
{
    public class ShapeDestinationSetItem : ShapeItemBase
    {
        public bool IsRecipient { get; set; }

        #region PersistableObject

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // Written even when false, unlike the optional flags of other shape items.
            content.SetProperty("IsRecipient", IsRecipient);
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            
            // Content without the key leaves the current value, which is false for a new item.
            if(content.HasProperty("IsRecipient"))
                IsRecipient = content.GetPropertyAsBoolean("IsRecipient");
        }

        #endregion

        public ShapeDestinationSetItem()
            : base()
        {

        }
    }
}
