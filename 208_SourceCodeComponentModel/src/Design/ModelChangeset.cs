/*
 * Records model edits as a list of change instructions while it is the active changeset of its
 * owner thread, and can replay or undo them. Activate puts it in the thread-static Current slot
 * and registers it with the model's IChangeManagerService. After that, the IChangeEvents callbacks
 * wrap each edit in an instruction and append it under a lock on the list. Apply runs the
 * instructions first to last and Revert runs them last to first, and both stop at the first error.
 * Commit marks the changeset committed and deactivates it. On disposal a committed, non-empty
 * changeset goes to the IChangesetManagerService, and an uncommitted one reverts and disposes
 * every instruction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Threading;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Collections;

namespace SourceCode.ComponentModel.Design
{
    /// <summary>
    /// Represents a changeset that holds changes sustained on the model. The changes
    /// can be applied or reverted.
    /// </summary>
    [Serializable]
    [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
    public class ModelChangeset : IModelChangeset, ISerializable, IDisposable, IList<IModelChange>, ICollection<IModelChange>, IEnumerable<IModelChange>, IEnumerable, IChangeEvents
    {
        /// <summary>
        /// Model the changeset records on and reverts against during disposal. It is null after
        /// deserialization and after an uncommitted changeset is disposed.
        /// </summary>
        Model _model;
        /// <summary>
        /// Instructions in recording order. The list is also the lock object for every synchronized
        /// member.
        /// </summary>
        List<IModelChange> _items;
        string _description;
        bool _committed;
        ResultStatus _status;
        /// <summary>
        /// Receives this changeset in Dispose when it is committed and non-empty.
        /// </summary>
        IChangesetManagerService _changesetManagerService;
        /// <summary>
        /// Thread that created the changeset; event callbacks and Commit from any other thread are
        /// ignored. It stays null after deserialization, so such a copy records nothing and Commit
        /// on it returns without effect.
        /// </summary>
        Thread _ownerThread;

        /// <summary>
        /// Each thread has its own slot, so a thread has at most one active changeset at a time.
        /// Activate and Deactivate set and clear the slot with compare-and-exchange.
        /// </summary>
        [ThreadStatic]
        static IModelChangeset _current;

        /// <summary>
        /// Represents the current changeset.
        /// </summary>
        public static IModelChangeset Current
        {
            get { return _current; }
        }

        /// <summary>
        /// Shared constructor that gives every instance an empty list, including instances built on
        /// the serialization path.
        /// </summary>
        internal ModelChangeset()
        {
            _items = new List<IModelChange>();
        }

        /// <summary>
        /// True while this changeset is registered with the model's IChangeManagerService. It keeps
        /// Activate from registering twice and tells Dispose whether Deactivate is still needed.
        /// </summary>
        bool subsribed;

        /// <summary>
        /// Captures the calling thread as owner and looks up the changeset manager service from the
        /// model once, at construction.
        /// </summary>
        internal ModelChangeset(Model model, string description)
            : this()
        {
            _model = model;
            _ownerThread = Thread.CurrentThread;
            _changesetManagerService = _model.GetRequiredService<IChangesetManagerService>();
            _description = description;
        }

        /// <summary>
        /// Rebuilds from serialization entries in whatever order they arrive. "Items" replaces the
        /// whole list, "Count" only presets capacity, and a name of the form C followed by digits
        /// places one change at that index. Unrecognised names are skipped.
        /// </summary>
        protected ModelChangeset(SerializationInfo info, StreamingContext context)
            : this()
        {
            _items = new List<IModelChange>();
            foreach (var e in info)
            {
                switch (e.Name)
                {
                    case "Description":
                        Name = (string)e.Value;
                        break;
                    case "Committed":
                        Committed = (bool)e.Value;
                        break;
                    case "Status":
                        Status = (ResultStatus)e.Value;
                        break;
                    case "Items":
                        _items = (List<IModelChange>)e.Value;
                        break;
                    case "Count":
                        // Capacity is capped by the number of entries, so a large stored count
                        // cannot force a large allocation. For example, Count 1000 with 5 entries
                        // gives capacity 5.
                        _items.Capacity = Math.Min((int)e.Value, info.MemberCount);
                        break;
                    default:
                        // Example: entry "C3" parses to 3, so the list is padded with nulls to
                        // four slots and the change lands in the last one. An index at or above
                        // the entry count is dropped, which bounds the padding.
                        int index = ParseChangesetIndex(e.Name);
                        if (index < 0 || index >= info.MemberCount)
                            break;
                        while (_items.Count < (index + 1)) _items.Add(null);
                        _items[index] = (IModelChange)e.Value;
                        break;
                }
            }
        }

        /// <summary>
        /// Returns the number after a leading 'C', or -1 otherwise. "C12" gives 12, while "C",
        /// "C1x", "D5" and any value above int.MaxValue give -1.
        /// </summary>
        static int ParseChangesetIndex(string n)
        {
            if (n.Length < 2 || n[0] != 'C') return -1;
            int result = 0;
            for (int i = 1; i < n.Length; ++i)
            {
                int digit = n[i] - '0';
                if (digit < 0 || digit > 9)
                    return -1;
                // Checked before multiplying: result*10+digit stays within int.MaxValue only if
                // result is at most (int.MaxValue - digit)/10.
                if (result > (int.MaxValue - digit) / 10)
                    return -1;
                result = result * 10 + digit;
            }
            return result;
        }

        /// <summary>
        /// Gets/Sets the description of the changeset.
        /// </summary>
        public string Name
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
            }
        }

        /// <summary>
        /// Gets a <see cref="Boolean"/> value that represents whether or not the changeset is empty.
        /// </summary>
        public bool IsEmpty
        {
            // Also reports empty after an uncommitted changeset was disposed and its list set to
            // null.
            get { return _items == null || _items.Count == 0; }
        }

        /// <summary>
        /// Gets a <see cref="Boolean"/> value that represents whether or not the changeset is committed, 
        /// a <b>true</b> value cannot be reverted, but a <b>false</b> value can.
        /// </summary>
        public bool Committed
        {
            get
            {
                return _committed;
            }
            internal set
            {
                _committed = value;
            }
        }

        /// <summary>
        /// Gets the status of the changeset after the commit and apply operations.
        /// </summary>
        public ResultStatus Status
        {
            get { return _status; }
            private set { _status = value; }
        }

        #region IModelChangeset Members

        /// <summary>
        /// Merges two changesets holding instructions and properties on to a single changeset
        /// </summary>
        /// <param name="changeset">The changeset to be merged</param>
        public void Merge(IModelChangeset changeset)
        {
            // Appends the other changeset's instructions after this one's, in their enumeration
            // order, while holding this list's lock.
            lock (_items)
                _items.AddRange(changeset);
        }

        #endregion

        #region ISerializable Members

        /// <summary>
        /// Writes the whole list under "Items", so the indexed C entries the serialization
        /// constructor accepts are not produced here. Status is stored as its integer value.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Description", Name);
            info.AddValue("Committed", Committed);
            info.AddValue("Status", (int)Status);
            info.AddValue("Items", _items);
        }
        #endregion

        #region Disposable Pattern
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Deactivate throws when this is not the thread's current changeset. So disposing
                // a registered changeset from another thread, or after another one became current,
                // throws before anything is reverted.
                if (subsribed)
                    Deactivate();

                if (_items != null)
                {
                    // A committed, non-empty changeset with a model goes to the changeset manager
                    // service. Every other case with a list falls through to undoing.
                    if (Committed && _items.Count > 0 && _model != null)
                    {
                        _changesetManagerService.Commit(this);
                    }
                    else if (_items != null)
                    {
                        // Reverts here run last to first, like Revert.
                        for (int n = _items.Count - 1; n >= 0; n--)
                        {
                            // Each instruction is reverted against the model and then disposed,
                            // which clears its changeset reference. The Revert results are not
                            // examined here.
                            _items[n].Revert(_model);
                            _items[n].Dispose();
                        }
                        _items.Clear();
                    }
                }
            }
            // Only an uncommitted changeset drops its model and list; a committed one keeps both
            // after disposal.
            if (!Committed)
            {
                _model = null;
                _items = null;
            }
            _ownerThread = null;
        }
        #endregion


        #region IList<IModelChange> Members

        public int Count
        {
            get { return _items.Count; }
        }

        public IModelChange this[int index]
        {
            get
            {
                lock (_items)
                    return _items[index];
            }
        }
        #endregion

        #region IDisposable Members

        void IDisposable.Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region IEnumerable<IModelChange> Members

        public IEnumerator<IModelChange> GetEnumerator()
        {
            lock (_items)
                return _items.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion

        #region IModelChangeset Members

        /// <summary>
        /// Applies all the changes on the target model.
        /// </summary>
        /// <param name="model">The target model the changeset should be applied to.</param>
        /// <returns>The result of applying all the changes.</returns>
        public InstructionResult Apply(IModel model)
        {
            // Starts at None and folds in each instruction's result with InstructionResult.Merge.
            var finalResult = new InstructionResult(ResultStatus.None);
            lock (_items)
            {
                // Runs in recording order. Example: with three instructions where the second
                // returns Error, the first stays applied, the third never runs, and the merged
                // result carries the error.
                for (int n = 0; n < _items.Count; n++)
                {
                    finalResult.Merge(_items[n].Apply(model));
                    if (finalResult.Status == ResultStatus.Error)
                        return finalResult;
                }
            }
            return finalResult;
        }

        /// <summary>
        /// Reverts all the changes on the target model.
        /// </summary>
        /// <param name="model">The target model the changeset should be reverted on.</param>
        /// <returns>The result of reverting all the changes.</returns>
        public InstructionResult Revert(IModel model)
        {
            var finalResult = new InstructionResult(ResultStatus.None);
            lock (_items)
            {
                // Runs last to first so each undo meets the state its own change produced. Like
                // Apply, it stops at the first error.
                for (int n = _items.Count - 1; n >= 0; n--)
                {
                    finalResult.Merge(_items[n].Revert(model));
                    if (finalResult.Status == ResultStatus.Error)
                        return finalResult;
                }
            }

            return finalResult;
        }

        /// <summary>
        /// Commits the changeset. A committed changeset cannot be reverted.
        /// </summary>
        public void Commit()
        {
            // A call from a thread other than the owner returns silently without committing.
            if (_ownerThread != Thread.CurrentThread)
                return;

            // A second Commit on the same changeset throws.
            if (_committed == true)
                throw new InvalidOperationException(Resources.ErrorChangesetAllreadyCompleted);
            _committed = true;
            // Once Current is cleared and the registration is dropped, later edits on this thread
            // are no longer recorded here.
            Deactivate();
        }

        internal void Deactivate()
        {
            // Clears Current only when it holds this changeset. If another changeset or none is
            // active, it throws with this changeset's name.
            if (Interlocked.CompareExchange(ref _current, null, this) != this)
                throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Resources.ErrorChangesetCannotBeDeactivated, Name));

            // Unregisters only if it registered earlier and a model is present. If the model
            // offers no change manager service, the flag stays set.
            if (subsribed && _model != null)
            {
                var le = _model.GetService<IChangeManagerService>();
                if (le != null)
                {
                    le.Unsubscribe(this);
                    subsribed = false;
                }
            }
        }


        internal void Activate()
        {
            // It will not really happen that an already set changeset will go into active mode twice
            if (Interlocked.CompareExchange(ref _current, this, null) != null)
                throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Resources.ErrorChangesetCannotBeActivated, Name, _current.Name));

            // Registers this changeset, as an IChangeEvents implementation, with the model's
            // change manager service when one exists. Otherwise the flag stays false.
            if (!subsribed && _model != null)
            {
                var le = _model.GetService<IChangeManagerService>();
                if (le != null)
                {
                    le.Subscribe(this);
                    subsribed = true;
                }
            }
        }
        #endregion Methods

        #region Events

        /// <summary>
        /// Records a property edit only if the named property exists on the item's runtime type. It
        /// looks first for a public property and then for a non-public instance one, and an unknown
        /// name records nothing.
        /// </summary>
        void IChangeEvents.PropertyChanged(INamedItem item, string propertyName, object oldValue, object newValue)
        {
            if (_ownerThread != Thread.CurrentThread)
                return;

            PropertyInfo pi = item.GetType().GetProperty(propertyName);
            if (pi == null) // try to get private member
                pi = item.GetType().GetProperty(propertyName, BindingFlags.NonPublic | BindingFlags.Instance);

            if (pi != null)
                OnAddChange(new PropertyChangeInstruction(this, item, pi, oldValue, newValue));
        }

        void IChangeEvents.ItemAdded(IModelItemSet list, INamedItem itemAdded, int index)
        {
            if (_ownerThread != Thread.CurrentThread)
                return;

            // The final false marks an addition; ItemRemoved passes true to the same instruction
            // type.
            OnAddChange(new AddRemoveItemInstruction(this, list, itemAdded, index, false));
        }

        void IChangeEvents.ItemRemoved(IModelItemSet list, INamedItem itemRemoved, int index)
        {
            if (_ownerThread != Thread.CurrentThread)
                return;

            OnAddChange(new AddRemoveItemInstruction(this, list, itemRemoved, index, true));
        }

        void IChangeEvents.ItemMoved(IModelItemSet list, int oldIndex, int newIndex)
        {
            if (_ownerThread != Thread.CurrentThread)
                return;

            OnAddChange(new MoveItemInstruction(this, list, oldIndex, newIndex));
        }

        void IChangeEvents.ItemReplaced(IModelItemSet list, INamedItem oldItem, INamedItem newItem, int index)
        {
            if (_ownerThread != Thread.CurrentThread)
                return;

            OnAddChange(new ReplaceItemInstruction(this, list, oldItem, newItem, index));
        }

        void IChangeEvents.Cleared(IModelItemSet list)
        {
            if (_ownerThread != Thread.CurrentThread)
                return;

            OnAddChange(new ClearItemsInstruction(this, list));
        }

        void IChangeEvents.FileContentUpdated(IFileItem item)
        {
            if (_ownerThread != Thread.CurrentThread)
                return;

            OnAddChange(new FileContentInstruction(this, item));
        }

        #endregion Events

        /// <summary>
        /// Single append point for recorded changes and for changes added through ICollection.Add;
        /// it takes the list lock.
        /// </summary>
        private void OnAddChange(IModelChange change)
        {
            lock (_items)
                _items.Add(change);
        }

        #region IList<IModelChange> Members

        int IList<IModelChange>.IndexOf(IModelChange item)
        {
            lock (_items)
                return _items.IndexOf(item);
        }

        void IList<IModelChange>.Insert(int index, IModelChange item)
        {
            lock (_items)
                _items.Insert(index, item);
        }

        void IList<IModelChange>.RemoveAt(int index)
        {
            lock (_items)
                _items.RemoveAt(index);
        }

        IModelChange IList<IModelChange>.this[int index]
        {
            get
            {
                return this[index];
            }
            set
            {
                lock (_items)
                    _items[index] = value;
            }
        }
        #endregion

        #region ICollection<IModelChange> Members

        void ICollection<IModelChange>.Add(IModelChange item)
        {
            OnAddChange(item);
        }

        void ICollection<IModelChange>.Clear()
        {
            lock (_items)
                _items.Clear();
        }

        bool ICollection<IModelChange>.Contains(IModelChange item)
        {
            lock (_items)
                return _items.Contains(item);
        }

        void ICollection<IModelChange>.CopyTo(IModelChange[] array, int arrayIndex)
        {
            lock (_items)
                _items.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Reports read-only once the changeset is committed.
        /// </summary>
        bool ICollection<IModelChange>.IsReadOnly
        {
            get { return _committed; }
        }

        bool ICollection<IModelChange>.Remove(IModelChange item)
        {
            return _items.Remove(item); // we lock on internal functions only
        }

        #endregion

        #region IEnumerable<IModelChange> Members

        IEnumerator<IModelChange> IEnumerable<IModelChange>.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion Methods

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Ignore")]
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.String.op_Equality(System.String,System.String)", Justification = "Ignore")]
        [SuppressMessage("Microsoft.Usage", "CA2303:Do not hardcode the locale parameter in the call to GetString.", Justification = "Ignore")]
        [SuppressMessage("Microsoft.Usage", "CA2201:Do not raise reserved exception types", Justification = "Ignore")]
        [SuppressMessage("Microsoft.Globalization", "CA1305:Specify IFormatProvider", MessageId = "System.String.Format(System.String,System.Object,System.Object,System.Object,System.Object)", Justification = "Ignore")]
        public override int GetHashCode()
        {
            // Combines the ordinal hash of the name with the committed flag, the status and the
            // list object.
            return
                  AdvancedMath.CalculateHashCode(
                        StringComparer.Ordinal.GetHashCode(Name),
                        Committed,
                        (int)Status,
                        _items);
        }

        [SuppressMessage("Microsoft.Usage", "CA2201:Do not raise reserved exception types", Justification = "Ignore")]
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.String.op_Equality(System.String,System.String)", Justification = "Ignore")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.InvalidOperationException.#ctor(System.String)", Justification = "Ignore")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "Ignore")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Ignore")]
        public override bool Equals(object obj)
        {
            var change = obj as ModelChangeset;

            // Equal changesets share name, committed flag, status and count, and then match
            // instruction by instruction in order with IsEqual. The same changes in a different
            // order make two changesets unequal.
            if (change != null && string.Equals(Name, change.Name) &&
                Committed == change.Committed &&
                Status == change.Status &&
                _items.Count == change._items.Count)
            {
                for (var i = 0; i < _items.Count; i++)
                    if (!_items[i].IsEqual(change._items[i]))
                        return false;
                return true;
            }
            return false;
        }
    }
}
