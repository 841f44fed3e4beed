#region Using directives

using System.Collections;
using System.Collections.Generic;

using SourceCode.Workflow.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.SharePoint.WebServices.Client;
using SourceCode.Framework;

#endregion

namespace SourceCode.Workflow.Design.SharePoint.Documents
{
	/// <summary>
	/// Delete actions issued as part of a K2 Event
	/// </summary>
	public class DeletionItem : ItemBase
	{

        #region Constructors

        public DeletionItem() { }

        /// <summary>
        /// Sets Container explicitly so ContainedList can find the container's deletion collection.
        /// </summary>
        public DeletionItem(DocumentEventItem docEventItem)
            : base(docEventItem)
        {
            this.Container = docEventItem;
        }

        /// <summary>
        /// Parameterized constructor - any additions to how this item gets instantiated needs to be done here.
        /// </summary>
        /// <param name="docEventItem"></param>
        /// <param name="siteUrl"></param>
        /// <param name="docLibName"></param>
        /// <param name="docLibFolder"></param>
        /// <param name="filename"></param>
        /// <param name="usePartOfProcessItems"></param>
        /// <param name="processField"></param>
        /// <param name="processFieldName"></param>
        public DeletionItem(DocumentEventItem docEventItem, K2Field siteUrl, K2Field docLibName, K2Field docLibFolder, K2Field filename, bool usePartOfProcessItems, K2Field processField, string processFieldName)
            : base(docEventItem)
        {
            // Clones every K2Field argument so this item owns what it later disposes. Any null
            // argument throws.
            SPSUrl = siteUrl.Clone<K2Field>();
            DocumentLibrary = docLibName.Clone<K2Field>();
            DocLibFolder = docLibFolder.Clone<K2Field>();
            DocumentName = filename.Clone<K2Field>();
            UsePartOfProcessItems = usePartOfProcessItems;
            ProcessField = processField.Clone<K2Field>();
            ProcessFieldName = processFieldName;
        }
        #endregion

		#region Implementation

        /// <summary>
        /// Gets the containing list of deletion operations
        /// </summary>
        protected override IEnumerable ContainedList
        {
            // Assumes Container is a DocumentEventItem; any other container throws here.
            get { return (this.Container as DocumentEventItem).DeletionColl; }
        }

        /// <summary>
        /// Overrides the default clone to create a copy instance of the type
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public override T Clone<T>()
        {
            // DeletionItem adds no state, so the base clone copies everything. The result is null
            // if T is not compatible.
            return base.Clone<DeletionItem>() as T;
        }

		#endregion
	}
}
