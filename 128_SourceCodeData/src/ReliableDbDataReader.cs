/*
 * Wraps a provider data reader so that its results stay tied to the ReliableDbConnection that
 * produced them. Each IDataReader member forwards unchanged to the wrapped reader, so reading,
 * moving between result sets and closing behave exactly as they do in the provider. The only added
 * state is Connection, which is set once in the constructor.
 */
namespace SourceCode.Data
{
    using System;
    using System.Data;

    /// <summary>
    /// Reads the results of a <see cref="ReliableDbCommand"/>, remembering the connection that produced them.
    /// </summary>
    internal sealed class ReliableDbDataReader : IDataReader
    {
        /// <summary>
        /// The provider reader that every member delegates to; the constructor guarantees it is
        /// never null.
        /// </summary>
        private readonly IDataReader _underlyingReader;

        /// <summary>
        /// Both arguments are rejected when null, so none of the forwarding members needs its own
        /// null check.
        /// </summary>
        internal ReliableDbDataReader(ReliableDbConnection connection, IDataReader underlyingReader)
        {
            if (connection == null)
                throw new ArgumentNullException("connection");

            if (underlyingReader == null)
                throw new ArgumentNullException("underlyingReader");

            // The private setter keeps the connection fixed for the reader's lifetime.
            this.Connection = connection;
            _underlyingReader = underlyingReader;
        }

        /// <summary>
        /// Gets the connection the results were read from; its provider converts the values.
        /// </summary>
        public ReliableDbConnection Connection { get; private set; }

        /// <summary>
        /// Ordinal lookup goes straight to the provider, so an out-of-range index fails there.
        /// </summary>
        public object this[int i] { get { return _underlyingReader[i]; } }

        public object this[string name] { get { return _underlyingReader[name]; } }

        public int Depth { get { return _underlyingReader.Depth; } }

        public bool IsClosed { get { return _underlyingReader.IsClosed; } }

        public int RecordsAffected { get { return _underlyingReader.RecordsAffected; } }

        public int FieldCount { get { return _underlyingReader.FieldCount; } }

        /// <summary>
        /// Only the wrapped reader is closed; the remembered connection stays open.
        /// </summary>
        public void Close() { _underlyingReader.Close(); }

        /// <summary>
        /// Disposing releases the provider reader but leaves Connection to its own owner.
        /// </summary>
        public void Dispose() { _underlyingReader.Dispose(); }

        public DataTable GetSchemaTable() { return _underlyingReader.GetSchemaTable(); }

        /// <summary>
        /// This advances the provider to its next result set; Read must then be called before any
        /// field is read.
        /// </summary>
        public bool NextResult() { return _underlyingReader.NextResult(); }

        public bool Read() { return _underlyingReader.Read(); }

        public bool GetBoolean(int i) { return _underlyingReader.GetBoolean(i); }

        public byte GetByte(int i) { return _underlyingReader.GetByte(i); }

        /// <summary>
        /// The offsets and length pass through unchanged, so chunked reads follow the provider's
        /// rules.
        /// </summary>
        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length) { return _underlyingReader.GetBytes(i, fieldOffset, buffer, bufferoffset, length); }

        public char GetChar(int i) { return _underlyingReader.GetChar(i); }

        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length) { return _underlyingReader.GetChars(i, fieldoffset, buffer, bufferoffset, length); }

        public IDataReader GetData(int i) { return _underlyingReader.GetData(i); }

        public string GetDataTypeName(int i) { return _underlyingReader.GetDataTypeName(i); }

        public DateTime GetDateTime(int i) { return _underlyingReader.GetDateTime(i); }

        public decimal GetDecimal(int i) { return _underlyingReader.GetDecimal(i); }

        public double GetDouble(int i) { return _underlyingReader.GetDouble(i); }

        public Type GetFieldType(int i) { return _underlyingReader.GetFieldType(i); }

        public float GetFloat(int i) { return _underlyingReader.GetFloat(i); }

        public Guid GetGuid(int i) { return _underlyingReader.GetGuid(i); }

        public short GetInt16(int i) { return _underlyingReader.GetInt16(i); }

        public int GetInt32(int i) { return _underlyingReader.GetInt32(i); }

        public long GetInt64(int i) { return _underlyingReader.GetInt64(i); }

        public string GetName(int i) { return _underlyingReader.GetName(i); }

        public int GetOrdinal(string name) { return _underlyingReader.GetOrdinal(name); }

        public string GetString(int i) { return _underlyingReader.GetString(i); }

        public object GetValue(int i) { return _underlyingReader.GetValue(i); }

        /// <summary>
        /// This fills the caller's array and returns how many values the provider copied.
        /// </summary>
        public int GetValues(object[] values) { return _underlyingReader.GetValues(values); }

        /// <summary>
        /// None of the typed getters here checks for null, so callers call this first.
        /// </summary>
        public bool IsDBNull(int i) { return _underlyingReader.IsDBNull(i); }
    }
}
