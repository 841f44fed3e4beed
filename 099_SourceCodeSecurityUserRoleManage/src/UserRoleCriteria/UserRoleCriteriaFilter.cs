/*
 * Collects search criteria for user-role queries and turns them into SQL condition text, parameter
 * declarations and parameter values. Callers add regular filters (column, comparison, value,
 * AND/OR) and between-date filters through chainable builder methods. They can also pass column
 * names and operator strings to BuildRegularQuery and BuildOrderByQuery, which map them through a
 * column table built once from the embedded filter resource. Filters added by column get a
 * generated @-prefixed parameter name, and BuildWhere, buildParameterNames, buildParameterList and
 * buildParameterDictionary all emit those same names, so they must be read from the same filter
 * state. BuildWhere also drops filters whose value is null or DBNull, so anything called after it
 * sees fewer regular filters.
 */
namespace SourceCode.Security.UserRoleManager.Management.UserRoleCriteria
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Text;

    /// <summary>
    /// UserRoleCriteriaFilter object for SEARCH_FILTER.
    /// </summary>
    [Serializable()]
    public class UserRoleCriteriaFilter
    {
        /// <summary>
        /// Twenty rows per page by default; the PageSize setter accepts any value without checks.
        /// </summary>
        private int pageSize = Int32.Parse("20");
        /// <summary>
        /// Starts at -1 until a caller sets it; the setter takes any value, negative included.
        /// </summary>
        private int pageIndex = -1;
        /// <summary>
        /// Each new instance gets its own GUID unless the GUID setter replaces it.
        /// </summary>
        private Guid guid = Guid.NewGuid();
        private string queryname = "NewQuery";
        private bool defautFilter;
        /// <summary>
        /// Holds the order-by entries in the order they were added through AddQueryToCollection;
        /// assigning a new collection through the property discards the earlier entries.
        /// </summary>
        internal OrderByCollection orderByCollection = new OrderByCollection();

        /// <summary>
        /// Created by SetLists in the constructor; if a caller sets FilterCollection to null, every
        /// method here that enumerates or adds to it throws NullReferenceException.
        /// </summary>
        internal RegularFilterCollection regularfilters;
        /// <summary>
        /// Created by SetLists alongside the regular filters; BuildWhere never prunes this list, so
        /// date filters stay for the object's whole life.
        /// </summary>
        internal BetweenDateFilterCollection betweendatefilters;

        /// <summary>
        /// Static, so a single column table is shared by every instance: the first constructor call
        /// builds it from the embedded resource and every later call reuses it. All column lookups
        /// by name or by UserRoleFields number go through it.
        /// </summary>
        private static CriteriaTable Table;

        /// <summary>
        /// Constructor
        /// </summary>
        public UserRoleCriteriaFilter()
        {
            // The lists are created before the table check so builder methods can add filters as
            // soon as construction finishes.
            this.SetLists();

            if (Table == null)
                Table = new CriteriaTable(RoleCriteria.GetAssemblyName(), RoleCriteria.GetManifestResourceStream());
        }

        /// <summary>
        /// Pagesize for the Filter Criteria
        /// </summary>
        public int PageSize
        {
            get { return this.pageSize; }
            set { this.pageSize = value; }
        }

        /// <summary>
        /// PageIndex for the FilterCriteria
        /// </summary>
        public int PageIndex
        {
            get { return this.pageIndex; }
            set { this.pageIndex = value; }
        }

        /// <summary>
        /// Unique GUID for the System.Query entry.
        /// </summary>
        public Guid GUID
        {
            get { return this.guid; }
            set { this.guid = value; }
        }

        /// <summary>
        /// Name of the Query.
        /// </summary>
        public string QueryName
        {
            get { return this.queryname; }
            set { this.queryname = value; }
        }

        /// <summary>
        /// Default SearchFilter flag
        /// </summary>
        public bool DefaultFilter
        {
            get { return this.defautFilter; }
            set { this.defautFilter = value; }
        }

        /// <summary>
        /// OrderBy Collection for FilterCriteria Object
        /// </summary>
        public OrderByCollection OrderByCollection
        {
            get { return this.orderByCollection; }
            set { this.orderByCollection = value; }
        }

        /// <summary>
        /// RegularFilter Collection for FilterCriteria Object
        /// </summary>
        public RegularFilterCollection FilterCollection
        {
            // This is the same list BuildWhere prunes, so reading it after BuildWhere shows only
            // filters that carry a value.
            get { return this.regularfilters; }
            set { this.regularfilters = value; }
        }

        /// <summary>
        /// BetweenDateFilter Collection for FilterCriteria Object
        /// </summary>
        public BetweenDateFilterCollection DateFilterCollection
        {
            get { return betweendatefilters; }
            set { betweendatefilters = value; }
        }

        /// <summary>
        /// Replaces both filter lists with empty ones; it runs only from the constructor, so
        /// filters pile up for the object's lifetime.
        /// </summary>
        private void SetLists()
        {
            regularfilters = new RegularFilterCollection();
            betweendatefilters = new BetweenDateFilterCollection();
        }

        /// <summary>
        /// Builds a comma-joined list of parameter names. Each regular filter adds ", " and then
        /// its name, but the name appears only when its value is neither null nor DBNull. Each date
        /// filter adds both its start and end names. Example: filters named X (with a value) and Y
        /// (null) give " , X, " plus the closing space.
        /// </summary>
        public string buildParameterNames()
        {
            var s = " ";
            var paramSeperator = " WHERE ";

            foreach (var rf in regularfilters)
            {
                // The separator is set before every entry, so even the first entry is preceded by
                // ", ".
                paramSeperator = ", ";
                s += paramSeperator;
                // A filter without a value still leaves its ", " in the text.
                if (rf.ParameterValue != System.DBNull.Value && rf.ParameterValue != null)
                {
                    s += rf.ParameterName;
                }
            }

            // Date filters emit both names without any value check.
            foreach (var bdf in betweendatefilters)
            {
                paramSeperator = ", ";
                s += paramSeperator;
                s += bdf.StartParameterName;
                s += ", ";
                s += bdf.EndParameterName;
            }

            return s + " ";
        }

        /// <summary>
        /// Builds parameter declarations of the form "name sqltype", comma-separated. With
        /// isFirstPass true, the first emitted entry gets no leading comma. Passing false puts ", "
        /// before it too, so the text can be appended to a list the caller has already started.
        /// </summary>
        public string buildParameterList(bool isFirstPass)
        {
            var s = " ";
            var paramSeperator = "";

            foreach (var rf in regularfilters)
            {
                // The flag is cleared after each filter, so only the very first entry can skip the
                // comma.
                if (isFirstPass)
                {
                    paramSeperator = "";
                }
                else
                {
                    paramSeperator = ", ";
                }
                s += paramSeperator;
                // A filter with no value adds only its separator and no declaration, because
                // BuildWhere writes NULL for it rather than the parameter.
                if (rf.ParameterValue != System.DBNull.Value && rf.ParameterValue != null)
                {
                    // The Double case and the default branch do the same thing: the type text
                    // comes from Utility.GetSqlDBType for the DbType that AddRegularFilter copied
                    // from the column.
                    switch (rf.DbType)
                    {
                        case DbType.Double:
                        default:
                            s += (rf.ParameterName + " " + Utility.GetSqlDBType(rf.DbType));
                            break;
                    }
                }
                isFirstPass = false;
            }

            // Each date filter declares two parameters, both typed as DateTime whatever the
            // column's own DbType is.
            foreach (var bf in betweendatefilters)
            {
                if (isFirstPass)
                {
                    paramSeperator = "";
                }
                else
                {
                    paramSeperator = ", ";
                }
                s += paramSeperator;
                s += (bf.StartParameterName + " " + Utility.GetSqlDBType(DbType.DateTime));
                s += ", ";
                s += (bf.EndParameterName + " " + Utility.GetSqlDBType(DbType.DateTime));
                isFirstPass = false;
            }

            return s + " ";
        }

        /// <summary>
        /// Maps each parameter name BuildWhere emits to its value. Called before BuildWhere, it
        /// also includes null and DBNull values. Dictionary.Add throws ArgumentException if a name
        /// repeats.
        /// </summary>
        public Dictionary<string, object> buildParameterDictionary()
        {

            var dictionary = new Dictionary<string, object>();

            foreach (var rf in regularfilters)
            {
                dictionary.Add(rf.ParameterName, rf.ParameterValue);
            }

            foreach (var bf in betweendatefilters)
            {
                // Each date filter contributes two entries, its start and end values under their
                // separate names.
                dictionary.Add(bf.StartParameterName, bf.StartDate);
                dictionary.Add(bf.EndParameterName, bf.EndDate);
            }

            return dictionary;
        }

        /// <summary>
        /// Build the Query Where Statement from the RegularFilter and BetweenDate Filters.
        /// </summary>
        /// <returns>string</returns>
        public string BuildWhere()
        {
            // Produces only the condition text, without the WHERE keyword. Regular filters come
            // first, then date filters, and each one is joined to the one before by its own
            // Condition. Example: a filter on UserName with a value, then a RoleStatus filter with
            // a null value and OR, then a date filter with AND, gives "<UserName><op><param> OR
            // <RoleStatus><op> NULL AND <col> BETWEEN <start> AND <end>".
            var sb = new StringBuilder(1024);
            var delimiter = "";
            var first = true;
            foreach (RegularFilter rf in regularfilters)
            {
                // Check the AND / OR condition and if not the first column use it.
                if (!first)
                {
                    // A filter's own Condition links it to the previous filter, so the first
                    // filter's Condition is never written.
                    delimiter = " " + Enum.GetName(typeof(RegularFilter.FilterCondition), rf.Condition) + " ";
                }
                sb.Append(delimiter);

                // ColumnName is the column's SQLName, set in AddRegularFilter, and is written as
                // it stands.
                sb.Append(rf.ColumnName);
                sb.Append(RegularFilter.GetComparisonOperator(rf.Comparison));

                //if the parameter exist, then use it otherwise just put NULL
                if (rf.ParameterValue != System.DBNull.Value && rf.ParameterValue != null)
                {
                    sb.Append(rf.ParameterName);
                }
                else
                {
                    // With no value the statement holds no placeholder for this filter, which is
                    // why buildParameterList skips its declaration.
                    sb.Append(" NULL");
                }

                // First loop has been made.
                first = false;
            }

            foreach (var date_filter in betweendatefilters)
            {
                // Both first-filter branches give a single space, so a date filter that opens the
                // clause starts with a space and its Condition is ignored.
                if ((regularfilters.Count == 0) & (first))
                {
                    delimiter = " ";
                }
                else if (first)
                {
                    delimiter = " ";
                }
                else
                {
                    // Otherwise the date filter's Condition joins it to the last filter written,
                    // whether regular or date.
                    delimiter = " " + Enum.GetName(typeof(RegularFilter.FilterCondition), date_filter.Condition) + " ";
                }

                sb.Append(delimiter);
                sb.Append(date_filter.ColumnName);
                // The bounds become a SQL BETWEEN, which includes both the start and the end
                // value.
                sb.Append(" BETWEEN ");
                sb.Append(date_filter.StartParameterName);
                sb.Append(" AND ");
                sb.Append(date_filter.EndParameterName);

                // First loop has been made.
                first = false;
            }

            // See if a filter was comprised of all DBNull parameters and remove it if it was
            for (var i = (regularfilters.Count - 1); i >= 0; i--)
            {
                // This runs after the SQL text has been built, so the WHERE already holds " NULL"
                // for these filters. Afterwards they are gone from the collection, so
                // buildParameterDictionary no longer returns them. Filters whose value is a plain
                // null are removed the same way.
                if (regularfilters[i].ParameterValue == System.DBNull.Value || regularfilters[i].ParameterValue == null)
                {
                    // The loop runs backwards so RemoveAt does not shift indices that are still to
                    // be checked.
                    regularfilters.RemoveAt(i);
                }
            }

            return sb.ToString();
        }

        #region "For Native"

        /// <summary>
        /// Build a new query based on the selected Criteria.
        /// </summary>
        public void BuildRegularQuery(string ColumnName, string Condition, string OperatorValue, object ParameterValue)
        {
            // Looks the column up by its name string; an unknown name gives null, and a plain
            // Exception is thrown before any filter is added.
            var column = Table[ColumnName];
            if (column == null)
            {
                throw new Exception("Filter Criteria Column could not resolve");
            }

            //Need to resolve the UserRoleFields enum value to set to the ColumnName.
            var ColumnNameToAdd = ResolveCriteriaField(column.EnumValue);

            //Need to resolve Condition
            var ConditionResult = CriteriaColumn.ResolveCondition(Condition);

            //Operator
            var oper = column.GetActualOperator(OperatorValue);

            //Get The Parameter Value
            var ValueAddOn = column.FindOperatorAddOn(oper, ParameterValue);

            //Build the query base on DataType
            switch (column.DataType)
            {
                // For date columns ValueAddOn is either a named range such as "Today" or "Last
                // Month", whose bounds come from column.ResolveValue("Begin …"/"End …") converted
                // with Convert.ToDateTime, or a literal date handled in the default branch. A null
                // ValueAddOn throws at ToString.
                case DbType.Date:

                    switch (ValueAddOn.ToString())
                    {
                        // Every named range picks its bound the same way. Equals and Between
                        // become one date filter over the whole range. NotEquals becomes "after
                        // End OR before Begin". LessOrEquals and GreaterThan compare with End, so
                        // the whole range is in or out. GreaterOrEquals, LessThan and any other
                        // operator compare with Begin. Example: "Today" with LessOrEquals gives
                        // col <= end of today, which keeps today's rows, while LessThan gives col
                        // < start of today, which drops them.
                        case "Today": //Today
                            //Equals, NotEquals, LessOrEquals, GreaterThan, GreaterOrEquals, LessThan, Between
                            if (oper == Comparison.Equals || oper == Comparison.Between)
                            {
                                DATE_FILTER(ColumnNameToAdd, Convert.ToDateTime(column.ResolveValue("Begin Today", true)), Convert.ToDateTime(column.ResolveValue("End Today", true)), ConditionResult);
                            }
                            else if (oper == Comparison.NotEquals)
                            {
                                // The first filter of the pair takes the AND default instead of
                                // ConditionResult, and the second is joined to it with OR.
                                REGULAR_FILTER(ColumnNameToAdd, Comparison.GreaterThan, Convert.ToDateTime(column.ResolveValue("End Today", true)));
                                REGULAR_FILTER(ColumnNameToAdd, Comparison.LessThan, Convert.ToDateTime(column.ResolveValue("Begin Today", true)), RegularFilter.FilterCondition.OR);
                            }
                            else if (oper == Comparison.LessOrEquals || oper == Comparison.GreaterThan)
                            {
                                REGULAR_FILTER(ColumnNameToAdd, oper, Convert.ToDateTime(column.ResolveValue("End Today", true)), ConditionResult);
                            }
                            else
                            {
                                // This branch also catches operators such as Like or Is, which are
                                // compared with the range start.
                                REGULAR_FILTER(ColumnNameToAdd, oper, Convert.ToDateTime(column.ResolveValue("Begin Today", true)), ConditionResult);
                            }
                            break;
                        // Same bound choice as "Today", using the Yesterday begin and end values.
                        case "Yesterday": //Yesterday
                            //Equals, NotEquals, LessOrEquals, GreaterThan, GreaterOrEquals, LessThan, Between
                            if (oper == Comparison.Equals || oper == Comparison.Between)
                            {
                                DATE_FILTER(ColumnNameToAdd, Convert.ToDateTime(column.ResolveValue("Begin Yesterday", true)),
                                            Convert.ToDateTime(column.ResolveValue("End Yesterday", true)), ConditionResult);
                            }
                            else if (oper == Comparison.NotEquals)
                            {
                                REGULAR_FILTER(ColumnNameToAdd, Comparison.GreaterThan,
                                               Convert.ToDateTime(column.ResolveValue("End Yesterday", true)));
                                REGULAR_FILTER(ColumnNameToAdd, Comparison.LessThan,
                                               Convert.ToDateTime(column.ResolveValue("Begin Yesterday", true)),
                                               RegularFilter.FilterCondition.OR);
                            }
                            else if (oper == Comparison.LessOrEquals || oper == Comparison.GreaterThan)
                            {
                                REGULAR_FILTER(ColumnNameToAdd, oper,
                                               Convert.ToDateTime(column.ResolveValue("End Yesterday", true)),
                                               ConditionResult);
                            }
                            else
                            {
                                REGULAR_FILTER(ColumnNameToAdd, oper,
                                               Convert.ToDateTime(column.ResolveValue("Begin Yesterday", true)),
                                               ConditionResult);
                            }
                            break;
                        // Same bound choice as "Today", using the This Week begin and end values.
                        case "This Week":
                            #region "This Week"

                            //Equals, NotEquals, LessOrEquals, GreaterThan, GreaterOrEquals, LessThan, Between
                            if (oper == Comparison.Equals || oper == Comparison.Between)
                            {
                                DATE_FILTER(ColumnNameToAdd,
                                            Convert.ToDateTime(column.ResolveValue("Begin This Week", true)),
                                            Convert.ToDateTime(column.ResolveValue("End This Week", true)),
                                            ConditionResult);
                            }
                            else if (oper == Comparison.NotEquals)
                            {
                                REGULAR_FILTER(ColumnNameToAdd, Comparison.GreaterThan,
                                               Convert.ToDateTime(column.ResolveValue("End This Week", true)));
                                REGULAR_FILTER(ColumnNameToAdd, Comparison.LessThan,
                                               Convert.ToDateTime(column.ResolveValue("Begin This Week", true)),
                                               RegularFilter.FilterCondition.OR);
                            }
                            else if (oper == Comparison.LessOrEquals || oper == Comparison.GreaterThan)
                            {
                                REGULAR_FILTER(ColumnNameToAdd, oper,
                                               Convert.ToDateTime(column.ResolveValue("End This Week", true)),
                                               ConditionResult);
                            }
                            else
                            {
                                REGULAR_FILTER(ColumnNameToAdd, oper,
                                               Convert.ToDateTime(column.ResolveValue("Begin This Week", true)),
                                               ConditionResult);
                            }
                            break;

                            #endregion

                        // Same bound choice as "Today", using the Last Week begin and end values.
                        case "Last Week":
                            #region "Last Week"

                            //Equals, NotEquals, LessOrEquals, GreaterThan, GreaterOrEquals, LessThan, Between
                            if (oper == Comparison.Equals || oper == Comparison.Between)
                            {
                                DATE_FILTER(ColumnNameToAdd,
                                            Convert.ToDateTime(column.ResolveValue("Begin Last Week", true)),
                                            Convert.ToDateTime(column.ResolveValue("End Last Week", true)),
                                            ConditionResult);
                            }
                            else if (oper == Comparison.NotEquals)
                            {
                                REGULAR_FILTER(ColumnNameToAdd, Comparison.GreaterThan,
                                               Convert.ToDateTime(column.ResolveValue("End Last Week", true)));
                                REGULAR_FILTER(ColumnNameToAdd, Comparison.LessThan,
                                               Convert.ToDateTime(column.ResolveValue("Begin Last Week", true)),
                                               RegularFilter.FilterCondition.OR);
                            }
                            else if (oper == Comparison.LessOrEquals || oper == Comparison.GreaterThan)
                            {
                                REGULAR_FILTER(ColumnNameToAdd, oper,
                                               Convert.ToDateTime(column.ResolveValue("End Last Week", true)),
                                               ConditionResult);
                            }
                            else
                            {
                                REGULAR_FILTER(ColumnNameToAdd, oper,
                                               Convert.ToDateTime(column.ResolveValue("Begin Last Week", true)),
                                               ConditionResult);
                            }
                            break;

                            #endregion

                        // Same bound choice as "Today", using the This Month begin and end values.
                        case "This Month":
                            #region "This Month"

                            //Equals, NotEquals, LessOrEquals, GreaterThan, GreaterOrEquals, LessThan, Between
                            if (oper == Comparison.Equals || oper == Comparison.Between)
                            {
                                DATE_FILTER(ColumnNameToAdd,
                                            Convert.ToDateTime(column.ResolveValue("Begin This Month", true)),
                                            Convert.ToDateTime(column.ResolveValue("End This Month", true)),
                                            ConditionResult);
                            }
                            else if (oper == Comparison.NotEquals)
                            {
                                REGULAR_FILTER(ColumnNameToAdd, Comparison.GreaterThan,
                                               Convert.ToDateTime(column.ResolveValue("End This Month", true)));
                                REGULAR_FILTER(ColumnNameToAdd, Comparison.LessThan,
                                               Convert.ToDateTime(column.ResolveValue("Begin This Month", true)),
                                               RegularFilter.FilterCondition.OR);
                            }
                            else if (oper == Comparison.LessOrEquals || oper == Comparison.GreaterThan)
                            {
                                REGULAR_FILTER(ColumnNameToAdd, oper,
                                               Convert.ToDateTime(column.ResolveValue("End This Month", true)),
                                               ConditionResult);
                            }
                            else
                            {
                                REGULAR_FILTER(ColumnNameToAdd, oper,
                                               Convert.ToDateTime(column.ResolveValue("Begin This Month", true)),
                                               ConditionResult);
                            }
                            break;

                            #endregion

                        // Same bound choice as "Today", using the Last Month begin and end values.
                        case "Last Month":
                            #region "Last Month"

                            //Equals, NotEquals, LessOrEquals, GreaterThan, GreaterOrEquals, LessThan, Between
                            if (oper == Comparison.Equals || oper == Comparison.Between)
                            {
                                DATE_FILTER(ColumnNameToAdd,
                                            Convert.ToDateTime(column.ResolveValue("Begin Last Month", true)),
                                            Convert.ToDateTime(column.ResolveValue("End Last Month", true)),
                                            ConditionResult);
                            }
                            else if (oper == Comparison.NotEquals)
                            {
                                REGULAR_FILTER(ColumnNameToAdd, Comparison.GreaterThan,
                                               Convert.ToDateTime(column.ResolveValue("End Last Month", true)));
                                REGULAR_FILTER(ColumnNameToAdd, Comparison.LessThan,
                                               Convert.ToDateTime(column.ResolveValue("Begin Last Month", true)),
                                               RegularFilter.FilterCondition.OR);
                            }
                            else if (oper == Comparison.LessOrEquals || oper == Comparison.GreaterThan)
                            {
                                REGULAR_FILTER(ColumnNameToAdd, oper,
                                               Convert.ToDateTime(column.ResolveValue("End Last Month", true)),
                                               ConditionResult);
                            }
                            else
                            {
                                REGULAR_FILTER(ColumnNameToAdd, oper,
                                               Convert.ToDateTime(column.ResolveValue("Begin Last Month", true)),
                                               ConditionResult);
                            }
                            break;

                            #endregion

                        default:
                            //Ok this isn't anything different. Need to break the times apart to find out
                            //if the date part has additional information other then the date. If not, then
                            // we need to default it to the beginning of the day and end of the day. Cannot
                            // do a regular Equals statement. That wouldn't find anything greater than 00:00:00

                            var cleanse = ValueAddOn.ToString().Split(' ');

                            // Values such as "1/2/2020 10:00:00 AM" or "1/2/2020 10:00:00" split
                            // into two or more parts, so only the date is kept. A value with no
                            // space is left whole, and a value that is already a date range joined
                            // by ^ keeps that form for the Between case.
                            if (cleanse.GetUpperBound(0) > 0) //Has the Time
                            {
                                ValueAddOn = cleanse[0];
                            }

                            // Each operator gets the bare date padded with start-of-day or
                            // end-of-day time text, so every comparison covers whole days.
                            switch (oper)
                            {
                                case Comparison.Equals:
                                    // Equals becomes a date filter from the start to the end of
                                    // the given day, so a value of 1/2/2020 matches any time on
                                    // that day.
                                    DATE_FILTER(
                                        ColumnNameToAdd,
                                        Convert.ToDateTime(ValueAddOn + " 00:00:00 AM"),
                                        Convert.ToDateTime(ValueAddOn + " 23:59:59 PM"),
                                        ConditionResult);
                                    break;
                                case Comparison.NotEquals:
                                    // NotEquals becomes "after the day ends OR before it starts";
                                    // as in the named ranges, the first filter takes the AND
                                    // default.
                                    REGULAR_FILTER(ColumnNameToAdd, Comparison.GreaterThan,
                                                   Convert.ToDateTime(ValueAddOn + " 23:59:59 PM"));
                                    REGULAR_FILTER(ColumnNameToAdd, Comparison.LessThan,
                                                   Convert.ToDateTime(ValueAddOn + " 00:00:00 AM"),
                                                   RegularFilter.FilterCondition.OR);
                                    break;
                                case Comparison.Between:
                                    // Between expects "start^end", for example
                                    // "1/1/2020^1/31/2020", giving two dates. The parts must have
                                    // no spaces, because the earlier space split has already cut
                                    // the value at its first space. Without a '^', index 1 throws
                                    // IndexOutOfRangeException.
                                    var cleanseValues = ValueAddOn.ToString().Split('^');

                                    DATE_FILTER(
                                                ColumnNameToAdd,
                                                Convert.ToDateTime(cleanseValues[0] + " 00:00:00 AM"),
                                                Convert.ToDateTime(cleanseValues[1] + " 23:59:59 PM"),
                                                ConditionResult);
                                    break;
                                case Comparison.GreaterThan:
                                    // These four cases pass the padded text as a string, not a
                                    // DateTime, and use AND rather than ConditionResult.
                                    // GreaterThan and LessOrEquals use the day's end,
                                    // GreaterOrEquals and LessThan its start, so a whole day is
                                    // either in or out; GreaterThan 1/2/2020 first matches on
                                    // 1/3/2020.
                                    REGULAR_FILTER(ColumnNameToAdd, oper,
                                                   ValueAddOn + " 23:59:59 PM");
                                    break;
                                case Comparison.GreaterOrEquals:
                                    REGULAR_FILTER(ColumnNameToAdd, oper,
                                                   ValueAddOn + " 00:00:00 AM");
                                    break;
                                case Comparison.LessThan:
                                    REGULAR_FILTER(ColumnNameToAdd, oper,
                                                   ValueAddOn + " 00:00:00 AM");
                                    break;
                                case Comparison.LessOrEquals:
                                    REGULAR_FILTER(ColumnNameToAdd, oper,
                                                   ValueAddOn + " 23:59:59 PM");
                                    break;
                                default:
                                    // Any other operator, such as Like, gets the trimmed text
                                    // unchanged, joined with AND.
                                    REGULAR_FILTER(ColumnNameToAdd, oper, ValueAddOn);
                                    break;
                            }

                            break;
                    }

                    break;
                case DbType.Int32:
                    // Between on an integer column splits "5^10" into ">= 5" and "<= 10", two
                    // AND-joined regular filters. The values stay strings, are not passed through
                    // ResolveValue and ignore ConditionResult. A value without '^' throws
                    // IndexOutOfRangeException.
                    if (oper == Comparison.Between)
                    {
                        var cleanseValues = ValueAddOn.ToString().Split('^');

                        BETWEEN_VALUES(ColumnNameToAdd, cleanseValues[0], cleanseValues[1]);
                    }
                    else
                    {
                        // Every other operator maps the value through ResolveValue(…, false) and
                        // joins it with ConditionResult.
                        REGULAR_FILTER(ColumnNameToAdd, oper, column.ResolveValue(ValueAddOn, false), ConditionResult);
                    }

                    break;
                default:
                    // Columns of any other type take the same path as a non-Between integer
                    // column.
                    REGULAR_FILTER(ColumnNameToAdd, oper, column.ResolveValue(ValueAddOn, false), ConditionResult);
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Sets a Regular Filter to the Criteria.
        /// </summary>
        public UserRoleCriteriaFilter REGULAR_FILTER(UserRoleFields columnName, object paramValue)
        {
            // The shortest overload defaults to Equals. All three overloads return this for
            // chaining and use AND unless a condition is passed.
            this.AddRegularFilter(columnName, Comparison.Equals, paramValue);
            return this;
        }

        /// <summary>
        /// Sets a Regular Filter to the Criteria.
        /// </summary>
        public UserRoleCriteriaFilter REGULAR_FILTER(UserRoleFields columnName, Comparison comp, object paramValue)
        {
            this.AddRegularFilter(columnName, comp, paramValue);
            return this;
        }

        /// <summary>
        /// Sets a Regular Filter to the Criteria.
        /// </summary>
        public UserRoleCriteriaFilter REGULAR_FILTER(UserRoleFields columnName, Comparison comp, object paramValue, RegularFilter.FilterCondition condition)
        {
            this.AddRegularFilter(columnName, comp, paramValue, condition);
            return this;
        }

        /// <summary>
        /// Sets an Order By to the Criteria
        /// </summary>
        public UserRoleCriteriaFilter ORDER_BY(UserRoleFields column)
        {
            // With no direction given, the sort is ascending.
            return (this.ORDER_BY(column, CriteriaSortOrder.Ascending));

        }

        /// <summary>
        /// Sets an Order By to the Criteria
        /// </summary>
        public UserRoleCriteriaFilter ORDER_BY(UserRoleFields column, CriteriaSortOrder sortDirection)
        {
            // The lookup uses the enum's numeric value, for example RoleStatus is 2; a number the
            // table has no column for throws.
            var Column = Table[Convert.ToInt32(column)];

            if (Column == null)
            {
                throw new Exception("Column name could not be resolved");
            }

            // A direction outside the two members adds nothing, but the method still returns this.
            switch (sortDirection)
            {
                case CriteriaSortOrder.Ascending:
                    AddQueryToCollection(OrderBy.Asc(Column));
                    break;
                case CriteriaSortOrder.Descending:
                    AddQueryToCollection(OrderBy.Desc(Column));
                    break;
            }

            return this;
        }

        /// <summary>
        /// Sets an Order By to the Criteria.
        /// </summary>
        public UserRoleCriteriaFilter ORDER_BY(string orderExpression, bool OrderExpression)
        {
            // The expression text goes in through OrderBy.PassedValue as given, with no column
            // lookup.
            AddQueryToCollection(OrderBy.PassedValue(orderExpression));
            return this;
        }

        private void AddQueryToCollection(OrderBy orderBy)
        {
            // Each entry after the first has TrimDirective applied before it is appended, and the
            // first goes in unchanged; call order sets the ORDER BY order.
            if (this.OrderByCollection.Count > 0)
            {
                orderBy.TrimDirective();
            }
            this.OrderByCollection.Add(orderBy);
        }

        /// <summary>
        /// Sets a Dated Filter to the Criteria.
        /// </summary>
        public UserRoleCriteriaFilter OR_DATEFILTER_AND(UserRoleFields columName, string dateTimeStart, string dateTimeEnd)
        {
            // Both strings are parsed with DateTime.Parse, which follows the current culture and
            // throws FormatException on unreadable text; the filter is joined with OR.
            OR_DATEFILTER(columName, DateTime.Parse(dateTimeStart), DateTime.Parse(dateTimeEnd));
            return this;
        }

        /// <summary>
        /// Sets a Dated Filter to the Criteria.
        /// </summary>
        public UserRoleCriteriaFilter DATE_FILTER(UserRoleFields columName, string dateTimeStart, string dateTimeEnd)
        {
            // Parses both strings the same way, but joins the filter with AND.
            DATE_FILTER(columName, DateTime.Parse(dateTimeStart), DateTime.Parse(dateTimeEnd));
            return this;
        }

        /// <summary>
        /// Sets a Dated Filter to the Criteria.
        /// </summary>
        public UserRoleCriteriaFilter OR_DATEFILTER(UserRoleFields columName, DateTime dateStart, DateTime dateEnd)
        {
            // Joins this date filter to the previous filter with OR.
            this.AddDateFilterAnd(columName, dateStart, dateEnd, RegularFilter.FilterCondition.OR);
            return this;
        }

        /// <summary>
        /// Sets a Dated Filter to the Criteria.
        /// </summary>
        public UserRoleCriteriaFilter DATE_FILTER(UserRoleFields columName, DateTime dateStart, DateTime dateEnd)
        {
            this.AddDateFilterAnd(columName, dateStart, dateEnd);
            return this;
        }

        /// <summary>
        /// Sets a Dated Filter to the Criteria.
        /// </summary>
        public UserRoleCriteriaFilter DATE_FILTER(UserRoleFields columName, DateTime dateStart, DateTime dateEnd, RegularFilter.FilterCondition condition)
        {
            this.AddDateFilterAnd(columName, dateStart, dateEnd, condition);
            return this;
        }

        /// <summary>
        /// Sets a Dated Filter to the Criteria.
        /// </summary>
        public UserRoleCriteriaFilter DATE_FILTER(string tableName, UserRoleFields columName, DateTime dateStart, DateTime dateEnd, RegularFilter.FilterCondition condition)
        {
            this.AddDateFilterAnd(columName, dateStart, dateEnd, condition);
            return this;
        }

        /// <summary>
        /// Sets value between two columns of data
        /// </summary>
        public UserRoleCriteriaFilter BETWEEN_VALUES(UserRoleFields columnName, object value1, object value2)
        {
            // Between values become two regular filters rather than a SQL BETWEEN.
            this.AddBetweenValues(columnName, value1, value2);
            return this;
        }

        /// <summary>
        /// Add where between values to the filter collection
        /// </summary>
        public UserRoleCriteriaFilter AddBetweenValues(UserRoleFields columnName, object value1, object value2)
        {
            // The bounds are ">= value1" and "<= value2", both joined with AND, so both ends are
            // inclusive; the two get consecutive count suffixes in their parameter names.
            this.AddRegularFilter(columnName, Comparison.GreaterOrEquals, value1);
            this.AddRegularFilter(columnName, Comparison.LessOrEquals, value2);

            return this;
        }

        /// <summary>
        /// Add RegularFilter
        /// </summary>
        public UserRoleCriteriaFilter AddRegularFilter(RegularFilter where)
        {
            // The filter is appended as given: its ParameterName is neither generated nor checked,
            // so a clash with a generated name makes buildParameterDictionary throw.
            this.regularfilters.Add(where);

            return this;
        }

        /// <summary>
        /// Add RegularFilter
        /// </summary>
        public UserRoleCriteriaFilter AddRegularFilter(UserRoleFields columnName, Comparison comp, object paramValue)
        {
            // Filters added without a condition are joined with AND.
            return (this.AddRegularFilter(columnName, comp, paramValue, RegularFilter.FilterCondition.AND));
        }
        /// <summary>
        /// Add RegularFilter
        /// </summary>
        public UserRoleCriteriaFilter AddRegularFilter(UserRoleFields columnName, Comparison comp, object paramValue, RegularFilter.FilterCondition condition)
        {
            var @where = new RegularFilter();

            //Create the parameter value here.
            var Column = Table[Convert.ToInt32(columnName)];

            // A UserRoleFields number with no entry in the column table throws a plain Exception,
            // and nothing is added.
            if (Column == null)
                throw new Exception("Column name could not be resolved");

            @where.ColumnName = Column.SQLName;
            // The name combines Column.Actual with the number of regular filters already held (0
            // for the first, 1 for the second), so repeated filters on one column get different
            // names.
            @where.ParameterName = Utility.PrefixParameter(Column.Actual + regularfilters.Count, "@");
            @where.ParameterValue = paramValue;
            @where.Comparison = comp;
            @where.Condition = condition;
            // The column's DbType is kept so buildParameterList can write the matching SQL type.
            @where.DbType = Column.DataType;

            this.AddRegularFilter(@where);

            return this;
        }

        /// <summary>
        /// Add Between Date Filter
        /// </summary>
        public UserRoleCriteriaFilter AddDateFilterAnd(BetweenDateFilter between)
        {
            // Appended as given, with its parameter names unchecked.
            this.betweendatefilters.Add(between);
            return this;
        }

        /// <summary>
        /// Add Between Date Filter
        /// </summary>
        public UserRoleCriteriaFilter AddDateFilterAnd(UserRoleFields columName, DateTime dateStart, DateTime dateEnd)
        {
            // Date filters added without a condition are joined with AND.
            AddDateFilterAnd(columName, dateStart, dateEnd, RegularFilter.FilterCondition.AND);
            return this;
        }

        /// <summary>
        /// Add Between Date Filter
        /// </summary>
        public UserRoleCriteriaFilter AddDateFilterAnd(UserRoleFields columName, DateTime dateStart, DateTime dateEnd, RegularFilter.FilterCondition condition)
        {
            var bdf = new BetweenDateFilter();

            //Create the parameter value here.
            var Column = Table[Convert.ToInt32(columName)];

            // An unknown column number throws before the date filter is built.
            if (Column == null)
                throw new Exception("Column name could not be resolved");

            bdf.ColumnName = Column.SQLName;
            bdf.StartDate = dateStart;
            bdf.EndDate = dateEnd;
            bdf.Condition = condition;
            // Start and end names share the same date-filter count, so the first date filter on a
            // column gets suffix 0 on both names.
            bdf.StartParameterName = Utility.PrefixParameter("Start" + Column.Actual + betweendatefilters.Count, "@");
            bdf.EndParameterName = Utility.PrefixParameter("End" + Column.Actual + betweendatefilters.Count, "@");

            this.AddDateFilterAnd(bdf);

            return this;
        }

        public static string GetComparisonOperator(Comparison comp)
        {
            return RegularFilter.GetComparisonOperator(comp);
        }

        public static UserRoleFields ResolveCriteriaField(int Field)
        {
            // Enum.Parse on a numeric string returns that value even when UserRoleFields has no
            // member for it, so 7 becomes (UserRoleFields)7; the later lookup by number decides
            // whether such a column exists.
            return (UserRoleFields)Enum.Parse(typeof(UserRoleFields), Field.ToString());
        }

        public static CriteriaSortOrder ResolveSortDirection(string Field)
        {
            // "ASC" and "DESC" match in any case through ToUpper. Anything else goes to
            // Enum.Parse, which is case-sensitive here, so "Descending" or "1" works but
            // "descending" throws ArgumentException. A null Field throws NullReferenceException at
            // ToUpper.
            if (Field.ToUpper() == "ASC")
                return CriteriaSortOrder.Ascending;
            if (Field.ToUpper() == "DESC")
                return CriteriaSortOrder.Descending;

            return (CriteriaSortOrder)Enum.Parse(typeof(CriteriaSortOrder), Field);
        }

        /// <summary>
        /// Adds an Order By for the named column and sort direction.
        /// </summary>
        public void BuildOrderByQuery(string ColumnName, string SortDirectionString)
        {
            // Uses the same name lookup as BuildRegularQuery, in the shared column table.
            var column = Table[ColumnName];

            if (column == null)
                throw new Exception("Filter Criteria could not resolve");

            // The column goes from its name to an enum value here, and ORDER_BY turns it back into
            // a number and looks it up again.
            var ColumnNameToAdd = ResolveCriteriaField(column.EnumValue);
            var SortDirection = ResolveSortDirection(SortDirectionString);

            // The chained return value is not needed, because the order-by is already stored in
            // OrderByCollection.
            ORDER_BY(ColumnNameToAdd, SortDirection);
        }
    }
}
