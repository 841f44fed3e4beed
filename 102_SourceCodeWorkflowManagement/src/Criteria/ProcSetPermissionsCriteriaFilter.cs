/*
 * Builds a query filter over ProcSetPermissions columns, collecting comparison filters, date
 * ranges and sort orders through chainable methods that each return the same instance. Every
 * method that takes a ProcSetPermissionsFields value looks it up in one CriteriaTable, which is
 * loaded from ProcSetPermissions' filter XML and shared by all instances, and throws when the
 * column is missing. The filters gathered in regularfilters and betweendatefilters later become a
 * SQL parameter declaration list through buildParameterList and a name-to-value map through
 * buildParameterDictionary. BuildOrderByQuery and BuildRegularQuery take column names, operators
 * and values as strings, map them onto the typed methods, and expand period names such as "Today"
 * into date bounds.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Xml.Serialization;
 
namespace SourceCode.Workflow.Management.Criteria 
{
	#region Documentation
	/// <summary>
	/// Filter object for the ProcSetPermissions
	/// </summary>
	#endregion 
    [Serializable]
		public class ProcSetPermissionsCriteriaFilter : AbstractFilter
    {
		#region Private Properties
		/// <summary>
		/// Column lookup shared by every instance, keyed both by the integer value of a
		/// ProcSetPermissionsFields member and by column name; the first constructor call builds
		/// it.
		/// </summary>
		private static CriteriaTable Table;
		#endregion

		#region Constructors
        public ProcSetPermissionsCriteriaFilter()
			: base()
        {
			// Runs for every instance, while the table below is built only once.
			SetLists();

			if(Table == null)
			{
				//generate the CriteriaTable object from the xml file in our assembly
				//--we only want to do this once --in other words on the first instance
				//of this class.
				Table = new CriteriaTable(ProcSetPermissions.AssemblyName, ProcSetPermissions.FilterXML);
			}
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Builds a comma-separated list of "name type" pairs with a leading and trailing space.
		/// isFirstPass tells whether anything comes before this list: when false, even the first
		/// entry gets a leading comma. Regular filters whose value is null or DBNull are left out,
		/// and each date range adds a start and an end parameter typed as DateTime. For example,
		/// with isFirstPass true, one regular filter P0 and one range S0/E0 give " P0 t, S0 dt, E0
		/// dt ", where t and dt are strings from Utility.GetSqlDBType.
		/// </summary>
		public string buildParameterList(bool isFirstPass)
		{
			string paramList = " ";
		    string desiredOperator = "";
		    foreach(RegularFilter rf in regularfilters)
			{
			    //this is the first case so do not apply
				//the and operator
				if(isFirstPass == true)
				{
				    desiredOperator = "";
				}
				else
				{
				    desiredOperator = ", ";
				}
				// A skipped filter does not clear isFirstPass, so the next included entry still
				// gets no leading comma.
				if(rf.ParameterValue != DBNull.Value && rf.ParameterValue != null)
				{
					paramList = paramList + desiredOperator;
                    paramList = paramList + rf.ParameterName + " " 
                        + Utility.GetSqlDBType(rf.DbType);
                    isFirstPass = false;
				}
			}
			
			foreach(BetweenDateFilter rf in betweendatefilters)
			{
				//for each one we need to configure the desiredOperator            	             	
				if(isFirstPass == true)
				{
				    desiredOperator = "";
				}
                else
                {
				    desiredOperator = ", ";
                }
				paramList = paramList + desiredOperator;
                paramList = paramList + rf.StartParameterName + " " 
                    + Utility.GetSqlDBType(DbType.DateTime);
				// The start and end of one range are always joined by a comma, whatever
				// isFirstPass is.
				paramList = paramList + ", ";
                paramList = paramList + rf.EndParameterName + " " 
                    + Utility.GetSqlDBType(DbType.DateTime);

                isFirstPass = false;
			}
			
			return paramList + " ";
		}
		
        /// <summary>
        /// Maps each parameter name to its value in the same order as buildParameterList, but it
        /// also keeps regular filters whose value is null or DBNull, which that list leaves out.
        /// Date ranges contribute their start and end DateTime values. Dictionary.Add throws
        /// ArgumentException if two filters share a parameter name.
        /// </summary>
        public Dictionary<string,object> buildParameterDictionary()
		{     
			Dictionary<string,object> paramDictionary = new Dictionary<string,object>();
		    foreach(RegularFilter rf in regularfilters)
			{
                paramDictionary.Add(rf.ParameterName,rf.ParameterValue);
			}
			
			foreach(BetweenDateFilter rf in betweendatefilters)
			{
                paramDictionary.Add(rf.StartParameterName,rf.StartDate);
                paramDictionary.Add(rf.EndParameterName,rf.EndDate);
			}		
			return paramDictionary;
		}
		#endregion

		#region Regular Filters
    
		/// <summary>
		/// Chainable shorthand for AddRegularFilter that uses Comparison.Equals and the AND
		/// condition.
		/// </summary>
		public ProcSetPermissionsCriteriaFilter REGULAR_FILTER(ProcSetPermissionsFields columnName, 
			object paramValue)
		{
			this.AddRegularFilter(columnName, Comparison.Equals, paramValue);
			return this; 
		}

		public ProcSetPermissionsCriteriaFilter REGULAR_FILTER(ProcSetPermissionsFields columnName, 
			Comparison comp, object paramValue)
		{
			this.AddRegularFilter(columnName, comp, paramValue);
			return this; 
		}

		public ProcSetPermissionsCriteriaFilter REGULAR_FILTER(ProcSetPermissionsFields columnName, 
			Comparison comp, object paramValue, RegularFilter.FilterCondition condition)
		{
			this.AddRegularFilter(columnName, comp, paramValue, condition);
			return this; 
		} 

		#endregion

		#region Order By

		/// <summary>
		/// With no direction given, the sort is ascending.
		/// </summary>
		public ProcSetPermissionsCriteriaFilter ORDER_BY(ProcSetPermissionsFields column)
		{
			return ORDER_BY(column,CriteriaSortOrder.Ascending);
		}

		public ProcSetPermissionsCriteriaFilter ORDER_BY(ProcSetPermissionsFields column, 
			CriteriaSortOrder sortDirection)
		{
			// The table key is the enum's integer value; a value with no column throws.
			CriteriaColumn Column = Table[Convert.ToInt32(column)];
			if(Column == null)
				throw new Exception("Column name could not be resolved");


			// A direction other than Ascending or Descending adds nothing and still returns this.
			if(sortDirection == CriteriaSortOrder.Ascending)
			{
				AddQueryToCollection(OrderBy.Asc(Column));			
			}
			else if(sortDirection == CriteriaSortOrder.Descending)
			{
				AddQueryToCollection(OrderBy.Desc(Column));			
			}

			return this;
		}
    
		[Obsolete("Please use ORDER_BY method which takes in the ProcSetPermissionsFields column",false)]
		public ProcSetPermissionsCriteriaFilter ORDER_BY(string orderExpression, bool OrderExpression)
		{
			// The expression is stored as given, without a lookup in the column table.
			AddQueryToCollection(OrderBy.PassedValue(orderExpression));
			return this;
		}

		private void AddQueryToCollection(OrderBy orderBy)
		{
			// Every order-by after the first has TrimDirective called on it, so only the first
			// entry is stored untrimmed.
			if(this.OrderByCollection.Count >0)
			{
				orderBy.TrimDirective();
			}
			
			this.OrderByCollection.Add(orderBy);
		}

		#endregion

		#region Date Filters

		#region Long Forms

		public ProcSetPermissionsCriteriaFilter OR_DATEFILTER_AND(ProcSetPermissionsFields columName, 
			string dateTimeStart,
			string dateTimeEnd)
		{
			// DateTime.Parse reads both strings under the current culture and throws
			// FormatException on text it cannot read; the range is then joined with OR.
			OR_DATEFILTER(columName, DateTime.Parse(dateTimeStart), DateTime.Parse(dateTimeEnd));

			return this;
		}

		public ProcSetPermissionsCriteriaFilter DATE_FILTER(ProcSetPermissionsFields columName, 
			string dateTimeStart,
			string dateTimeEnd)
		{
			// Same parsing as above, but the range is joined with AND.
			DATE_FILTER(columName, DateTime.Parse(dateTimeStart), DateTime.Parse(dateTimeEnd));

			return this;
		}

		public ProcSetPermissionsCriteriaFilter OR_DATEFILTER(ProcSetPermissionsFields columName, 
			DateTime dateStart,
			DateTime dateEnd)
		{
			this.AddDateFilterAnd(columName, 
				dateStart, 
				dateEnd, 
				RegularFilter.FilterCondition.OR);
				
			return this;
		}

		public ProcSetPermissionsCriteriaFilter DATE_FILTER(ProcSetPermissionsFields columName, 
			DateTime dateStart,
			DateTime dateEnd)
		{
			this.AddDateFilterAnd(columName, 
				dateStart, 
				dateEnd);
				
			return this;
		}

		public ProcSetPermissionsCriteriaFilter DATE_FILTER(ProcSetPermissionsFields columName, 
			DateTime dateStart,
			DateTime dateEnd, RegularFilter.FilterCondition condition)
		{
			this.AddDateFilterAnd(columName, 
				dateStart, 
				dateEnd, 
				condition);
				
			return this;
		}

		public ProcSetPermissionsCriteriaFilter DATE_FILTER(string tableName, ProcSetPermissionsFields columName, 
			DateTime dateStart,
			DateTime dateEnd, RegularFilter.FilterCondition condition)
		{
			this.AddDateFilterAnd(columName, 
				dateStart, 
				dateEnd, 
				condition);
				
			return this;
		}

		#endregion

		#endregion

		#region Between Value Filters

		public ProcSetPermissionsCriteriaFilter BETWEEN_VALUES(ProcSetPermissionsFields columnName, 
			object value1,
			object value2)
		{
			AddBetweenValues(columnName, 
				value1, 
				value2);

			return this;
		}

		#endregion

		#region AddFilter methods

		public ProcSetPermissionsCriteriaFilter AddBetweenValues(ProcSetPermissionsFields columnName, 
			object value1,
			object value2)
		{
			// An inclusive range is stored as two AND-joined regular filters, column >= value1 and
			// column <= value2, each with its own numbered parameter.
			this.AddRegularFilter(columnName,Comparison.GreaterOrEquals, value1);				
			this.AddRegularFilter(columnName,Comparison.LessOrEquals, value2);	

			return this;
		}

		public ProcSetPermissionsCriteriaFilter AddRegularFilter(RegularFilter where)
		{
			// A prebuilt filter is stored as is, and its parameter name is not checked against
			// existing ones; a clash shows up as an exception in buildParameterDictionary.
			regularfilters.Add(where);
			return this; 
		}

		public ProcSetPermissionsCriteriaFilter AddRegularFilter(ProcSetPermissionsFields columnName, 
			Comparison comp, object paramValue)
		{
			// When no condition is given, the filter joins with AND.
			return AddRegularFilter(columnName, comp, paramValue, RegularFilter.FilterCondition.AND); 
		}

		public ProcSetPermissionsCriteriaFilter AddRegularFilter(ProcSetPermissionsFields columnName, 
			Comparison comp, object paramValue, RegularFilter.FilterCondition condition)
		{     
			RegularFilter rf = new RegularFilter();
			
			CriteriaColumn Column = Table[Convert.ToInt32(columnName)];
			if(Column == null)
			{
				throw new Exception("Column name could not be resolved");
			}
			else
			{
				rf.ColumnName = Column.SQLName;
				// The current filter count is added to the column's Actual name so that repeated
				// filters on one column get distinct parameters; with two filters already stored,
				// the new one gets suffix 2.
				rf.ParameterName = Utility.PrefixParameter(Column.Actual + regularfilters.Count, "@");
				rf.ParameterValue = paramValue;
				rf.Comparison = comp;
				rf.Condition = condition;
				// buildParameterList later uses this DbType to type the parameter declaration.
				rf.DbType = Column.DataType;
			}
			return AddRegularFilter(rf);
		}

		public ProcSetPermissionsCriteriaFilter AddDateFilterAnd(BetweenDateFilter between)
		{
			betweendatefilters.Add(between);
			return this;
		}

		public ProcSetPermissionsCriteriaFilter AddDateFilterAnd(ProcSetPermissionsFields columName, 
			DateTime dateStart,
			DateTime dateEnd)
		{
			return AddDateFilterAnd(columName, dateStart, dateEnd, RegularFilter.FilterCondition.AND);
		}

		public ProcSetPermissionsCriteriaFilter AddDateFilterAnd(ProcSetPermissionsFields columName, 
			DateTime dateStart,
			DateTime dateEnd, RegularFilter.FilterCondition condition)
		{
			BetweenDateFilter between = new BetweenDateFilter();

		    CriteriaColumn Column = Table[Convert.ToInt32(columName)];
		    if(Column == null)
			{
				throw new Exception("Column name could not be resolved");
			}
            //main
            between.ColumnName = Column.SQLName;
		    between.StartDate = dateStart;
		    between.EndDate = dateEnd;
		    between.Condition = condition;
		    // Start and end names share the date-filter count as their suffix, so ranges on the
		    // same column stay distinct; Position below records how many regular filters were
		    // added before this range.
		    between.StartParameterName = Utility.PrefixParameter("Start" + Column.Actual + betweendatefilters.Count, "@");
		    between.EndParameterName = Utility.PrefixParameter("End" + Column.Actual + betweendatefilters.Count, "@");
            //aux
			between.Position = regularfilters.Count;

			return AddDateFilterAnd(between);
		}

		#endregion

		#region XML Extension Methods

		public static string GetComparisonOperator(Comparison comp)
		{
			return RegularFilter.GetComparisonOperator(comp);
		}
	
		/// <summary>
		/// Enum.Parse on the numeric string returns the member with that value; a number with no
		/// named member still parses to an unnamed enum value instead of throwing.
		/// </summary>
		public static ProcSetPermissionsFields ResolveCriteriaField(int Field)
		{
			return (ProcSetPermissionsFields)Enum.Parse(typeof(ProcSetPermissionsFields), Field.ToString());
		}

		public static CriteriaSortOrder ResolveSortDirection(string Field)
		{
			// ASC and DESC match in any case. Any other text must be an exact CriteriaSortOrder
			// member name, or Enum.Parse throws ArgumentException. A null string throws on
			// ToUpper.
			if(Field.ToUpper() == "ASC")
				return CriteriaSortOrder.Ascending;
			else if(Field.ToUpper() == "DESC")
				return CriteriaSortOrder.Descending;

			return (CriteriaSortOrder)Enum.Parse(typeof(CriteriaSortOrder), Field);
		}
	
		/// <summary>
		/// Looks up the column by name, turns its EnumValue back into the field enum and hands off
		/// to ORDER_BY, so the string path goes through the same checks as the typed one. An
		/// unknown name throws.
		/// </summary>
		public void BuildOrderByQuery(string ColumnName, string SortDirectionString)
		{
			CriteriaColumn col = Table[ColumnName];

			if(col != null)
			{
				ProcSetPermissionsFields fld = ResolveCriteriaField(col.EnumValue);
				CriteriaSortOrder sort = ResolveSortDirection(SortDirectionString);
				ORDER_BY(fld, sort);
			}
			else
			{
				throw new Exception("Filter column could not resolve");
			}
		}

		/// <summary>
		/// Turns a criterion given as strings into one or more typed filters. The column resolves
		/// the condition text, the operator text and the value (GetActualOperator,
		/// FindOperatorAddOn). The column's DbType then picks the branch: Date columns expand
		/// period names or literal dates into day bounds, Int32 columns split ranges, and every
		/// other type passes the resolved value straight through.
		/// </summary>
		public void BuildRegularQuery(string ColumnName, string Condition, string OperatorValue, object ParameterValue)
		{
			CriteriaColumn col = Table[ColumnName];

			if(col == null)
				throw new Exception("Filter Criteria Column could not resolve");

			ProcSetPermissionsFields fld = ResolveCriteriaField(col.EnumValue);
			RegularFilter.FilterCondition cond = CriteriaColumn.ResolveCondition(Condition);
			Comparison comp = col.GetActualOperator(OperatorValue);
			object param = col.FindOperatorAddOn(comp, ParameterValue);
			DbType dbType = col.DataType;

			// Only DbType.Date takes the date branch; every other DbType, including other date
			// types, goes to the default case.
			switch(dbType)
			{
				case DbType.Date :
					// Each period name is turned into its first and last instant by
					// col.ResolveValue("Begin …"/"End …", true). Equals and Between filter on the
					// whole period. LessOrEquals and GreaterThan compare against the end, and
					// GreaterOrEquals and LessThan against the begin, so GreaterThan Today matches
					// only rows after the end of today. Any other operator compares against the
					// begin.
					switch (param.ToString())
					{
						case "Today" :
							if (comp == Comparison.Equals || comp == Comparison.Between)
							{
								DATE_FILTER(fld, Convert.ToDateTime(col.ResolveValue("Begin Today", true)), Convert.ToDateTime(col.ResolveValue("End Today", true)), cond);
							}	
							else if (comp == Comparison.NotEquals)
							{
								// NotEquals becomes column > end OR column < begin. The first half
								// uses the default AND and the second uses OR; cond is passed to
								// neither.
								REGULAR_FILTER(fld, Comparison.GreaterThan, Convert.ToDateTime(col.ResolveValue("End Today", true)));
								REGULAR_FILTER(fld, Comparison.LessThan, Convert.ToDateTime(col.ResolveValue("Begin Today", true)), RegularFilter.FilterCondition.OR);
							}
							else if (comp == Comparison.LessOrEquals || comp == Comparison.GreaterThan)
							{
								REGULAR_FILTER(fld, comp, Convert.ToDateTime(col.ResolveValue("End Today", true)), cond);
							}							
							else if (comp == Comparison.GreaterOrEquals || comp == Comparison.LessThan)
							{
								REGULAR_FILTER(fld, comp, Convert.ToDateTime(col.ResolveValue("Begin Today", true)), cond);
							}							
							else
							{
								REGULAR_FILTER(fld, comp, Convert.ToDateTime(col.ResolveValue("Begin Today", true)), cond);
							}					
						break;
						// Same mapping as "Today", with yesterday's bounds.
						case "Yesterday" :							
							if (comp == Comparison.Equals || comp == Comparison.Between)
							{
								DATE_FILTER(fld, Convert.ToDateTime(col.ResolveValue("Begin Yesterday", true)), Convert.ToDateTime(col.ResolveValue("End Yesterday", true)), cond);
							}	
							else if (comp == Comparison.NotEquals)
							{
								REGULAR_FILTER(fld, Comparison.GreaterThan, Convert.ToDateTime(col.ResolveValue("End Yesterday", true)));
								REGULAR_FILTER(fld, Comparison.LessThan, Convert.ToDateTime(col.ResolveValue("Begin Yesterday", true)), RegularFilter.FilterCondition.OR);
							}
							else if (comp == Comparison.LessOrEquals || comp == Comparison.GreaterThan)
							{
								REGULAR_FILTER(fld, comp, Convert.ToDateTime(col.ResolveValue("End Yesterday", true)), cond);
							}							
							else if (comp == Comparison.GreaterOrEquals || comp == Comparison.LessThan)
							{
								REGULAR_FILTER(fld, comp, Convert.ToDateTime(col.ResolveValue("Begin Yesterday", true)), cond);
							}							
							else
							{
								REGULAR_FILTER(fld, comp, Convert.ToDateTime(col.ResolveValue("Begin Yesterday", true)), cond);
							}					
						break;
						// Same mapping as "Today", for the current week.
						case "This Week" :							
							if (comp == Comparison.Equals || comp == Comparison.Between)
							{
								DATE_FILTER(fld, Convert.ToDateTime(col.ResolveValue("Begin This Week", true)), Convert.ToDateTime(col.ResolveValue("End This Week", true)), cond);
							}	
							else if (comp == Comparison.NotEquals)
							{
								REGULAR_FILTER(fld, Comparison.GreaterThan, Convert.ToDateTime(col.ResolveValue("End This Week", true)));
								REGULAR_FILTER(fld, Comparison.LessThan, Convert.ToDateTime(col.ResolveValue("Begin This Week", true)), RegularFilter.FilterCondition.OR);
							}
							else if (comp == Comparison.LessOrEquals || comp == Comparison.GreaterThan)
							{
								REGULAR_FILTER(fld, comp, Convert.ToDateTime(col.ResolveValue("End This Week", true)), cond);
							}							
							else if (comp == Comparison.GreaterOrEquals || comp == Comparison.LessThan)
							{
								REGULAR_FILTER(fld, comp, Convert.ToDateTime(col.ResolveValue("Begin This Week", true)), cond);
							}							
							else
							{
								REGULAR_FILTER(fld, comp, Convert.ToDateTime(col.ResolveValue("Begin This Week", true)), cond);
							}					
						break;
						// Same mapping as "Today", for the previous week.
						case "Last Week" :
							if (comp == Comparison.Equals || comp == Comparison.Between)
							{
								DATE_FILTER(fld, Convert.ToDateTime(col.ResolveValue("Begin Last Week", true)), Convert.ToDateTime(col.ResolveValue("End Last Week", true)), cond);
							}	
							else if (comp == Comparison.NotEquals)
							{
								REGULAR_FILTER(fld, Comparison.GreaterThan, Convert.ToDateTime(col.ResolveValue("End Last Week", true)));
								REGULAR_FILTER(fld, Comparison.LessThan, Convert.ToDateTime(col.ResolveValue("Begin Last Week", true)), RegularFilter.FilterCondition.OR);
							}
							else if (comp == Comparison.LessOrEquals || comp == Comparison.GreaterThan)
							{
								REGULAR_FILTER(fld, comp, Convert.ToDateTime(col.ResolveValue("End Last Week", true)), cond);
							}							
							else if (comp == Comparison.GreaterOrEquals || comp == Comparison.LessThan)
							{
								REGULAR_FILTER(fld, comp, Convert.ToDateTime(col.ResolveValue("Begin Last Week", true)), cond);
							}							
							else
							{
								REGULAR_FILTER(fld, comp, Convert.ToDateTime(col.ResolveValue("Begin Last Week", true)), cond);
							}					
						break;
						// Same mapping as "Today", for the current month.
						case "This Month" :
							if (comp == Comparison.Equals || comp == Comparison.Between)
							{
								DATE_FILTER(fld, Convert.ToDateTime(col.ResolveValue("Begin This Month", true)), Convert.ToDateTime(col.ResolveValue("End This Month", true)), cond);
							}	
							else if (comp == Comparison.NotEquals)
							{
								REGULAR_FILTER(fld, Comparison.GreaterThan, Convert.ToDateTime(col.ResolveValue("End This Month", true)));
								REGULAR_FILTER(fld, Comparison.LessThan, Convert.ToDateTime(col.ResolveValue("Begin This Month", true)), RegularFilter.FilterCondition.OR);
							}
							else if (comp == Comparison.LessOrEquals || comp == Comparison.GreaterThan)
							{
								REGULAR_FILTER(fld, comp, Convert.ToDateTime(col.ResolveValue("End This Month", true)), cond);
							}							
							else if (comp == Comparison.GreaterOrEquals || comp == Comparison.LessThan)
							{
								REGULAR_FILTER(fld, comp, Convert.ToDateTime(col.ResolveValue("Begin This Month", true)), cond);
							}							
							else
							{
								REGULAR_FILTER(fld, comp, Convert.ToDateTime(col.ResolveValue("Begin This Month", true)), cond);
							}					
						break;
						// Same mapping as "Today", for the previous month.
						case "Last Month" :
							if (comp == Comparison.Equals || comp == Comparison.Between)
							{
								DATE_FILTER(fld, Convert.ToDateTime(col.ResolveValue("Begin Last Month", true)), Convert.ToDateTime(col.ResolveValue("End Last Month", true)), cond);
							}	
							else if (comp == Comparison.NotEquals)
							{
								REGULAR_FILTER(fld, Comparison.GreaterThan, Convert.ToDateTime(col.ResolveValue("End Last Month", true)));
								REGULAR_FILTER(fld, Comparison.LessThan, Convert.ToDateTime(col.ResolveValue("Begin Last Month", true)), RegularFilter.FilterCondition.OR);
							}
							else if (comp == Comparison.LessOrEquals || comp == Comparison.GreaterThan)
							{
								REGULAR_FILTER(fld, comp, Convert.ToDateTime(col.ResolveValue("End Last Month", true)), cond);
							}							
							else if (comp == Comparison.GreaterOrEquals || comp == Comparison.LessThan)
							{
								REGULAR_FILTER(fld, comp, Convert.ToDateTime(col.ResolveValue("Begin Last Month", true)), cond);
							}							
							else
							{
								REGULAR_FILTER(fld, comp, Convert.ToDateTime(col.ResolveValue("Begin Last Month", true)), cond);
							}					
						break;
						default :
							// A literal date that comes with a time part is cut to its first
							// space-separated token. Three or more parts (GetUpperBound(0) > 1),
							// such as date, time and AM/PM, leave only the date, while a value
							// with two parts is kept whole.
							string[] d = param.ToString().Split(' ');
							if (d.GetUpperBound(0) > 1)
							{
								param = d[0];
							}	
							switch (comp)
							{
								case Comparison.Equals :
									// Equals covers the whole day by widening the date to 00:00:00
									// through 23:59:59; Convert.ToDateTime parses both under the
									// current culture.
									DATE_FILTER(fld, Convert.ToDateTime(param + " 00:00:00 AM"), Convert.ToDateTime(param + " 23:59:59 PM"), cond);
									break;
								case Comparison.NotEquals :
									// NotEquals becomes after the end of that day OR before its
									// start.
									REGULAR_FILTER(fld, Comparison.GreaterThan, Convert.ToDateTime(param + " 23:59:59 PM"));
									REGULAR_FILTER(fld, Comparison.LessThan, Convert.ToDateTime(param + " 00:00:00 AM"), RegularFilter.FilterCondition.OR);
									break;
								case Comparison.Between :
									// Between expects two dates joined by '^'; the first is
									// widened to the start of its day and the second to the end of
									// its day. A value without '^' has no s[1] and throws
									// IndexOutOfRangeException.
									string[] s = param.ToString().Split('^');
									DATE_FILTER(fld, Convert.ToDateTime(s[0] + " 00:00:00 AM"), Convert.ToDateTime(s[1] + " 23:59:59 PM"), cond);
									break;
								case Comparison.GreaterThan :
									// The one-sided comparisons pass date and time as a string,
									// not a parsed DateTime. The day end or start is chosen so
									// that GreaterThan leaves out the whole given day and
									// GreaterOrEquals includes it.
									REGULAR_FILTER(fld, comp, param + " 23:59:59 PM");
									break;
								case Comparison.GreaterOrEquals :
									REGULAR_FILTER(fld, comp, param + " 00:00:00 AM");
									break;
								case Comparison.LessThan :
									REGULAR_FILTER(fld, comp, param + " 00:00:00 AM");
									break;
								case Comparison.LessOrEquals :
									REGULAR_FILTER(fld, comp, param + " 23:59:59 PM");
									break;
								default :
									// Any other operator uses the value unchanged.
									REGULAR_FILTER(fld, comp, param);
									break;
							}	
						break;
					}
				break;
				case DbType.Int32 :
					if(comp == Comparison.Between)
					{
						// An integer range comes as two values joined by '^' and becomes >= first
						// AND <= second through BETWEEN_VALUES; the parts stay strings and cond is
						// not passed on.
						string[] arr = param.ToString().Split('^');
						this.BETWEEN_VALUES(fld, arr[0], arr[1]);
					}
					else
					{
						// Other integer values go through col.ResolveValue with false, while the
						// period bounds above pass true.
						REGULAR_FILTER(fld, comp, col.ResolveValue(param,false), cond);
					}
				break;
                default: //strings
                    REGULAR_FILTER(fld, comp, col.ResolveValue(param, false), cond);
					break;
			}
		}

		#endregion
	}
}
