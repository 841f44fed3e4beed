using System;
using System.Data;
using System.Text;

namespace SourceCode.Workflow.Management.Criteria
{
    /// <summary>
    /// Text helpers for the SQL the filters produce: parameter names, their declared types and
    /// the escaping of names that end up inside the statement.
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// Puts the prefix (such as "@") in front of the name unless it already starts with it.
        /// </summary>
        public static string PrefixParameter(string name, string prefix)
        {
            return name.StartsWith(prefix, StringComparison.Ordinal) ? name : prefix + name;
        }

        /// <summary>
        /// The T-SQL type used to declare a parameter of the given type. Date and DateTime both
        /// declare DATETIME, since date filters pass times of day; unlisted types pass as
        /// SQL_VARIANT.
        /// </summary>
        public static string GetSqlDBType(DbType dbType)
        {
            switch (dbType)
            {
                case DbType.String:
                case DbType.StringFixedLength:
                    return "NVARCHAR(4000)";
                case DbType.AnsiString:
                case DbType.AnsiStringFixedLength:
                    return "VARCHAR(8000)";
                case DbType.Boolean: return "BIT";
                case DbType.Byte: return "TINYINT";
                case DbType.Int16: return "SMALLINT";
                case DbType.Int32: return "INT";
                case DbType.Int64: return "BIGINT";
                case DbType.Decimal: return "DECIMAL(38,10)";
                case DbType.Double: return "FLOAT";
                case DbType.Date:
                case DbType.DateTime:
                    return "DATETIME";
                case DbType.Guid: return "UNIQUEIDENTIFIER";
                default: return "SQL_VARIANT";
            }
        }

        /// <summary>
        /// Keeps only the characters of a (possibly bracketed or table-qualified) column name.
        /// </summary>
        public static string EscapeSQLColumnName(string name)
        {
            return Keep(name, "_.[]@#$ ");
        }

        /// <summary>
        /// Keeps only "@" and the characters of an identifier.
        /// </summary>
        public static string EscapeSQLParameterName(string name)
        {
            return Keep(name, "_@#$");
        }

        /// <summary>
        /// Keeps the characters of an ORDER BY clause: column names, spaces and the commas between
        /// columns.
        /// </summary>
        public static string EscapeSQLOrderBy(string orderBy)
        {
            return Keep(orderBy, "_.[]@#$ ,");
        }

        private static string Keep(string text, string allowed)
        {
            if (text == null)
            {
                return null;
            }

            StringBuilder kept = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                if (char.IsLetterOrDigit(c) || allowed.IndexOf(c) >= 0)
                {
                    kept.Append(c);
                }
            }

            return kept.ToString();
        }
    }
}
