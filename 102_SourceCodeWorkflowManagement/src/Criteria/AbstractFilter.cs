using System;
using System.Collections.Generic;
using System.Text;

namespace SourceCode.Workflow.Management.Criteria
{
    /// <summary>
    /// Base of the criteria filters: paging, the query's name, the ORDER BY entries and the regular
    /// and date-range filters that the typed filters add. The management host server turns a filter
    /// into SQL with BuildWhere, buildParameterList and buildParameterDictionary.
    /// </summary>
    [Serializable]
    public abstract class AbstractFilter
    {
        private int pageSize = 20;
        private int pageIndex = -1;
        private Guid guid = Guid.NewGuid();
        private string queryName = "NewQuery";
        private bool defaultFilter;
        private OrderByCollection orderByCollection = new OrderByCollection();

        protected RegularFilterCollection regularfilters;
        protected BetweenDateFilterCollection betweendatefilters;

        /// <summary>
        /// Starts empty filter lists; every typed filter calls this from its constructor.
        /// </summary>
        public void SetLists()
        {
            regularfilters = new RegularFilterCollection();
            betweendatefilters = new BetweenDateFilterCollection();
        }

        public int PageSize
        {
            get { return pageSize; }
            set { pageSize = value; }
        }

        public int PageIndex
        {
            get { return pageIndex; }
            set { pageIndex = value; }
        }

        public Guid GUID
        {
            get { return guid; }
            set { guid = value; }
        }

        public string QueryName
        {
            get { return queryName; }
            set { queryName = value; }
        }

        public bool DefaultFilter
        {
            get { return defaultFilter; }
            set { defaultFilter = value; }
        }

        public OrderByCollection OrderByCollection
        {
            get { return orderByCollection; }
            set { orderByCollection = value; }
        }

        public RegularFilterCollection RegularFilterCollection
        {
            get { return regularfilters; }
            set { regularfilters = value; }
        }

        public BetweenDateFilterCollection BetweenDateFilterCollection
        {
            get { return betweendatefilters; }
            set { betweendatefilters = value; }
        }

        /// <summary>
        /// Builds the WHERE clause and then drops the filters whose value is null or DBNull, so the
        /// parameter list and dictionary built afterwards leave them out.
        /// </summary>
        public string BuildWhere()
        {
            return BuildWhere(true);
        }

        /// <summary>
        /// Joins the filters in the order they were added: each date range stands before the
        /// regular filter that was next when it was added (its Position), ranges without a place
        /// come last. A term after the first is joined by its condition's AND or OR; an _OPEN
        /// condition opens a bracket before the term and a _CLOSE condition closes one after it.
        /// A null or DBNull value is written as NULL instead of its parameter. With
        /// removeNullFilters false the filters are left as they are, so the clause can be built
        /// again.
        /// </summary>
        public string BuildWhere(bool removeNullFilters)
        {
            StringBuilder where = new StringBuilder();
            List<BetweenDateFilter> placed = new List<BetweenDateFilter>();

            for (int i = 0; i <= regularfilters.Count; i++)
            {
                foreach (BetweenDateFilter between in betweendatefilters)
                {
                    if (between.Position == i)
                    {
                        AppendTerm(where, between.Condition, between.ColumnName + " BETWEEN " + between.StartParameterName + " AND " + between.EndParameterName);
                        placed.Add(between);
                    }
                }

                if (i < regularfilters.Count)
                {
                    RegularFilter filter = regularfilters[i];
                    object value = filter.ParameterValue;
                    string operand = (value == null || value == DBNull.Value) ? "NULL" : filter.ParameterName;
                    AppendTerm(where, filter.Condition, filter.ColumnName + RegularFilter.GetComparisonOperator(filter.Comparison) + operand);
                }
            }

            foreach (BetweenDateFilter between in betweendatefilters)
            {
                if (!placed.Contains(between))
                {
                    AppendTerm(where, between.Condition, between.ColumnName + " BETWEEN " + between.StartParameterName + " AND " + between.EndParameterName);
                }
            }

            if (removeNullFilters)
            {
                regularfilters.RemoveAll(filter => filter.ParameterValue == null || filter.ParameterValue == DBNull.Value);
            }

            return where.ToString();
        }

        private static void AppendTerm(StringBuilder where, RegularFilter.FilterCondition condition, string term)
        {
            bool or = condition == RegularFilter.FilterCondition.OR || condition == RegularFilter.FilterCondition.OR_OPEN || condition == RegularFilter.FilterCondition.OR_CLOSE;
            if (where.Length > 0)
            {
                where.Append(or ? " OR " : " AND ");
            }

            if (condition == RegularFilter.FilterCondition.AND_OPEN || condition == RegularFilter.FilterCondition.OR_OPEN)
            {
                where.Append("(");
            }

            where.Append(term);

            if (condition == RegularFilter.FilterCondition.AND_CLOSE || condition == RegularFilter.FilterCondition.OR_CLOSE)
            {
                where.Append(")");
            }
        }
    }
}
