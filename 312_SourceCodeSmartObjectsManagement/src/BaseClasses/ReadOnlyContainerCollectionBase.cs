using System;
using System.Collections;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Management.BaseClasses
{
    /// <summary>
    /// A collection that only this assembly fills; its items point back at its parent while they
    /// are in it.
    /// </summary>
    public abstract class ReadOnlyContainerCollectionBase<TParent, TItem> : ReadOnlyCollectionBase
        where TParent : BaseContainer
        where TItem : BaseContainer
    {
        private readonly TParent _parent;

        protected ReadOnlyContainerCollectionBase(TParent parent)
        {
            _parent = parent;
        }

        protected abstract int GetItemIndexByName(string name);

        public virtual TItem this[int index]
        {
            get { return (TItem)InnerList[index]; }
        }

        /// <summary>
        /// A null or empty name gives null; an unknown name throws.
        /// </summary>
        public virtual TItem this[string name]
        {
            get
            {
                if (String.IsNullOrEmpty(name))
                    return null;
                int index = GetItemIndexByName(name);
                if (index == -1)
                    throw new KeyNotFoundException("Key not found in the collection.");
                return this[index];
            }
        }

        protected virtual int Add(TItem item)
        {
            item.Container = _parent;
            return InnerList.Add(item);
        }

        protected virtual void Remove(TItem item)
        {
            item.Container = null;
            InnerList.Remove(item);
        }
    }
}
