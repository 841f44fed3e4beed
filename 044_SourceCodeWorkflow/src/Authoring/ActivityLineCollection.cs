using System;
using System.Collections;
using System.Collections.Generic;
using SourceCode.Framework;

namespace SourceCode.Workflow.Authoring
{
    /// <summary>
    /// This object is used by <see cref="Activity.StartLines"/> and <see cref="Activity.FinishLines"/> to store the <see cref="Line"/> objects either associated or returning to this <see cref="Activity"/>.
    ///</summary>
    ///<remarks>This object inherits from the System.Collections.ReadOnlyCollectionBase and is considered a read-only collection</remarks>
    public class ActivityLineCollection : ReadOnlyCollectionBase, IEnumerable<PersistableContainerObject>
    {
        /// <summary>
        /// Only internal code builds or changes this collection. Public callers get read-only
        /// access.
        /// </summary>
        internal ActivityLineCollection()
            : base()
        {

        }

        /// <summary>
        /// No null or duplicate check is done here. Callers keep the list consistent.
        /// </summary>
        internal int Add(Line item)
        {
            return InnerList.Add(item);
        }

        internal void AddRange(Line[] items)
        {
            InnerList.AddRange(items);
        }

        internal void Remove(Line item)
        {
            InnerList.Remove(item);
        }

        internal bool Contains(Line item)
        {
            return InnerList.Contains(item);
        }

        ///<summary>
        /// Indexer to return a <see cref="Line"/> stored in the collection from its index.
        ///</summary>
        ///<param name="index">The zero based index of the <see cref="Line"/> to retrieve</param>
        ///<returns>The <see cref="Line"/> stored at the specified index</returns>
        public Line this[int index]
        {
            get { return InnerList[index] as Line; }
        }

        ///<summary>
        /// Indexer to return a <see cref="Line"/> stored in the collection from its name.
        ///</summary>
        ///<param name="name">The name of the <see cref="Line"/> to retrieve</param>
        ///<returns>The <see cref="Line"/> stored at the specified index</returns>
        public Line this[string name]
        {
            get
            {
                foreach (Line line in InnerList)
                {
                    // Unlike ActivityCollection's ordinal match, this uses invariant-culture,
                    // case-insensitive comparison. The first matching line is returned.
                    if ((String.Compare(line.Name, name, StringComparison.InvariantCultureIgnoreCase) == 0))
                        return line;
                }
                // A missing name throws KeyNotFoundException rather than returning null.
                throw new KeyNotFoundException(String.Format(Resources.ErrorItemNotFoundInCollection, name));
            }
        }

        #region IEnumerable<PersistableContainerObject> Members

        IEnumerator<PersistableContainerObject> IEnumerable<PersistableContainerObject>.GetEnumerator()
        {
            foreach (object item in InnerList)
                yield return (PersistableContainerObject)item;
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Internal only, so just the model can empty a line list.
        /// </summary>
        internal void Clear()
        {
            InnerList.Clear();
        }
    }
}
