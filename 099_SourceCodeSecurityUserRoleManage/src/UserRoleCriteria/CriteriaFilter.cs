/*
 * Collects filter conditions and sort orders for a query on one criteria table and turns them into
 * SQL text pieces: a boolean WHERE expression, parameter declarations, a parameter name list and a
 * name-to-value map. The fluent methods (REGULAR_FILTER, DATE_FILTER, BETWEEN_VALUES, ORDER_BY and
 * the Add* forms) each append a RegularFilter, BetweenDateFilter or OrderBy to this instance and
 * return it for chaining. Each parameter name is fixed when its filter is added, from the column
 * and the current count of its list. BuildWhere also drops DBNull-valued regular filters, so
 * buildParameterDictionary leaves them out only if it runs after BuildWhere.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SourceCode.Hosting.Client.BaseAPI;

namespace SourceCode.Security.UserRoleManager.Management.UserRoleCriteria
{
    [Serializable]
    public class CriteriaFilter
    {
        #region Fields		
        /// <summary>
        /// Default page size and index, only stored here and exposed through PageSize and
        /// PageIndex.
        /// </summary>
        int pageSize = 20;

        int pageIndex = -1;
        /// <summary>
        /// Each instance starts with a new GUID, which CriteriaFilterSearch.FilterByGUID compares
        /// against; the setter can replace it.
        /// </summary>
        Guid guid = Guid.NewGuid();
        string queryname = "NewQuery";
        /// <summary>
        /// Starts empty; AddQueryToCollection uses its Count to decide whether a new entry keeps
        /// its ORDER BY keyword.
        /// </summary>
        OrderByCollection orderByCollection = new OrderByCollection();
        bool defautFilter = false;
        /// <summary>
        /// Gives the table name for every overload without a tableName argument; it stays null
        /// after the parameterless constructor, and those overloads then throw
        /// NullReferenceException on Table.TableName.
        /// </summary>
        private CriteriaTable Table;

        /// <summary>
        /// Only SetLists creates these lists, so after the parameterless constructor they stay null
        /// until FilterCollection and DateFilterCollection are assigned.
        /// </summary>
        internal RegularFilterCollection regularfilters;
        internal BetweenDateFilterCollection betweendatefilters;

        private void SetLists()
        {

            regularfilters = new RegularFilterCollection();
            betweendatefilters = new BetweenDateFilterCollection();
        }
        #endregion

        #region Constructors	
        /// <summary>
        /// XmlSerializer, used by CriteriaCollection, creates instances through this constructor;
        /// Table and both filter lists are left unset, and the lists must be assigned before any
        /// build or add method runs.
        /// </summary>
        public CriteriaFilter()
        {
        }

        public CriteriaFilter(CriteriaTable TableLookup)
        {
            SetLists();
            this.Table = TableLookup;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Delegates to RegularFilter so callers can get the operator text without a filter
        /// instance.
        /// </summary>
        public static string GetComparisonOperator(Comparison comp)
        {
            return RegularFilter.GetComparisonOperator(comp);
        }

        public int PageSize
        {
            get
            {
                return this.pageSize;
            }
            set
            {
                this.pageSize = value;
            }
        }

        public int PageIndex
        {
            get
            {
                return this.pageIndex;
            }
            set
            {
                this.pageIndex = value;
            }
        }

        public Guid GUID
        {
            get
            {
                return this.guid;
            }
            set
            {
                this.guid = value;
            }
        }

        public string QueryName
        {
            get
            {
                return this.queryname;
            }
            set
            {
                this.queryname = value;
            }
        }

        public bool DefaultFilter
        {
            get
            {
                return this.defautFilter;
            }
            set
            {
                this.defautFilter = value;
            }
        }

        public OrderByCollection OrderByCollection
        {
            get
            {
                return this.orderByCollection;
            }
            set
            {
                this.orderByCollection = value;
            }
        }

        public RegularFilterCollection FilterCollection
        {
            get
            {
                return this.regularfilters;
            }
            set
            {
                this.regularfilters = value;
            }
        }

        public BetweenDateFilterCollection DateFilterCollection
        {
            get
            {
                return betweendatefilters;
            }
            set
            {
                betweendatefilters = value;
            }
        }


        #endregion

        #region Methods

        public string buildParameterNames()
        {
            string strParams = " ";
            string comma = " WHERE ";
            foreach (RegularFilter filter in regularfilters)
            {
                comma = ", ";
                strParams += comma;

                if (filter.ParameterValue != System.DBNull.Value && filter.ParameterValue != null)
                {
                    strParams += filter.ParameterName;
                }
            }
            foreach (BetweenDateFilter filter in betweendatefilters)
            {
                comma = ", ";
                strParams += comma;
                strParams += SourceCode.Hosting.Client.BaseAPI.Utility.PrefixParameter(filter.StartParameterName, "@");
                strParams += ", ";
                strParams += SourceCode.Hosting.Client.BaseAPI.Utility.PrefixParameter(filter.EndParameterName, "@");
            }
            return strParams + " ";
        }

        public string buildParameterList(bool isFirstPass)
        {
            string strParams = " ";
            string comma = "";

            foreach (RegularFilter filter in regularfilters)
            {
                if (isFirstPass)
                {
                    comma = "";
                }
                else
                {
                    comma = ", ";
                }
                strParams += comma;

                if (filter.ParameterValue != System.DBNull.Value && filter.ParameterValue != null)
                {
                    strParams = strParams + filter.ParameterName + " " + SourceCode.Hosting.Client.BaseAPI.Utility.GetSqlDBType(filter.DbType);
                }
                // Cleared after the first filter whether or not it wrote a declaration, so every
                // later filter is preceded by ', '.
                isFirstPass = false;
            }
            foreach (BetweenDateFilter filter in betweendatefilters)
            {
                if (isFirstPass)
                {
                    comma = "";
                }
                else
                {
                    comma = ", ";
                }
                strParams += comma;
                // Date ranges always declare both names, typed from DbType.DateTime regardless of
                // the column's own type.
                strParams = strParams + SourceCode.Hosting.Client.BaseAPI.Utility.PrefixParameter(filter.StartParameterName, "@") + " " + SourceCode.Hosting.Client.BaseAPI.Utility.GetSqlDBType(DbType.DateTime);
                strParams += ", ";
                strParams = strParams + SourceCode.Hosting.Client.BaseAPI.Utility.PrefixParameter(filter.EndParameterName, "@") + " " + SourceCode.Hosting.Client.BaseAPI.Utility.GetSqlDBType(DbType.DateTime);
                isFirstPass = false;
            }
            return strParams + " ";
        }

        /// <summary>
        /// Regular filters add their value as stored, including null, and DBNull unless BuildWhere
        /// has already removed them; each date range adds its start and end dates. Dictionary.Add
        /// throws ArgumentException if two filters share a parameter name.
        /// </summary>
        public Dictionary<string, object> buildParameterDictionary()
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            foreach (RegularFilter filter in regularfilters)
            {
                dic.Add(filter.ParameterName, filter.ParameterValue);
            }
            foreach (BetweenDateFilter filter in betweendatefilters)
            {
                dic.Add(filter.StartParameterName, filter.StartDate);
                dic.Add(filter.EndParameterName, filter.EndDate);
            }
            return dic;
        }

        /// <summary>
        /// Returns the expression without the WHERE keyword; no filters give an empty string. The
        /// first filter written gets no connective and every later one is preceded by its own
        /// Condition, so the first filter's Condition is never used.
        /// </summary>
        public string BuildWhere()
        {
            string sqlWhere = string.Empty;
            string condition = "";
            bool isFirstPass = true;
            foreach (RegularFilter filterInfo in regularfilters)
            {
                if (!isFirstPass)
                {
                    // Enum.GetName gives the member name, such as AND or OR, which goes into the
                    // SQL text.
                    condition = " " + Enum.GetName(typeof(RegularFilter.FilterCondition), filterInfo.Condition) + " ";
                }
                sqlWhere = sqlWhere + condition + filterInfo.ColumnName + RegularFilter.GetComparisonOperator(filterInfo.Comparison);

                // A null or DBNull value writes the literal NULL after the operator instead of a
                // parameter name.
                if (filterInfo.ParameterValue != System.DBNull.Value && filterInfo.ParameterValue != null)
                {
                    sqlWhere += filterInfo.ParameterName;
                }
                else
                {
                    sqlWhere += " NULL";
                }

                isFirstPass = false;
            }
            foreach (BetweenDateFilter filterInfo in betweendatefilters)
            {
                // Both branches give a single space for a date range written first; after any
                // earlier filter the range is joined by its own Condition. Example: a regular
                // filter on Status, then a range on Created with OR, gives 'Status<op>@Status0 OR
                // Created BETWEEN <start> AND <end>'.
                if (regularfilters.Count == 0 & isFirstPass)
                {
                    condition = " ";
                }
                else
                {
                    condition = isFirstPass ? " " : " " + Enum.GetName(typeof(RegularFilter.FilterCondition), filterInfo.Condition) + " ";
                }
                sqlWhere = sqlWhere + condition + filterInfo.ColumnName
                + " BETWEEN " + SourceCode.Hosting.Client.BaseAPI.Utility.PrefixParameter(filterInfo.StartParameterName, "@")
                + " AND " + SourceCode.Hosting.Client.BaseAPI.Utility.PrefixParameter(filterInfo.EndParameterName, "@");
                isFirstPass = false;
            }

            // Runs after the text is built, walking backwards so RemoveAt does not shift items
            // still to be visited; DBNull-valued filters leave the list while the NULL they wrote
            // stays in the result. Filters with a null value stay in the list.
            for (int i = regularfilters.Count - 1; i >= 0; i--)
            {
                if (regularfilters[i].ParameterValue == System.DBNull.Value)
                {
                    regularfilters.RemoveAt(i);
                }
            }
            return sqlWhere;
        }

        /// <summary>
        /// Shortcuts on the constructor's table; the two-argument form compares with Equals, and
        /// all join with AND unless a condition is passed.
        /// </summary>
        public CriteriaFilter REGULAR_FILTER(CriteriaColumn columnName, object paramValue)
        {
            AddRegularFilter(Table.TableName, columnName, Comparison.Equals, paramValue);
            return this;
        }

        public CriteriaFilter REGULAR_FILTER(CriteriaColumn columnName, Comparison comp, object paramValue)
        {
            AddRegularFilter(Table.TableName, columnName, comp, paramValue);
            return this;
        }

        public CriteriaFilter REGULAR_FILTER(CriteriaColumn columnName, Comparison comp, object paramValue, RegularFilter.FilterCondition condition)
        {
            AddRegularFilter(Table.TableName, columnName, comp, paramValue, condition);
            return this;
        }

        public CriteriaFilter ORDER_BY(CriteriaColumn column)
        {
            return ORDER_BY(column, " ASC");
        }

        /// <summary>
        /// A null or empty direction, or one matching ' ASC', adds ascending order; one matching '
        /// DESC' adds descending; any other text adds nothing, and this is still returned.
        /// </summary>
        public CriteriaFilter ORDER_BY(CriteriaColumn column, string sortDirection)
        {
            if (string.IsNullOrEmpty(sortDirection)
                || Utility.IsMatch(sortDirection, " ASC", true))
            {
                AddQueryToCollection(OrderBy.Asc(column));
            }
            else if (Utility.IsMatch(sortDirection, " DESC", true))
            {
                AddQueryToCollection(OrderBy.Desc(column));
            }

            return this;
        }

        /// <summary>
        /// Only the first OrderBy keeps its ' ORDER BY ' prefix, so joining OrderString values with
        /// ', ' yields one clause. Example: Asc(Name) then Desc(Created) store ' ORDER BY Name ASC'
        /// and 'Created DESC', joined as ' ORDER BY Name ASC, Created DESC'.
        /// </summary>
        private void AddQueryToCollection(OrderBy orderBy)
        {
            if (this.OrderByCollection.Count > 0)
            {
                orderBy.TrimDirective();
            }
            this.OrderByCollection.Add(orderBy);
        }

        /// <summary>
        /// DateTime.Parse reads both strings with the current culture and throws FormatException on
        /// text it cannot read; the range is then joined by OR.
        /// </summary>
        public CriteriaFilter OR_DATEFILTER_AND(CriteriaColumn columName, string dateTimeStart, string dateTimeEnd)
        {
            OR_DATEFILTER(columName, DateTime.Parse(dateTimeStart), DateTime.Parse(dateTimeEnd));
            return this;
        }


        /// <summary>
        /// Same parsing as OR_DATEFILTER_AND, but the range is joined by AND.
        /// </summary>
        public CriteriaFilter DATE_FILTER(CriteriaColumn columName, string dateTimeStart, string dateTimeEnd)
        {
            DATE_FILTER(columName, DateTime.Parse(dateTimeStart), DateTime.Parse(dateTimeEnd));
            return this;
        }

        public CriteriaFilter OR_DATEFILTER(CriteriaColumn columName, DateTime dateStart, DateTime dateEnd)
        {
            AddDateFilterAnd(Table.TableName, columName, dateStart, dateEnd, RegularFilter.FilterCondition.OR);
            return this;
        }

        public CriteriaFilter DATE_FILTER(CriteriaColumn columName, DateTime dateStart, DateTime dateEnd)
        {
            AddDateFilterAnd(Table.TableName, columName, dateStart, dateEnd);
            return this;
        }

        public CriteriaFilter DATE_FILTER(CriteriaColumn columName, DateTime dateStart, DateTime dateEnd, RegularFilter.FilterCondition condition)
        {
            AddDateFilterAnd(Table.TableName, columName, dateStart, dateEnd, condition);
            return this;
        }


        public CriteriaFilter DATE_FILTER(string tableName, CriteriaColumn columName, DateTime dateStart, DateTime dateEnd, RegularFilter.FilterCondition condition)
        {
            AddDateFilterAnd(tableName, columName, dateStart, dateEnd, condition);
            return this;
        }

        /// <summary>
        /// Expresses an inclusive range as two regular filters: value1 with GreaterOrEquals and
        /// value2 with LessOrEquals, both joined by AND.
        /// </summary>
        public CriteriaFilter BETWEEN_VALUES(CriteriaColumn columnName, object value1, object value2)
        {
            this.AddBetweenValues(columnName, value1, value2);
            return this;
        }

        #region Old Style Methods used to be prepended with ADD

        /// <summary>
        /// The two filters get different parameter names because the list count grows between them,
        /// for example Amount0 and Amount1 before the '@' prefix.
        /// </summary>
        public CriteriaFilter AddBetweenValues(CriteriaColumn columnName, object value1, object value2)
        {
            AddRegularFilter(columnName, Comparison.GreaterOrEquals, value1);
            AddRegularFilter(Table.TableName, columnName, Comparison.LessOrEquals, value2);
            return this;
        }

        /// <summary>
        /// Adds the filter as given; the caller must set ParameterName and the other fields the
        /// builders read.
        /// </summary>
        public CriteriaFilter AddRegularFilter(RegularFilter where)
        {
            this.regularfilters.Add(where);
            return this;
        }

        public CriteriaFilter AddRegularFilter(CriteriaColumn columnName, Comparison comp, object paramValue)
        {
            AddRegularFilter(Table.TableName, columnName, comp, paramValue);
            return this;
        }

        public CriteriaFilter AddRegularFilter(string tableName, CriteriaColumn columnName, Comparison comp, object paramValue)
        {
            return AddRegularFilter(tableName, columnName, comp, paramValue, RegularFilter.FilterCondition.AND);
        }

        /// <summary>
        /// Uses SQLName for the expression text, Actual plus the current regular-filter count for
        /// the parameter name, and DataType for the SQL type in buildParameterList. Example: with
        /// two filters already present, a filter on a column whose Actual is Name takes its
        /// parameter name from Name2.
        /// </summary>
        public CriteriaFilter AddRegularFilter(string tableName, CriteriaColumn columnName, Comparison comp, object paramValue, RegularFilter.FilterCondition condition)
        {

            RegularFilter temp = new RegularFilter();
            temp.ColumnName = columnName.SQLName;
            temp.ParameterName = SourceCode.Hosting.Client.BaseAPI.Utility.PrefixParameter(columnName.Actual + this.regularfilters.Count, "@");
            temp.ParameterValue = paramValue;
            temp.Comparison = comp;
            temp.TableName = tableName;
            temp.Condition = condition;
            temp.DbType = columnName.DataType;
            AddRegularFilter(temp);
            return this;
        }

        public CriteriaFilter AddDateFilterAnd(CriteriaColumn columName, DateTime dateStart, DateTime dateEnd)
        {
            AddDateFilterAnd(Table.TableName, columName, dateStart, dateEnd);
            return this;
        }

        public CriteriaFilter AddDateFilterAnd(string tableName, CriteriaColumn columName, DateTime dateStart, DateTime dateEnd)
        {
            AddDateFilterAnd(tableName, columName, dateStart, dateEnd, RegularFilter.FilterCondition.AND);
            return this;
        }

        /// <summary>
        /// Fills an empty TableName from the constructor's table, then appends; parameter names are
        /// kept as given.
        /// </summary>
        public CriteriaFilter AddDateFilterAnd(BetweenDateFilter between)
        {

            if (string.IsNullOrEmpty(between.TableName))
            {
                between.TableName = Table.TableName;
            }
            betweendatefilters.Add(between);
            return this;
        }

        /// <summary>
        /// Start and end names join 'Start' or 'End', the column's Actual and the current
        /// date-filter count, so the first range on Created uses StartCreated0 and EndCreated0
        /// before the '@' prefix.
        /// </summary>
        public CriteriaFilter AddDateFilterAnd(string tableName, CriteriaColumn columName, DateTime dateStart, DateTime dateEnd, RegularFilter.FilterCondition condition)
        {

            BetweenDateFilter between = new BetweenDateFilter();
            between.ColumnName = columName.SQLName;
            between.TableName = tableName;
            between.StartDate = dateStart;
            between.EndDate = dateEnd;
            between.Condition = condition;
            between.StartParameterName = SourceCode.Hosting.Client.BaseAPI.Utility.PrefixParameter("Start" + columName.Actual + betweendatefilters.Count, "@");
            between.EndParameterName = SourceCode.Hosting.Client.BaseAPI.Utility.PrefixParameter("End" + columName.Actual + betweendatefilters.Count, "@");

            AddDateFilterAnd(between);
            return this;
        }
        #endregion

        #endregion
    }
}
