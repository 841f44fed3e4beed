using System;
using System.Collections.Generic;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework;

namespace SourceCode.Workflow.Design.SharePoint.Documents
{
    /// <summary>
    /// Design-time settings for updating document metadata. PreserveMetadata defaults to true and
    /// is persisted only when false.
    /// </summary>
    public class UpdateMetaDataItem : ItemBase
    {
        #region private variable
        /// <summary>
        /// Defaults to true. OnSave and Clone rely on this, because they write only the false
        /// value.
        /// </summary>
        private bool _preserveMetadata = true;
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets a value indicating whether [preserve metadata].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [preserve metadata]; otherwise, <c>false</c>.
        /// </value>
        public bool PreserveMetadata
        {
            get { return _preserveMetadata; }
            set { OnNotifyPropertyChanged("PreserveMetadata", ref _preserveMetadata, value); }
        }
        #endregion

        #region constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateMetaDataItem"/> class.
        /// </summary>
        public UpdateMetaDataItem()
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateMetaDataItem"/> class.
        /// </summary>
        /// <param name="docEventItem">The doc event item.</param>
        public UpdateMetaDataItem(DocumentEventItem docEventItem)
            : base(docEventItem)
        {
            // Needed by ContainedList, which casts Container to DocumentEventItem.
            this.Container = docEventItem;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateMetaDataItem"/> class.
        /// </summary>
        /// <param name="docEventItem">The doc event item.</param>
        /// <param name="siteUrl">The site URL.</param>
        /// <param name="docLibName">Name of the doc lib.</param>
        /// <param name="docLibFolder">The doc lib folder.</param>
        /// <param name="filename">The filename.</param>
        /// <param name="usePartOfProcessItems">if set to <c>true</c> [use part of process items].</param>
        /// <param name="processField">The process field.</param>
        /// <param name="processFieldName">Name of the process field.</param>
        public UpdateMetaDataItem(DocumentEventItem docEventItem, K2Field siteUrl, K2Field docLibName, K2Field docLibFolder, K2Field contentTypeName, K2Field filename,
            bool usePartOfProcessItems, K2Field processField, string processFieldName, bool useXmlField, K2Field fileMetaData, K2Field mdXmlField, string mdXMLFieldName)
            : base(docEventItem)
        {
            // This overload leaves PreserveMetadata at its default of true. Field arguments are
            // cloned, and a null one throws.
            this.SPSUrl = siteUrl.Clone<K2Field>();
            this.DocumentLibrary = docLibName.Clone<K2Field>();
            this.DocLibFolder = docLibFolder.Clone<K2Field>();
            this.ContentType = contentTypeName.Clone<K2Field>();
            this.DocumentName = filename.Clone<K2Field>();
            this.UsePartOfProcessItems = usePartOfProcessItems;
            this.ProcessField = processField.Clone<K2Field>();
            this.ProcessFieldName = processFieldName;
            this.UseMDXmlField = useXmlField;
            this.MetaDataDetail = fileMetaData.Clone<K2Field>();
            this.MetaDataXmlField = mdXmlField.Clone<K2Field>();
            this.MDXMLFieldName = mdXMLFieldName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateMetaDataItem"/> class.
        /// </summary>
        /// <param name="docEventItem">The doc event item.</param>
        /// <param name="siteUrl">The site URL.</param>
        /// <param name="docLibName">Name of the doc lib.</param>
        /// <param name="docLibFolder">The doc lib folder.</param>
        /// <param name="filename">The filename.</param>
        /// <param name="usePartOfProcessItems">if set to <c>true</c> [use part of process items].</param>
        /// <param name="processField">The process field.</param>
        /// <param name="processFieldName">Name of the process field.</param>
        /// <param name="preserveMetadata">if set to <c>true</c> [preserve metadata].</param>
        public UpdateMetaDataItem(DocumentEventItem docEventItem, K2Field siteUrl, K2Field docLibName, K2Field docLibFolder, K2Field contentTypeName, K2Field filename,
            bool usePartOfProcessItems, K2Field processField, string processFieldName, bool useXmlField, K2Field fileMetaData, K2Field mdXmlField, string mdXMLFieldName, bool preserveMetadata)
            : base(docEventItem)
        {
            // Properties are set through their setters here, so each raises a change notification,
            // unlike the private-field assignments in the other item classes.
            this.SPSUrl = siteUrl.Clone<K2Field>();
            this.DocumentLibrary = docLibName.Clone<K2Field>();
            this.DocLibFolder = docLibFolder.Clone<K2Field>();
            this.ContentType = contentTypeName.Clone<K2Field>();
            this.DocumentName = filename.Clone<K2Field>();
            this.UsePartOfProcessItems = usePartOfProcessItems;
            this.ProcessField = processField.Clone<K2Field>();
            this.ProcessFieldName = processFieldName;
            this.UseMDXmlField = useXmlField;
            this.MetaDataDetail = fileMetaData.Clone<K2Field>();
            this.MetaDataXmlField = mdXmlField.Clone<K2Field>();
            this.MDXMLFieldName = mdXMLFieldName;
            // Set last, after all the shared properties, from the explicit argument.
            this.PreserveMetadata = preserveMetadata;
        }
        #endregion

        #region OnLoad
        /// <summary>
        /// The order matters: the version reset must run before the saved value is read, so an
        /// explicit saved value still wins.
        /// </summary>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            // Items loaded into a version 1.0 document event do not preserve metadata unless the saved value says otherwise
            if (content.ContainerStack.Peek() is DocumentEventItem && (content.ContainerStack.Peek() as DocumentEventItem).CurrentVersion == new Version("1.0"))
                this.PreserveMetadata = false;

            // Saved only when false, so inside a version 1.0 container an absent key means false,
            // and anywhere else it means true.
            if (content.HasProperty("PreserveMetadata"))
            {
                this.PreserveMetadata = content.GetPropertyAsBoolean("PreserveMetadata");
            }
        }
        #endregion

        #region OnSave
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            // Writing only false keeps the saved form unchanged for the default true case.
            if (!this._preserveMetadata)
                content.SetProperty("PreserveMetadata", _preserveMetadata);
        }

        #endregion

        #region containedIist

        /// <summary>
        /// Gets the contained list.
        /// </summary>
        /// <value>The contained list.</value>
        protected override System.Collections.IEnumerable ContainedList
        {
            // Throws if Container is not a DocumentEventItem.
            get { return ((DocumentEventItem)Container).UpdateMetaDataColl; }
        }
        #endregion


        /// <summary>
        /// Only false is copied. When the source is true, the clone keeps the value base.Clone
        /// produced, which is the field default of true.
        /// </summary>
        public override T Clone<T>()
        {
            var item = base.Clone<UpdateMetaDataItem>();
            if (!this._preserveMetadata)
                item.PreserveMetadata = this._preserveMetadata;
            return item as T;
        }
    }
}
