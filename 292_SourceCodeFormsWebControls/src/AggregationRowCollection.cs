using System;
using System.Collections;

namespace SourceCode.Forms.Web.Controls
{
    /// <summary>
    /// Typed list of aggregation rows. Unlike the sibling collections, Remove goes through List, so
    /// the validation hooks do run.
    /// </summary>
    public class AggregationRowCollection : CollectionBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AggregationRowCollection"/> class.
        /// </summary>
        public AggregationRowCollection()
        {
        }

        /// <summary>
        /// Gets or sets the <see cref="SourceCode.Forms.Web.Controls.AggregationRow"/> at the specified index.
        /// </summary>
        public AggregationRow this[int index]
        {
            get { return (AggregationRow)List[index]; }
            set { List[index] = value; }
        }

        /// <summary>
        /// Adds the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        public int Add(AggregationRow value)
        {
            return List.Add(value);
        }

        /// <summary>
        /// Indexes the of.
        /// </summary>
        /// <param name="value">The value.</param>
        public int IndexOf(AggregationRow value)
        {
            return List.IndexOf(value);
        }

        /// <summary>
        /// Inserts the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="value">The value.</param>
        public void Insert(int index, AggregationRow value)
        {
            List.Insert(index, value);
        }

        /// <summary>
        /// Removes the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        public void Remove(AggregationRow value)
        {
            List.Remove(value);
        }

        /// <summary>
        /// Determines whether the specified value contains value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>
        /// 	<c>true</c> if the specified value contains value; otherwise, <c>false</c>.
        /// </returns>
        public bool Contains(AggregationRow value)
        {
            return List.Contains(value);
        }

        /// <summary>
        /// Sorts in place by enum value, so rows end in the order None, Count, Sum, Avg, Min, Max.
        /// ArrayList.Sort is unstable, so rows with the same type can change places.
        /// </summary>
        public void SortDoAggregation()
        {
            IComparer comparer = new SortAggregation();
            InnerList.Sort(comparer);
        }

        private class SortAggregation : IComparer
        {
            /// <summary>
            /// Both arguments must be AggregationRow. A null or another type throws during the cast
            /// or on the member access.
            /// </summary>
            public int Compare(object x, object y)
            {
                var value1 = (AggregationRow)x;
                var value2 = (AggregationRow)y;
                return value1.DoAggregation.CompareTo(value2.DoAggregation);
            }
        }
    }
}
