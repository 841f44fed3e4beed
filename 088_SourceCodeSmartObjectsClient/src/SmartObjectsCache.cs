using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using SourceCode.Serialization;

namespace SourceCode.SmartObjects.Client
{
    /// <summary>
    /// Three structures are kept in step: a list for order, a map from guid to object, and a map
    /// from name to guid. Items are deep-cloned on the way in and out, so callers never hold the
    /// cached instances.
    /// </summary>
    public class SmartObjectsCache : IList<SmartObject>
    {
        readonly Dictionary<Guid, SmartObject> _dictionary;
        readonly Dictionary<string, Guid> _nameLookup;
        readonly List<SmartObject> _smartObjects;

        readonly object _lock = new object();

        /// <summary>
        /// Creates an instance of the SmartObjectsCache object.
        /// </summary>
        public SmartObjectsCache()
        {
            _smartObjects = new List<SmartObject>();
            _dictionary = new Dictionary<Guid, SmartObject>();
            _nameLookup = new Dictionary<string, Guid>();
        }

        #region IList<SmartObject> Members

        /// <value>The count.</value>
        public int Count
        {
            get { return _smartObjects.Count; }
        }

        /// <value><c>true</c> if this instance is read only; otherwise, <c>false</c>.</value>
        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Gets or sets the <see cref="SourceCode.SmartObjects.Client.SmartObject"/> at the specified index.
        /// </summary>
        public SmartObject this[int index]
        {
            get
            {
                // Asking for index -1, which is what IndexOf returns on a miss, gives a
                // KeyNotFoundException instead of the list's range exception.
                if (index == -1)
                {
                    throw new KeyNotFoundException("SmartObjectsCache:  Index = -1");
                }
                // This read does not take the lock, unlike the lookup by guid or name.
                return _smartObjects[index].DeepClone() as SmartObject;
            }
            set
            {
                SmartObject newValue = null;
                if (value != null)
                {
                    newValue = value.DeepClone() as SmartObject;
                }
                // This setter replaces the list entry and moves the guid and name maps from the
                // replaced object to the new one.
                lock (_lock)
                {
                    SmartObject oldValue = _smartObjects[index];
                    if (oldValue != null)
                    {
                        _dictionary.Remove(oldValue.Guid);
                        _nameLookup.Remove(oldValue.Name);
                    }
                    _smartObjects[index] = newValue;
                    if (newValue != null)
                    {
                        _dictionary[newValue.Guid] = newValue;
                        _nameLookup[newValue.Name] = newValue.Guid;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the <see cref="SourceCode.SmartObjects.Client.SmartObject"/> with the specified system name.
        /// </summary>
        public SmartObject this[string systemName]
        {
            get { return this[Guid.Empty, systemName]; }
        }

        /// <summary>
        /// Gets the <see cref="SourceCode.SmartObjects.Client.SmartObject"/> with the specified GUID.
        /// </summary>
        public SmartObject this[Guid guid]
        {
            get { return this[guid, null]; }
        }

        /// <summary>
        /// Gets the <see cref="SourceCode.SmartObjects.Client.SmartObject"/> with the specified GUID or system name.
        /// </summary>
        public SmartObject this[Guid guid, string systemName]
        {
            get
            {
                lock (_lock)
                {
                    // A name that is found takes precedence over the guid that was passed. If the
                    // name is not found, the guid is used, and Guid.Empty usually finds nothing.
                    if (!string.IsNullOrEmpty(systemName) && _nameLookup.ContainsKey(systemName))
                    {
                        guid = _nameLookup[systemName];
                    }
                    SmartObject item = null;
                    if (_dictionary.ContainsKey(guid))
                    {
                        item = _dictionary[guid].DeepClone() as SmartObject;
                    }
                    return item;
                }
            }
        }

        /// <summary>
        /// Adds the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Add(SmartObject item)
        {
            if (item == null)
            {
                return;
            }
            SmartObject cloned = item.DeepClone() as SmartObject;
            lock (_lock)
            {
                // Any entry with the same guid, or failing that the same name, is removed first,
                // so adding the item again replaces it. The lock can be entered again by the same
                // thread, so Remove can take it here.
                Remove(item);
                _smartObjects.Add(cloned);
                // Name lookup here is case-sensitive, even though IndexOf by name ignores case.
                _nameLookup.Add(cloned.Name, cloned.Guid);
                _dictionary.Add(cloned.Guid, cloned);
            }
        }

        public void Clear()
        {
            lock (_lock)
            {
                _smartObjects.Clear();
                _dictionary.Clear();
                _nameLookup.Clear();
            }
        }

        /// <summary>
        /// Determines whether the specified item contains item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>
        /// 	<c>true</c> if the specified item contains item; otherwise, <c>false</c>.
        /// </returns>
        public bool Contains(SmartObject item)
        {
            return Contains(item.Guid);
        }

        /// <summary>
        /// Determines whether the specified system name contains the item.
        /// </summary>
        /// <param name="systemName">Name of the system.</param>
        /// <returns>
        /// 	<c>true</c> if the specified system name contains the item; otherwise, <c>false</c>.
        /// </returns>
        public bool Contains(string systemName)
        {
            return Contains(Guid.Empty, systemName);
        }

        /// <summary>
        /// Determines whether the specified GUID contains the item.
        /// </summary>
        /// <param name="guid">The GUID.</param>
        /// <returns>
        /// 	<c>true</c> if the specified GUID contains the item; otherwise, <c>false</c>.
        /// </returns>
        public bool Contains(Guid guid)
        {
            return Contains(guid, null);
        }

        /// <summary>
        /// Determines whether the specified GUID contains the item.
        /// </summary>
        /// <param name="guid">The GUID.</param>
        /// <param name="systemName">Name of the system.</param>
        /// <returns>
        /// 	<c>true</c> if the specified GUID contains the item; otherwise, <c>false</c>.
        /// </returns>
        public bool Contains(Guid guid, string systemName)
        {
            // When a name is given, only the name is checked and the guid is ignored.
            if (!string.IsNullOrEmpty(systemName))
            {
                return _nameLookup.ContainsKey(systemName);
            }
            return _dictionary.ContainsKey(guid);
        }

        /// <param name="array">The array.</param>
        /// <param name="arrayIndex">Index of the array.</param>
        public void CopyTo(SmartObject[] array, int arrayIndex)
        {
            lock (_lock)
            {
                foreach (SmartObject item in _smartObjects)
                {
                    // Clones are copied in, and the array must have room from arrayIndex for Count
                    // items.
                    array[arrayIndex++] = item.DeepClone() as SmartObject;
                }
            }
        }

        /// <summary>
        /// Creates the specified file name.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        public static SmartObjectsCache Create(string fileName)
        {
            SmartObjectsCache returnItem = new SmartObjectsCache();
            returnItem.Load(fileName);
            return returnItem;
        }

        /// <summary>
        /// Creates the specified stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        public static SmartObjectsCache Create(Stream stream)
        {
            SmartObjectsCache returnItem = new SmartObjectsCache();
            returnItem.Load(stream);
            return returnItem;
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.Collections.Generic.IEnumerator`1"></see> that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator<SmartObject> GetEnumerator()
        {
            // The inner list is enumerated directly, without the lock and without cloning, so
            // changing the cache while enumerating throws.
            return _smartObjects.GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Collections.IEnumerator"></see> object that can be used to iterate through the collection.
        /// </returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _smartObjects.GetEnumerator();
        }

        /// <summary>
        /// Gets the index of the item.
        /// </summary>
        /// <param name="item">The item.</param>
        public int IndexOf(SmartObject item)
        {
            if (item == null)
            {
                return -1;
            }
            return IndexOf(item.Guid);
        }

        /// <summary>
        /// Gets the index of the item.
        /// </summary>
        /// <param name="systemName">Name of the system.</param>
        public int IndexOf(string systemName)
        {
            return IndexOf(Guid.Empty, systemName);
        }

        /// <summary>
        /// Gets the index of the item.
        /// </summary>
        /// <param name="guid">The GUID.</param>
        public int IndexOf(Guid guid)
        {
            return IndexOf(guid, null);
        }

        /// <summary>
        /// Gets the index of the item.
        /// </summary>
        /// <param name="guid">The GUID.</param>
        /// <param name="systemName">Name of the system.</param>
        public int IndexOf(Guid guid, string systemName)
        {
            // A non-empty guid takes precedence over the name. Name matching here ignores case.
            if (!guid.Equals(Guid.Empty))
            {
                return _smartObjects.FindIndex(i => i.Guid == guid);
            }
            if (!string.IsNullOrEmpty(systemName))
            {
                return _smartObjects.FindIndex(i => string.Compare(systemName, i.Name, true) == 0);
            }
            return -1;
        }

        /// <summary>
        /// Inserts the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="item">The item.</param>
        public void Insert(int index, SmartObject item)
        {
            // Unlike Add, Insert does not remove an existing entry first. A duplicate guid or name
            // throws before anything is changed.
            SmartObject cloned = item.DeepClone() as SmartObject;
            lock (_lock)
            {
                if (_dictionary.ContainsKey(cloned.Guid) || _nameLookup.ContainsKey(cloned.Name))
                {
                    throw new ArgumentException("An item with the same guid or name already exists: " + GetType().ToString());
                }
                _smartObjects.Insert(index, cloned);
                _dictionary.Add(cloned.Guid, cloned);
                _nameLookup.Add(cloned.Name, cloned.Guid);
            }
        }

        /// <summary>
        /// Loads the specified file name.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        public void Load(string fileName)
        {
            // OpenOrCreate creates a missing file with zero length, which loads as an empty cache.
            using (FileStream stream = new FileStream(fileName, FileMode.OpenOrCreate))
            {
                Load(stream);
            }
        }

        /// <summary>
        /// Loads the specified stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        public void Load(Stream stream)
        {
            if (stream == null)
            {
                throw new NullReferenceException("Stream can not be null: " + GetType().ToString());
            }
            if (!stream.CanRead)
            {
                throw new Exception("Stream must be readable: " + GetType().ToString());
            }
            if (stream.Length == 0)
                return;

            byte[] buffer = new byte[stream.Length];
            // The caller's stream is disposed here. A single Read call is assumed to fill the
            // whole buffer, and the int cast limits the stream to 2 GB.
            using (stream)
            {
                stream.Read(buffer, 0, ((int) stream.Length));
            }
            ArchiveX archive = new ArchiveX(buffer);
            // The format is an Int32 count followed by that many instances, the same layout Save
            // writes.
            int num = archive.GetInt32();
            lock (_lock)
            {
                for (int i = 0; i < num; i++)
                {
                    SmartObject item = new SmartObject();
                    item.LoadInstance(archive, SmartObjectVersion.R1_4612);
                    // Each loaded item goes through Add, so a duplicate guid or name replaces the
                    // earlier entry instead of throwing.
                    Add(item);
                }
            }
        }

        /// <summary>
        /// Removes the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public bool Remove(SmartObject item)
        {
            if (item == null)
            {
                // A null item counts as removed, and this method always returns true whether or
                // not anything was found.
                return true;
            }
            lock (_lock)
            {
                SmartObject targetItem;
                Guid guid;
                // The match is tried by guid first, then by name. If neither matches, the item's
                // own guid and name are used, which removes nothing.
                if (!_dictionary.TryGetValue(item.Guid, out targetItem))
                {
                    if (_nameLookup.TryGetValue(item.Name, out guid))
                    {
                        targetItem = _dictionary[guid];
                    }
                    else
                    {
                        targetItem = item;
                    }
                }
                _dictionary.Remove(targetItem.Guid);
                _nameLookup.Remove(targetItem.Name);
                int index = IndexOf(targetItem.Guid);
                if (index >= 0)
                {
                    _smartObjects.RemoveAt(index);
                }
                return true;
            }
        }

        /// <summary>
        /// Removes at the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        public void RemoveAt(int index)
        {
            lock (_lock)
            {
                // The indexer returns a clone, which Remove then finds again by its guid.
                SmartObject item = this[index];
                Remove(item);
            }
        }

        /// <summary>
        /// Saves the specified file name.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        public void Save(string fileName)
        {
            Save(fileName, false);
        }

        /// <summary>
        /// Saves the specified stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        public void Save(Stream stream)
        {
            Save(stream, false);
        }

        /// <summary>
        /// Saves the specified file name.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="includePropertyValues">if set to <c>true</c> [include property values].</param>
        public void Save(string fileName, bool includePropertyValues)
        {
            // The file is deleted first because OpenOrCreate does not truncate, and a shorter save
            // would otherwise leave old bytes at the end.
            File.Delete(fileName);
            using (FileStream stream = new FileStream(fileName, FileMode.OpenOrCreate))
            {
                Save(stream, includePropertyValues);
            }
        }

        /// <summary>
        /// Saves the specified stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="includePropertyValues">if set to <c>true</c> [include property values].</param>
        public void Save(Stream stream, bool includePropertyValues)
        {
            if (stream == null)
            {
                throw new NullReferenceException("Stream can not be null: " + GetType().ToString());
            }
            if (!stream.CanWrite)
            {
                throw new Exception("Stream must be writable: " + GetType().ToString());
            }
            stream.Flush();
            // The caller's stream is disposed after writing.
            using (stream)
            {
                ArchiveX archive = new ArchiveX();
                // The count is read before the lock, so a change made at the same time could make
                // it differ from the number of items written.
                archive.AddInt32(_smartObjects.Count);
                lock (_lock)
                {
                    foreach (SmartObject item in _smartObjects)
                    {
                        item.SaveInstance(archive, SmartObjectVersion.R1_4612, includePropertyValues);
                    }
                }
                stream.Write(archive.Buffer, 0, archive.Buffer.Length);
            }
        }

        #endregion
    }
}
