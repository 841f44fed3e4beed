/*
 * An event shape item recording a wizard id and three string collections: item references, data
 * fields and wrapped fields. The constructor creates the collections with this item as their
 * parent. OnSave writes them as list properties, and OnLoad fills the same instances.
 */
using System.Linq;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design
{
    public class ShapeSmartWizardEventItem : ShapeEventItem
    {
        public ShapeSmartWizardEventItem()
        {
            ItemReferences = new ShapeItemStringCollection(this);
            DataFields = new ShapeItemStringCollection(this);
            WrappedFields = new ShapeItemStringCollection(this);
        }

        public int WizardId { get; set; }

        #region Collections

        public ShapeItemStringCollection ItemReferences { get; set; }

        /// <summary>
        /// Container from constraint and predefined data field ids.
        /// </summary>
        public ShapeItemStringCollection DataFields { get; set; }

        public ShapeItemStringCollection WrappedFields { get; set; }

        #endregion

        #region PersistableObject

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // A collection set to null is simply not saved.
            if (ItemReferences != null)
                content.SetListProperty("ItemReferences", ItemReferences);

            if (DataFields != null)
                content.SetListProperty("DataFields", DataFields);

			if (WrappedFields != null)
				content.SetListProperty("WrappedFields", WrappedFields);

            // Only positive ids are written; otherwise the id keeps its current value on reload,
            // which is 0 for a new item.
            if (WizardId > 0)
                content.SetProperty("WizardId", WizardId);
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            // GetListProperty is given the existing collection to fill, so that collection must
            // not be null when its key is present.
            if (content.HasProperty("ItemReferences"))
                content.GetListProperty("ItemReferences", ItemReferences);

            if (content.HasProperty("DataFields"))
                content.GetListProperty("DataFields", DataFields);

			if (content.HasProperty("WrappedFields"))
				content.GetListProperty("WrappedFields", WrappedFields);

            if (content.HasProperty("WizardId"))
                WizardId = content.GetPropertyAsInteger("WizardId");
        }

        #endregion
    }
}
