/*
 * A list of model items that is itself a model item: it holds its items in a List, adopts items
 * that have no parent, stamps its own Association on them, and reports every change. Add, Insert,
 * Move, Remove, RemoveAt, Clear, the indexer setter and the non-generic IList members all funnel
 * into the protected virtual InsertItem, SetItem, RemoveItem, MoveItem and ClearItems. Each of
 * these raises CollectionChanging, changes the list, raises property changes for "Count" and/or
 * "Item[]", then raises CollectionChanged, which also tells the owning Model and its change
 * manager service. Per-operation sets of item Ids stop the same item's change from running again
 * while its events run. GetObjectData writes the count, each item as "Item_n" and the read-only
 * flag, and the serialization constructor reads them back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using SourceCode.ComponentModel.Design;

namespace SourceCode.ComponentModel.Collections
{
    /// <summary>
    /// Serialized both through GetObjectData with the protected constructor and as XML under the
    /// "set" root; the debugger shows DebuggerDisplay and the ModelItemSetDebugView proxy.
    /// </summary>
    [Serializable]
    [XmlRoot("set", Namespace = "urn:SourceCode/ComponentModel")]
    [DebuggerDisplay("{DebuggerDisplay}")]
    [DebuggerTypeProxy(typeof(ModelItemSetDebugView<>))]
    public class ModelItemSet<TItem> : ModelItemBase, IList<TItem>, IModelItemSet, IList, INotifyCollectionChanged
        where TItem : ModelItemBase
    {
        #region Fields (4)

        // The items collection of the item set.
        private List<TItem> _items;

        // Flag indicating whether the item is allowed to be modified.
        private bool _readOnly;

        /// <summary>
        /// Serves twice: as the property name raised when the number of items changes, and as the
        /// serialization key whose value only presizes the list when it is read back.
        /// </summary>
        private const string CountString = "Count";
        /// <summary>
        /// "Item[]" is the property name that data binding listens for to learn that indexer values
        /// changed.
        /// </summary>
        private const string IndexerName = "Item[]";

        /// <summary>
        /// Ids of items whose insertion is under way; created on first use. While an Id is here, a
        /// nested insert of an item with that Id is skipped with no events.
        /// </summary>
        private HashSet<uint> _itemsAdding;
        /// <summary>
        /// Ids of the items being replaced by SetItem, keyed on the outgoing item; it works like
        /// the insertion set.
        /// </summary>
        private HashSet<uint> _itemsReplacing;
        /// <summary>
        /// Set while ClearItems runs, so a clear started from one of its own event handlers does
        /// nothing.
        /// </summary>
        private bool _isReseting;
        /// <summary>
        /// Ids of the items being removed, so a nested removal of the same item is skipped.
        /// </summary>
        private HashSet<uint> _itemsRemoving;

        #endregion Fields

        #region Properties (1)

        /// <summary>
        /// Gets the debugger display.
        /// </summary>
        /// <value>The debugger display.</value>
        internal override string DebuggerDisplay
        {
            get
            {
                // A set with no parent shows "?" as its container; e.g. a set "Fields" of three
                // items under "Order" shows "(Order.Fields) Count = 3".
                var container = ParentItem == null ? "?" : ParentItem.Name;
                return string.Format(@"({2}.{1}) Count = {0}", Count, Name, container);
            }
        }

        #endregion Properties

        #region Events (2)

        /// <summary>
        /// Occurs when the collection is changed.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Occurs when the collection is changing.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanging;

        #endregion Events

        #region Constructors (4)

        public ModelItemSet()
        {
            // Starts with no capacity; the serialization constructor builds its own list, so it
            // does not chain here.
            _items = new List<TItem>(0);
        }

        /// <summary>
        /// A set made here is writable only when readOnly is false; the flag is what both
        /// IsReadOnly properties and IsFixedSize return.
        /// </summary>
        public ModelItemSet(string name, bool readOnly, AssociationType association)
            : this()
        {
            Name         = name;
            _readOnly    = readOnly;
            Association  = association;
        }

        /// <summary>
        /// The base reads its own entries first; this loop then walks every entry and picks out
        /// "Count", "ReadOnly" and the "Item_n" entries that GetObjectData writes, ignoring all
        /// other names.
        /// </summary>
        protected ModelItemSet(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _items = new List<TItem>(0);
            _readOnly = false;

            var enumerator = info.GetEnumerator();
            while (enumerator.MoveNext())
            {
                var entry = enumerator.Current;
                switch (entry.Name)
                {
                    case CountString:
                        // Only reserves room; items are still placed one by one from their own
                        // entries.
                        _items.Capacity = (int)entry.Value;
                        break;

                    case "ReadOnly":
                        _readOnly = (bool)entry.Value;
                        break;

                    default:
                        // Names that are not "Item_" plus digits give -1 and are skipped.
                        var index = ParseModelItemIndex(entry.Name);
                        if (index >= 0)
                        {
                            // Pads with nulls so the index exists whatever order entries come in;
                            // e.g. "Item_3" reaching an empty list adds four nulls, then fills
                            // slot 3.
                            while (_items.Count < index + 1)
                            {
                                _items.Add(default(TItem));
                            }

                            // The slot holds null, so SetItem takes its add path: the item is
                            // adopted, given this set's Association and reported as an Add.
                            SetItem(index, (TItem)entry.Value);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Returns the number after the "Item_" prefix, or -1 when the prefix is missing or any
        /// later character is not a decimal digit.
        /// </summary>
        private static int ParseModelItemIndex(string n)
        {
            // Under six characters there is no room for the prefix plus at least one digit, so
            // "Item_" alone gives -1.
            if (n.Length < 6)
            {
                return -1;
            }

            var result = 0;
            var s = 0;
            for (var i = 0; i < n.Length; i++)
            {
                var c = n[i];
                // The first five characters must match "Item_" one by one; s counts how many
                // matched.
                if (s < 5)
                {
                    // still parsing "Item_" constant at the beginning
                    if (c == "Item_"[i])
                    {
                        s++;
                    }
                    else
                    {
                        return -1;
                    }
                }
                else
                {
                    // Subtracting 48, the character code of '0', turns a digit into its value.
                    // E.g. "Item_12": after the prefix, '1' gives result 1, then '2' gives 1 * 10
                    // + 2 = 12.
                    var d = c - 48;
                    if (d < 0 || d > 9)
                    {
                        return -1;
                    }

                    result = result * 10 + d;
                }
            }

            return result;
        }

        /// <summary>
        /// Makes a writable set.
        /// </summary>
        public ModelItemSet(string name, AssociationType association)
            : this(name, false, association)
        {
        }

        #endregion Constructors

        #region Methods (31)

        // Public Methods (19) 

        /// <summary>
        /// Adds the specified item.
        /// </summary>
        /// <param name="item">The item to be added.</param>
        public void Add(TItem item)
        {
            // Appends by inserting at Count, so cloning, adoption, the null check and all events
            // apply as for Insert.
            InsertItem(Count, item);
        }

        /// <summary>
        /// Adds the range.
        /// </summary>
        /// <param name="set">The set.</param>
        public void AddRange(IEnumerable<TItem> set)
        {
            // A null sequence adds nothing; otherwise each item is added on its own and raises its
            // own events.
            if (set == null)
            {
                return;
            }

            foreach (var i in set)
            {
                Add(i);
            }
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public void Clear()
        {
            ClearItems();
        }

        /// <summary>
        /// Determines whether [contains] [the specified item].
        /// </summary>
        /// <param name="item">Item to check.</param>
        /// <returns>
        ///     <c>true</c> if the collection contains the specified item; otherwise, <c>false</c>.
        /// </returns>
        public bool Contains(TItem item)
        {
            // Uses the list's default equality for TItem, with no null check.
            return _items.Contains(item);
        }

        /// <summary>
        /// Copies to.
        /// </summary>
        /// <param name="array">The array.</param>
        /// <param name="arrayIndex">Index of the array.</param>
        public void CopyTo(TItem[] array, int arrayIndex)
        {
            // Only a null array is checked here; a bad index or a short array throws from
            // List.CopyTo.
            if (array == null)
            {
                throw new ArgumentNullException("array");
            }

            _items.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Moves the specified old index.
        /// </summary>
        /// <param name="oldIndex">The old index.</param>
        /// <param name="newIndex">The new index.</param>
        public void Move(int oldIndex, int newIndex)
        {
            // Both indexes are checked only by the list calls inside MoveItem.
            MoveItem(oldIndex, newIndex);
        }

        /// <summary>
        /// Gets the count of items in this ItemSet object.
        /// </summary>
        /// <value></value>
        public int Count
        {
            get { return _items.Count; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is read only.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance is read only; otherwise, <c>false</c>.
        /// </value>
        bool ICollection<TItem>.IsReadOnly
        {
            get { return _readOnly; }
        }

        /// <summary>
        /// Removes the specified item.
        /// </summary>
        /// <param name="item">Item to remove.</param>
        /// <returns>
        ///     <c>true</c> if removal succeeds, <c>false</c> otherwise.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">item</exception>
        public bool Remove(TItem item)
        {
            // Finds the first equal item and removes it through RemoveItem; returns false without
            // any event when there is none.
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            var index = _items.IndexOf(item);
            if (index > -1)
            {
                RemoveItem(index);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the enumerator for this ItemSet object.
        /// </summary>
        /// <returns></returns>
        public IEnumerator<TItem> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        protected virtual void ValidateCast(object value)
        {
            // A null value passes; any other value must be of TItem or a type derived from it,
            // otherwise the message gives TItem's full name and the value's runtime type name.
            if (value != null && !typeof(TItem).IsAssignableFrom(value.GetType()))
            {
                throw new InvalidCastException(string.Format(Resources.ErrorValueCannotBeCasted, typeof(TItem).FullName, value != null ? value.GetType().FullName : @"null"));
            }
        }

        /// <summary>
        /// Gets the enumerator of the specific collection.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Determines whether the specified item is in the specific collection.
        /// </summary>
        /// <param name="item">Item to check.</param>
        /// <returns>
        /// 	<c>true</c> if the specific contains the item; otherwise, <c>false</c>.
        /// </returns>
        public int IndexOf(TItem item)
        {
            // A null item gives -1 instead of searching.
            if (item == null)
            {
                return -1;
            }

            return _items.IndexOf(item);
        }

        /// <summary>
        /// Determines the index of a specific item in the specific collection.
        /// </summary>
        /// <param name="predicate"></param>
        /// <returns>
        /// The index of <paramref name="item"/> if found in the specific collection; otherwise, -1.
        /// </returns>
        public int IndexOf(Predicate<TItem> predicate)
        {
            if (predicate == null)
            {
                throw new ArgumentNullException("predicate");
            }

            // Returns the index of the first item the predicate accepts, searching from the front.
            for (var i = 0; i < _items.Count; i++)
            {
                if (predicate(_items[i]))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Determines the index of a specific item in the specific collection.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="comparer"></param>
        /// <returns>
        /// The index of <paramref name="item"/> if found in the specific collection; otherwise, -1.
        /// </returns>
        public int IndexOf(TItem item, IEqualityComparer<TItem> comparer)
        {
            // Turns the item and comparer into a predicate with the ToPredicate extension and
            // searches with it.
            return IndexOf(comparer.ToPredicate(item));
        }

        /// <summary>
        /// Inserts an item to the specific in at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which item will be inserted.</param>
        /// <param name="item">The object to insert into the specific collection.</param>
        public void Insert(int index, TItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            // Out-of-range indexes throw from the list insert, after InsertItem has adopted the
            // item and before any event.
            InsertItem(index, item);
        }

        /// <summary>
        /// Removes the specified item.
        /// </summary>
        /// <param name="index">The index.</param>
        public void RemoveAt(int index)
        {
            RemoveItem(index);
        }

        /// <summary>
        /// Gets the <see cref="TItem"/> at the specified index.
        /// </summary>
        /// <value>
        /// The <see cref="TItem"/>.
        /// </value>
        /// <param name="index">The index.</param>
        /// <returns></returns>
        public TItem this[int index]
        {
            get
            {
                return _items[index];
            }
            set
            {
                // The setter turns null away, though SetItem itself accepts null, which the
                // serialization constructor relies on.
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                SetItem(index, value);
            }
        }

        // Protected Methods (11) 

        /// <summary>
        /// Clears the items.
        /// </summary>
        protected virtual void ClearItems()
        {
            // The guard makes a clear from inside its own handlers a no-op; _isReseting is reset
            // in the finally, so a failed detach does not leave the set unclearable.
            if (_isReseting == false)
            {
                _isReseting = true;
                try
                {
                    if (_items.Count > 0)
                    {
                        // Walks from the end and detaches only the items this set is parent of;
                        // unlike RemoveItem it leaves their Association as is.
                        for (var i = _items.Count - 1; i >= 0; i--)
                        {
                            if (_items[i].ParentItem == this)
                            {
                                _items[i].ParentItem = null;
                            }
                        }
                    }
                }
                finally
                {
                    // Runs even if detaching threw. "Count" and "Item[]" are raised before the
                    // list is emptied, then the Reset changing event, the clear and the Reset
                    // changed event follow in that order.
                    OnPropertyChanged(CountString);
                    OnPropertyChanged(IndexerName);
                    OnBeforeCollectionReset();
                    _items.Clear();
                    OnCollectionReset();
                    _isReseting = false;
                }
            }
        }

        /// <summary>
        /// Inserts the item.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="item">The item.</param>
        protected virtual void InsertItem(int index, TItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            // When TItem derives from RefBase and the item already belongs to another parent and
            // can be cloned, a clone is inserted instead, so the original keeps its parent.
            if (typeof(RefBase).IsAssignableFrom(typeof(TItem)) && ((item.ParentItem != null && item.ParentItem != this) && item is ICloneable))
            {
                item = ((ICloneable)item).CreateClone() as TItem;
            }

            // An orphan item is adopted; an item with a parent keeps it.
            if (item.ParentItem == null)
            {
                item.ParentItem = this;
            }

            // Every inserted item takes this set's Association, whoever its parent is.
            item.Association = Association;

            // Items that are not RefBase must end up parented by this set; one still owned
            // elsewhere throws, naming the item, this set and the item's parent.
            if (typeof(RefBase).IsAssignableFrom(typeof(TItem)) == false && item.ParentItem != this)
            {
                var i = (ModelItemBase)item;
                throw new InvalidOperationException(string.Format(Resources.ErrorParentAlreadySet, i.UniqueName, UniqueName, i.ParentItem.UniqueName));
            }

            // The Id is read before the try so the finally can always take it out of the set.
            var id = item.Id;
            try
            {
                if (_itemsAdding == null)
                {
                    _itemsAdding = new HashSet<uint>();
                }

                // HashSet.Add returns false when this Id is already being inserted, so a nested
                // insert of the same item does nothing.
                if (_itemsAdding.Add(id))
                {
                    // The order is: changing event, insert, "Count", "Item[]", changed event with
                    // the item and its index.
                    OnBeforeCollectionChanged(NotifyCollectionChangedAction.Add, item, index);
                    _items.Insert(index, item);
                    OnPropertyChanged(CountString);
                    OnPropertyChanged(IndexerName);
                    OnCollectionChanged(NotifyCollectionChangedAction.Add, item, index);
                }
            }
            finally
            {
                _itemsAdding.Remove(id);
            }
        }

        protected virtual void SetItem(int index, TItem item)
        {
            // Reading the old slot first makes an out-of-range index throw before anything
            // changes.
            var old = _items[index];
            // The outgoing item is detached and its Association reset to None only if this set is
            // its parent, and this happens before the changing event.
            if (old != null && old.ParentItem == this)
            {
                old.ParentItem = null;
                old.Association = AssociationType.None;
            }

            if (item != null)
            {
                // Unlike InsertItem, a cloneable item owned elsewhere is cloned here whatever
                // TItem is.
                if (item.ParentItem != null && item.ParentItem != this && item is ICloneable)
                {
                    item = ((ICloneable)item).CreateClone() as TItem;
                }

                if (item.ParentItem == null)
                {
                    item.ParentItem = this;
                }

                item.Association = Association;

                if (typeof(RefBase).IsAssignableFrom(typeof(TItem)) == false && item.ParentItem != this)
                {
                    var i = (ModelItemBase)item;
                    throw new InvalidOperationException(string.Format(Resources.ErrorParentAlreadySet, i.UniqueName, UniqueName, i.ParentItem.UniqueName));
                }
            }

            // A null slot, as during deserialization, is reported as an Add; "Count" is not raised
            // because the number of items does not change, and no Id guard applies.
            if (old == null)
            {
                OnBeforeCollectionChanged(NotifyCollectionChangedAction.Add, item, index);
                _items[index] = item;
                OnPropertyChanged(IndexerName);
                OnCollectionChanged(NotifyCollectionChangedAction.Add, item, index);
                return;
            }

            // The replace guard is keyed on the outgoing item's Id.
            var id = old.Id;
            try
            {
                if (_itemsReplacing == null)
                {
                    _itemsReplacing = new HashSet<uint>();
                }

                if (_itemsReplacing.Add(id))
                {
                    // The Replace events carry both the old and the new item at the same index.
                    OnBeforeCollectionChanged(NotifyCollectionChangedAction.Replace, old, item, index);
                    _items[index] = item;
                    OnPropertyChanged(IndexerName);
                    OnCollectionChanged(NotifyCollectionChangedAction.Replace, old, item, index);
                }
            }
            finally
            {
                _itemsReplacing.Remove(id);
            }
        }

        /// <summary>
        /// Removes the item.
        /// </summary>
        /// <param name="index">The index.</param>
        protected virtual void RemoveItem(int index)
        {
            // An out-of-range index throws here, before any event or detaching.
            var removedItem = _items[index];
            var id = removedItem.Id;
            try
            {
                if (_itemsRemoving == null)
                {
                    _itemsRemoving = new HashSet<uint>();
                }

                // A nested removal of the same item while its events run is skipped.
                if (_itemsRemoving.Add(id))
                {
                    // The changing event fires while the item is still in place and still
                    // parented, before it is detached.
                    OnBeforeCollectionChanged(NotifyCollectionChangedAction.Remove, removedItem, index);
                    if (removedItem.ParentItem == this)
                    {
                        removedItem.ParentItem = null;
                        removedItem.Association = AssociationType.None;
                    }

                    // Removing a ComplexType that has a Definition also calls Remove on that
                    // Definition.
                    if (_items[index] is ComplexType)
                    {
                        var ct = _items[index] as ComplexType;
                        if (ct.Definition != null)
                        {
                            ct.Definition.Remove();
                        }
                    }

                    _items.RemoveAt(index);
                    OnPropertyChanged(CountString);
                    OnPropertyChanged(IndexerName);
                    // The changed event carries the removed item and the index it had.
                    OnCollectionChanged(NotifyCollectionChangedAction.Remove, removedItem, index);
                }
            }
            finally
            {
                _itemsRemoving.Remove(id);
            }
        }

        /// <summary>
        /// No Id guard applies; only "Item[]" is raised, since the number of items stays the same.
        /// </summary>
        protected virtual void MoveItem(int oldIndex, int newIndex)
        {
            var item = _items[oldIndex];
            OnBeforeCollectionChanged(NotifyCollectionChangedAction.Move, item, newIndex, oldIndex);
            _items.RemoveAt(oldIndex);
            // newIndex counts in the list after the removal; e.g. A,B,C with Move(0, 2) gives B,C
            // then inserts A at 2, giving B,C,A.
            _items.Insert(newIndex, item);
            OnPropertyChanged(IndexerName);
            OnCollectionChanged(NotifyCollectionChangedAction.Move, item, newIndex, oldIndex);
        }

        /// <summary>
        /// Raises the <see cref="CollectionChanged"/> event.
        /// </summary>
        /// <param name="e">The <see cref="NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        protected void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // The change manager is fetched from the Model through the generic GetService
            // extension. When there is one, both the model's IChangeEvents and the manager are
            // told of the change; when there is none, neither is. CollectionChanged is raised
            // either way.
            var changeManager = ((IServiceProvider)Model).GetService<IChangeManagerService>();
            if (changeManager != null)
            {
                // Only the first new or old item is read, since every event this class raises
                // carries one item or is a Reset.
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        ((IChangeEvents)Model).ItemAdded(this, (ModelItemBase)e.NewItems[0], e.NewStartingIndex);
                        changeManager.ListItemAdded(this, (ModelItemBase)e.NewItems[0], e.NewStartingIndex);
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        ((IChangeEvents)Model).ItemRemoved(this, (ModelItemBase)e.OldItems[0], e.OldStartingIndex);
                        changeManager.ListItemRemoved(this, (ModelItemBase)e.OldItems[0], e.OldStartingIndex);
                        break;
                    case NotifyCollectionChangedAction.Move:
                        ((IChangeEvents)Model).ItemMoved(this, e.OldStartingIndex, e.NewStartingIndex);
                        changeManager.ListItemMoved(this, e.OldStartingIndex, e.NewStartingIndex);
                        break;
                    case NotifyCollectionChangedAction.Replace:
                        ((IChangeEvents)Model).ItemReplaced(this, (ModelItemBase)e.OldItems[0], (ModelItemBase)e.NewItems[0], e.OldStartingIndex);
                        changeManager.ItemReplaced(this, (ModelItemBase)e.OldItems[0], (ModelItemBase)e.NewItems[0], e.OldStartingIndex);
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        ((IChangeEvents)Model).Cleared(this);
                        changeManager.ListCleared(this);
                        break;
                }
            }

            if (CollectionChanged != null)
            {
                CollectionChanged(this, e);
            }
        }

        /// <summary>
        /// Of all the changing events, only Reset reaches the change manager, as ListCleared; other
        /// actions only raise CollectionChanging.
        /// </summary>
        protected void OnCollectionChanging(NotifyCollectionChangedEventArgs e)
        {
            var changeManager = ((IServiceProvider)Model).GetService<IChangeManagerService>();
            if (changeManager != null)
            {
                switch (e.Action)
                {
                    // A clear thus calls ListCleared twice: once here before the list is emptied
                    // and once in OnCollectionChanged after.
                    case NotifyCollectionChangedAction.Reset:
                        changeManager.ListCleared(this);
                        break;  
                }
            }

            if (CollectionChanging != null)
            {
                CollectionChanging(this, e);
            }
        }

        private void OnCollectionChanged(NotifyCollectionChangedAction action, object item, int index)
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(action, item, index));
        }

        private void OnBeforeCollectionChanged(NotifyCollectionChangedAction action, object item, int index)
        {
            OnCollectionChanging(new NotifyCollectionChangedEventArgs(action, item, index));
        }

        /// <summary>
        /// The event arguments built here set NewStartingIndex to index and OldStartingIndex to
        /// oldIndex, which OnCollectionChanged reads for moves.
        /// </summary>
        private void OnCollectionChanged(NotifyCollectionChangedAction action, object item, int index, int oldIndex)
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(action, item, index, oldIndex));
        }

        private void OnBeforeCollectionChanged(NotifyCollectionChangedAction action, object item, int index, int oldIndex)
        {
            OnCollectionChanging(new NotifyCollectionChangedEventArgs(action, item, index, oldIndex));
        }

        /// <summary>
        /// NotifyCollectionChangedEventArgs takes the new item before the old one, so the two are
        /// passed in swapped order; index becomes both starting indexes.
        /// </summary>
        private void OnCollectionChanged(NotifyCollectionChangedAction action, object oldItem, object newItem, int index)
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(action, newItem, oldItem, index));
        }

        private void OnBeforeCollectionChanged(NotifyCollectionChangedAction action, object oldItem, object newItem, int index)
        {
            OnCollectionChanging(new NotifyCollectionChangedEventArgs(action, newItem, oldItem, index));
        }

        /// <summary>
        /// A Reset carries no items, so the handlers only learn that the whole set changed.
        /// </summary>
        private void OnCollectionReset()
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
        private void OnBeforeCollectionReset()
        {
            OnCollectionChanging(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Wraps the name in event arguments and raises it through the base class.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        #endregion Methods
    
        #region Properties (1)

        /// <summary>
        /// Gets the type of the model item.
        /// </summary>
        /// <returns>
        /// The type of the model item.
        /// </returns>
        public override ItemTypes ItemType
        {
            // Every set reports itself as an item container, whatever TItem is.
            get { return ItemTypes.ItemContainer; }
        }

        #endregion Properties

        #region Methods (31)

        // Public Methods (3) 

        /// <summary>
        /// When overridden in a derived class, populates a <see cref="T:System.Runtime.Serialization.SerializationInfo"/> with the data needed to serialize the target object.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/> to populate with data.</param>
        /// <param name="context">The destination (see <see cref="T:System.Runtime.Serialization.StreamingContext"/>) for this serialization.</param>
        /// <exception cref="T:System.Security.SecurityException">The caller does not have the required permission.</exception>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base writes its data first. Then, e.g., two items give "Count" = 2, "Item_0",
            // "Item_1" and "ReadOnly", which are the names the serialization constructor reads.
            base.GetObjectData(info, context);
            info.AddValue(CountString, Count); // this name is used for capacity of the list when deserializing
            for (var i = 0; i < _items.Count; i++)
            {
                info.AddValue("Item_" + i, this[i]);
            }

            info.AddValue("ReadOnly", _readOnly);
        }

        public override int GetHashCode()
        {
            // The hash is built from the base hash, the count and the item list, so it changes
            // whenever the set's contents change.
            return AdvancedMath.CalculateHashCode(
                base.GetHashCode(),
                Count,
                _items);
        }

        public override bool Equals(object obj)
        {
            // The other object must be a ModelItemSet of the same TItem or derived from it.
            var other = obj as ModelItemSet<TItem>;
            if (other == null)
            {
                return false;
            }

            if (base.Equals(other) && Count == other.Count)
            {
                // Items are compared in order with IsEqual, so [A, B] and [B, A] are not equal.
                for (var i = 0; i < Count; i++)
                {
                    if (!this[i].IsEqual(other[i])) { 
                        return false;
                    }
                }

                return true;
            }

            return false;
        }

        // Protected Methods (2) 

        protected override void OnAccept(IVisitor visitor)
        {
            // Visits each held item in list order; the visitor is not given the set itself here.
            if (visitor == null)
            {
                throw new ArgumentNullException("visitor");
            }

            if (_items != null)
            {
                for (var i = 0; i < _items.Count; i++)
                {
                    visitor.Visit(_items[i]);
                }
            }
        }

        // Private Methods (18) 

        void IList.Insert(int index, object value)
        {
            // Null is turned away first, since ValidateCast lets null through.
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            ValidateCast(value);
            Insert(index, value as TItem);
        }

        object IList.this[int index]
        {
            get
            {
                return this[index];
            }
            set
            {
                // Null passes ValidateCast here but is turned away by the typed indexer.
                ValidateCast(value);
                this[index] = value as TItem;
            }
        }

        int IList.Add(object value)
        {
            ValidateCast(value);
            Add(value as TItem);
            // Gives the last position as the new index.
            return Count - 1;
        }

        void IList.Clear()
        {
            Clear();
        }

        bool IList.Contains(object value)
        {
            // A null value passes ValidateCast and is looked up as is.
            ValidateCast(value);
            return Contains((TItem)value);
        }

        int IList.IndexOf(object value)
        {
            ValidateCast(value);
            return IndexOf(value as TItem);
        }

        bool IList.IsFixedSize
        {
            // The fixed-size answer is the same read-only flag.
            get { return _readOnly; }
        }

        bool IList.IsReadOnly
        {
            get { return _readOnly; }
        }

        void IList.Remove(object value)
        {
            ValidateCast(value);
            // The bool result of the typed Remove is dropped.
            Remove(value as TItem);
        }

        void IList.RemoveAt(int index)
        {
            RemoveAt(index);
        }

        void ICollection.CopyTo(Array array, int index)
        {
            // Copies item by item with Array.SetValue from the given index; an array too short or
            // of the wrong element type throws partway, after the earlier items were written.
            var i = index;
            for (var n = 0; n < Count; n++)
            {
                array.SetValue(_items[n], i);
                i++;
            }
        }

        int ICollection.Count
        {
            get { return Count; }
        }

        bool ICollection.IsSynchronized
        {
            // The set does no locking of its own.
            get { return false; }
        }

        object ICollection.SyncRoot
        {
            // No synchronization object is offered; asking for one always throws.
            get { throw new NotSupportedException(); }
        }

        #endregion Methods

        #region Methods (1)

        // Protected Methods (1) 

        protected override void Dispose(bool disposing)
        {
            // Handlers are dropped whether or not disposing is true.
            CollectionChanged = null;
            CollectionChanging = null;

            if (disposing)
            {
                // Only held items whose parent is this set are disposed.
                foreach (var item in _items)
                {
                    // Items with another parent are left undisposed, as the existing comment says;
                    // the list is then emptied without any events.
                    if (item.ParentItem == this)
                    {
                        item.Dispose();
                    }
                }

                _items.Clear();
            }

            // The guard sets are dropped; each mutator makes its own again on first use.
            _itemsAdding = null;
            _itemsReplacing = null;
            _itemsRemoving = null;
        }

        #endregion Methods
    }
}
