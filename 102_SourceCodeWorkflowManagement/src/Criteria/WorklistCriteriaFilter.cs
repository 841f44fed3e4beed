/*
 * Collects worklist query criteria through chainable methods that each return the same instance.
 * Each typed call maps a WorklistFields value to a CriteriaColumn in the shared static Table, then
 * appends a RegularFilter, a BetweenDateFilter or an OrderBy to the lists inherited from
 * AbstractFilter. The generated parameter names depend on how many filters were added before.
 * buildParameterList and buildParameterDictionary then read those lists to produce SQL parameter
 * declarations and a name-to-value map, so every filter must be added before either is called.
 * BuildOrderByQuery and BuildRegularQuery take column names, conditions and operators as text and
 * resolve them through Table and CriteriaColumn. They then route them into the typed methods,
 * expanding relative date terms and literal dates into ranges on the way.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace SourceCode.Workflow.Management.Criteria
{
    /// <summary>
    /// Table is static, so every instance shares it and it is not part of an instance's serialized
    /// state. Every column lookup in the methods below goes through it.
    /// </summary>
    [Serializable]
	public class WorklistCriteriaFilter : AbstractFilter
    {
        /// <summary>
        /// The criteria table.
        /// </summary>
        private static CriteriaTable Table;

        public WorklistCriteriaFilter()
        {
            // SetLists runs on every construction, while Table below is built only once.
            SetLists();

            // The first constructor call builds Table from WorklistItem.AssemblyName and
            // WorklistItem.FilterXML. Every later instance skips this step and reuses the same
            // columns.
            if (Table == null)
                Table = new CriteriaTable(WorklistItem.AssemblyName, WorklistItem.FilterXML);

            // Each new filter starts with ResolveMembership set to true; callers may change it
            // through the property.
            this.ResolveMembership = true;
        }

        public bool ResolveMembership { get; set; }

        /// <summary>
        /// Builds the parameter list. this is used to declare SQL parameters
        /// </summary>
        /// <param name="isFirstPass">if set to <c>true</c> [is first pass].</param>
        public string buildParameterList(bool isFirstPass)
        {
            // Declares one SQL parameter per entry as the name, a space and the type from
            // Utility.GetSqlDBType, with entries joined by a comma and a space. When isFirstPass
            // is true, no comma goes before the first entry; pass false when appending to a list
            // that is already started. Example: a regular filter @A0 with a value plus one date
            // filter with @StartB0 and @EndB0, with isFirstPass true, gives " @A0 t, @StartB0 dt,
            // @EndB0 dt ". Here t and dt are the type names returned for the filter's DbType and
            // for DateTime.
            string _theList = " ";
            string _type = "";

            foreach (RegularFilter RF in regularfilters)
            {
                // The separator is picked for each item, but isFirstPass is cleared only after
                // something is actually appended. A skipped filter therefore never leaves a stray
                // comma.
                if (!isFirstPass)
                {
                    _type = ", ";
                }
                else
                {
                    _type = "";
                }

                // Regular filters whose value is null or DBNull get no declaration here, though
                // buildParameterDictionary still adds them.
                if (RF.ParameterValue != System.DBNull.Value && RF.ParameterValue != null)
                {
                    _theList = _theList + _type;
                    _theList = _theList + RF.ParameterName + " " + Utility.GetSqlDBType(RF.DbType);
                    isFirstPass = false;
                }
            }

            // Date filters are declared without any value check. Each one adds a start and an end
            // parameter, both typed as DateTime.
            foreach (BetweenDateFilter bdf in betweendatefilters)
            {
                if (!isFirstPass)
                {
                    _type = ", ";
                }
                else
                {
                    _type = "";
                }

                _theList = _theList + _type;
                _theList = _theList + bdf.StartParameterName + " " + Utility.GetSqlDBType(DbType.DateTime);
                _theList = _theList + ", ";
                _theList = _theList + bdf.EndParameterName + " " + Utility.GetSqlDBType(DbType.DateTime);

                isFirstPass = false;
            }

            // The result is padded with one space at each end. With no filters, or with only
            // regular filters that have no value, the result is two spaces.
            return _theList + " ";
        }

        /// <summary>
        /// Builds the parameter dictionary. this is the parameter dictionary in KeyValue Pairs
        /// passed to any SQL string procedures
        /// </summary>
        public Dictionary<string, object> buildParameterDictionary()
        {
            // Maps every parameter name from the two lists to its value, regular filters first,
            // including those whose value is null or DBNull. Dictionary.Add throws
            // ArgumentException if two entries share a name, which can happen with filters added
            // directly through AddRegularFilter(RegularFilter) or
            // AddDateFilterAnd(BetweenDateFilter).
            Dictionary<string, object> _theList = new Dictionary<string, object>();

            foreach (RegularFilter rf in regularfilters)
            {
                _theList.Add(rf.ParameterName, rf.ParameterValue);
            }

            foreach (BetweenDateFilter bdf in betweendatefilters)
            {
                // Each date filter contributes two entries: its start date and its end date.
                _theList.Add(bdf.StartParameterName, bdf.StartDate);
                _theList.Add(bdf.EndParameterName, bdf.EndDate);
            }

            return _theList;
        }

        #region Method Shortcuts
        /// <summary>
        /// Adds a Regular Filter, operator will be used "="(comparison.Equals) and connection "And"
        /// </summary>
        /// <param name="columnName">The columnname.</param>
        /// <param name="paramValue">The paramvalue.</param>
        public WorklistCriteriaFilter REGULAR_FILTER(WorklistFields columnName, object paramValue)
        {
            // Shortcut that uses Comparison.Equals; the condition defaults to AND through
            // AddRegularFilter.
            AddRegularFilter(columnName, Comparison.Equals, paramValue);
            return this;
        }

        /// <summary>
        /// Adds a Regular Filter. use this overloaded method to specify connections and comparisons
        /// </summary>
        /// <param name="columnName">The columnname.</param>
        /// <param name="paramValue">The paramvalue.</param>
        public WorklistCriteriaFilter REGULAR_FILTER(WorklistFields columnName, Comparison comp, object paramValue)
        {
            // Same as above but with a comparison the caller chooses; the condition is still AND.
            AddRegularFilter(columnName, comp, paramValue);
            return this;
        }

        /// <summary>
        /// Adds a Regular Filter. use this overloaded method to specify connections and comparisons
        /// </summary>
        /// <param name="columnName">The columnname.</param>
        /// <param name="paramValue">The paramvalue.</param>
        public WorklistCriteriaFilter REGULAR_FILTER(WorklistFields columnName, Comparison comp, object paramValue, RegularFilter.FilterCondition condition)
        {
            // Full form, where both the comparison and the condition come from the caller.
            AddRegularFilter(columnName, comp, paramValue, condition);
            return this;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Orders the by.
        /// </summary>
        /// <param name="column">The column.</param>
        public WorklistCriteriaFilter ORDER_BY(WorklistFields column)
        {
            // Ascending is the default direction.
            return ORDER_BY(column, CriteriaSortOrder.Ascending);
        }

        /// <summary>
        /// Orders the by.
        /// </summary>
        /// <param name="column">The column.</param>
        /// <param name="sortDirection">The sort direction.</param>
        public WorklistCriteriaFilter ORDER_BY(WorklistFields column, CriteriaSortOrder sortDirection)
        {
            // Table is indexed by the enum's numeric value, so WorklistFields.Folio looks up
            // column 4. A null result is turned into an exception here, before anything is added.
            CriteriaColumn _column = Table[Convert.ToInt32(column)];

            if (_column == null)
                throw new Exception("Column name could not be resolved");

            // Only Ascending and Descending add an entry. Any other CriteriaSortOrder value adds
            // nothing but still returns this.
            if (sortDirection == CriteriaSortOrder.Ascending)
                AddQueryToCollection(OrderBy.Asc(_column));
            else if (sortDirection == CriteriaSortOrder.Descending)
                AddQueryToCollection(OrderBy.Desc(_column));

            return this;
        }

        ///<summary>Orders the results based on the passed order expression
        ///</summary>
        ///<param name="orderExpression" >full order by expression with column name and sort order</param>
        [Obsolete("Please use ORDER_BY method which takes in the WorklistFields column", false)]
        public WorklistCriteriaFilter ORDER_BY(string orderExpression, bool OrderExpression)
        {
            // The expression is stored as given through OrderBy.PassedValue, with no column
            // lookup.
            AddQueryToCollection(OrderBy.PassedValue(orderExpression));
            return this;
        }

        private void AddQueryToCollection(OrderBy orderBy)
        {
            // Only the first OrderBy is added untouched; every later one has TrimDirective applied
            // first. Which entry stays whole therefore depends on the order of the ORDER_BY calls.
            if (OrderByCollection.Count > 0)
                orderBy.TrimDirective();

            OrderByCollection.Add(orderBy);
        }

        /// <summary>
        /// Adds an OR date filter.
        /// </summary>
        /// <param name="columName">The colum name.</param>
        /// <param name="dateTimeStart">The date time start.</param>
        /// <param name="dateTimeEnd">The date time end.</param>
        public WorklistCriteriaFilter OR_DATEFILTER_AND(WorklistFields columName, string dateTimeStart, string dateTimeEnd)
        {
            // Both strings go through DateTime.Parse under the current culture, so unparsable text
            // throws FormatException before anything is added. The range is then added with the OR
            // condition.
            OR_DATEFILTER(columName, DateTime.Parse(dateTimeStart), DateTime.Parse(dateTimeEnd));
            return this;
        }

        /// <summary>
        /// Sets a Date filter. will apply an automatic "AND" to the query 
        /// </summary>
        /// <param name="columName">The colum name.</param>
        /// <param name="dateTimeStart">The date time start.</param>
        /// <param name="dateTimeEnd">The date time end.</param>
        public WorklistCriteriaFilter DATE_FILTER(WorklistFields columName, string dateTimeStart, string dateTimeEnd)
        {
            // Parses both strings the same way, then adds the range with the AND condition.
            DATE_FILTER(columName, DateTime.Parse(dateTimeStart), DateTime.Parse(dateTimeEnd));
            return this;
        }

        /// <summary>
        /// Ors the date filter.
        /// </summary>
        /// <param name="columName">Name of the colum.</param>
        /// <param name="dateStart">The date start.</param>
        /// <param name="dateEnd">The date end.</param>
        public WorklistCriteriaFilter OR_DATEFILTER(WorklistFields columName, DateTime dateStart, DateTime dateEnd)
        {
            // Adds the range with the OR condition.
            AddDateFilterAnd(columName, dateStart, dateEnd, RegularFilter.FilterCondition.OR);
            return this;
        }

        /// <summary>
        /// Creates a date filter
        /// </summary>
        /// <param name="columName">Name of the colum.</param>
        /// <param name="dateStart">The date start.</param>
        /// <param name="dateEnd">The date end.</param>
        public WorklistCriteriaFilter DATE_FILTER(WorklistFields columName, DateTime dateStart, DateTime dateEnd)
        {
            // Adds the range with the AND condition.
            AddDateFilterAnd(columName, dateStart, dateEnd);
            return this;
        }

        /// <summary>
        /// Creates a date filter with custom condition
        /// </summary>
        /// <param name="columName">Name of the column.</param>
        /// <param name="dateStart">The date start.</param>
        /// <param name="dateEnd">The date end.</param>
        /// <param name="condition">The condition.</param>
        public WorklistCriteriaFilter DATE_FILTER(WorklistFields columName, DateTime dateStart, DateTime dateEnd, RegularFilter.FilterCondition condition)
        {
            // The condition comes from the caller.
            AddDateFilterAnd(columName, dateStart, dateEnd, condition);
            return this;
        }

        /// <summary>
        /// Creates a date filter with custom condition
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="columName">Name of the column.</param>
        /// <param name="dateStart">The date start.</param>
        /// <param name="dateEnd">The date end.</param>
        /// <param name="condition">The condition.</param>
        public WorklistCriteriaFilter DATE_FILTER(string tableName, WorklistFields columName, DateTime dateStart, DateTime dateEnd, RegularFilter.FilterCondition condition)
        {
            AddDateFilterAnd(columName, dateStart, dateEnd, condition);
            return this;
        }

        /// <summary>
        /// Betweens the values.
        /// </summary>
        /// <param name="columnName">Name of the column.</param>
        /// <param name="value1">The value1.</param>
        /// <param name="value2">The value2.</param>
        public WorklistCriteriaFilter BETWEEN_VALUES(WorklistFields columnName, object value1, object value2)
        {
            // Delegates to AddBetweenValues, so the range becomes two regular filters rather than
            // one date filter.
            AddBetweenValues(columnName, value1, value2);
            return this;
        }

        /// <summary>
        /// Overloads
        /// </summary>
        public WorklistCriteriaFilter AddBetweenValues(WorklistFields columnName, object value1, object value2)
        {
            // An inclusive range is written as two AND-joined regular filters: >= value1, then <=
            // value2. Each takes the next parameter number, so with two regular filters already
            // present they are built with counts 2 and 3.
            AddRegularFilter(columnName, Comparison.GreaterOrEquals, value1);
            AddRegularFilter(columnName, Comparison.LessOrEquals, value2);
            return this;
        }

        /// <summary>
        /// Adds a regular filter directly to the filter collection manually.
        /// Use this when you need high control of the filter
        /// </summary>
        /// <param name="where">The where.</param>
        public WorklistCriteriaFilter AddRegularFilter(RegularFilter where)
        {
            // The filter is appended as it is, with no column lookup and no name generation. The
            // caller therefore supplies the ParameterName, DbType, comparison and condition.
            regularfilters.Add(where);
            return this;
        }

        /// <summary>
        /// Overloaded method
        /// </summary>
        /// <param name="columnName">Name of the column.</param>
        /// <param name="comp">The comp.</param>
        /// <param name="paramValue">The param value.</param>
        public WorklistCriteriaFilter AddRegularFilter(WorklistFields columnName, Comparison comp, object paramValue)
        {
            // AND is the default condition for the three-argument form.
            return AddRegularFilter(columnName, comp, paramValue, RegularFilter.FilterCondition.AND);
        }

        /// <summary>
        /// Adds the regular filter.
        /// </summary>
        /// <param name="columnName">Name of the column.</param>
        /// <param name="comp">The comp.</param>
        /// <param name="paramValue">The param value.</param>
        /// <param name="condition">The condition.</param>
        public WorklistCriteriaFilter AddRegularFilter(WorklistFields columnName, Comparison comp, object paramValue, RegularFilter.FilterCondition condition)
        {
            RegularFilter _where = new RegularFilter();
            // Resolves the column by the enum's numeric value. A missing column throws before
            // anything is added.
            CriteriaColumn _column = Table[Convert.ToInt32(columnName)];

            if (_column == null)
                throw new Exception("Column name could not be resolved");

            // The filter takes the column's SQLName for the query. It also takes the column's
            // DataType, which buildParameterList later turns into the declared SQL type.
            _where.ColumnName = _column.SQLName;
            // The name is built from the column's Actual value and the number of regular filters
            // held before this one, then passed through Utility.PrefixParameter with "@".
            // Generated names therefore depend on call order.
            _where.ParameterName = Utility.PrefixParameter((_column.Actual + regularfilters.Count), "@");
            _where.ParameterValue = paramValue;
            _where.Comparison = comp;
            _where.Condition = condition;
            _where.DbType = _column.DataType;

            // Goes through the single-filter overload, so both paths end in the same list.
            AddRegularFilter(_where);
            return this;
        }

        /// <summary>
        /// Overloaded method
        /// </summary>
        /// <param name="between">The between date filter.</param>
        public WorklistCriteriaFilter AddDateFilterAnd(BetweenDateFilter between)
        {
            // Appended as it is, like AddRegularFilter(RegularFilter). The caller sets the names,
            // dates, condition and Position.
            betweendatefilters.Add(between);
            return this;
        }

        /// <summary>
        /// Overloaded method
        /// </summary>
        public WorklistCriteriaFilter AddDateFilterAnd(WorklistFields columName, DateTime dateStart, DateTime dateEnd)
        {
            // AND is the default condition.
            AddDateFilterAnd(columName, dateStart, dateEnd, RegularFilter.FilterCondition.AND);
            return this;
        }

        /// <summary>
        /// Overloaded method
        /// </summary>
        public WorklistCriteriaFilter AddDateFilterAnd(WorklistFields columName, DateTime dateStart, DateTime dateEnd, RegularFilter.FilterCondition condition)
        {
            BetweenDateFilter df = new BetweenDateFilter();
            // A missing column throws before the date filter is added.
            CriteriaColumn _column = Table[Convert.ToInt32(columName)];

            if (_column == null)
                throw new Exception("Column name could not be resolved");

            df.ColumnName = _column.SQLName;
            df.StartDate = dateStart;
            df.EndDate = dateEnd;
            df.Condition = condition;
            // The start and end names use the count of date filters, not of regular filters. For a
            // column whose Actual text were StartDate, the first date filter would get
            // StartStartDate0 and EndStartDate0 before prefixing.
            df.StartParameterName = Utility.PrefixParameter(("Start" + _column.Actual + betweendatefilters.Count), "@");
            df.EndParameterName = Utility.PrefixParameter(("End" + _column.Actual + betweendatefilters.Count), "@");
            // Position stores how many regular filters existed when this date filter was added;
            // with two regular filters already present it is 2.
            df.Position = regularfilters.Count;

            AddDateFilterAnd(df);
            return this;
        }
        #endregion

        #region Utility

        /// <summary>
        /// Gets the comparison operator.
        /// </summary>
        /// <param name="comp">The comp.</param>
        public static string GetComparisonOperator(Comparison comp)
        {
            return RegularFilter.GetComparisonOperator(comp);
        }

        /// <summary>
        /// Resolves the criteria field.
        /// </summary>
        /// <param name="Field">The field.</param>
        public static WorklistFields ResolveCriteriaField(int Field)
        {
            // Parses the number as text. Enum.Parse accepts numeric strings even when no member is
            // defined, so 4 yields Folio and 99 yields an unnamed WorklistFields value rather than
            // an error.
            return (WorklistFields)Enum.Parse(typeof(WorklistFields), Field.ToString());
        }

        /// <summary>
        /// Resolves the sort direction.
        /// </summary>
        /// <param name="Field">The field.</param>
        public static CriteriaSortOrder ResolveSortDirection(string Field)
        {
            // ASC and DESC match in any case. Anything else goes to Enum.Parse, which is
            // case-sensitive: it accepts the member names or numeric text and throws
            // ArgumentException for other text. A null Field throws at ToUpper.
            if (Field.ToUpper() == "ASC")
                return CriteriaSortOrder.Ascending;
            else if (Field.ToUpper() == "DESC")
                return CriteriaSortOrder.Descending;
            else
                return (CriteriaSortOrder)Enum.Parse(typeof(CriteriaSortOrder), Field);
        }

        /// <summary>
        /// Builds the order by query.
        /// </summary>
        /// <param name="ColumnName">Name of the column.</param>
        /// <param name="SortDirectionString">The sort direction string.</param>
        public void BuildOrderByQuery(string ColumnName, string SortDirectionString)
        {
            // This lookup is by column name rather than by number. The column's EnumValue is
            // turned back into a WorklistFields value so that ORDER_BY can look the column up
            // again by number.
            CriteriaColumn _column = Table[ColumnName];

            if (_column != null)
            {
                WorklistFields _field = ResolveCriteriaField(_column.EnumValue);
                CriteriaSortOrder _dir = ResolveSortDirection(SortDirectionString);
                this.ORDER_BY(_field, _dir);
            }
            else
                throw new Exception("Filter column could not resolve");
        }

        /// <summary>
        /// Builds the regular query. (full tokenized values)
        /// </summary>
        /// <param name="ColumnName">Name of the column.</param>
        /// <param name="Condition">The condition.</param>
        /// <param name="OperatorValue">The operator value.</param>
        /// <param name="ParameterValue">The parameter value.</param>
        public void BuildRegularQuery(string ColumnName, string Condition, string OperatorValue, object ParameterValue)
        {
            // Looks the column up by name; an unknown name throws in the else branch at the end.
            CriteriaColumn _column = Table[ColumnName];
            if (_column != null)
            {
                WorklistFields _field = ResolveCriteriaField(_column.EnumValue);
                // The condition text becomes a FilterCondition, and the column turns the operator
                // text into a Comparison. FindOperatorAddOn then gives the value to use with that
                // comparison, and every branch below reads that value instead of ParameterValue.
                RegularFilter.FilterCondition _condition = CriteriaColumn.ResolveCondition(Condition);
                Comparison _newcomp = _column.GetActualOperator(OperatorValue);
                object _parameter = _column.FindOperatorAddOn(_newcomp, ParameterValue);

                // Date columns get period and whole-day expansion, and Int32 columns split Between
                // values. Every other type passes the value through ResolveValue with false.
                switch (_column.DataType)
                {
                    case DbType.Date:
                        // The six relative terms must match exactly, case included. Any other
                        // text, such as a literal date, goes to the else branch.
                        if (_parameter.ToString() == "Today" || _parameter.ToString() == "Yesterday"
                            || _parameter.ToString() == "This Week" || _parameter.ToString() == "Last Week" || _parameter.ToString() == "This Month" || _parameter.ToString() == "Last Month")
                        {
                            switch (_parameter.ToString())
                            {
                                // Equals and Between become a range from Begin Today to End Today.
                                // NotEquals becomes after the end or before the start. <= and >
                                // compare against the end of the day, while >= and < compare
                                // against its start. Any other comparison uses the start.
                                // ResolveValue with true supplies each boundary.
                                case "Today":
                                    {
                                        //note that dates like this.."date equals today" would resolve to "Today"
                                        if ((_newcomp == Comparison.Equals) || (_newcomp == Comparison.Between))
                                            this.DATE_FILTER(_field, Convert.ToDateTime(_column.ResolveValue("Begin Today", true)), Convert.ToDateTime(_column.ResolveValue("End Today", true)), _condition);
                                        else if (_newcomp == Comparison.NotEquals)
                                        {
                                            // The caller's condition is not used here: the first
                                            // filter carries AND_OPEN and the second carries
                                            // OR_CLOSE.
                                            this.REGULAR_FILTER(_field, Comparison.GreaterThan, Convert.ToDateTime(_column.ResolveValue("End Today", true)), RegularFilter.FilterCondition.AND_OPEN);
                                            this.REGULAR_FILTER(_field, Comparison.LessThan, Convert.ToDateTime(_column.ResolveValue("Begin Today", true)), RegularFilter.FilterCondition.OR_CLOSE);
                                        }
                                        else if ((_newcomp == Comparison.LessOrEquals) || (_newcomp == Comparison.GreaterThan))
                                            this.REGULAR_FILTER(_field, _newcomp, Convert.ToDateTime(_column.ResolveValue("End Today", true)), _condition);
                                        else if ((_newcomp == Comparison.GreaterOrEquals) || (_newcomp == Comparison.LessThan))
                                            this.REGULAR_FILTER(_field, _newcomp, Convert.ToDateTime(_column.ResolveValue("Begin Today", true)), _condition);
                                        else
                                            this.REGULAR_FILTER(_field, _newcomp, Convert.ToDateTime(_column.ResolveValue("Begin Today", true)), _condition);

                                        break;
                                    }
                                // Same mapping as Today, using the Begin Yesterday and End
                                // Yesterday boundaries.
                                case "Yesterday":
                                    {
                                        if ((_newcomp == Comparison.Equals) || (_newcomp == Comparison.Between))
                                            this.DATE_FILTER(_field, Convert.ToDateTime(_column.ResolveValue("Begin Yesterday", true)), Convert.ToDateTime(_column.ResolveValue("End Yesterday", true)), _condition);
                                        else if (_newcomp == Comparison.NotEquals)
                                        {
                                            // As for Today, AND_OPEN and OR_CLOSE replace the
                                            // caller's condition.
                                            this.REGULAR_FILTER(_field, Comparison.GreaterThan, Convert.ToDateTime(_column.ResolveValue("End Yesterday", true)), RegularFilter.FilterCondition.AND_OPEN);
                                            this.REGULAR_FILTER(_field, Comparison.LessThan, Convert.ToDateTime(_column.ResolveValue("Begin Yesterday", true)), RegularFilter.FilterCondition.OR_CLOSE);
                                        }
                                        else if ((_newcomp == Comparison.LessOrEquals) || (_newcomp == Comparison.GreaterThan))
                                            this.REGULAR_FILTER(_field, _newcomp, Convert.ToDateTime(_column.ResolveValue("End Yesterday", true)), _condition);
                                        else if ((_newcomp == Comparison.GreaterOrEquals) || (_newcomp == Comparison.LessThan))
                                            this.REGULAR_FILTER(_field, _newcomp, Convert.ToDateTime(_column.ResolveValue("Begin Yesterday", true)), _condition);
                                        else
                                            this.REGULAR_FILTER(_field, _newcomp, Convert.ToDateTime(_column.ResolveValue("Begin Yesterday", true)), _condition);

                                        break;
                                    }
                                // Same mapping as Today, using the This Week boundaries.
                                case "This Week":
                                    {
                                        if ((_newcomp == Comparison.Equals) || (_newcomp == Comparison.Between))
                                            this.DATE_FILTER(_field, Convert.ToDateTime(_column.ResolveValue("Begin This Week", true)), Convert.ToDateTime(_column.ResolveValue("End This Week", true)), _condition);
                                        else if (_newcomp == Comparison.NotEquals)
                                        {
                                            this.REGULAR_FILTER(_field, Comparison.GreaterThan, Convert.ToDateTime(_column.ResolveValue("End This Week", true)), RegularFilter.FilterCondition.AND_OPEN);
                                            this.REGULAR_FILTER(_field, Comparison.LessThan, Convert.ToDateTime(_column.ResolveValue("Begin This Week", true)), RegularFilter.FilterCondition.OR_CLOSE);
                                        }
                                        else if ((_newcomp == Comparison.LessOrEquals) || (_newcomp == Comparison.GreaterThan))
                                            this.REGULAR_FILTER(_field, _newcomp, Convert.ToDateTime(_column.ResolveValue("End This Week", true)), _condition);
                                        else if ((_newcomp == Comparison.GreaterOrEquals) || (_newcomp == Comparison.LessThan))
                                            this.REGULAR_FILTER(_field, _newcomp, Convert.ToDateTime(_column.ResolveValue("Begin This Week", true)), _condition);
                                        else
                                            this.REGULAR_FILTER(_field, _newcomp, Convert.ToDateTime(_column.ResolveValue("Begin This Week", true)), _condition);

                                        break;
                                    }
                                // Same mapping as Today, using the Last Week boundaries.
                                case "Last Week":
                                    {
                                        if ((_newcomp == Comparison.Equals) || (_newcomp == Comparison.Between))
                                            this.DATE_FILTER(_field, Convert.ToDateTime(_column.ResolveValue("Begin Last Week", true)), Convert.ToDateTime(_column.ResolveValue("End Last Week", true)), _condition);
                                        else if (_newcomp == Comparison.NotEquals)
                                        {
                                            this.REGULAR_FILTER(_field, Comparison.GreaterThan, Convert.ToDateTime(_column.ResolveValue("End Last Week", true)), RegularFilter.FilterCondition.AND_OPEN);
                                            this.REGULAR_FILTER(_field, Comparison.LessThan, Convert.ToDateTime(_column.ResolveValue("Begin Last Week", true)), RegularFilter.FilterCondition.OR_CLOSE);
                                        }
                                        else if ((_newcomp == Comparison.LessOrEquals) || (_newcomp == Comparison.GreaterThan))
                                            this.REGULAR_FILTER(_field, _newcomp, Convert.ToDateTime(_column.ResolveValue("End Last Week", true)), _condition);
                                        else if ((_newcomp == Comparison.GreaterOrEquals) || (_newcomp == Comparison.LessThan))
                                            this.REGULAR_FILTER(_field, _newcomp, Convert.ToDateTime(_column.ResolveValue("Begin Last Week", true)), _condition);
                                        else
                                            this.REGULAR_FILTER(_field, _newcomp, Convert.ToDateTime(_column.ResolveValue("Begin Last Week", true)), _condition);

                                        break;
                                    }
                                // Same mapping as Today, using the This Month boundaries.
                                case "This Month":
                                    {
                                        if ((_newcomp == Comparison.Equals) || (_newcomp == Comparison.Between))
                                            this.DATE_FILTER(_field, Convert.ToDateTime(_column.ResolveValue("Begin This Month", true)), Convert.ToDateTime(_column.ResolveValue("End This Month", true)), _condition);
                                        else if (_newcomp == Comparison.NotEquals)
                                        {
                                            this.REGULAR_FILTER(_field, Comparison.GreaterThan, Convert.ToDateTime(_column.ResolveValue("End This Month", true)), RegularFilter.FilterCondition.AND_OPEN);
                                            this.REGULAR_FILTER(_field, Comparison.LessThan, Convert.ToDateTime(_column.ResolveValue("Begin This Month", true)), RegularFilter.FilterCondition.OR_CLOSE);
                                        }
                                        else if ((_newcomp == Comparison.LessOrEquals) || (_newcomp == Comparison.GreaterThan))
                                            this.REGULAR_FILTER(_field, _newcomp, Convert.ToDateTime(_column.ResolveValue("End This Month", true)), _condition);
                                        else if ((_newcomp == Comparison.GreaterOrEquals) || (_newcomp == Comparison.LessThan))
                                            this.REGULAR_FILTER(_field, _newcomp, Convert.ToDateTime(_column.ResolveValue("Begin This Month", true)), _condition);
                                        else
                                            this.REGULAR_FILTER(_field, _newcomp, Convert.ToDateTime(_column.ResolveValue("Begin This Month", true)), _condition);

                                        break;
                                    }
                                // Same mapping as Today, using the Last Month boundaries.
                                case "Last Month":
                                    {
                                        if ((_newcomp == Comparison.Equals) || (_newcomp == Comparison.Between))
                                            this.DATE_FILTER(_field, Convert.ToDateTime(_column.ResolveValue("Begin Last Month", true)), Convert.ToDateTime(_column.ResolveValue("End Last Month", true)), _condition);
                                        else if (_newcomp == Comparison.NotEquals)
                                        {
                                            this.REGULAR_FILTER(_field, Comparison.GreaterThan, Convert.ToDateTime(_column.ResolveValue("End Last Month", true)), RegularFilter.FilterCondition.AND_OPEN);
                                            this.REGULAR_FILTER(_field, Comparison.LessThan, Convert.ToDateTime(_column.ResolveValue("Begin Last Month", true)), RegularFilter.FilterCondition.OR_CLOSE);
                                        }
                                        else if ((_newcomp == Comparison.LessOrEquals) || (_newcomp == Comparison.GreaterThan))
                                            this.REGULAR_FILTER(_field, _newcomp, Convert.ToDateTime(_column.ResolveValue("End Last Month", true)), _condition);
                                        else if ((_newcomp == Comparison.GreaterOrEquals) || (_newcomp == Comparison.LessThan))
                                            this.REGULAR_FILTER(_field, _newcomp, Convert.ToDateTime(_column.ResolveValue("Begin Last Month", true)), _condition);
                                        else
                                            this.REGULAR_FILTER(_field, _newcomp, Convert.ToDateTime(_column.ResolveValue("Begin Last Month", true)), _condition);

                                        break;
                                    }
                            }
                        }
                        else
                        {
                            //strip the parameter value of any day try implementations
                            string[] _params = _parameter.ToString().Split(' ');

                            // GetUpperBound(0) > 0 means two or more space-separated parts, a date
                            // with a time; only then is the value cut to its first part, the date.
                            if (_params.GetUpperBound(0) > 0)
                                _parameter = _params[0];

                            // A literal date is widened to whole days: 00:00:00 AM marks the start
                            // and 23:59:59 PM the end. Where a DateTime is needed, each is parsed
                            // by Convert.ToDateTime under the current culture.
                            switch (_newcomp)
                            {
                                case Comparison.Equals:
                                    // Equals becomes a date filter spanning that one day.
                                    this.DATE_FILTER(_field, Convert.ToDateTime(_parameter + " 00:00:00 AM"), Convert.ToDateTime(_parameter + " 23:59:59 PM"), _condition);
                                    break;

                                case Comparison.NotEquals:
                                    // NotEquals becomes two regular filters, after the day's end
                                    // or before its start, with AND_OPEN and OR_CLOSE instead of
                                    // the caller's condition.
                                    this.REGULAR_FILTER(_field, Comparison.GreaterThan, Convert.ToDateTime(_parameter + " 23:59:59 PM"), RegularFilter.FilterCondition.AND_OPEN);
                                    this.REGULAR_FILTER(_field, Comparison.LessThan, Convert.ToDateTime(_parameter + " 00:00:00 AM"), RegularFilter.FilterCondition.OR_CLOSE);
                                    break;

                                case Comparison.Between:
                                    // Between expects two dates joined by ^. The first is widened
                                    // to its start and the second to its end; without a ^, reading
                                    // the second part throws IndexOutOfRangeException.
                                    string[] _dts = _parameter.ToString().Split('^');
                                    this.DATE_FILTER(_field, Convert.ToDateTime(_dts[0] + " 00:00:00 AM"), Convert.ToDateTime(_dts[1] + " 23:59:59 PM"), _condition);
                                    break;

                                case Comparison.GreaterThan:
                                    // These four pass the text with a time appended, not a parsed
                                    // DateTime, with the caller's condition. > and <= use
                                    // the day's last second so the whole day counts; >= and < use
                                    // its first.
                                    this.REGULAR_FILTER(_field, _newcomp, _parameter + " 23:59:59 PM", _condition);
                                    break;

                                case Comparison.GreaterOrEquals:
                                    this.REGULAR_FILTER(_field, _newcomp, _parameter + " 00:00:00 AM", _condition);
                                    break;

                                case Comparison.LessThan:
                                    this.REGULAR_FILTER(_field, _newcomp, _parameter + " 00:00:00 AM", _condition);
                                    break;

                                case Comparison.LessOrEquals:
                                    this.REGULAR_FILTER(_field, _newcomp, _parameter + " 23:59:59 PM", _condition);
                                    break;

                                default:
                                    // Other comparisons pass the value unchanged, with the caller's
                                    // condition.
                                    this.REGULAR_FILTER(_field, _newcomp, _parameter, _condition);
                                    break;
                            }
                        }
                        break;

                    case DbType.Int32:
                        // Between text holds two values joined by ^. Both halves go to
                        // BETWEEN_VALUES as strings, without ResolveValue and without the caller's
                        // condition. A missing ^ throws IndexOutOfRangeException.
                        if (_newcomp == Comparison.Between)
                        {
                            string[] _values = _parameter.ToString().Split('^');
                            this.BETWEEN_VALUES(_field, _values[0], _values[1]);
                        }
                        else
                            this.REGULAR_FILTER(_field, _newcomp, _column.ResolveValue(_parameter, false), _condition);
                        break;

                    default:
                        // Every other data type is handled like the non-Between Int32 case.
                        this.REGULAR_FILTER(_field, _newcomp, _column.ResolveValue(_parameter, false), _condition);
                        break;
                }
            }
            else
                throw new Exception("Filter Criteria Column could not resolve");
        }
        #endregion
    }
}
