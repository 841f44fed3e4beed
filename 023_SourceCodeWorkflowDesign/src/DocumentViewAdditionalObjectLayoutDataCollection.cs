using SourceCode.Framework;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design
{

    /// <summary>
    /// A collection of additional object layout data
    /// </summary>
    /// <remarks></remarks>
    public class DocumentViewAdditionalObjectLayoutDataCollection : PersistableObjectCollectionBase<DocumentView, DocumentViewAdditionalObjectLayoutData>
    {

        #region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="parent">the parent view</param>
		/// <remarks></remarks>
        public DocumentViewAdditionalObjectLayoutDataCollection(DocumentView parent) : base(parent)
        { }

        #endregion

        #region Public Methods

		/// <summary>
		/// Adds an item to the collection
		/// </summary>
		/// <param name="name">The name of the additional object</param>
		/// <param name="item"></param>
		/// <returns></returns>
		/// <remarks></remarks>
        public int Add(string name, DocumentViewAdditionalObjectLayoutData item)
        {
            // The item is renamed before it is added, so any name it already had is overwritten.
            item.Name = name;
            return Add(item);
        }

		/// <summary>
		/// Inserts an additional object layout data at the index specified
		/// </summary>
		/// <param name="index"></param>
		/// <param name="name"></param>
		/// <param name="item"></param>
		/// <remarks></remarks>
        public void Insert(int index, string name, DocumentViewAdditionalObjectLayoutData item)
        {
            item.Name = name;
            Insert(index, item);
        }

		/// <summary>
		/// Removes an additional object layout data at the specified name
		/// </summary>
		/// <param name="name"></param>
		/// <remarks></remarks>
        public void Remove(string name)
        {
            // Looks the item up by name through the indexer; behaviour for an unknown name depends
            // on the base class.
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
            // A linear scan that returns the first case-insensitive match, so with duplicate names
            // only the earliest is ever found.
            for (int i = 0; i < InnerList.Count; i++)
            {
                // For example "Start" and "START" match; a null stored Name matches only a null
                // argument.
                if (string.Compare(((DocumentViewAdditionalObjectLayoutData)InnerList[i]).Name,name,true) == 0)
                { return i; }
            }
            // -1 means no item has the name; Contains relies on that value.
            return -1;
        }
        #endregion
    }
}
