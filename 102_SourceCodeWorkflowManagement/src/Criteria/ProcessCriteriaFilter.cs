namespace SourceCode.Workflow.Management.Criteria
{
    using System;
    using System.Collections.Generic;
    using System.Data;

    /// <summary>
    /// Filter for process versions (GetProcesses). Columns resolve through the process column
    /// table, shared by every instance.
    /// </summary>
    [Serializable]
    public class ProcessCriteriaFilter : AbstractFilter
    {
        private static CriteriaTable Table;

        public ProcessCriteriaFilter()
        {
            SetLists();
            if (Table == null)
            {
                Table = new CriteriaTable(Process.AssemblyName, Process.FilterXML);
            }
        }

        /// <summary>
        /// The parameter declarations, padded with a space at each end. Pass false when appending
        /// to declarations already written, so the first entry gets a leading ", ". A filter with
        /// a null or DBNull value declares nothing.
        /// </summary>
        public string buildParameterList(bool isFirstPass)
        {
            string parameterList = " ";
            foreach (RegularFilter filter in regularfilters)
            {
                if (filter.ParameterValue != DBNull.Value && filter.ParameterValue != null)
                {
                    parameterList += isFirstPass ? string.Empty : ", ";
                    parameterList += filter.ParameterName + " " + Utility.GetSqlDBType(filter.DbType);
                    isFirstPass = false;
                }
            }

            foreach (BetweenDateFilter filter in betweendatefilters)
            {
                parameterList += isFirstPass ? string.Empty : ", ";
                parameterList += filter.StartParameterName + " " + Utility.GetSqlDBType(DbType.DateTime) + ", ";
                parameterList += filter.EndParameterName + " " + Utility.GetSqlDBType(DbType.DateTime);
                isFirstPass = false;
            }

            return parameterList + " ";
        }

        /// <summary>
        /// Every parameter name with its value, date ranges as their start and end.
        /// </summary>
        public Dictionary<string, object> buildParameterDictionary()
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            foreach (RegularFilter filter in regularfilters)
            {
                parameters.Add(filter.ParameterName, filter.ParameterValue);
            }

            foreach (BetweenDateFilter filter in betweendatefilters)
            {
                parameters.Add(filter.StartParameterName, filter.StartDate);
                parameters.Add(filter.EndParameterName, filter.EndDate);
            }

            return parameters;
        }

        public ProcessCriteriaFilter AddRegularFilter(RegularFilter where)
        {
            regularfilters.Add(where);
            return this;
        }

        public ProcessCriteriaFilter AddRegularFilter(ProcessFields columnName, Comparison comp, object paramValue)
        {
            return AddRegularFilter(columnName, comp, paramValue, RegularFilter.FilterCondition.AND);
        }

        /// <summary>
        /// The parameter is named after the column's Actual name and the count of regular filters
        /// so far, and typed after the column.
        /// </summary>
        public ProcessCriteriaFilter AddRegularFilter(ProcessFields columnName, Comparison comp, object paramValue, RegularFilter.FilterCondition condition)
        {
            CriteriaColumn column = Table[Convert.ToInt32(columnName)];
            if (column == null)
            {
                throw new Exception("Column name could not be resolved");
            }

            RegularFilter where = new RegularFilter();
            where.ColumnName = column.SQLName;
            where.ParameterName = Utility.PrefixParameter(column.Actual + regularfilters.Count, "@");
            where.ParameterValue = paramValue;
            where.Comparison = comp;
            where.Condition = condition;
            where.DbType = column.DataType;
            return AddRegularFilter(where);
        }

        /// <summary>
        /// Only the first order keeps its ORDER BY directive, so later ones join it.
        /// </summary>
        public ProcessCriteriaFilter ORDER_BY(ProcessFields column, CriteriaSortOrder sortDirection)
        {
            CriteriaColumn actualColumn = Table[Convert.ToInt32(column)];
            if (actualColumn == null)
            {
                throw new Exception("Column name could not be resolved");
            }

            OrderBy orderBy = sortDirection == CriteriaSortOrder.Descending ? OrderBy.Desc(actualColumn) : OrderBy.Asc(actualColumn);
            if (OrderByCollection.Count > 0)
            {
                orderBy.TrimDirective();
            }

            OrderByCollection.Add(orderBy);
            return this;
        }

        /// <summary>
        /// Orders by a column given by name, in "ASC", "DESC" or a CriteriaSortOrder name.
        /// </summary>
        public void BuildOrderByQuery(string ColumnName, string SortDirectionString)
        {
            CriteriaColumn column = Table[ColumnName];
            if (column == null)
            {
                throw new Exception("Filter column could not resolve");
            }

            string direction = SortDirectionString.ToUpper();
            ORDER_BY((ProcessFields)column.EnumValue, direction == "ASC" ? CriteriaSortOrder.Ascending
                : direction == "DESC" ? CriteriaSortOrder.Descending : (CriteriaSortOrder)Enum.Parse(typeof(CriteriaSortOrder), SortDirectionString));
        }

        /// <summary>
        /// Adds a filter from UI text: the column by name, the condition and operator by name,
        /// the operator's add-ons wrapped round the value, and a lookup column's value resolved.
        /// </summary>
        public void BuildRegularQuery(string ColumnName, string Condition, string OperatorValue, object ParameterValue)
        {
            CriteriaColumn column = Table[ColumnName];
            if (column == null)
            {
                throw new Exception("Filter Criteria Column could not resolve");
            }

            Comparison comp = column.GetActualOperator(OperatorValue);
            object value = column.ResolveValue(column.FindOperatorAddOn(comp, ParameterValue), false);
            AddRegularFilter((ProcessFields)column.EnumValue, comp, value, CriteriaColumn.ResolveCondition(Condition));
        }
    }
}
