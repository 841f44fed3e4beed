using System;
using System.Collections;
using System.Linq;

namespace SourceCode.Forms.Web.Controls
{
    /// <summary>
    /// Typed list of summary rows, kept in insertion order. Duplicates are allowed.
    /// </summary>
    public class SummaryItemsCollection : CollectionBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SummaryItemsCollection"/> class.
        /// </summary>
        public SummaryItemsCollection()
        {
        }

        /// <summary>
        /// Gets or sets the <see cref="SummaryItem"/> at the specified index.
        /// </summary>
        public SummaryItem this[int index]
        {
            get { return (SummaryItem)List[index]; }
            set { List[index] = value; }
        }

        /// <summary>
        /// Indexes the of.
        /// </summary>
        /// <param name="item">The item.</param>
        public int IndexOf(SummaryItem item)
        {
            return List.IndexOf(item);
        }

        /// <summary>
        /// Adds the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public int Add(SummaryItem item)
        {
            return List.Add(item);
        }

        /// <summary>
        /// Removes the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Remove(SummaryItem item)
        {
            // Goes straight to InnerList, which skips the CollectionBase remove hooks. An item
            // that is absent is ignored.
            InnerList.Remove(item);
        }

        /// <summary>
        /// Copies to.
        /// </summary>
        /// <param name="array">The array.</param>
        /// <param name="index">The index.</param>
        public new void CopyTo(Array array, int index)
        {
            // Hides the base CopyTo. The target array needs room from index onward for Count
            // items.
            List.CopyTo(array, index);
        }

        /// <summary>
        /// Adds the range.
        /// </summary>
        /// <param name="collection">The items.</param>
        public void AddRange(SummaryItemsCollection collection)
        {
            // Count is read on each pass, so adding the collection to itself never finishes.
            for (var i = 0; i < collection.Count; i++)
                List.Add(collection[i]);
        }

        /// <summary>
        /// Adds the range.
        /// </summary>
        /// <param name="collection">The items.</param>
        public void AddRange(SummaryItem[] collection)
        {
            // Null entries in the array are appended unchanged.
            for (var i = 0; i < collection.Length; i++)
                List.Add(collection[i]);
        }

        /// <summary>
        /// Determines whether the specified item contains item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>
        /// 	<c>true</c> if the specified item contains item; otherwise, <c>false</c>.
        /// </returns>
        public bool Contains(SummaryItem item)
        {
            return List.Contains(item);
        }

        /// <summary>
        /// Inserts the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="item">The item.</param>
        public void Insert(int index, SummaryItem item)
        {
            List.Insert(index, item);
        }
    }
}
