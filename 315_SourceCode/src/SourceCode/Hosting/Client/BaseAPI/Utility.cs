using System;
using System.Data;

namespace SourceCode.Hosting.Client.BaseAPI
{
    /// <summary>
    /// Helpers the client APIs use to write the parameter names and declarations of the SQL
    /// criteria they send to their servers.
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// Puts the prefix before the parameter name unless it already starts with it, so a name
        /// passed twice keeps one prefix.
        /// </summary>
        public static string PrefixParameter(string parameterName, string prefix)
        {
            if (parameterName.StartsWith(prefix, StringComparison.Ordinal))
                return parameterName;
            return prefix + parameterName;
        }

        /// <summary>
        /// The SQL Server type that declares a parameter of the given DbType.
        /// </summary>
        public static string GetSqlDBType(DbType dbType)
        {
            switch (dbType)
            {
                case DbType.AnsiString:
                case DbType.AnsiStringFixedLength:
                    return "varchar(max)";
                case DbType.Binary:
                    return "varbinary(max)";
                case DbType.Boolean:
                    return "bit";
                case DbType.Byte:
                    return "tinyint";
                case DbType.Currency:
                    return "money";
                case DbType.Date:
                    return "date";
                case DbType.DateTime:
                    return "datetime";
                case DbType.DateTime2:
                    return "datetime2";
                case DbType.DateTimeOffset:
                    return "datetimeoffset";
                case DbType.Decimal:
                case DbType.VarNumeric:
                    return "decimal(38, 10)";
                case DbType.Double:
                    return "float";
                case DbType.Guid:
                    return "uniqueidentifier";
                case DbType.Int16:
                    return "smallint";
                case DbType.Int32:
                    return "int";
                case DbType.Int64:
                    return "bigint";
                case DbType.Single:
                    return "real";
                case DbType.Time:
                    return "time";
                case DbType.Xml:
                    return "xml";
                default:
                    return "nvarchar(max)";
            }
        }
    }
}
