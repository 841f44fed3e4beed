/*
 * Holds one sort term made by the static factories: OrderString carries SQL text built from the
 * column's SQLName, ColumnName keeps the column's Actual and SortDirection keeps ' ASC' or '
 * DESC'. CriteriaFilter joins the OrderString values, trimming the keyword from all but the first.
 */
using System;

namespace SourceCode.Security.UserRoleManager.Management.UserRoleCriteria
{
    [Serializable]
    public class OrderBy
    {
        private string orderString;

        public string OrderString
        {
            get { return orderString; }
            set { orderString = value; }
        }
        private string columnName;

        public string ColumnName
        {
            get { return columnName; }
            set { columnName = value; }
        }
        private string sortDirection;

        public string SortDirection
        {
            get { return sortDirection; }
            set { sortDirection = value; }
        }
        /// <summary>
        /// Private so instances come only from Asc, Desc and PassedValue.
        /// </summary>
        private OrderBy() { }

        /// <summary>
        /// Removes every ' ORDER BY ' occurrence and trims, turning ' ORDER BY Name ASC' into 'Name
        /// ASC'; null or empty text is left alone.
        /// </summary>
        public void TrimDirective()
        {
            if (!string.IsNullOrEmpty(orderString))
            {
                orderString = orderString.Replace(" ORDER BY ", string.Empty).Trim();
            }
        }


        public static OrderBy Desc(CriteriaColumn column)
        {
            return new OrderBy()
            {
                orderString = " ORDER BY " + column.SQLName + " DESC",
                columnName = column.Actual,
                sortDirection = " DESC"

            };
        }


        public static OrderBy Asc(CriteriaColumn column)
        {
            return new OrderBy()
            {
                orderString = " ORDER BY " + column.SQLName + " ASC",
                columnName = column.Actual,
                sortDirection = " ASC"

            };
        }

        /// <summary>
        /// Puts caller text as given after ' ORDER BY '; ColumnName and SortDirection stay null.
        /// </summary>
        public static OrderBy PassedValue(string orderByValue)
        {
            return new OrderBy()
            {
                orderString = " ORDER BY " + orderByValue
            };
        }
    }
}
