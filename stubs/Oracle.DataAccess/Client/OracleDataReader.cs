// Stand-in: the Oracle data provider's reader, over the rows of a table.
namespace Oracle.DataAccess.Client
{
    using System;
    using System.Collections;
    using System.Data;
    using System.Data.Common;

    /// <summary>
    /// Reads the rows of a result one at a time, through a reader over the result's table.
    /// </summary>
    public sealed class OracleDataReader : DbDataReader
    {
        readonly DataTableReader _reader;

        /// <summary>
        /// Rows come from a DataTable in memory; the provider's reader has no public constructor
        /// and is made by running a command.
        /// </summary>
        public OracleDataReader(DataTable table)
        {
            _reader = table.CreateDataReader();
        }

        public override object this[int ordinal] => _reader[ordinal];
        public override object this[string name] => _reader[name];
        public override int Depth => _reader.Depth;
        public override int FieldCount => _reader.FieldCount;
        public override bool HasRows => _reader.HasRows;
        public override bool IsClosed => _reader.IsClosed;
        public override int RecordsAffected => _reader.RecordsAffected;
        public override bool GetBoolean(int ordinal) => _reader.GetBoolean(ordinal);
        public override byte GetByte(int ordinal) => _reader.GetByte(ordinal);
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => _reader.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        public override char GetChar(int ordinal) => _reader.GetChar(ordinal);
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => _reader.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
        /// <summary>
        /// Gives the column's .NET type name, as DataTableReader does; the provider gives the
        /// Oracle type name.
        /// </summary>
        public override string GetDataTypeName(int ordinal) => _reader.GetDataTypeName(ordinal);
        public override DateTime GetDateTime(int ordinal) => _reader.GetDateTime(ordinal);
        public override decimal GetDecimal(int ordinal) => _reader.GetDecimal(ordinal);
        public override double GetDouble(int ordinal) => _reader.GetDouble(ordinal);
        public override IEnumerator GetEnumerator() => _reader.GetEnumerator();
        public override Type GetFieldType(int ordinal) => _reader.GetFieldType(ordinal);
        public override float GetFloat(int ordinal) => _reader.GetFloat(ordinal);
        public override Guid GetGuid(int ordinal) => _reader.GetGuid(ordinal);
        public override short GetInt16(int ordinal) => _reader.GetInt16(ordinal);
        public override int GetInt32(int ordinal) => _reader.GetInt32(ordinal);
        public override long GetInt64(int ordinal) => _reader.GetInt64(ordinal);
        public override string GetName(int ordinal) => _reader.GetName(ordinal);
        public override int GetOrdinal(string name) => _reader.GetOrdinal(name);
        public override DataTable GetSchemaTable() => _reader.GetSchemaTable();
        public override string GetString(int ordinal) => _reader.GetString(ordinal);
        public override object GetValue(int ordinal) => _reader.GetValue(ordinal);
        public override int GetValues(object[] values) => _reader.GetValues(values);
        public override bool IsDBNull(int ordinal) => _reader.IsDBNull(ordinal);
        /// <summary>
        /// Always false here, with one table behind it.
        /// </summary>
        public override bool NextResult() => _reader.NextResult();
        public override bool Read() => _reader.Read();
        public override void Close() => _reader.Close();
    }
}
