using System;
using System.Data;
using System.Data.Common;

namespace SourceCode.SmartObjects.Client
{
    /// <summary>
    /// A serialisable copy of a <see cref="DbParameter"/>, sent to the server with an SQL query.
    /// </summary>
    [Serializable]
    public class SmartObjectSQLParameter
    {
        /// <summary>
        /// Copies the values of the given parameter.
        /// </summary>
        /// <param name="dbParameter">The parameter to copy.</param>
        public SmartObjectSQLParameter(DbParameter dbParameter)
        {
            this.DbType = dbParameter.DbType;
            this.Direction = dbParameter.Direction;
            this.IsNullable = dbParameter.IsNullable;
            this.ParameterName = dbParameter.ParameterName;
            this.Size = dbParameter.Size;
            this.SourceColumn = dbParameter.SourceColumn;
            this.SourceVersion = dbParameter.SourceVersion;
            this.Value = dbParameter.Value;
        }

        public DbType DbType { get; set; }

        public ParameterDirection Direction { get; set; }

        public bool IsNullable { get; set; }

        public string ParameterName { get; set; }

        public int Size { get; set; }

        public string SourceColumn { get; set; }

        public DataRowVersion SourceVersion { get; set; }

        public object Value { get; set; }
    }
}
