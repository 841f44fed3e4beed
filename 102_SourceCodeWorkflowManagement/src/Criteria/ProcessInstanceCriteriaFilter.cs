/*
 * Collects query criteria for process instances through chained methods and turns them into
 * parameter declarations and values. Each add resolves a ProcessInstanceFields value or column
 * name through a CriteriaTable shared by all instances. It then appends a RegularFilter, a
 * BetweenDateFilter or an OrderBy to lists held by the base class, naming parameters from the
 * column and the current list count. buildParameterList and buildParameterDictionary read those
 * lists afterwards, so every filter must be added before they are called. BuildRegularQuery and
 * BuildOrderByQuery accept column, condition, operator and sort text, and expand relative date
 * keywords and plain dates into day-bounded ranges or comparisons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;

using SourceCode.Workflow.Management;
using SourceCode.Workflow.Management.Criteria;


namespace SourceCode.Workflow.Management.Criteria
{
	#region ProcessInstanceCriteriaFilter
    
    /// <summary>
	/// Serializable criteria filter for getting and filtering process instance collections.
	/// The default constructor loads the criteria table of ProcessInstance columns.
	/// </summary>
    [System.Serializable]
	public class ProcessInstanceCriteriaFilter : AbstractFilter
	{
        #region Static Fields Table

        /// <summary>
        /// Created by the first constructor call and then reused by every instance. The static
        /// ResolveCriteriaField(string) reads it too, so at least one instance must have been
        /// constructed before that method is called.
        /// </summary>
        private static CriteriaTable Table = null;


        #endregion


        /// <summary>
		/// Default constructor for the ProcessInstance Criteria Filter. Loads the criteria table 
        /// for the ProcessInstance columns.
		/// </summary>
		public ProcessInstanceCriteriaFilter()
		{
            SetLists();
            // Only the first instance builds the table from ProcessInstance.AssemblyName and
            // ProcessInstance.FilterXML; later instances find it set and skip this.
            if (Table == null)
            {
                Table = new CriteriaTable(ProcessInstance.AssemblyName, ProcessInstance.FilterXML);
            }
		}

        /// <summary>
        /// Reads in the regular and datetimefilters to build a parameter list 
        /// usuable in the semantics of the target technology (ie T-SQL stored procedure)
        /// </summary>
        /// <param name="isFirstPass"></param>
        /// <returns></returns>
        public string buildParameterList(bool isFirstPass)
        {
            // The result starts and ends with a single space. isFirstPass decides the first
            // separator: when true, the first emitted parameter has no leading comma; when false,
            // every parameter, including the first, is preceded by ", " so the result can follow
            // an existing list. Example: with isFirstPass true, one regular filter @Status0 with a
            // value and one date filter @StartX0/@EndX0 give " @Status0 T, @StartX0 D, @EndX0 D ",
            // where T and D are whatever Utility.GetSqlDBType returns for each type.
            string parameterlist = " ";
            string separator = "";

            foreach (RegularFilter tRule in regularfilters)
            {
                if (isFirstPass)
                    separator = "";
                else
                    separator = ", ";
                // Filters whose value is null or DBNull are left out of the declaration.
                // isFirstPass then stays unchanged, so the next declared parameter still gets the
                // right separator.
                if (tRule.ParameterValue != DBNull.Value && tRule.ParameterValue != null)
                {
                    parameterlist += separator;
                    parameterlist += tRule.ParameterName + " " + Utility.GetSqlDBType(tRule.DbType);
                    isFirstPass = false;
                }
            }//end "other" fields
            // Each date filter always declares both its start and end parameters as DateTime,
            // whatever dates it holds, and the ", " between the pair is always written.
            foreach (BetweenDateFilter tRule in betweendatefilters)
            {
                if (isFirstPass)
                    separator = "";
                else
                    separator = ", ";
                parameterlist += separator;
                parameterlist += tRule.StartParameterName + " " + Utility.GetSqlDBType(DbType.DateTime);
                parameterlist += ", ";
                parameterlist += tRule.EndParameterName + " " + Utility.GetSqlDBType(DbType.DateTime);
                isFirstPass = false;
            }

            parameterlist += " ";
            return parameterlist;
        }//end method()                



        /// <summary>
        /// Builds a dictionary containing all parameters and their actual values.
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, object> buildParameterDictionary()
        {
            // Keys are the parameter names exactly as stored on the filters. Dictionary.Add throws
            // ArgumentException on a repeated name. Names built by AddRegularFilter and
            // AddDateFilterAnd carry the list count, but filters passed in whole through the
            // single-argument overloads keep whatever name they were given.
            Dictionary<string, object> paramDictionary =
                new Dictionary<string, object>();
            
            foreach (RegularFilter rule in regularfilters)
            {
                // Every regular filter is included, even one with a null or DBNull value that
                // buildParameterList leaves undeclared.
                paramDictionary.Add(rule.ParameterName, rule.ParameterValue);
            }

            
            foreach (BetweenDateFilter rule in betweendatefilters)
            {
                // A date filter contributes two entries: its start and end dates under their
                // separate parameter names.
                paramDictionary.Add(rule.StartParameterName, rule.StartDate);
                paramDictionary.Add(rule.EndParameterName, rule.EndDate);
            }
            
            return paramDictionary;
        }

        private void AddBetweenString(BetweenDateFilter between, ref string where)
        {
            where += (@" " + Enum.GetName(typeof(RegularFilter.FilterCondition),
                                        between.Condition) + @" " +
                                        between.ColumnName + @" BETWEEN " +
                                        between.StartParameterName + " AND " +
                                        between.EndParameterName);
        }

        /// <summary>
        /// Quickly adds a filter where the column equals the given value.
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="paramValue"></param>
        public ProcessInstanceCriteriaFilter REGULAR_FILTER(ProcessInstanceFields columnName, object paramValue)
        {
            // Uses the AND condition through the three-argument AddRegularFilter.
            this.AddRegularFilter(columnName, Comparison.Equals, paramValue);
            return this;
        }

        /// <summary>
        /// Like the two-argument form but with the given comparison; the condition is still AND.
        /// </summary>
        public ProcessInstanceCriteriaFilter REGULAR_FILTER(ProcessInstanceFields columnName, Comparison comp, object paramValue)
        {
            this.AddRegularFilter(columnName, comp, paramValue);
            return this;
        }          

        /// <summary>
        /// Passes the condition through unchanged, which is how BuildRegularQuery adds pairs marked
        /// AND_OPEN and OR_CLOSE.
        /// </summary>
        public ProcessInstanceCriteriaFilter REGULAR_FILTER(ProcessInstanceFields columnName, Comparison comp, object paramValue, 
            RegularFilter.FilterCondition condition)
        {
            this.AddRegularFilter(columnName, comp, paramValue, condition);
            return this;
        }

        /// <summary>
        /// Same as ORDER_BY(column, CriteriaSortOrder.Ascending)
        /// </summary>
        /// <param name="column"></param>
        /// <returns></returns>
        public ProcessInstanceCriteriaFilter ORDER_BY(ProcessInstanceFields column)
        {
            return ORDER_BY(column, CriteriaSortOrder.Ascending);
        }//end method()

        /// <summary>
        /// Adds a column to the order by statement.
        /// </summary>
        /// <param name="column">The field to order by.</param>
        /// <param name="sortDirection">CriteriaSortOrder.Ascending/Descending</param>
        public ProcessInstanceCriteriaFilter ORDER_BY(ProcessInstanceFields column, CriteriaSortOrder sortDirection)
        {
            // The enum value's integer is the table index. A column the table cannot supply raises
            // a general Exception here, before anything is added.
            CriteriaColumn field = Table[Convert.ToInt32(column)];
            if (field == null)
            {
                throw new Exception("Column name could not be resolved");
            }
            
            // A sortDirection that is neither Ascending nor Descending adds nothing, yet the
            // filter is still returned for chaining.
            if (sortDirection == CriteriaSortOrder.Ascending)
            {
                this.AddQueryToCollection(OrderBy.Asc(field));
            }
            else if(sortDirection == CriteriaSortOrder.Descending )
            {
                this.AddQueryToCollection(OrderBy.Desc(field));
            }
            return this;
        }//end method()
       
        /// <summary>
        /// Adds an order by string to the collection. If the collection is greater than 0 then
        /// the directive is trimmed from the expression.
        /// </summary>
        /// <param name="orderExpression"></param>
        /// <param name="OrderExpression"></param>
        [Obsolete("Please use ORDER_BY method which takes in the ProcessInstanceFields column", false)]
        public ProcessInstanceCriteriaFilter ORDER_BY(string orderExpression, bool OrderExpression)
        {
            // The expression goes in as given through OrderBy.PassedValue, with no column lookup.
            this.AddQueryToCollection(OrderBy.PassedValue(orderExpression));
            return this;
        }//end method()

        private void AddQueryToCollection(OrderBy orderBy)
        {
            // Only an entry added to an empty collection keeps its directive; TrimDirective runs
            // on every later one. The first ORDER_BY call therefore behaves differently from the
            // rest, and OrderByCollection keeps the entries in call order.
            if (this.OrderByCollection.Count > 0)
            {
                orderBy.TrimDirective();
            }
            this.OrderByCollection.Add(orderBy);
        }


        /// <summary>
        /// DateTime.Parse reads both strings with the current culture and throws FormatException on
        /// text it cannot read. The range is then added with the OR condition.
        /// </summary>
        public ProcessInstanceCriteriaFilter OR_DATEFILTER_AND(ProcessInstanceFields columName, string dateTimeStart, string dateTimeEnd)
        {
            this.OR_DATEFILTER(columName, System.DateTime.Parse(dateTimeStart), System.DateTime.Parse(dateTimeEnd));
            return this;
        }
        /// <summary>
        /// Same parsing as OR_DATEFILTER_AND, but the range is added with AND.
        /// </summary>
        public ProcessInstanceCriteriaFilter DATE_FILTER(ProcessInstanceFields columName, string dateTimeStart, string dateTimeEnd)
        {
            this.DATE_FILTER(columName, System.DateTime.Parse(dateTimeStart), System.DateTime.Parse(dateTimeEnd));
            return this;
        }
               
		/// <summary>
		/// Adds an OR date filter to the collection where two dates equate to a between clause. DateTime.MinValue or
        /// DateTime.MaxValue are good values to use for fuzzy logic.
		/// </summary>
		/// <param name="columName">Name of the date column.</param>
		/// <param name="dateStart">Start date to filter</param>
		/// <param name="dateEnd">End date to filter</param>
		public ProcessInstanceCriteriaFilter OR_DATEFILTER(ProcessInstanceFields columName, DateTime dateStart, DateTime dateEnd)
		{
			// The OR condition joins this range to the criteria added before it.
			this.AddDateFilterAnd(columName, dateStart, dateEnd, RegularFilter.FilterCondition.OR);
            return this;
		}

		/// <summary>
		/// Sets the final value of the date filter add on
		/// </summary>
		/// <param name="columName">Name of the column.</param>
		/// <param name="dateStart">Start date to filter by.</param>
		/// <param name="dateEnd">End date to filter by.</param>
		public ProcessInstanceCriteriaFilter DATE_FILTER(ProcessInstanceFields columName, DateTime dateStart, DateTime dateEnd)
		{
			// Defaults the condition to AND.
			this.AddDateFilterAnd(columName, dateStart, dateEnd);
            return this;
		}//end method()

        /// <summary>
        /// Sets the final value of the date filter add on
        /// </summary>
        /// <param name="columName">Name of the column.</param>
        /// <param name="dateStart">Start date to filter by.</param>
        /// <param name="dateEnd">End date to filter by.</param>
        /// <param name="condition">Support AND, OR, AND_OPEN, OR_OPEN</param>
        public ProcessInstanceCriteriaFilter DATE_FILTER(ProcessInstanceFields columName, DateTime dateStart, DateTime dateEnd, RegularFilter.FilterCondition condition)
        {
            this.AddDateFilterAnd(columName, dateStart, dateEnd, condition);
            return this;
        }//end method()

        public ProcessInstanceCriteriaFilter DATE_FILTER(string tableName, ProcessInstanceFields columName, DateTime dateStart, DateTime dateEnd, RegularFilter.FilterCondition condition)
        {
            this.AddDateFilterAnd(columName, dateStart, dateEnd, condition);
            return this;
        }//end method()

        public ProcessInstanceCriteriaFilter BETWEEN_VALUES(ProcessInstanceFields columnName, object value1, object value2)
        {
            this.AddBetweenValues(columnName, value1, value2);
            return this;
        }

        /// <summary>
        /// Adds a between filter to the collection.
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="value1"></param>
        /// <param name="value2"></param>
        public ProcessInstanceCriteriaFilter AddBetweenValues(ProcessInstanceFields columnName, object value1, object value2)
        {
            // The range becomes two AND regular filters, >= value1 then <= value2, so both ends
            // are inclusive. If three regular filters are already present for column X, the two
            // new parameter names end in 3 and 4.
            this.AddRegularFilter(  columnName, Comparison.GreaterOrEquals, value1);
            this.AddRegularFilter(columnName, Comparison.LessOrEquals, value2);
            return this;
        }


        public ProcessInstanceCriteriaFilter AddRegularFilter(RegularFilter where)
        {
            // Appended as given, with no table lookup and no renaming, so the caller owns the
            // parameter name and DbType.
            this.regularfilters.Add(where);
            return this;
        }
        public ProcessInstanceCriteriaFilter AddRegularFilter(ProcessInstanceFields columnName, Comparison comp, object paramValue)
        {
            return this.AddRegularFilter(columnName, comp, paramValue, RegularFilter.FilterCondition.AND);
        }
        
        public ProcessInstanceCriteriaFilter AddRegularFilter(ProcessInstanceFields columnName, Comparison comp, object paramValue, RegularFilter.FilterCondition condition)
        {
            RegularFilter filter = new RegularFilter();
            // Same integer lookup as ORDER_BY; an unresolved column throws before anything is
            // added.
            CriteriaColumn column = Table[Convert.ToInt32(columnName)];
            if (column == null)
            {
                throw new Exception("Column name could not be resolved");
            }
            filter.ColumnName= column.SQLName;
            // The name is column.Actual plus the number of regular filters already held, passed to
            // Utility.PrefixParameter with "@". Because the count grows with each add, filtering
            // one column twice yields names ending in 0 and 1 rather than a clash.
            filter.ParameterName = Utility.PrefixParameter(column.Actual + regularfilters.Count.ToString(), "@");
            filter.ParameterValue= paramValue;
            filter.Comparison= comp;
            filter.Condition= condition;
            // buildParameterList declares this parameter with the column's DbType, not the type of
            // the value.
            filter.DbType= column.DataType;

            this.AddRegularFilter(filter);
            return this;
        }
        
        public ProcessInstanceCriteriaFilter AddDateFilterAnd(BetweenDateFilter between)
        {
            // Appended whatever its condition, despite the method name; the caller supplies the
            // parameter names and Position.
            this.betweendatefilters.Add(between);
            return this;
        }

        /// <summary>
        /// Adds an AND date filter to the collection where two dates equate to a between clause.
        /// </summary>
        /// <param name="columName">Name of the date column.</param>
        /// <param name="dateStart">Star date to filter</param>
        /// <param name="dateEnd">End date to filter</param>
        public ProcessInstanceCriteriaFilter AddDateFilterAnd(ProcessInstanceFields columName, DateTime dateStart, DateTime dateEnd)
        {
            this.AddDateFilterAnd(columName, dateStart, dateEnd, RegularFilter.FilterCondition.AND);
            return this;
        }

        public ProcessInstanceCriteriaFilter AddDateFilterAnd(ProcessInstanceFields columName, DateTime dateStart, DateTime dateEnd, RegularFilter.FilterCondition condition)
        {
            BetweenDateFilter tRule = new BetweenDateFilter();
            CriteriaColumn column = Table[Convert.ToInt32(columName)];
            if (column == null)
            {
                throw new Exception("Column name could not be resolved");
            }
            tRule.ColumnName = column.SQLName;
            tRule.StartDate = dateStart;
            tRule.EndDate = dateEnd;
            tRule.Condition = condition;
            // The Start and End prefixes plus the date-filter count keep each range's pair
            // distinct from each other and from other ranges on the same column. For example, the
            // second range on column X gets StartX1 and EndX1 before PrefixParameter.
            tRule.StartParameterName = Utility.PrefixParameter("Start" + column.Actual + betweendatefilters.Count.ToString(), "@");
            tRule.EndParameterName = Utility.PrefixParameter("End" + column.Actual + betweendatefilters.Count.ToString(), "@");
            // Records how many regular filters were present when this range was added, i.e. its
            // place among them; after two regular filters, Position is 2.
            tRule.Position = regularfilters.Count;
            this.AddDateFilterAnd(tRule);
            return this;
        }
        
        #region Query Engine

        public static string GetComparisonOperator(Comparison comp)
        {
            // Delegates to RegularFilter, so both share one operator mapping.
            return RegularFilter.GetComparisonOperator(comp);
        }

        /// <summary>
        /// Resolves the integer value of the enum field to the enum value. If the Field is not found
        /// and exception is thrown.
        /// </summary>
        /// <param name="Field"></param>
        /// <returns></returns>
        public static ProcessInstanceFields ResolveCriteriaField(int Field)
        {
            // The integer is turned into text and parsed back. Enum.Parse accepts any numeric
            // string, so an integer with no named member returns an unnamed value instead of
            // throwing.
            return (ProcessInstanceFields)Enum.Parse(typeof(ProcessInstanceFields), Field.ToString());
        }

        /// <summary>
        /// Resolves the string value of the enum field name to the enum value. If the Field is not found
        /// and exception is thrown.
        /// </summary>
        /// <param name="Field"></param>
        /// <returns></returns>
        public static ProcessInstanceFields ResolveCriteriaField(string Field)
        {
            // Looks the name up in the shared table and parses its EnumValue. The table must
            // already exist, and the name must be one the table holds.
            return (ProcessInstanceFields)Enum.Parse(typeof(ProcessInstanceFields), Table[Field].EnumValue.ToString());
        }


        /// <summary>
        /// Resolves the string value of the CriteriaSortOrder field name to the enum value. If the Field is not found
        /// and exception is thrown.
        /// </summary>
        /// <param name="Field"></param>
        /// <returns></returns>
        public static CriteriaSortOrder ResolveSortDirection(string Field)
        {
            // ASC and DESC match in any letter case. Other text must be a CriteriaSortOrder member
            // name in its exact case, such as "Descending", or Enum.Parse throws
            // ArgumentException. A null Field throws before any comparison.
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

        /// <summary>
        /// Generates an ORDER BY expression and adds it to the collection.
        /// </summary>
        /// <param name="ColumnName"></param>
        /// <param name="SortDirectionString"></param>
        public void BuildOrderByQuery(string ColumnName, string SortDirectionString)
        {
            CriteriaColumn tColumn = Table[ColumnName];
            if (tColumn != null)
            {
                // The column is resolved by name here, and ORDER_BY then looks it up again by its
                // enum integer.
                ProcessInstanceFields column = ResolveCriteriaField(tColumn.EnumValue);
                CriteriaSortOrder sortDirection = ResolveSortDirection(SortDirectionString);

                this.ORDER_BY(column, sortDirection);
            }
            else
                throw new Exception("Filter column could not resolve");
        }//end orderBy()

        /// <summary>
        /// Generates an Regular expression.
        /// </summary>
        /// <param name="ColumnName"></param>
        /// <param name="Condition">And/Or</param>
        /// <param name="OperatorValue"></param>
        /// <param name="ParameterValue"></param>
        public void BuildRegularQuery(string ColumnName, string Condition, string OperatorValue, object ParameterValue)
        {
            // An unknown column name stops the method before any filter is added.
            CriteriaColumn tColumn = Table[ColumnName];
            if (tColumn == null)
                throw new Exception("Filter Criteria Column could not resolve");

            // Each text input is resolved in turn: column to enum, condition text to a
            // FilterCondition, operator text to a Comparison. The value is then passed with the
            // operator to FindOperatorAddOn, and from here on val, not ParameterValue, is used.
            ProcessInstanceFields column = ResolveCriteriaField(tColumn.EnumValue);
            RegularFilter.FilterCondition condition = CriteriaColumn.ResolveCondition(Condition);
            Comparison op = tColumn.GetActualOperator(OperatorValue);
            object val = tColumn.FindOperatorAddOn(op, ParameterValue);
            DbType dataType = tColumn.DataType;

            // Date columns get keyword and day-bound handling, and Int32 columns handle Between
            // themselves. Every other type goes through ResolveValue with the resolved operator
            // and condition.
            switch (dataType)
            {
                case DbType.Date:
                    // Relative keywords are matched by exact text. Their bounds come from
                    // ResolveValue called with "Begin …" and "End …" strings, converted by
                    // Convert.ToDateTime.
                    switch (val.ToString())
                    {
                        case "Today":
                            // Equals and Between both mean the whole period, added as a range with
                            // the caller's condition. LessOrEquals and GreaterThan compare with
                            // the period's end, and GreaterOrEquals and LessThan compare with its
                            // start. So "<= Today" keeps all of today and "> Today" starts after
                            // it; any other operator compares with the start.
                            if (op == Comparison.Equals || op == Comparison.Between)
                                this.DATE_FILTER(column,
                                    Convert.ToDateTime(tColumn.ResolveValue("Begin Today", true)),
                                    Convert.ToDateTime(tColumn.ResolveValue("End Today", true)), condition);
                            else if (op == Comparison.NotEquals)
                            {
                                // NotEquals becomes two comparisons, after the period's end and
                                // before its start, marked AND_OPEN then OR_CLOSE; the caller's
                                // condition is not used for this pair.
                                this.REGULAR_FILTER(column, Comparison.GreaterThan,
                                                                Convert.ToDateTime(tColumn.ResolveValue("End Today", true)),
                                                                RegularFilter.FilterCondition.AND_OPEN);
                                this.REGULAR_FILTER(column, Comparison.LessThan,
                                                                Convert.ToDateTime(tColumn.ResolveValue("Begin Today", true)),
                                                                RegularFilter.FilterCondition.OR_CLOSE);
                            }
                            else if (op == Comparison.LessOrEquals || op == Comparison.GreaterThan)
                                this.REGULAR_FILTER(column, op,
                                    Convert.ToDateTime(tColumn.ResolveValue("End Today", true)), condition);
                            else if (op == Comparison.GreaterOrEquals || op == Comparison.LessThan)
                                this.REGULAR_FILTER(column, op,
                                    Convert.ToDateTime(tColumn.ResolveValue("Begin Today", true)), condition);
                            else
                                this.REGULAR_FILTER(column, op,
                                    Convert.ToDateTime(tColumn.ResolveValue("Begin Today", true)), condition);
                            break;
                        // Yesterday, and the week and month keywords below, follow the same rules
                        // as Today with their own Begin and End bounds.
                        case "Yesterday":
                            if (op == Comparison.Equals || op == Comparison.Between)
                                this.DATE_FILTER(column,
                                    Convert.ToDateTime(tColumn.ResolveValue("Begin Yesterday", true)),
                                    Convert.ToDateTime(tColumn.ResolveValue("End Yesterday", true)), condition);
                            else if (op == Comparison.NotEquals)
                            {
                                this.REGULAR_FILTER(column, Comparison.GreaterThan,
                                                                Convert.ToDateTime(tColumn.ResolveValue("End Yesterday", true)),
                                                                RegularFilter.FilterCondition.AND_OPEN);
                                this.REGULAR_FILTER(column, Comparison.LessThan,
                                                                Convert.ToDateTime(tColumn.ResolveValue("Begin Yesterday", true)),
                                                                RegularFilter.FilterCondition.OR_CLOSE);
                            }
                            else if (op == Comparison.LessOrEquals || op == Comparison.GreaterThan)
                                this.REGULAR_FILTER(column, op,
                                    Convert.ToDateTime(tColumn.ResolveValue("End Yesterday", true)), condition);
                            else if (op == Comparison.GreaterOrEquals || op == Comparison.LessThan)
                                this.REGULAR_FILTER(column, op,
                                    Convert.ToDateTime(tColumn.ResolveValue("Begin Yesterday", true)), condition);
                            else
                                this.REGULAR_FILTER(column, op,
                                    Convert.ToDateTime(tColumn.ResolveValue("Begin Yesterday", true)), condition);
                            break;
                        case "This Week":
                            if (op == Comparison.Equals || op == Comparison.Between)
                                this.DATE_FILTER(column,
                                    Convert.ToDateTime(tColumn.ResolveValue("Begin This Week", true)),
                                    Convert.ToDateTime(tColumn.ResolveValue("End This Week", true)), condition);
                            else if (op == Comparison.NotEquals)
                            {
                                this.REGULAR_FILTER(column, Comparison.GreaterThan,
                                                                Convert.ToDateTime(tColumn.ResolveValue("End This Week", true)),
                                                                RegularFilter.FilterCondition.AND_OPEN);
                                this.REGULAR_FILTER(column, Comparison.LessThan,
                                                                Convert.ToDateTime(tColumn.ResolveValue("Begin This Week", true)),
                                                                RegularFilter.FilterCondition.OR_CLOSE);
                            }
                            else if (op == Comparison.LessOrEquals || op == Comparison.GreaterThan)
                                this.REGULAR_FILTER(column, op,
                                    Convert.ToDateTime(tColumn.ResolveValue("End This Week", true)), condition);
                            else if (op == Comparison.GreaterOrEquals || op == Comparison.LessThan)
                                this.REGULAR_FILTER(column, op,
                                    Convert.ToDateTime(tColumn.ResolveValue("Begin This Week", true)), condition);
                            else
                                this.REGULAR_FILTER(column, op,
                                    Convert.ToDateTime(tColumn.ResolveValue("Begin This Week", true)), condition);
                            break;
                        case "Last Week":
                            if (op == Comparison.Equals || op == Comparison.Between)
                                this.DATE_FILTER(column,
                                    Convert.ToDateTime(tColumn.ResolveValue("Begin Last Week", true)),
                                    Convert.ToDateTime(tColumn.ResolveValue("End Last Week", true)), condition);
                            else if (op == Comparison.NotEquals)
                            {
                                this.REGULAR_FILTER(column, Comparison.GreaterThan,
                                                                Convert.ToDateTime(tColumn.ResolveValue("End Last Week", true)),
                                                                RegularFilter.FilterCondition.AND_OPEN);
                                this.REGULAR_FILTER(column, Comparison.LessThan,
                                                                Convert.ToDateTime(tColumn.ResolveValue("Begin Last Week", true)),
                                                                RegularFilter.FilterCondition.OR_CLOSE);
                            }
                            else if (op == Comparison.LessOrEquals || op == Comparison.GreaterThan)
                                this.REGULAR_FILTER(column, op,
                                    Convert.ToDateTime(tColumn.ResolveValue("End Last Week", true)), condition);
                            else if (op == Comparison.GreaterOrEquals || op == Comparison.LessThan)
                                this.REGULAR_FILTER(column, op,
                                    Convert.ToDateTime(tColumn.ResolveValue("Begin Last Week", true)), condition);
                            else
                                this.REGULAR_FILTER(column, op,
                                    Convert.ToDateTime(tColumn.ResolveValue("Begin Last Week", true)), condition);
                            break;
                        case "This Month":
                            if (op == Comparison.Equals || op == Comparison.Between)
                                this.DATE_FILTER(column,
                                    Convert.ToDateTime(tColumn.ResolveValue("Begin This Month", true)),
                                    Convert.ToDateTime(tColumn.ResolveValue("End This Month", true)), condition);
                            else if (op == Comparison.NotEquals)
                            {
                                this.REGULAR_FILTER(column, Comparison.GreaterThan,
                                                                Convert.ToDateTime(tColumn.ResolveValue("End This Month", true)),
                                                                RegularFilter.FilterCondition.AND_OPEN);
                                this.REGULAR_FILTER(column, Comparison.LessThan,
                                                                Convert.ToDateTime(tColumn.ResolveValue("Begin This Month", true)),
                                                                RegularFilter.FilterCondition.OR_CLOSE);
                            }
                            else if (op == Comparison.LessOrEquals || op == Comparison.GreaterThan)
                                this.REGULAR_FILTER(column, op,
                                    Convert.ToDateTime(tColumn.ResolveValue("End This Month", true)), condition);
                            else if (op == Comparison.GreaterOrEquals || op == Comparison.LessThan)
                                this.REGULAR_FILTER(column, op,
                                    Convert.ToDateTime(tColumn.ResolveValue("Begin This Month", true)), condition);
                            else
                                this.REGULAR_FILTER(column, op,
                                    Convert.ToDateTime(tColumn.ResolveValue("Begin This Month", true)), condition);
                            break;
                        case "Last Month":
                            if (op == Comparison.Equals || op == Comparison.Between)
                                this.DATE_FILTER(column,
                                    Convert.ToDateTime(tColumn.ResolveValue("Begin Last Month", true)),
                                    Convert.ToDateTime(tColumn.ResolveValue("End Last Month", true)), condition);
                            else if (op == Comparison.NotEquals)
                            {
                                this.REGULAR_FILTER(column, Comparison.GreaterThan,
                                                                Convert.ToDateTime(tColumn.ResolveValue("End Last Month", true)),
                                                                RegularFilter.FilterCondition.AND_OPEN);
                                this.REGULAR_FILTER(column, Comparison.LessThan,
                                                                Convert.ToDateTime(tColumn.ResolveValue("Begin Last Month", true)),
                                                                RegularFilter.FilterCondition.OR_CLOSE);
                            }
                            else if (op == Comparison.LessOrEquals || op == Comparison.GreaterThan)
                                this.REGULAR_FILTER(column, op,
                                    Convert.ToDateTime(tColumn.ResolveValue("End Last Month", true)), condition);
                            else if (op == Comparison.GreaterOrEquals || op == Comparison.LessThan)
                                this.REGULAR_FILTER(column, op,
                                    Convert.ToDateTime(tColumn.ResolveValue("Begin Last Month", true)), condition);
                            else
                                this.REGULAR_FILTER(column, op,
                                    Convert.ToDateTime(tColumn.ResolveValue("Begin Last Month", true)), condition);
                            break;
                        default:
                            // A literal date that splits on spaces into two or more parts, such
                            // as "d hh:mm:ss" or "d hh:mm:ss tt", keeps only d. The time of day is
                            // dropped before the day bounds are appended.
                            string[] vals = val.ToString().Split(' ');
                            // GetUpperBound(0) is greater than zero only when the split gave two
                            // or more parts; a value with no space, such as "3/4/2021", is kept
                            // whole.
                            if (vals.GetUpperBound(0) > 0)
                            {
                                val = vals[0];
                            }
                            switch (op)
                            {
                                // Equals covers the whole named day, from 00:00:00 to 23:59:59.
                                case Comparison.Equals:
                                    this.DATE_FILTER(column,
                                        Convert.ToDateTime(val + " 00:00:00 AM"),
                                        Convert.ToDateTime(val + " 23:59:59 PM"), condition);
                                    break;
                                // NotEquals builds the same AND_OPEN/OR_CLOSE pair as the
                                // keywords: after the day's end or before its start.
                                case Comparison.NotEquals:
                                    this.REGULAR_FILTER(column, Comparison.GreaterThan,
                                                                    Convert.ToDateTime(val + " 23:59:59 PM"),
                                                                    RegularFilter.FilterCondition.AND_OPEN);
                                    this.REGULAR_FILTER(column, Comparison.LessThan,
                                                                    Convert.ToDateTime(val + " 00:00:00 AM"),
                                                                    RegularFilter.FilterCondition.OR_CLOSE);
                                    break;
                                case Comparison.Between:
                                    // Between expects "start^end", and each side is a day; the
                                    // range runs from the start of the first day to the end of the
                                    // second. Text without "^" leaves ds with one element, so
                                    // ds[1] throws IndexOutOfRangeException.
                                    string[] ds = val.ToString().Split('^');
                                    this.DATE_FILTER(column,
                                        Convert.ToDateTime(ds[0] + " 00:00:00 AM"),
                                        Convert.ToDateTime(ds[1] + " 23:59:59 PM"), condition);
                                    break;
                                case Comparison.GreaterThan:
                                    // Here the bound is passed as a string rather than a DateTime.
                                    // The end of the day is used, so the named day itself is
                                    // excluded.
                                    this.REGULAR_FILTER(column, op, (val + " 23:59:59 PM"), condition);
                                    break;
                                case Comparison.GreaterOrEquals:
                                    // Comparing from the start of the day includes the whole named
                                    // day.
                                    this.REGULAR_FILTER(column, op, (val + " 00:00:00 AM"), condition);
                                    break;
                                case Comparison.LessThan:
                                    // Comparing against the start of the day excludes the named
                                    // day.
                                    this.REGULAR_FILTER(column, op, (val + " 00:00:00 AM"), condition);
                                    break;
                                case Comparison.LessOrEquals:
                                    // Comparing against the end of the day includes the named day.
                                    this.REGULAR_FILTER(column, op, (val + " 23:59:59 PM"), condition);
                                    break;
                                default:
                                    // Any other operator gets the date text unchanged.
                                    this.REGULAR_FILTER(column, op, val, condition);
                                    break;
                            }
                            break;
                    }
                    break;
                case DbType.Int32:
                    // For Int32, Between takes "low^high" and becomes two inclusive AND filters
                    // through BETWEEN_VALUES; for example, "5^10" gives >= "5" and <= "10". The
                    // parts stay strings, are not passed to ResolveValue, and the caller's
                    // condition is not used.
                    if (op == Comparison.Between)
                    {
                        string[] tVals = val.ToString().Split('^');
                        this.BETWEEN_VALUES(column, tVals[0], tVals[1]);
                    }
                    else
                    {
                        this.REGULAR_FILTER(column, op, tColumn.ResolveValue(val, false), condition);
                    }
                    break;
                default:
                    // Every column that is neither Date nor Int32 passes its value through
                    // ResolveValue with false, whereas the date keywords call it with true.
                    this.REGULAR_FILTER(column, op, tColumn.ResolveValue(val, false), condition);
                    break;
            }
        }//end regular()


        #endregion

    }//end class()
    #endregion
}
