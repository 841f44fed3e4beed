/*
 * Holds the design-time settings for updating a SharePoint list item, adding one PreserveMetadata
 * flag to the item, content-type and metadata settings inherited from ItemBase. The flag starts as
 * true and is saved and cloned only when false. When loading under a version 1.0 container it is
 * first set to false, so content from that version without a stored value loads as false.
 */
using System.Collections;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using System;

namespace SourceCode.Workflow.Design.SharePoint.ListItems
{
    public class UpdateItem : ItemBase
    {
        /// <summary>
        /// Starts as true, and only the last constructor sets it, from its preserveModifiedBy
        /// argument.
        /// </summary>
        private bool _preserveMetadata = true;

        public bool PreserveMetadata
        {
            get { return _preserveMetadata; }
            set { OnNotifyPropertyChanged("PreserveMetadata", ref _preserveMetadata, value); }
        }

        public UpdateItem()
        {
        }
        public UpdateItem(ListItemEventItem listItemEventItem)
            : base(listItemEventItem)
        {
            // ContainedList reads UpdateColl from Container, so it must be this ListItemEventItem.
            Container = listItemEventItem;
        }
        /// <summary>
        /// Each K2Field argument is passed through Clone&lt;K2Field&gt;() before it is stored, and
        /// this overload leaves PreserveMetadata at true.
        /// </summary>
        public UpdateItem(ListItemEventItem listItemEventItem, K2Field siteUrl, K2Field listName, K2Field listFolder, K2Field contentType, K2Field itemID, bool usePartOfProcessItems, K2Field processField, string processFieldName, bool useXmlField, K2Field fileMetaData, K2Field mdXmlField, string mdXMLFieldName)
            : base(listItemEventItem)
        {
            SPSUrl = siteUrl.Clone<K2Field>();
            ListName = listName.Clone<K2Field>();
            ListFolder = listFolder.Clone<K2Field>();
            ContentType = contentType.Clone<K2Field>();
            ItemID = itemID.Clone<K2Field>();
            UsePartOfProcessItems = usePartOfProcessItems;
            ProcessField = processField.Clone<K2Field>();
            ProcessFieldName = processFieldName;
            UseMDXmlField = useXmlField;
            MetaDataDetail = fileMetaData.Clone<K2Field>();
            MetaDataXmlField = mdXmlField.Clone<K2Field>();
            MDXMLFieldName = mdXMLFieldName;
        }
        public UpdateItem(ListItemEventItem listItemEventItem, K2Field siteUrl, K2Field listName, K2Field listFolder, K2Field contentType, K2Field itemID, bool usePartOfProcessItems, K2Field processField, string processFieldName, bool useXmlField, K2Field fileMetaData, K2Field mdXmlField, string mdXMLFieldName, bool preserveModifiedBy)
            : base(listItemEventItem)
        {
            SPSUrl = siteUrl.Clone<K2Field>();
            ListName = listName.Clone<K2Field>();
            ListFolder = listFolder.Clone<K2Field>();
            ContentType = contentType.Clone<K2Field>();
            ItemID = itemID.Clone<K2Field>();
            UsePartOfProcessItems = usePartOfProcessItems;
            ProcessField = processField.Clone<K2Field>();
            ProcessFieldName = processFieldName;
            UseMDXmlField = useXmlField;
            MetaDataDetail = fileMetaData.Clone<K2Field>();
            MetaDataXmlField = mdXmlField.Clone<K2Field>();
            MDXMLFieldName = mdXMLFieldName;
            PreserveMetadata = preserveModifiedBy;
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            // The version 1.0 check runs before the stored property is read, so an explicit
            // PreserveMetadata value still wins. For example, version 1.0 content with no stored
            // value loads false, while the same content under a container of another version loads
            // true.
            if (content.ContainerStack.Peek() is ListItemEventItem)
                if ((content.ContainerStack.Peek() as ListItemEventItem).CurrentVersion == new Version("1.0"))
                    PreserveMetadata = false;

            if (content.HasProperty("PreserveMetadata")) 
                PreserveMetadata = content.GetPropertyAsBoolean("PreserveMetadata");
        }
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // Only false is written, matching the true default that OnLoad falls back to when the
            // property is absent.
            if (!_preserveMetadata)
                content.SetProperty("PreserveMetadata", _preserveMetadata);
        }

        protected override IEnumerable ContainedList
        {
            get
            {
                return (Container as ListItemEventItem).UpdateColl;
            }
        }

        /// <summary>
        /// Only a false flag is assigned to the base clone, and a true flag leaves whatever
        /// base.Clone&lt;UpdateItem&gt;() produced. The as cast returns null for a T that
        /// UpdateItem cannot convert to.
        /// </summary>
        public override T Clone<T>()
        {
            var v = base.Clone<UpdateItem>();

            if (!_preserveMetadata) 
                v.PreserveMetadata = _preserveMetadata;

            return v as T;
        }
    }
}
