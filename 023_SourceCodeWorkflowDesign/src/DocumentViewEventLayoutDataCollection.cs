using SourceCode.Framework;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design
{
    /// <summary>
    /// A collection of event layout data
    /// </summary>
	/// <remarks></remarks>
    class DocumentViewEventLayoutDataCollection : PersistableObjectCollectionBase<DocumentViewActivityLayoutData, DocumentViewEventLayoutData>
    {

		/// <summary>
		/// Ctor
		/// </summary>
		/// <param name="parent">the parent view</param>
		/// <remarks></remarks>
        public DocumentViewEventLayoutDataCollection(DocumentViewActivityLayoutData parent) : base(parent)
        { }


		/// <summary>
		/// Adds in an item to the collection
		/// </summary>
		/// <param name="name"></param>
		/// <param name="item"></param>
		/// <returns></returns>
		/// <remarks></remarks>
        public int Add(string name, DocumentViewEventLayoutData item)
        {
            // Overwrites the item's name before it is added; lookups by name use this value.
            item.Name = name;
            return Add(item);
        }


		/// <summary>
		/// Removes an item from the collection
		/// </summary>
		/// <param name="name"></param>
		/// <remarks></remarks>
        public void Remove(string name)
        {
            // Removes by name; the outcome for an unknown name depends on the base indexer.
            Remove(this[name]);
        }


		/// <summary>
		/// Checks if an item exists in the collection
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		/// <remarks></remarks>
        public bool Contains(string name)
        {
            return GetItemIndexByName(name) >= 0;
        }

		/// <summary>
		/// Internal Use. Retrieves the index of an item with a given name
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		/// <remarks></remarks>
        protected override int GetItemIndexByName(string name)
        {
            for (int i = 0; i < InnerList.Count; i++)
            {
                // Compares names without regard to case; the first match wins, so duplicates after
                // it cannot be reached by name.
                if (string.Compare(((DocumentViewEventLayoutData)InnerList[i]).Name,name,true) == 0)
                { return i; }
            }
            return -1;
        }
    }
}
