/*
 * Holds the shape view items of a ShapesView and finds the item tied to a given authoring object.
 * Items are stored in the base list, and a Guid-keyed dictionary indexed by AuthoringObjectId
 * speeds up lookup. GetViewItem matches a persistable object's Guid against that key. The generic
 * overload narrows the result to a requested item type, and name lookup scans the list without
 * regard to case.
 */
namespace SourceCode.Workflow.Design
{
    using System;
    using System.Collections.Generic;
    using SourceCode.Framework;

    public class ShapeViewItemDataCollection : PersistableObjectCollectionBase<ShapesView, ShapeItemBase>
    {
        /// <summary>
        /// Keyed by each item's AuthoringObjectId; Add writes to it directly, and the first lookup
        /// rebuilds it from the whole list.
        /// </summary>
        private Dictionary<System.Guid, ShapeItemBase> _lookup;
        /// <summary>
        /// False until the first lookup with a non-empty Guid has rebuilt _lookup from InnerList.
        /// </summary>
        private bool _lookupSynced;


        public ShapeViewItemDataCollection(ShapesView parent)
            : base(parent)
        { _lookup = new Dictionary<Guid, ShapeItemBase>(); }

        public override int Add(ShapeItemBase item)
        {
            var idx = base.Add(item);
            // Indexing rather than Add means a duplicate AuthoringObjectId overwrites the earlier
            // entry instead of throwing.
            _lookup[item.AuthoringObjectId] = item;

            return idx;
        }

        public ShapeItemBase GetViewItem(PersistableObject persistableObject)
        {
            if (persistableObject == null)
                { throw new ArgumentNullException("persistableObject"); }

            // An empty Guid never matches and returns null without touching the dictionary.
            if (persistableObject.Guid != Guid.Empty)
            {
                if (!_lookupSynced)
                {
                    // The dictionary is rebuilt from the list on first lookup. A later item with
                    // the same AuthoringObjectId replaces the earlier one.
                    _lookup = new Dictionary<Guid, ShapeItemBase>();
                    foreach (ShapeItemBase x in InnerList)
                        { _lookup[x.AuthoringObjectId] = x; }
                    _lookupSynced = true;
                }

                ShapeItemBase item = null;
                // TryGetValue leaves item null when no entry matches, so a miss returns null.
                _lookup.TryGetValue(persistableObject.Guid, out item);
                return item;
            }

            return null;
        }

        public T GetViewItem<T>(PersistableObject persistableObject) where T : ShapeItemBase
        {
            var found = GetViewItem(persistableObject);
            if (found == null)
            { return null; }

            // The as cast returns null when the found item is not of type T.
            return found as T;
        }

        protected override int GetItemIndexByName(string name)
        {
            for (var i = 0; i < this.InnerList.Count; i++)
            {
                // The third argument makes the comparison ignore case, so "Step1" matches "STEP1";
                // the first match in list order wins.
                if (string.Compare(((ShapeItemBase)this.InnerList[i]).Name, name, true) == 0)
                    { return i; }
            }

            return -1;
        }
    }
}
