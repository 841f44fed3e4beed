/*
 * Builds query criteria over the error-log columns. Fluent methods resolve an ErrorLogFields value
 * to a CriteriaColumn in a static table, then append RegularFilter, BetweenDateFilter or OrderBy
 * entries to lists inherited from AbstractFilter. buildParameterList turns the accumulated filters
 * into a SQL parameter declaration string, and buildParameterDictionary turns them into a
 * name-to-value map. BuildRegularQuery and BuildOrderByQuery turn string input (column name,
 * condition, operator text, value) into those calls. Relative date words such as "Today" or "Last
 * Month" are expanded into ranges along the way.
 */
using System;
using System.Data;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace SourceCode.Workflow.Management.Criteria
{
    [System.Serializable]
	public class ErrorLogCriteriaFilter : AbstractFilter
	{
		#region SETUP AREA
		/// <summary>
		/// Shared by every instance. It is loaded from ErrorLog.AssemblyName and ErrorLog.FilterXML
		/// only while it is still null, so the first constructed filter loads it.
		/// </summary>
		private static CriteriaTable Table;
		public ErrorLogCriteriaFilter()
		{
			SetLists();
			if(Table == null)
			{
                Table = new CriteriaTable(ErrorLog.AssemblyName, ErrorLog.FilterXML);	
			}
		}
		#endregion
		#region BUILD DIRECTIVES
		public string buildParameterList(bool isFirstPass )
		{
			string ParameterInfo = " ";
			string commaStat = String.Empty;
            
			foreach(RegularFilter rf in regularfilters )
			{
				if(isFirstPass)
					commaStat = String.Empty;
				else
					commaStat = ", ";

				// The separator is appended only with a declaration, so a filter skipped for a
				// null or DBNull value leaves no comma behind.
				if(rf.ParameterValue != DBNull.Value && rf.ParameterValue != null)
				{
					ParameterInfo += commaStat;
					ParameterInfo += rf.ParameterName + " " + Utility.GetSqlDBType(rf.DbType);
				
					// After the first declared filter every later item gets a leading comma,
					// whichever loop it comes from.
					isFirstPass = false;
				}
			}
			foreach(BetweenDateFilter bf in betweendatefilters)
			{
				if(isFirstPass)
					commaStat = String.Empty;
				else
					commaStat = ", ";

				// Date filters are never skipped: each one always emits both its start and end
				// declarations as DateTime.
				ParameterInfo += commaStat;
				ParameterInfo += bf.StartParameterName + " " + Utility.GetSqlDBType(DbType.DateTime);
				ParameterInfo += ", ";
				ParameterInfo += bf.EndParameterName + " " + Utility.GetSqlDBType(DbType.DateTime);
				
				isFirstPass = false;
			}
			
			return ParameterInfo + " ";
		}
		/// <summary>
		/// Unlike buildParameterList, every regular filter is added, including those with null or
		/// DBNull values. Dictionary.Add throws ArgumentException if two filters share a parameter
		/// name.
		/// </summary>
		public Dictionary<string, object> buildParameterDictionary()
		{
			Dictionary<string, object> dic = new Dictionary<string, object>();
			foreach(RegularFilter rf in regularfilters )
			{
				dic.Add(rf.ParameterName, rf.ParameterValue);
			}
			foreach(BetweenDateFilter bf in betweendatefilters)
			{
				dic.Add(bf.StartParameterName, bf.StartDate);
				dic.Add(bf.EndParameterName, bf.EndDate);
			}
			return dic;
		}
		#endregion
		#region AVAILABLE COLUMN NAMES
		
		/// <summary>
		/// Shortcut for an Equals comparison joined with AND.
		/// </summary>
		public ErrorLogCriteriaFilter REGULAR_FILTER(ErrorLogFields columnName, object paramValue)
		{
			AddRegularFilter(columnName, Comparison.Equals, paramValue);
			return this;
		}

        public ErrorLogCriteriaFilter REGULAR_FILTER(ErrorLogFields columnName, Comparison comp, object paramValue)
		{
			AddRegularFilter(
				columnName,
				comp,                                       
				paramValue);
			return this;
		}
		
		public ErrorLogCriteriaFilter REGULAR_FILTER(ErrorLogFields columnName, Comparison comp, object paramValue, RegularFilter.FilterCondition condition)
		{
			AddRegularFilter(
				columnName,
				comp,                                       
				paramValue,
				condition);
			return this;
		}
		#endregion	
		#region ORDER BY
		public ErrorLogCriteriaFilter ORDER_BY(ErrorLogFields column)
		{
			return ORDER_BY(column, CriteriaSortOrder.Ascending);
		}

		public ErrorLogCriteriaFilter ORDER_BY(ErrorLogFields column, CriteriaSortOrder sortDirection)
		{
			// Table is indexed by the enum's integer value. A column missing from the table throws
			// a plain Exception.
			CriteriaColumn criteriaColumn = Table[Convert.ToInt32(column)];
			if(criteriaColumn == null)
				throw new Exception("Column name could not be resolved");

			// A sort order other than Ascending or Descending adds nothing, but the filter is
			// still returned for chaining.
			if(sortDirection == CriteriaSortOrder.Ascending)
				AddQueryToCollection(OrderBy.Asc(criteriaColumn));
			else if(sortDirection == CriteriaSortOrder.Descending)
				AddQueryToCollection(OrderBy.Desc(criteriaColumn));
			return this;
		}

		[Obsolete("Please use ORDER_BY method which takes in the ErrorLogFields column", false)]
        public ErrorLogCriteriaFilter ORDER_BY(string orderExpression, bool OrderExpression)
		{
			AddQueryToCollection(OrderBy.PassedValue(orderExpression));
			return this;
		}

		private void AddQueryToCollection(OrderBy orderBy)
		{
			// Only the first OrderBy keeps its " ORDER BY " prefix. Later ones are trimmed, so ["
			// ORDER BY a ASC", "b DESC"] can be concatenated with commas.
			if(this.OrderByCollection.Count > 0)
				orderBy.TrimDirective();
			this.OrderByCollection.Add(orderBy);
		}
		#endregion
		#region DATE FILTER
        public ErrorLogCriteriaFilter OR_DATEFILTER_AND(ErrorLogFields columName, string dateTimeStart, string dateTimeEnd)
        {
            // DateTime.Parse uses the current culture and throws FormatException on unreadable
            // input. The range is joined with OR.
            OR_DATEFILTER(columName, DateTime.Parse(dateTimeStart), DateTime.Parse(dateTimeEnd));
            return this;
        }
        public ErrorLogCriteriaFilter DATE_FILTER(ErrorLogFields columName, string dateTimeStart, string dateTimeEnd)
        {
            DATE_FILTER(columName, DateTime.Parse(dateTimeStart), DateTime.Parse(dateTimeEnd));
            return this;
        }
        public ErrorLogCriteriaFilter OR_DATEFILTER(ErrorLogFields columName, DateTime dateStart, DateTime dateEnd)
        {
            AddDateFilterAnd(columName, dateStart, dateEnd, RegularFilter.FilterCondition.OR);
            return this;
        }
        public ErrorLogCriteriaFilter DATE_FILTER(ErrorLogFields columName, DateTime dateStart, DateTime dateEnd)
        {
            AddDateFilterAnd(columName, dateStart, dateEnd);
            return this;
        }
		public ErrorLogCriteriaFilter DATE_FILTER(ErrorLogFields columName, DateTime dateStart, DateTime dateEnd, RegularFilter.FilterCondition condition)
		{
			AddDateFilterAnd(columName, dateStart, dateEnd, condition);
			return this;
		}
		public ErrorLogCriteriaFilter DATE_FILTER(string tableName, ErrorLogFields columName, DateTime dateStart, DateTime dateEnd, RegularFilter.FilterCondition condition)
		{
			AddDateFilterAnd(columName, dateStart, dateEnd, condition);
			return this;
		}
		#endregion
		#region BETWEEN FUNCTION
		public ErrorLogCriteriaFilter BETWEEN_VALUES(ErrorLogFields columnName, object value1, object value2)
		{
			AddBetweenValues(columnName, value1, value2);
			return this;
		}
		#endregion
		#region ADD FILTER METHODS
		/// <summary>
		/// A range becomes two regular filters, column &gt;= value1 and column &lt;= value2, both
		/// joined with AND.
		/// </summary>
		public ErrorLogCriteriaFilter AddBetweenValues(ErrorLogFields columnName, object value1, object value2)
		{
            AddRegularFilter(columnName, Comparison.GreaterOrEquals, value1);
            AddRegularFilter(columnName, Comparison.LessOrEquals, value2);
			return this;
		}

		public ErrorLogCriteriaFilter AddRegularFilter(RegularFilter where)
		{
			this.regularfilters.Add(where);
			return this;
		}
		
		public ErrorLogCriteriaFilter AddRegularFilter(ErrorLogFields columnName, Comparison comp, object paramValue)
		{
			return AddRegularFilter(columnName, comp, paramValue, RegularFilter.FilterCondition.AND);
		}
		
		public ErrorLogCriteriaFilter AddRegularFilter(ErrorLogFields columnName, Comparison comp, object paramValue, RegularFilter.FilterCondition condition)
		{		
			RegularFilter filter = new RegularFilter();
			CriteriaColumn tableData = Table[Convert.ToInt32(columnName)];
			if(tableData == null)
				throw new Exception("Column name could not be resolved");
			
			filter.ColumnName = tableData.SQLName;
			// The suffix is the current count of regular filters, so each added filter gets a
			// distinct name. For example, the third filter on a column ends in 2.
			filter.ParameterName = Utility.PrefixParameter(tableData.Actual + this.regularfilters.Count, "@");
			filter.ParameterValue = paramValue;
			filter.Comparison = comp;
			filter.Condition = condition;
			filter.DbType = tableData.DataType;
			AddRegularFilter(filter);
			return this;
		}
		public ErrorLogCriteriaFilter AddDateFilterAnd(BetweenDateFilter between)
		{
			betweendatefilters.Add(between);
			return this;
		}
		public ErrorLogCriteriaFilter AddDateFilterAnd(ErrorLogFields columName, DateTime dateStart, DateTime dateEnd)
		{
			AddDateFilterAnd(columName, dateStart, dateEnd, RegularFilter.FilterCondition.AND);
			return this;
		}

		public ErrorLogCriteriaFilter AddDateFilterAnd(ErrorLogFields columName, DateTime dateStart, DateTime dateEnd, RegularFilter.FilterCondition condition)
		{
			BetweenDateFilter filter = new BetweenDateFilter();
			CriteriaColumn tableData = Table[Convert.ToInt32(columName)];
			if(tableData == null)
				throw new Exception("Column name could not be resolved");
			
			filter.ColumnName = tableData.SQLName;
			filter.StartDate = dateStart;
			filter.EndDate = dateEnd;
			filter.Condition = condition;
			
			// Both names use the count of date filters added so far, with "StartX" or "EndX" in
			// front of the column's Actual name.
			filter.StartParameterName = Utility.PrefixParameter("StartX" + tableData.Actual + this.betweendatefilters.Count, "@");
			filter.EndParameterName = Utility.PrefixParameter("EndX" + tableData.Actual + this.betweendatefilters.Count, "@");
			
			// Records how many regular filters existed when this date filter was added. Two date
			// filters added with no regular filter between them share a Position, and
			// GetItemByPosition then returns the earlier one.
			filter.Position = this.regularfilters.Count;
			AddDateFilterAnd(filter);
			return this;
		}
		#endregion
		#region COMPARISON OPERATOR
		public static string GetComparisonOperator(Comparison comp)
		{
			return RegularFilter.GetComparisonOperator(comp);
		}
		#endregion
		#region CRITERIA TRANSLATE AREA
		public static ErrorLogFields ResolveCriteriaField(int Field)
		{
			// Enum.Parse on a numeric string returns that value even when no ErrorLogFields member
			// defines it.
			return (ErrorLogFields) Enum.Parse(typeof(ErrorLogFields), Field.ToString());
		}
	
		/// <summary>
		/// Method to resolve the name of the enumeration sort directions specified by the client when building the queries to send.
		/// </summary>
		/// <param name="Field"></param>
		/// <returns></returns>
		public static CriteriaSortOrder ResolveSortDirection( string Field)
		{
			// "asc" and "desc" match in any case. Anything else must be an exact CriteriaSortOrder
			// member name such as "Ascending", or Enum.Parse throws ArgumentException. A null
			// Field throws NullReferenceException.
			if(Field.ToUpper() == "ASC")
				return CriteriaSortOrder.Ascending;
			else if(Field.ToUpper() == "DESC")
				return CriteriaSortOrder.Descending;
			else
				return (CriteriaSortOrder) Enum.Parse(typeof(CriteriaSortOrder), Field);
		}

		public void BuildOrderByQuery(string  ColumnName, string SortDirectionString)
		{
			// Looks the column up by name. ORDER_BY then looks it up again by the enum value
			// recovered from EnumValue.
			CriteriaColumn tableData = Table[ColumnName];
			if(tableData != null)
			{
				ErrorLogFields Field = ResolveCriteriaField(tableData.EnumValue);
				CriteriaSortOrder SortDirection = ResolveSortDirection(SortDirectionString);
				this.ORDER_BY(Field, SortDirection);
			}
			else
				throw new Exception("Filter column could not resolve");
		}

		public void BuildRegularQuery(string  ColumnName, string Condition, string OperatorValue, object  ParameterValue)
		{
			// Resolves the column by name, the condition text into AND/OR, and the operator text
			// into a Comparison. It then lets the column adjust the raw value before branching on
			// the column's data type.
			CriteriaColumn tableData = Table[ColumnName];
			if(tableData == null)
				throw new Exception("Filter Criteria Column could not resolve");
			ErrorLogFields Field = ResolveCriteriaField(tableData.EnumValue);
			RegularFilter.FilterCondition condition = CriteriaColumn.ResolveCondition(Condition);
			Comparison comp = tableData.GetActualOperator(OperatorValue);
			
			object obj = tableData.FindOperatorAddOn(comp, ParameterValue);
			

			switch (tableData.DataType)
			{
				case DbType.Date:
					// A null obj throws NullReferenceException here. Only Date columns check for
					// the relative date words.
					switch(obj.ToString())
					{
						case "Today":
							// Equals or Between covers the whole period from Begin to End.
							// NotEquals adds "> End" (joined with AND) and "< Begin" (joined with
							// OR). LessOrEquals and GreaterThan compare against End, so the whole
							// period counts as inside or outside. GreaterOrEquals and LessThan
							// compare against Begin. Any other comparison falls back to Begin.
							if(comp == Comparison.Equals || 
								comp == Comparison.Between) 
								DATE_FILTER (Field, Convert.ToDateTime( tableData.ResolveValue("Begin Today", true)), Convert.ToDateTime( tableData.ResolveValue("End Today", true)), condition );
							else if(comp == Comparison.NotEquals)
							{
								REGULAR_FILTER ( Field, Comparison.GreaterThan, Convert.ToDateTime( tableData.ResolveValue("End Today", true)));
								REGULAR_FILTER ( Field, Comparison.LessThan, Convert.ToDateTime( tableData.ResolveValue("Begin Today", true)), RegularFilter.FilterCondition.OR);
							}
							else if (comp == Comparison.LessOrEquals || comp == Comparison.GreaterThan)
								REGULAR_FILTER ( Field, comp, Convert.ToDateTime(tableData.ResolveValue("End Today", true)), condition);
							else if (comp == Comparison.GreaterOrEquals || comp == Comparison.LessThan)
								REGULAR_FILTER ( Field, comp, Convert.ToDateTime(tableData.ResolveValue("Begin Today", true)), condition);
							else
								REGULAR_FILTER ( Field, comp, Convert.ToDateTime(tableData.ResolveValue("Begin Today", true)), condition);
							break;
						// Same mapping as the "Today" case, using the Yesterday bounds from
						// ResolveValue.
						case "Yesterday":
							if(comp == Comparison.Equals || 
								comp == Comparison.Between) 
								DATE_FILTER (Field, Convert.ToDateTime( tableData.ResolveValue("Begin Yesterday", true)), Convert.ToDateTime( tableData.ResolveValue("End Yesterday", true)), condition );
							else if(comp == Comparison.NotEquals)
							{
								REGULAR_FILTER ( Field, Comparison.GreaterThan, Convert.ToDateTime( tableData.ResolveValue("End Yesterday", true)));
								REGULAR_FILTER ( Field, Comparison.LessThan, Convert.ToDateTime( tableData.ResolveValue("Begin Yesterday", true)), RegularFilter.FilterCondition.OR);
							}
							else if (comp == Comparison.LessOrEquals || comp == Comparison.GreaterThan)
								REGULAR_FILTER ( Field, comp, Convert.ToDateTime(tableData.ResolveValue("End Yesterday", true)), condition);
							else if (comp == Comparison.GreaterOrEquals || comp == Comparison.LessThan)
								REGULAR_FILTER ( Field, comp, Convert.ToDateTime(tableData.ResolveValue("Begin Yesterday", true)), condition);
							else
								REGULAR_FILTER ( Field, comp, Convert.ToDateTime(tableData.ResolveValue("Begin Yesterday", true)), condition);
							break;
						case "This Week":
							if(comp == Comparison.Equals || 
								comp == Comparison.Between) 
								DATE_FILTER (Field, Convert.ToDateTime( tableData.ResolveValue("Begin This Week", true)), Convert.ToDateTime( tableData.ResolveValue("End This Week", true)), condition );
							else if(comp == Comparison.NotEquals)
							{
								REGULAR_FILTER ( Field, Comparison.GreaterThan, Convert.ToDateTime( tableData.ResolveValue("End This Week", true)));
								REGULAR_FILTER ( Field, Comparison.LessThan, Convert.ToDateTime( tableData.ResolveValue("Begin This Week", true)), RegularFilter.FilterCondition.OR);
							}
							else if (comp == Comparison.LessOrEquals || comp == Comparison.GreaterThan)
								REGULAR_FILTER ( Field, comp, Convert.ToDateTime(tableData.ResolveValue("End This Week", true)), condition);
							else if (comp == Comparison.GreaterOrEquals || comp == Comparison.LessThan)
								REGULAR_FILTER ( Field, comp, Convert.ToDateTime(tableData.ResolveValue("Begin This Week", true)), condition);
							else
								REGULAR_FILTER ( Field, comp, Convert.ToDateTime(tableData.ResolveValue("Begin This Week", true)), condition);
							break;
						// Same mapping, using the Last Week bounds.
						case "Last Week":
							if(comp == Comparison.Equals || 
								comp == Comparison.Between) 
								DATE_FILTER (Field, Convert.ToDateTime( tableData.ResolveValue("Begin Last Week", true)), Convert.ToDateTime( tableData.ResolveValue("End Last Week", true)), condition );
							else if(comp == Comparison.NotEquals)
							{
								REGULAR_FILTER ( Field, Comparison.GreaterThan, Convert.ToDateTime( tableData.ResolveValue("End Last Week", true)));
								REGULAR_FILTER ( Field, Comparison.LessThan, Convert.ToDateTime( tableData.ResolveValue("Begin Last Week", true)), RegularFilter.FilterCondition.OR);
							}
							else if (comp == Comparison.LessOrEquals || comp == Comparison.GreaterThan)
								REGULAR_FILTER ( Field, comp, Convert.ToDateTime(tableData.ResolveValue("End Last Week", true)), condition);
							else if (comp == Comparison.GreaterOrEquals || comp == Comparison.LessThan)
								REGULAR_FILTER ( Field, comp, Convert.ToDateTime(tableData.ResolveValue("Begin Last Week", true)), condition);
							else
								REGULAR_FILTER ( Field, comp, Convert.ToDateTime(tableData.ResolveValue("Begin Last Week", true)), condition);
							break;
						case "This Month":
							if(comp == Comparison.Equals || 
								comp == Comparison.Between) 
								DATE_FILTER (Field, Convert.ToDateTime( tableData.ResolveValue("Begin This Month", true)), Convert.ToDateTime( tableData.ResolveValue("End This Month", true)), condition );
							else if(comp == Comparison.NotEquals)
							{
								REGULAR_FILTER ( Field, Comparison.GreaterThan, Convert.ToDateTime( tableData.ResolveValue("End This Month", true)));
								REGULAR_FILTER ( Field, Comparison.LessThan, Convert.ToDateTime( tableData.ResolveValue("Begin This Month", true)), RegularFilter.FilterCondition.OR);
							}
							else if (comp == Comparison.LessOrEquals || comp == Comparison.GreaterThan)
								REGULAR_FILTER ( Field, comp, Convert.ToDateTime(tableData.ResolveValue("End This Month", true)), condition);
							else if (comp == Comparison.GreaterOrEquals || comp == Comparison.LessThan)
								REGULAR_FILTER ( Field, comp, Convert.ToDateTime(tableData.ResolveValue("Begin This Month", true)), condition);
							else
								REGULAR_FILTER ( Field, comp, Convert.ToDateTime(tableData.ResolveValue("Begin This Month", true)), condition);
							break;
						// Same mapping, using the Last Month bounds.
						case "Last Month":
							if(comp == Comparison.Equals || 
								comp == Comparison.Between) 
								DATE_FILTER (Field, Convert.ToDateTime( tableData.ResolveValue("Begin Last Month", true)), Convert.ToDateTime( tableData.ResolveValue("End Last Month", true)), condition );
							else if(comp == Comparison.NotEquals)
							{
								REGULAR_FILTER ( Field, Comparison.GreaterThan, Convert.ToDateTime( tableData.ResolveValue("End Last Month", true)));
								REGULAR_FILTER ( Field, Comparison.LessThan, Convert.ToDateTime( tableData.ResolveValue("Begin Last Month", true)), RegularFilter.FilterCondition.OR);
							}
							else if (comp == Comparison.LessOrEquals || comp == Comparison.GreaterThan)
								REGULAR_FILTER ( Field, comp, Convert.ToDateTime(tableData.ResolveValue("End Last Month", true)), condition);
							else if (comp == Comparison.GreaterOrEquals || comp == Comparison.LessThan)
								REGULAR_FILTER ( Field, comp, Convert.ToDateTime(tableData.ResolveValue("Begin Last Month", true)), condition);
							else
								REGULAR_FILTER ( Field, comp, Convert.ToDateTime(tableData.ResolveValue("Begin Last Month", true)), condition);
							break;
						default:
							// If there is a Time portion in the default, drop it.
							String[] tempDateStringArray = obj.ToString().Split(' ');
							// If there are more than 1, then we know there is a date and some other time portion
							if(tempDateStringArray.GetUpperBound(0) > 0)
									obj = tempDateStringArray[0];
							// Each comparison is widened to whole days. Example: input "<date>
							// 10:15" becomes "<date>", and Equals then spans "<date> 00:00:00 AM"
							// to "<date> 23:59:59 PM". Convert.ToDateTime parses these strings
							// with the current culture.
							switch(comp)
							{
								case Comparison.Equals:
									DATE_FILTER ( Field, Convert.ToDateTime(obj + " 00:00:00 AM"), Convert.ToDateTime(obj + " 23:59:59 PM"), condition);
									break;
								case Comparison.NotEquals:
									// Not equal to a day means after its last second OR before its
									// first second.
									REGULAR_FILTER ( Field, Comparison.GreaterThan, Convert.ToDateTime(obj + " 23:59:59 PM"));
									REGULAR_FILTER ( Field, Comparison.LessThan, Convert.ToDateTime(obj + " 00:00:00 AM"), RegularFilter.FilterCondition.OR);
									break;
								case Comparison.Between:
									// We know to split it on this character only because we set it this way in the client
									String[] temparray = obj.ToString().Split('^');
									// A value without '^' leaves temparray with one element, and
									// temparray[1] throws IndexOutOfRangeException.
									DATE_FILTER ( Field, Convert.ToDateTime(temparray[0] + " 00:00:00 AM"), Convert.ToDateTime(temparray[1] + " 23:59:59 PM"), condition);
									break;
								case Comparison.GreaterThan:
									// GreaterThan uses the end of the day so that day is excluded,
									// while GreaterOrEquals uses its start so it is included. The
									// value is passed on as a string, not converted to DateTime.
									REGULAR_FILTER ( Field, comp, obj + " 23:59:59 PM", condition);
									break;
								case Comparison.GreaterOrEquals:
									REGULAR_FILTER ( Field, comp, obj + " 00:00:00 AM", condition);
									break;
								case Comparison.LessThan:
									// LessThan uses the start of the day so that day is excluded.
									// LessOrEquals below uses its end so it is included.
									REGULAR_FILTER ( Field, comp, obj + " 00:00:00 AM", condition);
									break;
								case Comparison.LessOrEquals:
									REGULAR_FILTER ( Field, comp, obj + " 23:59:59 PM", condition);
									break;
								// Anything not coverd here will be treated as standard items
								default:
									REGULAR_FILTER ( Field, comp, obj, condition);
									break;
							}
							break;
					}
					break;
                case DbType.Int32:
                    // A '^'-separated pair such as "3^9" becomes two filters, >= "3" and <= "9",
                    // passed as strings. Both are joined with AND whatever condition was
                    // requested.
                    if (comp == Comparison.Between)
                    {
                        String[] temparray = obj.ToString().Split('^');
                        BETWEEN_VALUES(Field, temparray[0], temparray[1]);
                    }
                    else
					    REGULAR_FILTER ( Field, comp, tableData.ResolveValue(obj, false), condition);
					break;

				default:
					// Other data types let the column's ResolveValue convert the value and add a
					// single regular filter.
					REGULAR_FILTER ( Field, comp, tableData.ResolveValue(obj, false), condition);
					break;
			}
		}
		#endregion
	}
}
