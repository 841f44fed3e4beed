/*
 * Builds the filter and sort criteria of a query on the admin-permission columns: regular
 * comparisons, date ranges and order-by entries, plus the parameter declarations and values that
 * go with them. Each column is looked up in one static CriteriaTable, either by its
 * AdminPermissionFields integer value or by its name. The upper-case fluent methods and the
 * string-driven Build…Query methods all end in AddRegularFilter, AddDateFilterAnd or
 * AddQueryToCollection, which append to regularfilters, betweendatefilters and OrderByCollection.
 * Parameter names carry the list count at the moment of adding, so the order of calls fixes the
 * names that buildParameterList and buildParameterDictionary later read back.
 */
namespace SourceCode.Workflow.Management.Criteria
{
    using System;
    using System.Collections.Generic;
    using System.Data;

    [Serializable]
    public class AdminPermissionCriteriaFilter : AbstractFilter
    {
        #region class fields
        /// <summary>
        /// Column lookup table shared by every instance of this class; it is created on the first
        /// construction and then reused. It is indexed both by the integer value of an
        /// AdminPermissionFields member and by a column name string, and the lookup methods here
        /// treat a null result as an unknown column.
        /// </summary>
        private static CriteriaTable Table;
        #endregion
        #region class constructors
        /// <summary>
        /// SetLists is called first on every construction, before the shared Table is checked. The
        /// filter methods below all depend on regularfilters, betweendatefilters and
        /// OrderByCollection, which they append to.
        /// </summary>
        public AdminPermissionCriteriaFilter()
        {
            SetLists();
            if (Table == null)
            {
                // Built only while Table is still null, so later constructions skip the XML-driven
                // build and use the same instance.
                Table = new CriteriaTable(AdminPermission.AssemblyName, AdminPermission.FilterXML);
            }
        }
        #endregion
        #region Class methods

        /// <summary>
        /// Creates a string representation of the collection filter
        /// </summary>
        public string buildParameterList(bool isFirstPass)
        {
            // The result starts and ends with a single space, so it can be placed between other
            // SQL text without gluing words together.
            string ret = " ";
            string listDivider = "";

            // isFirstPass decides only whether the next entry gets a leading ", ". Passing false
            // makes even the first entry start with a divider, so the result can extend a list the
            // caller has already begun. With true and two valued regular filters, the output is "
            // name0 type, name1 type ".
            foreach (RegularFilter filter in regularfilters)
            {
                if (isFirstPass)
                {
                    listDivider = "";
                }
                else
                {
                    listDivider = ", ";
                }

                // Filters with no value get no declaration and no divider here, but
                // buildParameterDictionary still adds them. The two outputs can therefore differ
                // in count.
                if (filter.ParameterValue != (object)DBNull.Value && filter.ParameterValue != null)
                {
                    ret += listDivider;
                    ret += filter.ParameterName + " " + Utility.GetSqlDBType(filter.DbType);
                    // Cleared only after something is actually written, so a skipped filter with
                    // no value does not use up the divider-free first slot.
                    isFirstPass = false;
                }
            }

            // Date-range filters have no value check here: each one always declares both its start
            // and end parameter, and both are typed as DateTime.
            foreach (BetweenDateFilter filter in betweendatefilters)
            {
                if (isFirstPass)
                {
                    listDivider = "";
                }
                else
                {
                    listDivider = ", ";
                }

                // When no regular filter was written and isFirstPass was true, the first date
                // filter gets no divider. Otherwise ", " separates it from what came before.
                ret += listDivider;

                ret += filter.StartParameterName + " " + Utility.GetSqlDBType(DbType.DateTime);
                ret += ", ";
                ret += filter.EndParameterName + " " + Utility.GetSqlDBType(DbType.DateTime);
                isFirstPass = false;
            }

            ret += " ";
            return ret;
        }

        /// <summary>
        /// Creates a dictionary of name to value pairs
        /// </summary>
        public Dictionary<string, object> buildParameterDictionary()
        {
            // Unlike buildParameterList, every regular filter is included here, even one whose
            // value is null or DBNull. Each date filter adds two entries, start and end, in that
            // order.
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            foreach (RegularFilter filter in regularfilters)
            {
                // Dictionary.Add throws on a repeated key, so parameter names must be unique
                // across both lists. The count suffixes added in AddRegularFilter and
                // AddDateFilterAnd give that for filters built here, but filters passed in
                // directly must provide their own unique names.
                dictionary.Add(filter.ParameterName, filter.ParameterValue);
            }
            foreach (BetweenDateFilter filter in betweendatefilters)
            {
                dictionary.Add(filter.StartParameterName, filter.StartDate);
                dictionary.Add(filter.EndParameterName, filter.EndDate);
            }

            return dictionary;
        }

        /// <summary>
        /// This is a facade method for the AddRegularFilter method
        /// This actually invokes the AddRegularFilter method with an "And" semantic
        /// </summary>
        /// <param name="columnName">Name of the column being filtered on</param>
        /// <param name="paramValue">Value for the column being filtered</param>
        /// <returns></returns>

        public AdminPermissionCriteriaFilter REGULAR_FILTER(AdminPermissionFields columnName, object paramValue)
        {
            // Shortest form: the comparison defaults to Equals. AddRegularFilter then supplies the
            // AND condition. Returning this lets calls be chained.
            AddRegularFilter(columnName, Comparison.Equals, paramValue);
            return this;
        }
        /// <summary>
        /// Same as the overload above, but the caller picks the comparison; the condition still
        /// defaults to AND.
        /// </summary>
        public AdminPermissionCriteriaFilter REGULAR_FILTER(AdminPermissionFields columnName, Comparison comp, object paramValue)
        {
            AddRegularFilter(columnName, comp, paramValue);
            return this;
        }
        /// <summary>
        /// Full form, where the caller also picks whether the filter joins the previous ones with
        /// AND or OR.
        /// </summary>
        public AdminPermissionCriteriaFilter REGULAR_FILTER(AdminPermissionFields columnName, Comparison comp, object paramValue, RegularFilter.FilterCondition condition)
        {
            AddRegularFilter(columnName, comp, paramValue, condition);
            return this;
        }
        /// <summary>
        /// Facade constructor to add an order by to query collection
        /// Defaults to ascending
        /// </summary>
        /// <param name="column">column enumeration</param>
        /// <returns></returns>
        public AdminPermissionCriteriaFilter ORDER_BY(AdminPermissionFields column)
        {
            // Passing no direction means ascending.
            return ORDER_BY(column, CriteriaSortOrder.Ascending);
        }

        /// <summary>
        /// Facade constructor to add an order by to query collection
        /// </summary>
        /// <param name="column">column enumeration</param>
        /// <param name="sortDirection">Ascending or Descending (CriteriaSortOrder.Ascending)</param>
        /// <returns></returns>
        public AdminPermissionCriteriaFilter ORDER_BY(AdminPermissionFields column, CriteriaSortOrder sortDirection)
        {
            // The enum is turned into its integer value to index Table. A value with no matching
            // column throws here, before anything is added.
            CriteriaColumn actualColumn = Table[Convert.ToInt32(column)];
            if (actualColumn == null)
            {
                throw new Exception("Column name could not be resolved");
            }

            // Only Ascending and Descending add an entry. Any other CriteriaSortOrder value leaves
            // the collection unchanged and still returns this.
            if (sortDirection == CriteriaSortOrder.Ascending)
            {
                AddQueryToCollection(OrderBy.Asc(actualColumn));
            }
            else if (sortDirection == CriteriaSortOrder.Descending)
            {
                AddQueryToCollection(OrderBy.Desc(actualColumn));
            }

            return this;
        }

        [Obsolete("Please use ORDER_BY method which takes in the AdminPermissionFields column", false)]
        public AdminPermissionCriteriaFilter ORDER_BY(string orderExpression, bool OrderExpression)
        {
            // The expression is handed to OrderBy.PassedValue as given; no column lookup is done,
            // and the bool argument is not read.
            AddQueryToCollection(OrderBy.PassedValue(orderExpression));
            return this;
        }

        /// <summary>
        /// Every order-by path ends here. The first entry is stored as built, while each later one
        /// has TrimDirective called on it before it is stored, so which call comes first decides
        /// which entry stays untrimmed.
        /// </summary>
        private void AddQueryToCollection(OrderBy orderBy)
        {
            if (OrderByCollection.Count > 0)
            {
                orderBy.TrimDirective();
            }
            OrderByCollection.Add(orderBy);
        }

        #region Date Filter
        /// <summary>
        /// DateTime.Parse reads both strings with the current culture and throws FormatException if
        /// either cannot be parsed. The range is then added with the OR condition.
        /// </summary>
        public AdminPermissionCriteriaFilter OR_DATEFILTER_AND(AdminPermissionFields columName, string dateTimeStart, string dateTimeEnd)
        {
            OR_DATEFILTER(columName, DateTime.Parse(dateTimeStart), DateTime.Parse(dateTimeEnd));
            return this;
        }

        /// <summary>
        /// The string form of DATE_FILTER parses like OR_DATEFILTER_AND but joins with the default
        /// AND condition.
        /// </summary>
        public AdminPermissionCriteriaFilter DATE_FILTER(AdminPermissionFields columName, string dateTimeStart, string dateTimeEnd)
        {
            DATE_FILTER(columName, DateTime.Parse(dateTimeStart), DateTime.Parse(dateTimeEnd));
            return this;
        }

        /// <summary>
        /// Same range filter as DATE_FILTER, but joined to the earlier filters with OR instead of
        /// AND.
        /// </summary>
        public AdminPermissionCriteriaFilter OR_DATEFILTER(AdminPermissionFields columName, DateTime dateStart, DateTime dateEnd)
        {
            AddDateFilterAnd(columName, dateStart, dateEnd, RegularFilter.FilterCondition.OR);
            return this;
        }

        /// <summary>
        /// Parses the passed in 2 datetime string arguments and adds the filter as "[[ColumnName]] BETWEEN @StartColumnName[SetNumber] AND @EndColumnName[SetNumber]"
        /// </summary>
        /// <param name="columName">The name of the column</param>
        /// <param name="dateStart">The start date to filter the results</param>
        /// <param name="dateEnd">The end date to filter the results</param>
        public AdminPermissionCriteriaFilter DATE_FILTER(AdminPermissionFields columName, DateTime dateStart, DateTime dateEnd)
        {
            AddDateFilterAnd(columName, dateStart, dateEnd);
            return this;
        }

        public AdminPermissionCriteriaFilter DATE_FILTER(AdminPermissionFields columName, DateTime dateStart, DateTime dateEnd, RegularFilter.FilterCondition condition)
        {
            AddDateFilterAnd(columName, dateStart, dateEnd, condition);
            return this;
        }

        public AdminPermissionCriteriaFilter DATE_FILTER(string tableName, AdminPermissionFields columName, DateTime dateStart, DateTime dateEnd,
                                        RegularFilter.FilterCondition condition)
        {
            // The range is added exactly as in the overload without tableName, since only the
            // column, dates and condition are passed on.
            AddDateFilterAnd(columName, dateStart, dateEnd, condition);
            return this;
        }
        #endregion

        /// <summary>
        /// Adds two regular filters rather than one date-range filter, so each bound gets its own
        /// parameter and counts toward the regular-filter suffixes.
        /// </summary>
        public AdminPermissionCriteriaFilter BETWEEN_VALUES(AdminPermissionFields columnName, object value1, object value2)
        {
            AddBetweenValues(columnName, value1, value2);

            return this;
        }

        #region Actual Filter Methods on Collection
        /// <summary>
        /// Adds a range to the local generic collection of regular filters
        /// </summary>
        /// <param name="columnName">The columnname to filter against</param>
        /// <param name="value1">The first object value</param>
        /// <param name="value2">The second object value</param>
        public AdminPermissionCriteriaFilter AddBetweenValues(AdminPermissionFields columnName, object value1, object value2)
        {
            // value1 becomes the lower bound (>=) and value2 the upper bound (<=). Both use the
            // AND condition, so the pair keeps only values inside the inclusive range. Each call
            // increases regularfilters.Count, so the two parameter names end in consecutive
            // numbers.
            AddRegularFilter(columnName, Comparison.GreaterOrEquals, value1);
            AddRegularFilter(columnName, Comparison.LessOrEquals, value2);

            return this;
        }

        /// <summary>
        /// Adds a regular filter -- by invoking this method the owner is agreeing to supply all fields needed for this type of filter
        /// </summary>
        /// <param name="where">A regular filter object</param>
        public AdminPermissionCriteriaFilter AddRegularFilter(RegularFilter where)
        {
            // The filter is appended as given, with no column lookup and no parameter-name
            // generation.
            regularfilters.Add(where);
            return this;
        }
        public AdminPermissionCriteriaFilter AddRegularFilter(AdminPermissionFields columnName, Comparison comp, object paramValue)
        {
            // Defaults the join condition to AND.
            return AddRegularFilter(columnName, comp, paramValue, RegularFilter.FilterCondition.AND);
        }
        public AdminPermissionCriteriaFilter AddRegularFilter(AdminPermissionFields columnName, Comparison comp, object paramValue, RegularFilter.FilterCondition condition)
        {
            RegularFilter regularFilter = new RegularFilter();
            // Resolves the enum through its integer value; an unknown column throws before the
            // filter is added.
            CriteriaColumn actualColumn = Table[Convert.ToInt32(columnName)];
            if (actualColumn == null)
            {
                throw new Exception("Column name could not be resolved");
            }

            // The column's SQLName is what the filter compares against, while its Actual value is
            // used to build the parameter name below.
            regularFilter.ColumnName = actualColumn.SQLName;
            // The suffix is the number of regular filters already held, read before this one is
            // added, so names go 0, 1, 2… within the list. That numbering keeps two filters on the
            // same column from sharing a parameter name.
            regularFilter.ParameterName = Utility.PrefixParameter(actualColumn.Actual + regularfilters.Count, "@");
            regularFilter.ParameterValue = paramValue;
            regularFilter.Comparison = comp;
            regularFilter.Condition = condition;
            // The column's own DataType is stored with the filter. buildParameterList later turns
            // it into the SQL type declaration through Utility.GetSqlDBType.
            regularFilter.DbType = actualColumn.DataType;

            AddRegularFilter(regularFilter);
            return this;
        }

        /// <summary>
        /// Adds an between date filter to the local generic collection of betweendate filters
        /// </summary>
        /// <param name="between">A between date filter object</param>
        public AdminPermissionCriteriaFilter AddDateFilterAnd(BetweenDateFilter between)
        {
            // Appended as given; names and Position must already be set by the caller.
            betweendatefilters.Add(between);
            return this;
        }

        public AdminPermissionCriteriaFilter AddDateFilterAnd(AdminPermissionFields columName, DateTime dateStart, DateTime dateEnd)
        {
            // Defaults the join condition to AND.
            AddDateFilterAnd(columName, dateStart, dateEnd, RegularFilter.FilterCondition.AND);
            return this;
        }
        public AdminPermissionCriteriaFilter AddDateFilterAnd(AdminPermissionFields columName, DateTime dateStart, DateTime dateEnd, RegularFilter.FilterCondition condition)
        {
            BetweenDateFilter dateFilter = new BetweenDateFilter();
            // Resolved the same way as for regular filters; an unknown column throws before
            // anything is added.
            CriteriaColumn actualColumn = Table[Convert.ToInt32(columName)];
            if (actualColumn == null)
            {
                throw new Exception("Column name could not be resolved");
            }

            dateFilter.ColumnName = actualColumn.SQLName;
            dateFilter.StartDate = dateStart;
            dateFilter.EndDate = dateEnd;
            dateFilter.Condition = condition;
            // Both names use the current count of date filters before this one is added, so a
            // second range on a column whose Actual is Created gets StartCreated1 and EndCreated1
            // before prefixing. The Start and End prefixes keep a range's two names apart from
            // each other.
            dateFilter.StartParameterName = Utility.PrefixParameter("Start" + actualColumn.Actual + betweendatefilters.Count, "@");
            dateFilter.EndParameterName = Utility.PrefixParameter("End" + actualColumn.Actual + betweendatefilters.Count, "@");
            // Records how many regular filters existed when this range was added, which ties the
            // range to its place in the order of regular filters.
            dateFilter.Position = regularfilters.Count;

            AddDateFilterAnd(dateFilter);
            return this;
        }
        #endregion
        #region Static Methods

        public static string GetComparisonOperator(Comparison comp)
        {
            // Delegates to the RegularFilter static method of the same name.
            return RegularFilter.GetComparisonOperator(comp);
        }

        public static AdminPermissionFields ResolveCriteriaField(int Field)
        {
            // Enum.Parse accepts the number's string form, so an integer with no named member
            // still yields a cast value instead of throwing. Later column lookups on such a value
            // hit the unknown-column exception.
            return (AdminPermissionFields)Enum.Parse(typeof(AdminPermissionFields), Field.ToString());
        }

        public static CriteriaSortOrder ResolveSortDirection(string Field)
        {
            // "asc" and "desc" match in any case. Anything else must be a member name such as
            // Ascending, parsed case-sensitively, and throws if it is none. A null Field throws at
            // ToUpper.
            if (Field.ToUpper() == "ASC")
            {
                return CriteriaSortOrder.Ascending;
            }
            else if (Field.ToUpper() == "DESC")
            {
                return CriteriaSortOrder.Descending;
            }
            else
            {
                return (CriteriaSortOrder)Enum.Parse(typeof(CriteriaSortOrder), Field);
            }
        }

        #region Query Builder Methods
        /// <summary>
        /// Calls the AddOrderBy method using the passed in order expression and sortDirectionString 
        /// -- the sortDirectionString will be resolved and then feed into the AddOrderBy(expr, dir) method
        /// </summary>
        /// <param name="columName">The column name on which this filter will be added to</param>
        /// <param name="SortDirectionString">The sort direction in string form</param>
        public void BuildOrderByQuery(string ColumnName, string SortDirectionString)
        {
            // Looked up by name here, not by enum value. The column's EnumValue then turns it back
            // into AdminPermissionFields, so ORDER_BY can look it up again by number.
            CriteriaColumn actualColumn = Table[ColumnName];
            if (actualColumn != null)
            {
                AdminPermissionFields column = ResolveCriteriaField(actualColumn.EnumValue);
                CriteriaSortOrder sortDir = ResolveSortDirection(SortDirectionString);
                this.ORDER_BY(column, sortDir);
            }
            else
            {
                throw new Exception("Filter column could not resolve");
            }
        }

        /// <summary>
        /// Builds a regular filter by Resolving all parameter values and invoking the FilterUtility.ResolveOperatorAddOn method to resolve the 
        /// Comparison enum
        /// Then adds a new Regular Filter to the filter collection
        /// </summary>
        /// <param name="columName">column name to filter against</param>
        /// <param name="Condition">string reprensetation of the Filter Condition</param>
        /// <param name="OperatorValue">string representation of the Comparison Enum</param>
        /// <param name="ParameterValue">string representation of the Parameter Value</param>
        public void BuildRegularQuery(string ColumnName, string Condition,
            string OperatorValue, object ParameterValue)
        {
            // Turns the string parts of a filter request (column name, condition, operator text
            // and value) into typed filters. Which filter methods are called depends on the
            // column's DataType, the resolved operator and the value.
            CriteriaColumn actualColumn = Table[ColumnName];
            if (actualColumn == null)
            {
                throw new Exception("Filter Criteria Column could not resolve");
            }

            // Resolve the Column Enumeration
            AdminPermissionFields columName = ResolveCriteriaField(actualColumn.EnumValue);
            // Resolve string Condition to an enum type
            RegularFilter.FilterCondition filterCondition = CriteriaColumn.ResolveCondition(Condition);
            // Resolve string Operator to an enum type
            Comparison @operator = actualColumn.GetActualOperator(OperatorValue);
            // Based on the above resolved enum type -- 
            // Resolve the AddOn operatorv alue -- this is a parameter that is added to the query such as LIKE %x%
            object operatorAddOn = actualColumn.FindOperatorAddOn(@operator, ParameterValue);
            // Resolve the data type of this column
            System.Data.DbType dataType = actualColumn.DataType;

            // Date columns accept either a named period (Today, Yesterday, This Week, Last Week,
            // This Month, Last Month) or a literal date. For a named period, the column resolves
            // "Begin …" and "End …" strings to the bounds of that period.
            if (dataType == System.Data.DbType.Date)
            {
                switch (operatorAddOn.ToString())
                {
                    case "Today":
                        // Equals and Between both become a range from the start to the end of the
                        // period.
                        if (@operator == Comparison.Between || @operator == Comparison.Equals)
                        {
                            this.DATE_FILTER(columName, Convert.ToDateTime(actualColumn.ResolveValue("Begin Today", true)),
                                Convert.ToDateTime(actualColumn.ResolveValue("End Today", true)), filterCondition);

                        }
                        else if (@operator == Comparison.NotEquals)
                        {
                            // Not-equal becomes two regular filters: after the period's end, then
                            // OR before its start. The first keeps the default AND condition
                            // instead of the requested one.
                            this.REGULAR_FILTER(columName, Comparison.GreaterThan,
                                Convert.ToDateTime(actualColumn.ResolveValue("End Today", true)));
                            this.REGULAR_FILTER(columName, Comparison.LessThan,
                                Convert.ToDateTime(actualColumn.ResolveValue("Begin Today", true)),
                                    RegularFilter.FilterCondition.OR);
                        }
                        else if (@operator == Comparison.LessOrEquals || @operator == Comparison.GreaterThan)
                        {
                            // Both of these compare against the end of the period, so "on or
                            // before today" takes in all of today and "after today" starts
                            // tomorrow.
                            this.REGULAR_FILTER(columName, @operator,
                                Convert.ToDateTime(actualColumn.ResolveValue("End Today", true)), filterCondition);
                        }
                        else if (@operator == Comparison.GreaterOrEquals || @operator == Comparison.LessThan)
                        {
                            // Both of these compare against the start of the period, so "on or
                            // after today" takes in all of today and "before today" ends at its
                            // start.
                            this.REGULAR_FILTER(columName, @operator,
                               Convert.ToDateTime(actualColumn.ResolveValue("Begin Today", true)), filterCondition);
                        }
                        else
                        {
                            // Any other operator is compared against the start of the period.
                            this.REGULAR_FILTER(columName, @operator,
                               Convert.ToDateTime(actualColumn.ResolveValue("Begin Today", true)), filterCondition);

                        }
                        break;

                    // Same operator mapping as Today, applied to the bounds of yesterday.
                    case "Yesterday":
                        if (@operator == Comparison.Between || @operator == Comparison.Equals)
                        {
                            this.DATE_FILTER(columName, Convert.ToDateTime(actualColumn.ResolveValue("Begin Yesterday", true))
                                , Convert.ToDateTime(actualColumn.ResolveValue("End Yesterday", true)), filterCondition);

                        }
                        else if (@operator == Comparison.NotEquals)
                        {
                            this.REGULAR_FILTER(columName, Comparison.GreaterThan,
                                Convert.ToDateTime(actualColumn.ResolveValue("End Yesterday", true)));
                            this.REGULAR_FILTER(columName, Comparison.LessThan,
                                Convert.ToDateTime(actualColumn.ResolveValue("Begin Yesterday", true)), RegularFilter.FilterCondition.OR);
                        }
                        else if (@operator == Comparison.LessOrEquals || @operator == Comparison.GreaterThan)
                        {
                            this.REGULAR_FILTER(columName, @operator,
                                Convert.ToDateTime(actualColumn.ResolveValue("End Yesterday", true)), filterCondition);
                        }
                        else if (@operator == Comparison.GreaterOrEquals || @operator == Comparison.LessThan)
                        {
                            this.REGULAR_FILTER(columName, @operator,
                               Convert.ToDateTime(actualColumn.ResolveValue("Begin Yesterday", true)), filterCondition);
                        }
                        else
                        {
                            this.REGULAR_FILTER(columName, @operator,
                               Convert.ToDateTime(actualColumn.ResolveValue("Begin Yesterday", true)), filterCondition);

                        }
                        break;

                    // Same operator mapping as Today, applied to the bounds of the current week.
                    case "This Week":
                        if (@operator == Comparison.Between || @operator == Comparison.Equals)
                        {
                            this.DATE_FILTER(columName, Convert.ToDateTime(actualColumn.ResolveValue("Begin This Week", true)),
                                Convert.ToDateTime(actualColumn.ResolveValue("End This Week", true)), filterCondition);

                        }
                        else if (@operator == Comparison.NotEquals)
                        {
                            this.REGULAR_FILTER(columName, Comparison.GreaterThan,
                                Convert.ToDateTime(actualColumn.ResolveValue("End This Week", true)));
                            this.REGULAR_FILTER(columName, Comparison.LessThan,
                                Convert.ToDateTime(actualColumn.ResolveValue("Begin This Week", true)), RegularFilter.FilterCondition.OR);
                        }
                        else if (@operator == Comparison.LessOrEquals || @operator == Comparison.GreaterThan)
                        {
                            this.REGULAR_FILTER(columName, @operator,
                                Convert.ToDateTime(actualColumn.ResolveValue("End This Week", true)), filterCondition);
                        }
                        else if (@operator == Comparison.GreaterOrEquals || @operator == Comparison.LessThan)
                        {
                            this.REGULAR_FILTER(columName, @operator,
                               Convert.ToDateTime(actualColumn.ResolveValue("Begin This Week", true)), filterCondition);
                        }
                        else
                        {
                            this.REGULAR_FILTER(columName, @operator,
                               Convert.ToDateTime(actualColumn.ResolveValue("Begin This Week", true)), filterCondition);

                        }
                        break;

                    // Same operator mapping as Today, applied to the bounds of the previous week.
                    case "Last Week":
                        if (@operator == Comparison.Between || @operator == Comparison.Equals)
                        {
                            this.DATE_FILTER(columName, Convert.ToDateTime(actualColumn.ResolveValue("Begin Last Week", true)),
                                Convert.ToDateTime(actualColumn.ResolveValue("End Last Week", true)), filterCondition);

                        }
                        else if (@operator == Comparison.NotEquals)
                        {
                            this.REGULAR_FILTER(columName, Comparison.GreaterThan,
                                Convert.ToDateTime(actualColumn.ResolveValue("End Last Week", true)));
                            this.REGULAR_FILTER(columName, Comparison.LessThan,
                                Convert.ToDateTime(actualColumn.ResolveValue("Begin Last Week", true)), RegularFilter.FilterCondition.OR);
                        }
                        else if (@operator == Comparison.LessOrEquals || @operator == Comparison.GreaterThan)
                        {
                            this.REGULAR_FILTER(columName, @operator,
                                Convert.ToDateTime(actualColumn.ResolveValue("End Last Week", true)), filterCondition);
                        }
                        else if (@operator == Comparison.GreaterOrEquals || @operator == Comparison.LessThan)
                        {
                            this.REGULAR_FILTER(columName, @operator,
                               Convert.ToDateTime(actualColumn.ResolveValue("Begin Last Week", true)), filterCondition);
                        }
                        else
                        {
                            this.REGULAR_FILTER(columName, @operator,
                               Convert.ToDateTime(actualColumn.ResolveValue("Begin Last Week", true)), filterCondition);

                        }
                        break;

                    // Same operator mapping as Today, applied to the bounds of the current month.
                    case "This Month":
                        if (@operator == Comparison.Between || @operator == Comparison.Equals)
                        {
                            this.DATE_FILTER(columName, Convert.ToDateTime(actualColumn.ResolveValue("Begin This Month", true)),
                                Convert.ToDateTime(actualColumn.ResolveValue("End This Month", true)), filterCondition);

                        }
                        else if (@operator == Comparison.NotEquals)
                        {
                            this.REGULAR_FILTER(columName, Comparison.GreaterThan,
                                Convert.ToDateTime(actualColumn.ResolveValue("End This Month", true)));
                            this.REGULAR_FILTER(columName, Comparison.LessThan,
                                Convert.ToDateTime(actualColumn.ResolveValue("Begin This Month", true)), RegularFilter.FilterCondition.OR);
                        }
                        else if (@operator == Comparison.LessOrEquals || @operator == Comparison.GreaterThan)
                        {
                            this.REGULAR_FILTER(columName, @operator,
                                Convert.ToDateTime(actualColumn.ResolveValue("End This Month", true)), filterCondition);
                        }
                        else if (@operator == Comparison.GreaterOrEquals || @operator == Comparison.LessThan)
                        {
                            this.REGULAR_FILTER(columName, @operator,
                               Convert.ToDateTime(actualColumn.ResolveValue("Begin This Month", true)), filterCondition);
                        }
                        else
                        {
                            this.REGULAR_FILTER(columName, @operator,
                               Convert.ToDateTime(actualColumn.ResolveValue("Begin This Month", true)), filterCondition);

                        }
                        break;

                    // Same operator mapping as Today, applied to the bounds of the previous month.
                    case "Last Month":
                        if (@operator == Comparison.Between || @operator == Comparison.Equals)
                        {
                            this.DATE_FILTER(columName, Convert.ToDateTime(actualColumn.ResolveValue("Begin Last Month", true)),
                                Convert.ToDateTime(actualColumn.ResolveValue("End Last Month", true)), filterCondition);

                        }
                        else if (@operator == Comparison.NotEquals)
                        {
                            this.REGULAR_FILTER(columName, Comparison.GreaterThan,
                                Convert.ToDateTime(actualColumn.ResolveValue("End Last Month", true)));
                            this.REGULAR_FILTER(columName, Comparison.LessThan,
                                Convert.ToDateTime(actualColumn.ResolveValue("Begin Last Month", true)), RegularFilter.FilterCondition.OR);
                        }
                        else if (@operator == Comparison.LessOrEquals || @operator == Comparison.GreaterThan)
                        {
                            this.REGULAR_FILTER(columName, @operator,
                                Convert.ToDateTime(actualColumn.ResolveValue("End Last Month", true)), filterCondition);
                        }
                        else if (@operator == Comparison.GreaterOrEquals || @operator == Comparison.LessThan)
                        {
                            this.REGULAR_FILTER(columName, @operator,
                               Convert.ToDateTime(actualColumn.ResolveValue("Begin Last Month", true)), filterCondition);
                        }
                        else
                        {
                            this.REGULAR_FILTER(columName, @operator,
                               Convert.ToDateTime(actualColumn.ResolveValue("Begin Last Month", true)), filterCondition);

                        }
                        break;

                    // The value is not a named period; it is treated as a literal date, or as two
                    // dates joined by '^' for Between.
                    default:
                        // Custom Date Comparison

                        // Strip the time components when present
                        string[] tempDate = operatorAddOn.ToString().Split(' ');

                        // Only values that split into three or more space-separated parts, such as
                        // a date followed by a time and an AM/PM marker, are cut down to their
                        // first part. A value with one or two parts is kept whole.
                        if (tempDate.GetUpperBound(0) > 1)
                        {
                            operatorAddOn = tempDate[0];
                        }

                        // Prepare the Operator comparison within the request table
                        switch (@operator)
                        {
                            case Comparison.Equals:
                                // A single day becomes a range from the day's start time to its
                                // end time. Both strings are parsed with Convert.ToDateTime, which
                                // throws FormatException if the date text cannot be read.
                                this.DATE_FILTER(columName, Convert.ToDateTime(operatorAddOn + " 00:00:00 AM"),
                                    Convert.ToDateTime(operatorAddOn + " 23:59:59 PM"), filterCondition);
                                break;

                            case Comparison.NotEquals:
                                // Same two-filter shape as the named periods: after the day's end,
                                // then OR before its start, the first with the default AND
                                // condition.
                                this.REGULAR_FILTER(columName, Comparison.GreaterThan,
                                    Convert.ToDateTime(operatorAddOn + " 23:59:59 PM"));
                                this.REGULAR_FILTER(columName, Comparison.LessThan,
                                    Convert.ToDateTime(operatorAddOn + " 00:00:00 AM"), RegularFilter.FilterCondition.OR);
                                break;

                            case Comparison.Between:
                                // Between expects "start^end". The start date is extended to the
                                // start of its day and the end date to the end of its day. With no
                                // '^' in the value, tstr[1] does not exist and an
                                // IndexOutOfRangeException is thrown.
                                string[] tstr = (operatorAddOn.ToString()).Split('^');

                                this.DATE_FILTER(columName, Convert.ToDateTime(tstr[0] + " 00:00:00 AM"),
                                    Convert.ToDateTime(tstr[1] + " 23:59:59 PM"), filterCondition);
                                break;

                            case Comparison.GreaterThan:
                                // For these single-bound operators the value is passed on as a
                                // date-plus-time string, not a DateTime, and the default AND
                                // condition is used. GreaterThan is measured from the end of the
                                // day.
                                this.REGULAR_FILTER(columName, @operator, operatorAddOn + " 23:59:59 PM");
                                break;

                            case Comparison.GreaterOrEquals:
                                // GreaterOrEquals is measured from the start of the day, so the
                                // whole day is included.
                                this.REGULAR_FILTER(columName, @operator, operatorAddOn + " 00:00:00 AM");
                                break;

                            case Comparison.LessThan:
                                // LessThan is measured from the start of the day, so the whole day
                                // is excluded.
                                this.REGULAR_FILTER(columName, @operator, operatorAddOn + " 00:00:00 AM");
                                break;

                            case Comparison.LessOrEquals:
                                // LessOrEquals is measured from the end of the day, so the whole
                                // day is included.
                                this.REGULAR_FILTER(columName, @operator, operatorAddOn + " 23:59:59 PM");
                                break;

                            default:
                                // Any other operator gets the date text as it stands, with no time
                                // added.
                                this.REGULAR_FILTER(columName, @operator, operatorAddOn);
                                break;
                        }
                        break;
                }
            }
            else if (dataType == System.Data.DbType.Int32)
            {
                // For integer columns, Between expects "low^high". Both halves are passed to
                // BETWEEN_VALUES as strings and become a >= and <= pair joined with AND.
                if (@operator == Comparison.Between)
                {
                    string[] tstr = (operatorAddOn.ToString()).Split('^');
                    this.BETWEEN_VALUES(columName, (object)tstr[0], (object)tstr[1]);
                }
                else
                {
                    // Any other integer operator gets its value through the column's ResolveValue
                    // with false, the same call used for every non-date, non-integer column below.
                    this.REGULAR_FILTER(columName, @operator,
                                            actualColumn.ResolveValue(operatorAddOn, false), filterCondition);
                }
            }
            else
            {
                // Every column type other than Date and Int32 takes this single-filter path, with
                // the requested operator and condition.
                this.REGULAR_FILTER(columName, @operator,
                                            actualColumn.ResolveValue(operatorAddOn, false), filterCondition);
            }
        }
        #endregion
        #endregion
        #endregion
    }
}
