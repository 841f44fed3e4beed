using SourceCode.Framework;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design
{
    /// <summary>
    /// A Collection of TaskLayoutData(TLD) objects.
    /// </summary>
    /// <remarks></remarks>
    class DocumentViewLineLayoutDataCollection : PersistableObjectCollectionBase<DocumentView, DocumentViewLineLayoutData>
    {

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="parent">the parent view</param>
		/// <remarks></remarks>
        public DocumentViewLineLayoutDataCollection(DocumentView parent) : base(parent)
        { }

		/// <summary>
		/// Adds an item to the collection
		/// </summary>
		/// <param name="name"></param>
		/// <param name="item"></param>
		/// <returns></returns>
		/// <remarks></remarks>
        public int Add(string name, DocumentViewLineLayoutData item)
        {
            // The supplied name replaces the item's own, and it becomes the key for Remove and
            // Contains.
            item.Name = name;
            return Add(item);
        }

		/// <summary>
		/// Removes an additional object layout data item at the specified name
		/// </summary>
		/// <param name="name"></param>
		/// <remarks></remarks>
        public void Remove(string name)
        {
            // Removes by name through the indexer; the outcome for an unknown name depends on the
            // base class.
            Remove(this[name]);
        }

		/// <summary>
		/// Checks if an aol date wth the specified name exists in this collectrion
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		/// <remarks></remarks>
        public bool Contains(string name)
        {
            return GetItemIndexByName(name) >= 0;
        }

		/// <summary>
		/// Returns the index of a layout data with the indicated name
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		/// <remarks></remarks>
        protected override int GetItemIndexByName(string name)
        {
            // Returns the first case-insensitive match, so duplicate names hide later items; -1
            // when none match.
            for (int i = 0; i < InnerList.Count; i++)
            {
                if (string.Compare(((DocumentViewLineLayoutData)InnerList[i]).Name,name,true) == 0)
                { return i; }
            }
            return -1;
        }
    }
}
