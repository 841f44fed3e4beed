using System;
using System.Collections;
using System.Linq;

namespace SourceCode.Forms.Web.Controls
{
    /// <summary>
    /// Typed list of the cells within one summary row, kept in insertion order.
    /// </summary>
    public class ItemColumnCollection : CollectionBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ItemColumnCollection"/> class.
        /// </summary>
        public ItemColumnCollection()
        {
        }

        /// <summary>
        /// Gets or sets the <see cref="ItemColumn"/> at the specified index.
        /// </summary>
        public ItemColumn this[int index]
        {
            get { return (ItemColumn)List[index]; }
            set { List[index] = value; }
        }

        /// <summary>
        /// Indexes the of.
        /// </summary>
        /// <param name="item">The item.</param>
        public int IndexOf(ItemColumn item)
        {
            return List.IndexOf(item);
        }

        /// <summary>
        /// Adds the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public int Add(ItemColumn item)
        {
            return List.Add(item);
        }

        /// <summary>
        /// Removes the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Remove(ItemColumn item)
        {
            // Skips the CollectionBase hooks by removing from InnerList directly. A missing item
            // does nothing.
            InnerList.Remove(item);
        }

        /// <summary>
        /// Copies to.
        /// </summary>
        /// <param name="array">The array.</param>
        /// <param name="index">The index.</param>
        public new void CopyTo(Array array, int index)
        {
            // Hides the inherited CopyTo and copies starting at index.
            List.CopyTo(array, index);
        }

        /// <summary>
        /// Adds the range.
        /// </summary>
        /// <param name="collection">The items.</param>
        public void AddRange(ItemColumnCollection collection)
        {
            // Passing this same instance loops without end, because Count grows as items are
            // added.
            for (var i = 0; i < collection.Count; i++)
                List.Add(collection[i]);
        }

        /// <summary>
        /// Adds the range.
        /// </summary>
        /// <param name="collection">The items.</param>
        public void AddRange(ItemColumn[] collection)
        {
            // A null array throws. Null elements are added as they are.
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
        public bool Contains(ItemColumn item)
        {
            return List.Contains(item);
        }

        /// <summary>
        /// Inserts the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="item">The item.</param>
        public void Insert(int index, ItemColumn item)
        {
            List.Insert(index, item);
        }
    }
}
