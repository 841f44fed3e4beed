using System;
using System.Collections;
using System.Linq;

namespace SourceCode.Forms.Web.Controls
{
    /// <summary>
    /// Typed wrapper over CollectionBase for the columns of a grid. Order of insertion is column
    /// order. Duplicates are kept; Add and Insert go through List, whose validation rejects nulls.
    /// </summary>
    public class GridColumnsCollection : CollectionBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GridColumnsCollection"/> class.
        /// </summary>
        public GridColumnsCollection()
        {
        }

        /// <summary>
        /// Gets or sets the <see cref="SourceCode.Forms.Web.Controls.GridColumn"/> at the specified index.
        /// </summary>
        public GridColumn this[int index]
        {
            // The cast throws InvalidCastException if a non-column was stored through the untyped
            // IList interface.
            get { return (GridColumn)List[index]; }
            set { List[index] = value; }
        }

        /// <summary>
        /// Indexes the of.
        /// </summary>
        /// <param name="item">The item.</param>
        public int IndexOf(GridColumn item)
        {
            return List.IndexOf(item);
        }

        /// <summary>
        /// Adds the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public int Add(GridColumn item)
        {
            return List.Add(item);
        }

        /// <summary>
        /// Removes the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Remove(GridColumn item)
        {
            // Removes through InnerList, so CollectionBase's OnRemove and OnValidate hooks are not
            // run. A column that is absent is ignored without error.
            InnerList.Remove(item);
        }

        /// <summary>
        /// Copies to.
        /// </summary>
        /// <param name="array">The array.</param>
        /// <param name="index">The index.</param>
        public new void CopyTo(Array array, int index)
        {
            // Hides the inherited CopyTo and copies in list order starting at index. The array
            // must have room for Count items.
            List.CopyTo(array, index);
        }

        /// <summary>
        /// Adds the range.
        /// </summary>
        /// <param name="collection">The collection.</param>
        public void AddRange(GridColumnsCollection collection)
        {
            // Reads Count on each pass, so passing this same collection keeps growing it and the
            // loop never ends. A null argument throws.
            for (var i = 0; i < collection.Count; i++)
                List.Add(collection[i]);
        }

        /// <summary>
        /// Adds the range.
        /// </summary>
        /// <param name="collection">The collection.</param>
        public void AddRange(GridColumn[] collection)
        {
            // Items are appended in array order, and any null entries are added as they are.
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
        public bool Contains(GridColumn item)
        {
            return List.Contains(item);
        }

        /// <summary>
        /// Inserts the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="item">The item.</param>
        public void Insert(int index, GridColumn item)
        {
            List.Insert(index, item);
        }
    }
}
