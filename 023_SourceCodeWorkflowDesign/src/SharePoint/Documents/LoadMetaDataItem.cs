using System.Collections.Generic;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework;



namespace SourceCode.Workflow.Design.SharePoint.Documents
{
    /// <summary>
    /// Design-time settings for loading document metadata. All state lives in the base item, so
    /// there is no save, load or dispose override here.
    /// </summary>
    public class LoadMetaDataItem : ItemBase
    {
        #region constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="LoadMetaDataItem"/> class.
        /// </summary>
        public LoadMetaDataItem()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LoadMetaDataItem"/> class.
        /// </summary>
        /// <param name="docEventItem">The doc event item.</param>
        public LoadMetaDataItem(DocumentEventItem docEventItem)
            : base(docEventItem)
        {
            // Needed by ContainedList, which casts Container to DocumentEventItem.
            this.Container = docEventItem;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LoadMetaDataItem"/> class.
        /// </summary>
        /// <param name="docEventItem">The doc event item.</param>
        /// <param name="siteUrl">The site URL.</param>
        /// <param name="docLibName">Name of the doc lib.</param>
        /// <param name="docLibFolder">The doc lib folder.</param>
        /// <param name="contentTypeName">Name of the content type.</param>
        /// <param name="filename">The filename.</param>
        /// <param name="useXmlField">if set to <c>true</c> [use XML field].</param>
        /// <param name="fileMetaData">The file meta data.</param>
        /// <param name="mdXmlField">The meta data XML field.</param>
        /// <param name="mdXMLFieldName">Name of the meta data XML field.</param>
        public LoadMetaDataItem(DocumentEventItem docEventItem, K2Field siteUrl, K2Field docLibName, K2Field docLibFolder, K2Field contentTypeName,  K2Field filename,
            bool useXmlField, K2Field fileMetaData, K2Field mdXmlField, string mdXMLFieldName)
            : base(docEventItem)
        {
            // Arguments are cloned into the base properties. Any null field argument throws here.
            this.SPSUrl = siteUrl.Clone<K2Field>();
            this.DocumentLibrary = docLibName.Clone<K2Field>();
            this.DocLibFolder = docLibFolder.Clone<K2Field>();
            this.ContentType = contentTypeName.Clone<K2Field>();
            this.DocumentName = filename.Clone<K2Field>();
            this.UseMDXmlField = useXmlField;
            this.MetaDataDetail = fileMetaData.Clone<K2Field>();
            this.MetaDataXmlField = mdXmlField.Clone<K2Field>();
            this.MDXMLFieldName = mdXMLFieldName;
        }
        #endregion

        #region contained list

        /// <summary>
        /// Gets the contained list.
        /// </summary>
        /// <value>The contained list.</value>
        protected override System.Collections.IEnumerable ContainedList
        {
            get
            {
                // Throws if Container is not a DocumentEventItem.
                return ((DocumentEventItem)Container).LoadMetaDataColl;
            }
        }
        #endregion

        #region Clome
        /// <summary>
        /// Adds nothing to base.Clone; it exists so the copy is created as a LoadMetaDataItem.
        /// </summary>
        public override T Clone<T>()
        {
            var item = base.Clone<LoadMetaDataItem>();
           
            return item as T;
        }
        #endregion
    }
}
