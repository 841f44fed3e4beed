/*
 * Keeps an in-memory, versioned history of model changesets, plus an index from each target item
 * id to every change that touched it, and moves the model backward and forward along that history.
 * The history and the current version are filled lazily: the first read of ChangeSets, ItemChanges
 * or CurrentVersion asks the model's IServicePackage for the changeset file and loads it. Commit
 * appends a changeset, first dropping any reverted tail beyond CurrentVersion. Revert and Apply
 * walk the list between CurrentVersion and a target, call each changeset's Revert or Apply on the
 * model, and then notify subscribers. Save and Load share one binary layout: a format tag, the
 * current version, then a numbered record per changeset holding its name and its typed
 * instructions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using SourceCode.IO;
using SourceCode.Runtime.Serialization;


namespace SourceCode.ComponentModel.Design
{
    /// <summary>
    /// Represents a mechanism to track model changes in memory.
    /// </summary>
    public class ChangesetManagerService : IChangesetManagerService
    {
        /// <summary>
        /// List of Changesets
        /// </summary>
        List<IModelChangeset> _changesets;

        /// <summary>
        /// Dictionary of item id to List of all changes that affected the item
        /// </summary>
        Dictionary<uint, List<IModelChange>> _itemChanges;

        /// <summary>
        /// Keeps track of the Model for whom the changes must be tracked
        /// </summary>
        Model _model;

        /// <summary>
        /// Subscribes for update notifications
        /// </summary>
        List<IChangesetEvents> _subscribers;

        /// <summary>
        /// System tells whether the changesets have been loaded from the package
        /// </summary>
        bool loaded;

        /// <summary>
        /// File name for changesets
        /// </summary>
        const string changesetFileName = "changesets.model";
        /// <summary>
        /// Save always writes this tag first. Load compares the saved tag with it: a match means
        /// each instruction was written by its own Save, and any other tag sends every instruction
        /// through the binary formatter.
        /// </summary>
        private const ChangesetSerializationVersion _changesetSerializationVersion = ChangesetSerializationVersion.RTM_4612;

        /// <summary>
        /// Initializes a new instance of the ChangesetManagerService class
        /// </summary>
        /// <param name="model">The model.</param>
        public ChangesetManagerService(Model model)
        {
            // The constructor only allocates the collections. The stored history is read later, on
            // first access through the properties, because loading needs the model's package
            // service.
            _model = model;
            _changesets = new List<IModelChangeset>();
            _itemChanges = new Dictionary<uint, List<IModelChange>>();
            _subscribers = new List<IChangesetEvents>(0);
        }

        /// <summary>
        /// Gets list of changesets
        /// </summary>
        List<IModelChangeset> ChangeSets
        {
            get
            {
                // Any read through this property can trigger LoadOnDemand, which throws
                // InvalidOperationException when the model offers no IServicePackage. Save, Load
                // and the enumerator use the private field instead and never trigger a load.
                if (!loaded)
                    LoadOnDemand();
                return _changesets;
            }
        }

        /// <summary>
        /// Gets list of dictionary of item ids and changes
        /// </summary>
        Dictionary<uint, List<IModelChange>> ItemChanges
        {
            get
            {
                // Uses the same lazy-load guard as ChangeSets, so whichever property is read first
                // performs the single load.
                if (!loaded)
                    LoadOnDemand();
                return _itemChanges;
            }
        }

        #region IChangesetManagerService Members

        /// <summary>
        /// Creates the changeset given a descritpion/name message.
        /// </summary>
        /// <param name="description">The description.</param>
        /// <returns></returns>
        public IModelChangeset Create(string description)
        {
            // Routes through the virtual hook so a subclass can supply its own changeset type.
            return OnChangesetCreate(description);
        }

        /// <summary>
        /// Called when [changeset create].
        /// </summary>
        /// <param name="description">The description.</param>
        /// <returns></returns>
        protected virtual IModelChangeset OnChangesetCreate(string description)
        {
            ModelChangeset cs = new ModelChangeset(_model, description);
            // The changeset is activated but is not added to the history here; it only enters the
            // list when it is passed to Commit.
            cs.Activate();
            return cs;
        }

        #endregion

        #region IChangesetManagerService Members

        /// <summary>
        /// Commits the specified changeset.
        /// </summary>
        /// <param name="changeset">The changeset.</param>
        public void Commit(IModelChangeset changeset)
        {
            lock (ChangeSets)
            {
                // Drops any reverted changesets first, so the new one lands at index
                // CurrentVersion. Example: with 5 changesets and CurrentVersion 3 after a revert,
                // indexes 4 and 3 are removed, the new changeset is added at index 3, and both
                // CurrentVersion and LatestVersion become 4.
                MakeCurrentVersionLatest();

                ChangeSets.Add(changeset);
                CurrentVersion++;
            }

            lock (ItemChanges)
            {
                // Indexes every change under its TargetItemId, creating the list on the first
                // change seen for that id. GetChanges(itemId) depends on this index.
                foreach (IModelChange change in changeset)
                {
                    if (!ItemChanges.ContainsKey(change.TargetItemId))
                        ItemChanges[change.TargetItemId] = new List<IModelChange>();
                    ItemChanges[change.TargetItemId].Add(change);
                }
            }

            // Subscribers are notified only after both locks have been released.
            OnChangesetCommit(changeset);
        }

        /// <summary>
        /// Called when [commit changeset].
        /// </summary>
        /// <param name="changeset">The changeset.</param>
        protected virtual void OnChangesetCommit(IModelChangeset changeset)
        {
            lock (_subscribers)
            {
                for (int i = 0; i < _subscribers.Count; i++)
                {
                    // A subscriber that throws is skipped and its exception is swallowed, so the
                    // remaining subscribers are still notified.
                    try
                    {
                        _subscribers[i].CommitChangeset(this, changeset);
                    }
                    catch
                    {
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Called when [revert changeset].
        /// </summary>
        /// <param name="changeset">The changeset.</param>
        protected virtual void OnChangesetRevert(IModelChangeset changeset)
        {
            lock (_subscribers)
            {
                for (int i = 0; i < _subscribers.Count; i++)
                {
                    // Failures are handled as in the commit notification: a subscriber that throws
                    // is skipped and the loop goes on.
                    try
                    {
                        _subscribers[i].RevertChangeset(this, changeset);
                    }
                    catch
                    {
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Handles the case when committing a changeset after reverting causes history overwrite.
        /// </summary>
        void MakeCurrentVersionLatest()
        {
            // Acts only when a revert has left changesets beyond CurrentVersion. It walks backward
            // from the last index, removes each change from the item index, drops an id once its
            // list is empty, and then removes the changeset. Removing from the end keeps the lower
            // indexes valid. List.Remove matches entries by Equals, which the instruction types
            // override to compare their content.
            if (CurrentVersion < LatestVersion)
            {
                // The int counter is compared with a uint, so C# compares them as long values.
                // When CurrentVersion is 0 the loop ends once i reaches -1 and does not wrap
                // around.
                for (int i = (int)LatestVersion - 1; i >= CurrentVersion; i--)
                {
                    foreach (IModelChange change in (ChangeSets[i]))
                    {
                        if (ItemChanges.ContainsKey(change.TargetItemId))
                        {
                            ItemChanges[change.TargetItemId].Remove(change);

                            if (ItemChanges[change.TargetItemId].Count == 0)
                                ItemChanges.Remove(change.TargetItemId);
                        }
                    }

                    ChangeSets.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Reverts to the specified version starting from the point of toVersion
        /// and reverts all changes individually.
        /// </summary>
        /// <param name="toVersion">To version.</param>
        public ICollection<IModelChangeset> Revert(uint toVersion)
        {
            List<IModelChangeset> reverted = new List<IModelChangeset>();

            // Reverting to the current version changes nothing and returns an empty list. Only
            // moves backward are allowed; a larger target throws.
            if (CurrentVersion == toVersion)
                return reverted;

            if (CurrentVersion < toVersion)
                throw new ArgumentOutOfRangeException("toVersion", Resources.ErrorVersionGreaterThanCurrentVersion);

            lock (ChangeSets)
            {
                // Reverts the newest changeset first. Example: with CurrentVersion 5 and toVersion
                // 2, indexes 4, 3 and 2 are reverted and CurrentVersion ends at 2. The changesets
                // and their item-index entries stay in place, so Apply can redo them.
                for (int i = (int)CurrentVersion - 1; i >= toVersion; i--)
                {
                    IModelChangeset cs = ChangeSets[i];
                    cs.Revert(_model);
                    reverted.Add(cs);
                    CurrentVersion--;
                }
            }

            // Notifications go out after the lock is released, in the order the changesets were
            // reverted, newest first.
            for (int i = 0; i < reverted.Count; i++)
                OnChangesetRevert(reverted[i]);

            return reverted;
        }

        /// <summary>
        /// Applies the changeset to the model
        /// by incrementing the version and applying
        /// each instruction
        /// </summary>
        /// <param name="toVersion">To version.</param>
        public ICollection<IModelChangeset> Apply(uint toVersion)
        {
            List<IModelChangeset> applied = new List<IModelChangeset>();

            // toVersion must lie between CurrentVersion and LatestVersion. When it equals
            // CurrentVersion, the loop does not run and the returned list is empty.
            if (LatestVersion < toVersion)
                throw new ArgumentOutOfRangeException("toVersion", Resources.ErrorVersionGreaterThanCurrentVersion);

            if (toVersion < CurrentVersion)
                throw new ArgumentOutOfRangeException("toVersion", Resources.ErrorToVersionSmallerThanCurrentVersion);

            lock (ChangeSets)
            {
                // Redoes the changesets in the half-open range from CurrentVersion to toVersion.
                // Example: with CurrentVersion 2 and toVersion 4, indexes 2 and 3 are applied and
                // CurrentVersion ends at 4.
                for (int i = (int)CurrentVersion; i < toVersion; i++)
                {
                    IModelChangeset cs = ChangeSets[i];
                    cs.Apply(_model);
                    applied.Add(cs);
                    CurrentVersion++;
                }
            }

            // Re-applied changesets are announced through the commit hook, so subscribers receive
            // CommitChangeset and not a separate notification.
            for (int i = 0; i < applied.Count; i++)
                OnChangesetCommit(applied[i]);

            return applied;
        }

        /// <summary>
        /// Gets and ordered list to all the change sets from the specified version.
        /// </summary>
        /// <param name="fromVersion">From version.</param>
        public ICollection<IModelChangeset> GetChangesets(uint fromVersion)
        {
            // The upper bound is CurrentVersion, so reverted changesets beyond it are never
            // returned.
            return GetChangesets(fromVersion, CurrentVersion);
        }

        /// <summary>
        /// Gets the changesets.
        /// </summary>
        /// <param name="fromVersion">From version.</param>
        /// <param name="toVersion">To version.</param>
        /// <returns></returns>
        public ICollection<IModelChangeset> GetChangesets(uint fromVersion, uint toVersion)
        {
            // With nothing applied there is nothing to return, whatever the arguments are.
            if (CurrentVersion == 0)
                return new List<IModelChangeset>();

            // Passing 0 for both bounds means the whole current range. If only toVersion is 0
            // while fromVersion is above it, the next check throws.
            if (fromVersion == 0 && toVersion == 0)
                toVersion = CurrentVersion;

            if (fromVersion > toVersion)
                throw new ArgumentOutOfRangeException("fromVersion", Resources.ErrorVersionGreaterThanCurrentVersion);

            if (CurrentVersion < fromVersion)
                throw new ArgumentOutOfRangeException("fromVersion", Resources.ErrorVersionGreaterThanCurrentVersion);

            if (CurrentVersion < toVersion && toVersion != 0)
                throw new ArgumentOutOfRangeException("fromVersion", Resources.ErrorVersionGreaterThanCurrentVersion);

            List<IModelChangeset> changesets = new List<IModelChangeset>();

            lock (ChangeSets)
            {
                if (ChangeSets.Count > 0)
                {
                    // Version v means changesets 0 to v-1 are applied, so the range is half-open.
                    // Example: fromVersion 1 and toVersion 3 return indexes 1 and 2.
                    for (int i = (int)fromVersion; i < toVersion; i++)
                        changesets.Add(ChangeSets[i]);
                }
            }

            return changesets;
        }

        /// <summary>
        /// Gets the changes for a particular item given by the item id
        /// </summary>
        /// <param name="itemId">The id of item</param>
        public ICollection<IModelChange> GetChanges(uint itemId)
        {
            lock (ChangeSets)
            {
                lock (ItemChanges)
                {
                    List<IModelChange> list;

                    // Returns the stored list itself, not a copy. It holds changes from every
                    // changeset still in the history, including reverted ones beyond
                    // CurrentVersion, because only Commit removes those from the index.
                    if (ItemChanges.TryGetValue(itemId, out list))
                        return list;
                }
            }

            // An id that no change has touched gets a new empty list, never null.
            return new List<IModelChange>();
        }

        /// <summary>
        /// Returns the changes for the given item between the specified versions
        /// </summary>
        /// <param name="itemId">The item id.</param>
        /// <param name="fromVersion">Starting version.</param>
        /// <param name="toVersion">The to version.</param>
        /// <returns></returns>
        public ICollection<IModelChange> GetChanges(uint itemId, uint fromVersion, uint toVersion)
        {
            if (CurrentVersion == 0)
                return new List<IModelChange>();

            if (fromVersion == 0 && toVersion == 0)
                toVersion = CurrentVersion;

            if (fromVersion > toVersion)
                throw new ArgumentOutOfRangeException("fromVersion", Resources.ErrorVersionGreaterThanCurrentVersion);

            if (CurrentVersion < fromVersion)
                throw new ArgumentOutOfRangeException("fromVersion", Resources.ErrorVersionGreaterThanCurrentVersion);

            if (CurrentVersion < toVersion && toVersion != 0)
                throw new ArgumentOutOfRangeException("fromVersion", Resources.ErrorVersionGreaterThanCurrentVersion);

            List<IModelChange> changes = new List<IModelChange>();

            lock (ChangeSets)
            {
                lock (ItemChanges)
                {
                    // Scans the changesets directly rather than the item index, so only changes
                    // inside the version range are returned, in changeset order.
                    for (int i = (int)fromVersion; i < toVersion; i++)
                    {
                        foreach (IModelChange change in ChangeSets[i].Where(x => x.TargetItemId.Equals(itemId)))
                        {
                            changes.Add(change);
                        }
                    }
                }
            }

            return changes;
        }

        /// <summary>
        /// Import the changes to the model
        /// </summary>
        /// <param name="changesets">The change sets.</param>
        /// <param name="status">The status.</param>
        public bool Import(IEnumerable<IModelChangeset> changesets, out InstructionResult[] status)
        {
            lock (ChangeSets)
            {
                // An empty input returns false and sets status to null rather than to an empty
                // array.
                if (changesets.Any() == false)
                {
                    status = null;
                    return false;
                }

                bool finalSuccess = true;
                List<InstructionResult> list = new List<InstructionResult>();
                int i = 0;

                foreach (IModelChangeset changeset in changesets)
                {
                    // Each incoming changeset is applied to the model while a fresh changeset with
                    // the same name is active. The using block disposes that fresh changeset at
                    // the end of every iteration.
                    using (IModelChangeset newChangeset = Create(changeset.Name))
                    {
                        InstructionResult result = changeset.Apply(_model);
                        list.Add(result);
                        // The first Error result ends the import at once. The returned status
                        // array then holds every result up to and including the failing one.
                        finalSuccess &= !(list[i].Status == ResultStatus.Error);

                        if (finalSuccess == false)
                        {
                            status = list.ToArray();
                            return finalSuccess;
                        }

                        // Only a Success result commits the fresh changeset. A None result neither
                        // commits nor stops the loop.
                        if (result.Status == ResultStatus.Success)
                            newChangeset.Commit();

                        i++;
                    }
                }

                status = list.ToArray();
                return finalSuccess;
            }
        }

        /// <summary>
        /// Gets the latest version, which equals
        /// the number of changesets
        /// </summary>
        public uint LatestVersion
        {
            // Counts every changeset held, including reverted ones that Apply could redo, so it is
            // never less than CurrentVersion. Reading it can trigger the lazy load.
            get { return (uint)ChangeSets.Count; }
        }

        /// <summary>
        /// Gets the current version.
        /// </summary>
        public uint CurrentVersion
        {
            // Ranges from 0 to LatestVersion. Only this class changes it, through the private
            // setter, which writes the field directly and therefore cannot re-enter LoadOnDemand.
            get
            {
                if (!loaded)
                    LoadOnDemand();
                return _currentVersion;
            }
            private set { _currentVersion = value; }
        }
        uint _currentVersion;
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        void Dispose(bool disposing)
        {
            // Clears both collections and then nulls them along with the model. After disposal
            // GetService returns null.
            if (disposing)
            {
                // free managed resources
                if (_itemChanges != null)
                    _itemChanges.Clear();
                if (_changesets != null)
                    _changesets.Clear();
            }
            // free native resources if there are any.
            _model = null;
            _changesets = null;
            _itemChanges = null;
        }
        #endregion

        #region IServiceProvider Members

        /// <summary>
        /// Queries for service provider.
        /// </summary>
        /// <param name="serviceType">Type of the service.</param>
        public object GetService(Type serviceType)
        {
            // Service queries pass straight through to the model while one is attached.
            if (_model != null)
                return _model.GetService(serviceType);
            return null;
        }
        #endregion

        #region IChangesetManagerService Members

        /// <summary>
        /// Subscribes the specified subscriber to listen to [commit,revert] events.
        /// </summary>
        /// <param name="subscriber">The subscriber.</param>
        public void Subscribe(IChangesetEvents subscriber)
        {
            lock (_subscribers)
            {
                // Adding a subscriber that is already registered does nothing, so each subscriber
                // is notified at most once per event.
                if(!_subscribers.Contains(subscriber))
                    _subscribers.Add(subscriber);
            }
        }

        /// <summary>
        /// Unsubscribes the specified subscriber.
        /// </summary>
        /// <param name="subscriber">The subscriber.</param>
        public void Unsubscribe(IChangesetEvents subscriber)
        {
            lock (_subscribers)
            {
                // Removing a subscriber that was never added is a no-op.
                _subscribers.Remove(subscriber);
            }
        }

        #endregion

        #region IChangesetManagerService Members

        /// <summary>
        /// Save changesets to the stream.
        /// </summary>
        /// <param name="stream"></param>
        public void Save(Stream stream)
        {
            // Locks and reads the raw fields, so saving never triggers a lazy load; anything not
            // yet loaded is not written.
            lock (_changesets)
            {
                // Disposing the BinaryWriter also closes the stream it was given, so the caller
                // cannot keep writing to that stream afterwards.
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write((int)_changesetSerializationVersion);
                    // The layout is: the format tag, the current version and the changeset count,
                    // each as an int; then, for each changeset, its index, name and instruction
                    // count, followed by each instruction's type code and its own Save output.
                    writer.Write((int)CurrentVersion);

                    writer.Write(_changesets.Count);
                    for (int j = 0; j < _changesets.Count; j++)
                    {
                        IModelChangeset changeset = _changesets[j];
                        // The index is written as a position, and Load inserts each changeset at
                        // this position.
                        writer.Write(j);
                        writer.Write(changeset.Name);
                        writer.Write(changeset.Count);
                        for (int i = 0; i < changeset.Count; i++)
                        {
                            writer.Write((int)changeset[i].Type);
                            // Each instruction writes straight to the underlying stream, and Load
                            // reads it back with the matching instruction Load.
                            changeset[i].Save(writer.BaseStream);
                        }
                    }
                }
            }
        }

        void LoadOnDemand()
        {
            // The changeset file lives in the model's package. Without a package service the load
            // throws, and loaded stays false.
            IServicePackage pack = (_model as IServiceProvider).GetService<IServicePackage>();
            if (pack == null)
            {
                throw new InvalidOperationException(Resources.ErrorPackageServiceNotFound);
            }

            Uri chgFileUri = new Uri(changesetFileName, UriKind.Relative);
            // If the package has no changeset file, the history stays empty.
            if (pack.Contains(chgFileUri))
                using (Stream stream = pack.GetStream(chgFileUri, FileMode.Open))
                {
                    Load(stream);
                }
            // Marked as loaded even when no file existed, so an empty history is not looked up
            // again on every access.
            loaded = true;
        }

        /// <summary>
        /// Load changesets from the stream and add them to the end.
        /// </summary>
        /// <param name="stream"></param>
        public void Load(Stream stream)
        {
            // Clearing the flag means that if reading throws, the next property access retries the
            // load through LoadOnDemand.
            loaded = false;

            lock (_changesets)
            {
                // The formatter is only used for data saved under a different format tag.
                IFormatter binaryWriter = new FastBinaryFormatter();
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    ChangesetSerializationVersion savedVersion = (ChangesetSerializationVersion)reader.ReadInt32();
                    // Overwrites the current version with the saved one through the private
                    // setter, which does not trigger a load.
                    CurrentVersion = (uint)reader.ReadInt32();
                    int count = reader.ReadInt32();
                    for (int i = 0; i < count; i++)
                    {
                        int pos = reader.ReadInt32();
                        string name = reader.ReadString();
                        IModelChangeset changeSet = new ModelChangeset(_model, name);
                        // Inserts at the saved position. Records written by Save into an empty
                        // list therefore land in order 0, 1, 2 and so on. A position beyond the
                        // current count makes List.Insert throw ArgumentOutOfRangeException.
                        _changesets.Insert(pos, changeSet);
                        int instCount = reader.ReadInt32();
                        for (int j = 0; j < instCount; j++)
                        {
                            // A matching tag means each instruction was written as a type code
                            // followed by its own Save data.
                            if (savedVersion == _changesetSerializationVersion) //RTM_4612 serialization format, custom
                            {
                                ChangeType mct = (ChangeType)reader.ReadInt32();
                                IModelChange modelChange = null;
                                switch (mct)
                                {
                                    // Insert and Remove both map to AddRemoveItemInstruction, so
                                    // that type's own Load must restore which of the two it was.
                                    case ChangeType.Insert:
                                        modelChange = new AddRemoveItemInstruction();
                                        break;
                                    case ChangeType.Remove:
                                        modelChange = new AddRemoveItemInstruction();
                                        break;
                                    case ChangeType.Replace:
                                        modelChange = new ReplaceItemInstruction();
                                        break;
                                    case ChangeType.Move:
                                        modelChange = new MoveItemInstruction();
                                        break;
                                    case ChangeType.PropertyChange:
                                        modelChange = new PropertyChangeInstruction();
                                        break;
                                    case ChangeType.Clear:
                                        modelChange = new ClearItemsInstruction();
                                        break;
                                    case ChangeType.FileContent:
                                        modelChange = new FileContentInstruction();
                                        break;
                                }

                                // A type code not listed above creates no instruction, and no body
                                // is read for it.
                                if (modelChange != null)
                                {
                                    modelChange.Load(reader.BaseStream);
                                    changeSet.Add(modelChange);
                                }
                            }
                            else //pre RTM_4612 - binary formatter.
                            {
                                // Data under any other tag stores each instruction as a whole
                                // formatter graph.
                                IModelChange change = (IModelChange)binaryWriter.Deserialize(reader.BaseStream);
                                changeSet.Add(change);
                            }
                        }

                        // The item index is built one changeset at a time, right after that
                        // changeset's instructions are read.
                        lock (_itemChanges)
                        {
                            foreach (IModelChange change in changeSet)
                            {
                                if (!_itemChanges.ContainsKey(change.TargetItemId))
                                    _itemChanges[change.TargetItemId] = new List<IModelChange>();
                                _itemChanges[change.TargetItemId].Add(change);
                            }
                        }
                    }
                    loaded = true;
                }
            }
        }

        #endregion

        #region IEnumerable<IModelChange> Members

        public IEnumerator<IModelChange> GetEnumerator()
        {
            // Walks the raw field, so it never triggers a load. It yields every change from every
            // changeset in the history, including reverted ones.
            foreach (IModelChangeset changeset in _changesets)
                foreach (IModelChange change in changeset)
                    yield return change;
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            // The non-generic enumerator delegates to the generic one.
            return GetEnumerator();
        }

        #endregion
    }
}
