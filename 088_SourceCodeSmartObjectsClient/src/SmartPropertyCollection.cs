using System;
using System.Collections.Generic;
using System.Collections;
using SourceCode.SmartObjects.Client.BaseClasses;

namespace SourceCode.SmartObjects.Client
{
    /// <summary>
    /// Represents the collection of SmartProperties associated with SmartObject.
    /// </summary>
    [Serializable]
    public class SmartPropertyCollection : ReadOnlyContainerCollectionBase<SmartObject, SmartProperty>
    {
        #region Fields

        /// <summary>
        /// A Dictionary collection with SmartProperty name as key
        /// </summary>
        private readonly Dictionary<string, List<int>> _names;

        /// <summary>
        /// A value of -1 means no current row. The Value setter writes to ResultTable only when
        /// this is above -1.
        /// </summary>
        int _index = -1;       

        #endregion

        #region Constructor (1)

        /// <summary>
        /// Initializes a new instance of the <see cref="SmartPropertyCollection"/> class.
        /// </summary>
        /// <param name="smartObject">The SmartObject in which the PropertyCollection belongs to.</param>
        internal SmartPropertyCollection(SmartObject smartObject)
            : base(smartObject)
        {
            // Name lookups ignore case under the current culture. One name maps to a list of
            // positions, so duplicate names are all indexed.
            _names = new Dictionary<string, List<int>>(StringComparer.CurrentCultureIgnoreCase);
        }

        #endregion Constructor

        internal int Index
        {
            get
            {
                return _index;
            }
            set
            {
                _index = value;
            }
        }

        /// <summary>
        /// The result data table.
        /// </summary>
        internal LightTable ResultTable { get; set; }

        /// <summary>
        /// Gets the index of the specified SmartPropety value based on the sysname.
        /// </summary>
        /// <param name="sysname">The sysname.</param>
        /// <returns></returns>
        public int GetIndexbyName(string sysname)
        {
            return GetItemIndexByName(sysname);
        }

        #region Methods (9)

        /// <summary>
        /// Determines whether [contains] [the specified property].
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>
        /// 	<c>true</c> if [contains] [the specified property]; otherwise, <c>false</c>.
        /// </returns>
        public override bool Contains(SmartProperty item)
        {
            // Matches by name only, ignoring case, not by reference. Any property with an equal
            // name counts as contained.
            return GetItemIndexByName(item.Name) > -1;
        }

        /// <summary>
        /// Searches for the specified Object and returns the zero-based index of the first occurrence within the entire <see cref="SmartPropertyCollection"/>.
        /// </summary>
        /// <param name="item">The property to locate in the <see cref="SmartPropertyCollection"/>. The value can be null.</param>
        /// <returns>The zero-based index of the first occurrence of property within the entire <see cref="SmartPropertyCollection"/>, if found; otherwise, -1.</returns>
        public override int IndexOf(SmartProperty item)
        {
            return IndexOf(item, 0, 0);
        }

        /// <summary>
        /// Search for the specifed value and returns the zero based index of the first occurance with-in the range of elements starting at firstIndex and ending at the last index.
        /// </summary>
        /// <param name="item">The object to locate in the <see cref="SmartPropertyCollection"/>.</param>
        /// <param name="startIndex">The zero-based starting index of the search.</param>
        /// <returns></returns>
        public override int IndexOf(SmartProperty item, int startIndex)
        {
            return IndexOf(item, startIndex, 0);
        }

        /// <summary>
        /// Search for the specifed value and returns the zero based index of the first occurance with-in the range of elements starting at firstIndex and ending at specified count.
        /// </summary>
        /// <param name="item">The object to locate in the <see cref="SmartPropertyCollection"/>.</param>
        /// <param name="startIndex">The zero-based starting index of the search.</param>
        /// <param name="count">The number of elements in the section to search. If count is 0, it search for entire list</param>
        /// <returns></returns>
        public override int IndexOf(SmartProperty item, int startIndex, int count)
        {
            // Only positions recorded under the item's name are checked, and the match must be the
            // same instance. Equal-named other instances are skipped. A count of 0 means no upper
            // bound.
            lock (((ICollection)_names).SyncRoot)
            {
                List<int> idx;
                if (_names.TryGetValue(item.Name, out idx) && idx != null && idx.Count > 0)
                {
                    foreach(int i in idx)
                    {
                        if (i >= startIndex)
                        {
                            if (count == 0 || (i <= (startIndex + count)))
                            {
                                if (InnerList[i] == item)
                                {
                                    return i;
                                }
                            }
                        }
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Adds the specified item.
        /// </summary>
        /// <param name="smartProperty">The item.</param>
        /// <returns>The position into which the new element was inserted, or -1 to indicate that the item was not inserted into the collection.</returns>
        internal int Add(SmartProperty smartProperty)
        {
            lock (((ICollection)_names).SyncRoot)
            {
                // The item is added to the list first, so the index stored in the name map is the
                // position it actually received.
                int i = base.Add(smartProperty);
                if (!_names.ContainsKey(smartProperty.Name))
                {
                    _names.Add(smartProperty.Name, new List<int>(new int[] { i }));
                }
                else
                {
                    _names[smartProperty.Name].Add(i);
                }
                return i;
            }
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        internal void Clear()
        {
            lock (((ICollection)_names).SyncRoot)
            {
                _names.Clear();
                InnerList.Clear();
            }
        }

        /// <summary>
        /// Removes the element at the specified index of the read-only collection.
        /// </summary>
        /// <param name="index">The zero-based index of the element to be removed.</param>
        protected override void RemoveAt(int index)
        {
            lock (((ICollection)_names).SyncRoot)
            {
                SmartProperty sp = (SmartProperty)InnerList[index];
                List<int> idx;
                if (_names.TryGetValue(sp.Name, out idx) && idx != null && idx.Count > 0)
                {
                    // The removed position is dropped from the name map. Positions recorded
                    // for later items are shifted down by Remove, which base.RemoveAt calls.
                    idx.Remove(index);
                }
                base.RemoveAt (index);
            }
        }

        /// <summary>
        /// Removes the first occurrence of a specific object from the read-only collection.
        /// </summary>
        /// <param name="item">The object to remove from the read-only collection. The value can be null.</param>
        protected override void Remove(SmartProperty item)
        {
            lock (((ICollection)_names).SyncRoot)
            {
                int i = InnerList.IndexOf(item);
                List<int> idx;
                if (i > -1 && _names.TryGetValue(item.Name, out idx) && idx != null && idx.Count > 0)
                {
                    idx.Remove(i);
                }
                base.Remove(item);
                if (i > -1)
                {
                    ShiftPositionsAfter(i);
                }
            }
        }

        /// <summary>
        /// Moves every recorded position above the removed one down by one.
        /// </summary>
        /// <param name="index">The position that was removed.</param>
        private void ShiftPositionsAfter(int index)
        {
            foreach (List<int> list in _names.Values)
            {
                if (list == null)
                {
                    continue;
                }
                for (int j = 0; j < list.Count; j++)
                {
                    if (list[j] > index)
                    {
                        list[j]--;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the index of the specified SmartProperty by name.
        /// </summary>
        /// <param name="name">The name of SmartProperty no search for.</param>
        /// <returns>The index of the SmartProperty; otherwise, -1.</returns>
        protected override int GetItemIndexByName(string name)
        {
            lock (((ICollection)_names).SyncRoot)
            {
                List<int> idx;
                if (_names.TryGetValue(name, out idx) && idx != null && idx.Count > 0)
                {
                    // With duplicate names, the earliest position still in the list is returned.
                    return idx[0];
                }
            }
            return -1;
        }

        /// <summary>
        /// Releases all resources used by the <see cref="SmartPropertyCollection"/> object.
        /// </summary>
        /// <param name="disposing">If true, it will release all the managed resources which inherits IDisposable. If False, managed resource will not be released. But all unmanged resource will be released in both the cases.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (((ICollection)_names).SyncRoot)
                {
                    // Only the name map is cleared here. The base class handles the items
                    // themselves.
                    _names.Clear();
                }
            }
            // Call Dispose on your base class.
            base.Dispose(disposing);
        }

        #endregion Methods

    }
}
