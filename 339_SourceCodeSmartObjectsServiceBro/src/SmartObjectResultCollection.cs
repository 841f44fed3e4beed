#region Using

using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

#endregion

namespace SourceCode.SmartObjects.ServiceBroker
{
    /// <summary>
    /// SmartObjectResult collection
    /// </summary>
    public class SmartObjectResultCollection : ICollection<SmartObjectResult>, IDisposable
    {
        #region Private Variables


        int _isDisposed;
        List<SmartObjectResult> _resulttables;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public SmartObjectResultCollection()
            : this(new List<SmartObjectResult>())
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="resulttables">Collection of SmartObjectResult</param>
        public SmartObjectResultCollection(List<SmartObjectResult> resulttables)
        {
            // A null list is replaced by an empty one, so members can index _resulttables without
            // a null check.
            _resulttables = resulttables ?? new List<SmartObjectResult>();

        }

        #endregion

        #region ICollection<SmartObjectResult> Members

        /// <summary>
        /// Adds SmartObjectResult to the collection
        /// </summary>
        /// <param name="item">SmartObjectResult to add</param>
        public void Add(SmartObjectResult item)
        {
            // The field is never set to null in this class, so the branch that creates a list
            // without adding the item does not run after construction.
            if (_resulttables == null)
            {
                _resulttables = new System.Collections.Generic.List<SmartObjectResult>();
            }
            else
            {
                _resulttables.Add(item);
            }
        }
        /// <summary>
        /// Clears the Collection of smartobjectresults
        /// </summary>
        public void Clear()
        {
            if (_resulttables != null)
            {
                _resulttables.Clear();
            }

        }
        /// <summary>
        /// Checks if SmartObjectResult exists in the collection.
        /// </summary>
        /// <param name="ResultName">ResultName of smartobjectresult</param>
        /// <returns>bool</returns>
        public bool Contains(string ResultName)
        {
            bool exists = false;

            for (int i = 0; i < _resulttables.Count; i++)
            {
                // Compares against FormatedResultName, not ResultName, and exactly and
                // case-sensitively, unlike Remove(string) and the indexer.
                if (_resulttables[i].FormatedResultName == ResultName)
                {
                    exists = true;
                }
            }

            return exists;
        }
        /// <summary>
        /// Checks if SmartObjectResult exists in the collection.
        /// </summary>
        /// <param name="item">SmartObjectResult to check for</param>
        /// <returns>bool</returns>
        public bool Contains(SmartObjectResult item)
        {
            bool exists = false;

            for (int i = 0; i < _resulttables.Count; i++)
            {
                // Matches by formatted name only, so a different instance with the same formatted
                // name counts as contained.
                if (_resulttables[i].FormatedResultName == item.FormatedResultName)
                {
                    exists = true;
                }
            }

            return exists;
        }
        /// <summary>
        /// Gets the count of SmartObjectResult items in the collection
        /// </summary>
        public int Count
        {
            get { return _resulttables.Count; }
        }
        /// <summary>
        /// Removes the SmartObjectResult and returns a bool success value
        /// </summary>
        /// <param name="item">SmartObjectResult to remove</param>
        /// <returns>bool</returns>
        public bool Remove(SmartObjectResult item)
        {
            bool success;
            // Uses the list's own equality, which may differ from the name match used by
            // Contains(item).
            success = _resulttables.Remove(item);
            return success;
        }

        /// <summary>
        /// Removes the SmartObjectResult and returns a bool success value
        /// </summary>
        /// <param name="ResultName">ResultName of SmartObjectResult</param>
        /// <returns></returns>
        public bool Remove(string ResultName)
        {
            bool success = false;

            // Compares the formatted name case-insensitively under the invariant culture.
            for (int i = 0; i < _resulttables.Count; i++)
            {
                if (string.Compare(_resulttables[i].FormatedResultName, ResultName, true, CultureInfo.InvariantCulture) == 0)
                {
                    _resulttables.RemoveAt(i--);
                    success = true;
                }
            }

            return success;
        }
        /// <summary>
        /// Gets a collection enumerator
        /// </summary>
        /// <returns>An IEnumerator</returns>
        public IEnumerator<SmartObjectResult> GetEnumerator()
        {
            return _resulttables.GetEnumerator();
        }
        /// <summary>
        /// Gets an enumerator from the System.Collection class.
        /// </summary>
        /// <returns>an IEnumerator</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            // Enumerates a snapshot array, so later changes to the list do not affect this
            // enumerator.
            SmartObjectResult[] sores = _resulttables.ToArray();
            return sores.GetEnumerator();
        }

        #endregion

        #region Index Overloading

        /// <summary>
        /// Gets the smartobjectresult index.
        /// </summary>
        /// <param name="item">SmartObjectResult we want the index of</param>
        /// <returns>int Index</returns>
        public int IndexOf(SmartObjectResult item)
        {
            return _resulttables.IndexOf(item);
        }
        /// <summary>
        /// Inserts a SmartObjectResult item at a specified index
        /// </summary>
        /// <param name="index">int Index</param>
        /// <param name="item">SmartObjectResult to insert</param>
        public void Insert(int index, SmartObjectResult item)
        {
            _resulttables.Insert(index, item);
        }
        /// <summary>
        /// Removes the SmartObjectResult at a specified index
        /// </summary>
        /// <param name="index">int Index</param>
        public void RemoveAt(int index)
        {
            _resulttables.RemoveAt(index);
        }
        /// <summary>
        /// Index of the SmartObjectResult
        /// </summary>
        /// <param name="index">Index of the SmartObjectResult</param>
        /// <returns>SmartObjectResult</returns>
        public SmartObjectResult this[int index]
        {
            get
            {
                return _resulttables[index];
            }
            set
            {
                _resulttables[index] = value;
            }
        }
        /// <summary>
        /// Index of the SmartObjectResult
        /// </summary>
        /// <param name="ResultName">ResultName of SmartObjectResult</param>
        /// <returns>SmartObjectResult</returns>
        public SmartObjectResult this[string ResultName]
        {
            get
            {
                // An unknown name gives -1, and the list indexer then throws
                // ArgumentOutOfRangeException.
                int index = GetItemIndexByName(ResultName);
                return _resulttables[index];
            }
        }
        /// <summary>
        /// Gets the Result Index base on Name
        /// </summary>
        /// <param name="ResultName">SMO Name</param>
        /// <returns>SMO Index</returns>
        internal int GetItemIndexByName(string ResultName)
        {
            for (int i = 0; i < _resulttables.Count; i++)
            {
                if (string.Compare(_resulttables[i].FormatedResultName, ResultName, true, CultureInfo.InvariantCulture) == 0)
                {
                    return i;
                }
            }
            return -1;

        }

        #endregion

        #region ICollection<SmartObjectResult> Members


        /// <summary>
        /// CopyTo and IsReadOnly always throw, so framework code that copies through ICollection
        /// fails on this type.
        /// </summary>
        public void CopyTo(SmartObjectResult[] array, int arrayIndex)
        {
            throw new Exception(string.Format(CultureInfo.CurrentCulture, BrokerResource.ErrorNotImplemented));
        }

        public bool IsReadOnly
        {
            get { throw new Exception(string.Format(CultureInfo.CurrentCulture, BrokerResource.ErrorNotImplemented)); }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Dispose of the collection
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposing the SmartObjectResultCollection
        /// </summary>
        /// <param name="disposing">bool : Disposing</param>
        protected virtual void Dispose(bool disposing)
        {
            // Only the first call runs the body, even across threads.
            if (Interlocked.Exchange(ref _isDisposed, 1) == 0)
            {
                if (disposing)
                {
                    // Each result is disposed before the list is cleared, so results must not be
                    // shared with another live collection.
                    foreach (SmartObjectResult sor in this)
                    {
                        sor.Dispose();
                    }
                    Clear();
                }
            }
        }

        #endregion
    }
}
