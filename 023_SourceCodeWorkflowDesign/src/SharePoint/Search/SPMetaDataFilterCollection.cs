using System;

using SourceCode.Framework;

namespace SourceCode.Workflow.Design.SharePoint.Search
{
    /// <summary>
    /// Represents a collection of SPMetaDataFilter objects.
    /// </summary>
    public class SPMetaDataFilterCollection : PersistableObjectCollectionBase<SearchEventItem, SPMetaDataFilter>
    {
        /// <summary>
        /// Initializes a new instance of the SPMetaDataFilterCollection class
        /// </summary>
        /// <param name="parent"></param>
        public SPMetaDataFilterCollection(SearchEventItem parent)
            : base(parent)
        {
        }

        /// <summary>
        /// Adds a specified filter to the collection.
        /// </summary>
        /// <param name="item">The filter to add to the collection.</param>
        public override int Add(SPMetaDataFilter item)
        {
            return base.Add(item);
        }

        /// <summary>
        /// Filters are not looked up by name, so this always returns -1.
        /// </summary>
        /// <param name="name">The SPMetaDataFilter name to get the index of.</param>
        protected override int GetItemIndexByName(string name)
        {
            // Returns -1 because name lookup does not apply to filters.
            return -1;
        }

        /// <summary>
        /// Gets or sets the SPMetaDataFilter object with the specified guid.
        /// </summary>
        /// <param name="key">The guid of the SPMetaDataFilter to get or set.</param>
        public override SPMetaDataFilter this[string key]
        {
            get
            {
                // Lookup compares the key with each filter's Guid as a string, so the key must use
                // the same format that Guid.ToString() produces.
                for (int i = 0; i < InnerList.Count; i++)
                {
                    SPMetaDataFilter spFilter = this[i];
                    if (spFilter.Guid.ToString() == key)
                    {
                        return spFilter;
                    }
                }
                // Returns null when no filter matches.
                return null;
            }
            set
            {
                // Every matching entry is replaced, and an unmatched key changes nothing and adds
                // no item.
                for (int i = 0; i < InnerList.Count; i++)
                {
                    SPMetaDataFilter spFilter = this[i];
                    if (spFilter.Guid.ToString() == key)
                    {
                        this[i] = value;
                    }
                }
            }
        }
    }
}
