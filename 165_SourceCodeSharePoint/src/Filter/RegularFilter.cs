using System;
using System.Data;

namespace SourceCode.SharePoint.Filter
{
    /// <summary>
    /// One where clause of the grid's filter: the column, the comparison, the value and how it
    /// joins the clause before it, under the section (such as the quick search) that added it.
    /// </summary>
    [Serializable]
    public class RegularFilter
    {
        public enum FilterCondition
        {
            AND,
            OR
        }

        public RegularFilter(string section, string columnName, DbType dbType, Comparison comparison, object value, FilterCondition condition)
        {
            Section = section;
            ColumnName = columnName;
            DbType = dbType;
            Comparison = comparison;
            Value = value;
            Condition = condition;
        }

        public string Section { get; private set; }

        public string ColumnName { get; private set; }

        public DbType DbType { get; private set; }

        public Comparison Comparison { get; private set; }

        public object Value { get; private set; }

        public FilterCondition Condition { get; private set; }
    }
}
