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
    /// SmartObjectServiceResult collection
    /// </summary>
    public class SmartObjectServiceResultCollection : ICollection<SmartObjectServiceResult>, IDisposable
    {
        #region Private Variables

        List<SmartObjectServiceResult> _resulttables;
        int _isDisposed;
        #endregion

        #region Constructors and Destructor

        ~SmartObjectServiceResultCollection()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public SmartObjectServiceResultCollection()
            : this(new List<SmartObjectServiceResult>())
        {
        }
        /// <summary>
        /// Constructor
        /// </summary>
        public SmartObjectServiceResultCollection(List<SmartObjectServiceResult> resulttables)
        {
            // A null list is replaced by an empty one, so every member can index _resulttables
            // without a null check until Dispose sets it to null.
            _resulttables = resulttables ?? new List<SmartObjectServiceResult>();
        }

        #endregion

        #region ICollection<SmartObjectServiceResult> Members

        /// <summary>
        /// Adds SmartObjectServiceResult to the collection
        /// </summary>
        /// <param name="item">SmartObjectServiceResult to add</param>
        public void Add(SmartObjectServiceResult item)
        {
            // The field is only null after Dispose; in that case the list is recreated but the
            // item passed in is not added.
            if (_resulttables == null)
            {
                _resulttables = new System.Collections.Generic.List<SmartObjectServiceResult>();
            }
            else
            {
                _resulttables.Add(item);
            }
        }
        /// <summary>
        /// Clears the Collection of SmartObjectServiceResults
        /// </summary>
        public void Clear()
        {
            _resulttables.Clear();
        }
        /// <summary>
        /// Checks if SmartObjectServiceResult exists in the collection.
        /// </summary>
        /// <param name="ResultName">ResultName of smartobjectserviceresult</param>
        /// <returns>bool</returns>
        public bool Contains(string ResultName)
        {
            bool exists = false;

            // The loop does not stop at the first match, so the whole list is always scanned; the
            // match here is exact and case-sensitive, unlike Remove(string) and the name indexer.
            for (int i = 0; i < _resulttables.Count; i++)
            {
                if (_resulttables[i].ResultName == ResultName)
                {
                    exists = true;
                }
            }

            return exists;
        }
        /// <summary>
        /// Checks if SmartObjectServiceResult exists in the collection.
        /// </summary>
        /// <param name="item">SmartObjectServiceResult to check for</param>
        /// <returns>bool</returns>
        public bool Contains(SmartObjectServiceResult item)
        {
            bool exists = false;

            for (int i = 0; i < _resulttables.Count; i++)
            {
                // Matches by ResultName only, so a different instance with the same name counts as
                // contained; a null item throws.
                if (_resulttables[i].ResultName == item.ResultName)
                {
                    exists = true;
                }
            }

            return exists;
        }
        /// <summary>
        /// Gets the count of SmartObjectServiceResult items in the collection
        /// </summary>
        public int Count
        {
            get { return _resulttables.Count; }
        }
        /// <summary>
        /// Removes the SmartObjectServiceResult and returns a bool success value
        /// </summary>
        /// <param name="item">SmartObjectServiceResult to remove</param>
        /// <returns>bool</returns>
        public bool Remove(SmartObjectServiceResult item)
        {
            bool success;
            // Uses the list's own equality, which is reference equality unless
            // SmartObjectServiceResult overrides Equals, so this can disagree with Contains(item).
            success = _resulttables.Remove(item);
            return success;
        }
        /// <summary>
        /// Removes the SmartObjectServiceResult and returns a bool success value
        /// </summary>
        /// <param name="ResultName">ResultName of SmartObjectServiceResult</param>
        /// <returns></returns>
        public bool Remove(string ResultName)
        {
            bool success = false;

            // Comparison is case-insensitive under the invariant culture.
            for (int i = 0; i < _resulttables.Count; i++)
            {
                if (string.Compare(_resulttables[i].ResultName, ResultName, true, CultureInfo.InvariantCulture) == 0)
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
        public IEnumerator<SmartObjectServiceResult> GetEnumerator()
        {
            return _resulttables.GetEnumerator();
        }
        /// <summary>
        /// Gets an enumerator from the System.Collection class.
        /// </summary>
        /// <returns>an IEnumerator</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            // Enumerates a snapshot array, so the non-generic enumerator is not affected by later
            // changes to the list.
            SmartObjectServiceResult[] sores = _resulttables.ToArray();
            return sores.GetEnumerator();
        }

        #endregion


        #region Index Overloading

        /// <summary>
        /// Gets the smartobjectserviceresult index.
        /// </summary>
        /// <param name="item">SmartObjectServiceResult we want the index of</param>
        /// <returns>int Index</returns>
        public int IndexOf(SmartObjectServiceResult item)
        {
            return _resulttables.IndexOf(item);
        }
        /// <summary>
        /// Inserts a SmartObjectServiceResult item at a specified index
        /// </summary>
        /// <param name="index">int Index</param>
        /// <param name="item">SmartObjectServiceResult to insert</param>
        public void Insert(int index, SmartObjectServiceResult item)
        {
            _resulttables.Insert(index, item);
        }
        /// <summary>
        /// Removes the SmartObjectServiceResult at a specified index
        /// </summary>
        /// <param name="index">int Index</param>
        public void RemoveAt(int index)
        {
            _resulttables.RemoveAt(index);
        }
        /// <summary>
        /// Index of the SmartObjectServiceResult
        /// </summary>
        /// <param name="index">int index</param>
        /// <returns>SmartObjectServiceResult</returns>
        public SmartObjectServiceResult this[int index]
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
        /// Index of the SmartObjectServiceResult
        /// </summary>
        /// <param name="ResultName">ResultName of SmartObjectServiceResult</param>
        /// <returns>SmartObjectServiceResult</returns>
        public SmartObjectServiceResult this[string ResultName]
        {
            get
            {
                // An unknown name gives -1, and the list indexer then throws
                // ArgumentOutOfRangeException rather than returning null.
                int index = GetItemIndexByName(ResultName);
                return _resulttables[index];
            }
        }
        /// <summary>
        /// Gets the result index based on Name
        /// </summary>
        /// <param name="ResultName">Result Name</param>
        /// <returns>Result Index</returns>
        internal int GetItemIndexByName(string ResultName)
        {
            // First match wins, case-insensitive under the invariant culture.
            for (int i = 0; i < _resulttables.Count; i++)
            {

                if (string.Compare(_resulttables[i].ResultName, ResultName, true, CultureInfo.InvariantCulture) == 0)
                {
                    return i;
                }
            }
            return -1;
        }

        #endregion

        #region ICollection<SmartObjectServiceResult> Members


        /// <summary>
        /// CopyTo and IsReadOnly always throw, so LINQ or framework code that relies on ICollection
        /// members such as ToArray or ToList on this type will fail.
        /// </summary>
        public void CopyTo(SmartObjectServiceResult[] array, int arrayIndex)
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
        /// Disposes the SmartObjectServiceResultCollection
        /// </summary>
        /// <param name="disposing">bool Disposing</param>
        protected virtual void Dispose(bool disposing)
        {
            // Interlocked.Exchange lets only the first caller run the disposal body, even when
            // Dispose is called twice or from two threads.
            if (Interlocked.Exchange(ref _isDisposed, 1) == 0)
            {
                if (disposing && _resulttables != null)
                {
                    // Each contained result is disposed, so items must not be shared with another
                    // collection that is still in use.
                    foreach (SmartObjectServiceResult sor in _resulttables)
                    {
                        sor.Dispose();
                    }
                    _resulttables.Clear();
                    // After this every member except Add throws NullReferenceException.
                    _resulttables = null;
                }
            }
        }

        #endregion
    }
}
