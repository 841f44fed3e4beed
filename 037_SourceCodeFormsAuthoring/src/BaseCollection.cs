using System;
using System.Collections.Generic;
using SourceCode.Framework;

namespace SourceCode.Forms.Authoring
{
    /// <summary>
    /// A collection of authoring objects owned by a parent object, typed for enumeration and looked up by
    /// name (each collection's own GetItemIndexByName) or by Guid.
    /// </summary>
    public abstract class BaseCollection<TParent, TItem> : PersistableObjectCollectionBase<TParent, TItem>, IEnumerable<TItem>
        where TParent : BaseObject
        where TItem : BaseObject
    {
        protected BaseCollection()
            : base(null)
        {
        }

        protected BaseCollection(TParent parent)
            : base(parent)
        {
        }

        /// <summary>
        /// Gets the item with the given Guid, or null when the collection holds none.
        /// </summary>
        public TItem this[Guid guid]
        {
            get
            {
                foreach (TItem item in InnerList)
                {
                    if (item.Guid.Equals(guid))
                        return item;
                }
                return null;
            }
        }

        public bool Contains(Guid guid)
        {
            return this[guid] != null;
        }

        /// <summary>
        /// Removes the item with the given Guid; a Guid the collection does not hold is ignored.
        /// </summary>
        public void Remove(Guid guid)
        {
            TItem item = this[guid];
            if (item != null)
                Remove(item);
        }

        public new IEnumerator<TItem> GetEnumerator()
        {
            foreach (TItem item in InnerList)
                yield return item;
        }
    }
}
