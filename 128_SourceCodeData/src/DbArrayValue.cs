namespace SourceCode.Data
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Globalization;
    using System.Linq;
    using SourceCode.Data.Properties;

    /// <summary>
    /// Represents an ADO.NET Data Table that can be sent to a Workflow stored procedure as a database table (array) argument.
    /// </summary>
    public abstract class DbArrayValue : IDbDataParameterSetup, IEnumerable<object[]>
    {
        /// <summary>
        /// Column names of the ADO.NET schema table, looked up by name so that their position in
        /// the schema table does not matter.
        /// </summary>
        private const string SchemaTable_DataType = "DataType";
        private const string SchemaTable_NumericPrecision = "NumericPrecision";
        private const string SchemaTable_NumericScale = "NumericScale";

        private readonly DataTable _rdt;
        private readonly Lazy<DataTable> _schemaTable;

        private IDataAccessProvider _provider;

        /// <summary>
        /// Initializes a new instance of the <see cref="DbArrayValue"/> class.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">
        ///     <see cref="GetRepresentativeTable()"/> returns nothing.
        /// </exception>
        /// <exception cref="System.InvalidOperationException">
        ///     <see cref="GetSchemaTable(DataTable)"/> returns nothing.
        /// </exception>
        protected DbArrayValue()
        {
            // A virtual call from a base constructor: the derived override runs before the derived
            // constructor body, so it cannot rely on fields that body assigns.
            _rdt = GetRepresentativeTable();

            if (_rdt == null)
            {
                throw new InvalidOperationException(
                    string.Format(
                        CultureInfo.CurrentCulture,
                        Resources.ErrorMethodCannotReturnNull,
                        nameof(GetRepresentativeTable)));
            }

            // The schema is built on first use, so the precision and scale set through
            // SetPrecision or SetScale before then still apply; changes after that first read are
            // ignored.
            _schemaTable = new Lazy<DataTable>(() => GetSchemaTable(_rdt));

            // A Lazy built with new is never null, so this check never throws; a null schema is
            // only caught when the reader asks for it.
            if (_schemaTable == null)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Resources.ErrorMethodCannotReturnNull, nameof(GetSchemaTable)));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DbArrayValue"/> class.
        /// </summary>
        /// <param name="representativeTable">
        /// An ADO.NET Data Table that can stand in for the result of <see cref="GetSchemaTable(DataTable)"/>.
        /// </param>
        /// <exception cref="System.ArgumentNullException"><paramref name="representativeTable"/> is nothing.</exception>
        private DbArrayValue(DataTable representativeTable)
        {
            if (representativeTable == null)
            {
                throw new ArgumentNullException("representativeTable");
            }

            _rdt = representativeTable;

            _schemaTable = new Lazy<DataTable>(() => GetSchemaTable(_rdt));

            if (_schemaTable == null)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Resources.ErrorMethodCannotReturnNull, nameof(GetSchemaTable)));
            }
        }

        /// <summary>
        /// Default precision per CLR type, applied only where the schema table leaves
        /// NumericPrecision null. Each instance has its own copy, so SetPrecision changes only this
        /// instance.
        /// </summary>
        private Dictionary<Type, int> _precisionSelector = new Dictionary<Type, int>
        {
            { typeof(decimal), 38 },
            { typeof(double), 32 },
            { typeof(float), 14 }
        };

        /// <summary>
        /// Default scale per CLR type, applied the same way as the precision defaults. For example,
        /// a decimal column with no scale gets precision 38 and scale 19.
        /// </summary>
        private Dictionary<Type, int> _scaleSelector = new Dictionary<Type, int>
        {
            { typeof(decimal), 19 },
            { typeof(double), 16 },
            { typeof(float), 7 }
        };

        /// <summary>
        /// When overridden in a derived class, returns the database value of the SUBTYPE column of APP_PARAMETER_TYPE for this parameter.
        /// </summary>
        protected abstract string SubType
        {
            get;
        }

        /// <summary>
        /// Retrieves a Data Table that can be used as a stand-in for the result of <see cref="GetSchemaTable(DataTable)" />.
        /// </summary>
        /// <returns>
        /// A Data Table that can be used as a stand-in for the result of <see cref="GetSchemaTable(DataTable)" />.
        /// The table cannot be nothing.
        /// </returns>
        protected abstract DataTable GetRepresentativeTable();

        /// <summary>
        /// Implements the enumerator for data to load into database (array) arguments.
        /// </summary>
        /// <returns>
        /// An enumerator over the rows to send to the database.
        /// The object of the enumerable is an object array containing the values for one row in the table.
        /// <para />
        /// Each enumeration of this <see cref="DbArrayValue"/> will call <see cref="GetEnumerator"/> at most once.
        /// </returns>
        public abstract IEnumerator<object[]> GetEnumerator();

        /// <summary>
        /// Gets or sets the active data access provider for this instance.
        /// </summary>
        public IDataAccessProvider DataAccessProvider
        {
            protected get { return _provider; }
            set { _provider = value; }
        }

        /// <summary>
        /// Gets the schema table describing the columns of the representative table.
        /// </summary>
        /// <returns>
        /// The schema table of <paramref name="representativeTable"/>. The base method provides default precision and scale
        /// values for certain column types if they are nothing.
        /// </returns>
        protected virtual DataTable GetSchemaTable(DataTable representativeTable)
            {
            if (representativeTable == null)
            {
                throw new ArgumentNullException("representativeTable");
            }
            using (var dataReader = representativeTable.CreateDataReader())
            {
                var schemaTable = dataReader.GetSchemaTable();

                var i = schemaTable.Columns.IndexOf(SchemaTable_NumericPrecision);
                var s = schemaTable.Columns.IndexOf(SchemaTable_NumericScale);
                var t = schemaTable.Columns.IndexOf(SchemaTable_DataType);

                for (int r = 0, rl = schemaTable.Rows.Count; r < rl; r++)
                {
                    DataRow row = schemaTable.Rows[r];

                    // DataType is always set in a DataTableReader schema, so the cast does not
                    // meet DBNull.
                    var type = (Type)row[t];

                    if (row[i] == DBNull.Value && _precisionSelector.ContainsKey(type))
                    {
                        row[i] = _precisionSelector[type];
                    }

                    if (row[s] == DBNull.Value && _scaleSelector.ContainsKey(type))
                    {
                        row[s] = _scaleSelector[type];
                    }
                }

                return schemaTable;
            }
        }

        /// <summary>
        /// Configures a connector command parameter to accept this data.
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="parameter"/> is <see langword="null"/>.</exception>
        void IDbDataParameterSetup.SetupParameter(IDbDataParameter parameter)
        {
            if (parameter == null)
            {
                throw new ArgumentNullException("parameter");
            }

            // A new reader is made on each setup. It holds no rows until Reset is called, which
            // the command does just before it runs.
            parameter.Value = this.CreateDataReader();
        }

        internal IDataReader CreateDataReader()
        {
            return new DbArrayValue.DataReader(this);
        }

        /// <summary>
        /// Names the data type output parameter type of this instance.
        /// </summary>
        void IDbDataParameterSetup.GetParameterType(out ReliableDbType type, out string subType)
        {
            type = ReliableDbType.Array;
            subType = this.SubType;
        }

        /// <summary>
        /// Sets the default precision to assign to the columns of <see cref="GetSchemaTable"/>.
        /// </summary>
        /// <param name="type">The <see cref="Type"/> of columns to apply precision to.</param>
        /// <param name="precision">The precision to use if not set explicitly.</param>
        /// <exception cref="ArgumentNullException"><paramref name="type"/> is <see langword="null"/>.</exception>
        public void SetPrecision(Type type, int precision)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            _precisionSelector[type] = precision;
        }

        /// <summary>
        /// Sets the default scale to assign to the columns of <see cref="GetSchemaTable"/>.
        /// </summary>
        /// <param name="type">The <see cref="Type"/> of columns to apply scale to.</param>
        /// <param name="scale">The scale to use if not set explicitly.</param>
        /// <exception cref="ArgumentNullException"><paramref name="type"/> is <see langword="null"/>.</exception>
        public void SetScale(Type type, int scale)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            _scaleSelector[type] = scale;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>
        /// Wraps an ADO.NET Data Table as a parameter.
        /// </summary>
        /// <param name="subType">The XML Schema Document ID to make this parameter compatible with.</param>
        /// <param name="table">The table containing data.</param>
        /// <returns>
        /// An wrapper of <paramref name="table" /> that is compatible with those defined by
        /// <paramref name="subType" />, or <see langword="null" /> if <paramref name="table" /> is <see
        /// langword="null" />.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="subType" /> is nothing.
        /// </exception>
        public static DbArrayValue FromTable(string subType, DataTable table)
        {
            // An empty sub-type is rejected with the same exception as a null one.
            if (string.IsNullOrEmpty(subType))
            {
                throw new ArgumentNullException("subType");
            }

            // A null table yields a null value, not an exception, so the caller can send a
            // database null.
            if (table == null)
            {
                return null;
            }

            return new DataTableDbArrayValue(subType, table);
        }

        internal class DataReader : DbDataReader
        {
            private readonly DbArrayValue _source;
            private IEnumerator<object[]> _enumerator;
            private bool _isClosed;

            public DataReader(DbArrayValue source)
            {
                if (source == null)
                {
                    throw new ArgumentNullException("source");
                }

                _source = source;
            }

            /// <summary>
            /// Must be called before Read. Each call starts a new enumeration of the source, so a
            /// retried command sends every row again from the first.
            /// </summary>
            public void Reset()
            {
                _enumerator = _source.GetEnumerator();

                if (_enumerator == null)
                {
                    throw new ArgumentException(
                        string.Format(
                            CultureInfo.CurrentCulture,
                            Resources.ErrorMethodCannotReturnNull,
                            "source"),
                        "source");
                }
            }

            public override object this[string name]
            {
                get
                {
                    var ordinal = GetOrdinal(name);
                    if (ordinal < 0)
                    {
                        // GetOrdinal returns -1 for an unknown name, and that is turned into an
                        // exception here so it is never used as an index.
                        throw new KeyNotFoundException();
                    }

                    return this[ordinal];
                }
            }

            public override object this[int i]
            {
                get { return GetValue(i); }
            }

            public override int FieldCount
            {
                // The column layout comes from the representative table, not from the rows, so
                // every row array must follow its column order.
                get { return _source._rdt.Columns.Count; }
            }

            public override bool GetBoolean(int i)
            {
                return (bool)GetValue(i);
            }

            public override byte GetByte(int i)
            {
                return (byte)GetValue(i);
            }

            public override long GetBytes(int i, long dataIndex, byte[] buffer, int bufferIndex, int length)
            {
                var value = (byte[])GetValue(i);

                // Copies at most what is left after dataIndex. For example, a 10-byte value read
                // from index 8 with length 4 copies 2 bytes.
                var count = (int)Math.Min(value.Length - dataIndex, length);

                Buffer.BlockCopy(value, (int)dataIndex, buffer, bufferIndex, count);

                return count;
            }

            public override char GetChar(int i)
            {
                return (char)GetValue(i);
            }

            public override long GetChars(int i, long dataIndex, char[] buffer, int bufferIndex, int length)
            {
                if (length == 0)
                {
                    return 0;
                }

                if (buffer == null)
                {
                    throw new ArgumentNullException("buffer");
                }

                var value = GetValue(i);

                // A single char counts as a one-character value: only offset 0 returns it, and any
                // later offset returns 0 to mark the end.
                if (value is char)
                {
                    if (dataIndex != 0)
                    {
                        return 0;
                    }

                    buffer[bufferIndex] = (char)value;
                    return 1;
                }

                var string_ = value as string;
                if (string_ != null)
                {
                    var count = (int)Math.Min(string_.Length - dataIndex, length);

                    string_.CopyTo((int)dataIndex, buffer, bufferIndex, count);

                    return count;
                }

                if (value == null)
                {
                    return 0;
                }

                var array = (char[])value;
                {
                    var count = (int)Math.Min(array.Length - dataIndex, length);

                    // BlockCopy counts bytes, so char offsets and counts are doubled because a
                    // char is two bytes.
                    Buffer.BlockCopy(array, (int)dataIndex * 2, buffer, bufferIndex * 2, count * 2);

                    return count;
                }
            }

            public override string GetDataTypeName(int i)
            {
                return GetFieldType(i).FullName;
            }

            public override DateTime GetDateTime(int i)
            {
                return (DateTime)GetValue(i);
            }

            public override decimal GetDecimal(int i)
            {
                return (decimal)GetValue(i);
            }

            public override double GetDouble(int i)
            {
                return (double)GetValue(i);
            }

            public override Type GetFieldType(int i)
            {
                return _source._rdt.Columns[i].DataType;
            }

            public override float GetFloat(int i)
            {
                return (float)GetValue(i);
            }

            public override Guid GetGuid(int i)
            {
                return (Guid)GetValue(i);
            }

            public override short GetInt16(int i)
            {
                return (short)GetValue(i);
            }

            public override int GetInt32(int i)
            {
                return (int)GetValue(i);
            }

            public override long GetInt64(int i)
            {
                return (long)GetValue(i);
            }

            public override string GetName(int i)
            {
                return _source._rdt.Columns[i].ColumnName;
            }

            public override int GetOrdinal(string name)
            {
                return _source._rdt.Columns.IndexOf(name);
            }

            public override string GetString(int i)
            {
                return (string)GetValue(i);
            }

            public override object GetValue(int i)
            {
                // Throws if Reset or Read has not been called, because until then there is no
                // current row.
                return _enumerator.Current[i];
            }

            public override int GetValues(object[] values)
            {
                if (values == null)
                {
                    throw new ArgumentNullException("values");
                }

                if (values.Length < FieldCount)
                {
                    throw new ArgumentOutOfRangeException("values");
                }

                for (var s = 0; s < FieldCount; s++)
                {
                    values[s] = GetValue(s);
                }

                return FieldCount;
            }

            public override bool IsDBNull(int i)
            {
                var value = GetValue(i);

                return value == null || Convert.IsDBNull(value);
            }

            public override int Depth
            {
                get { return 0; }
            }

            public override bool HasRows
            {
                // Always true, even when the source yields no rows.
                get { return true; }
            }

            public override bool IsClosed
            {
                get { return _isClosed; }
            }

            public override int RecordsAffected
            {
                get { return 0; }
            }

            public override System.Collections.IEnumerator GetEnumerator()
            {
                return _enumerator.Current.GetEnumerator();
            }

            public override DataTable GetSchemaTable()
            {
                if (_source._schemaTable.Value == null)
                {
                    throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Resources.ErrorMethodCannotReturnNull, nameof(GetSchemaTable)));
                }

                return _source._schemaTable.Value;
            }

            public override void Close()
            {
                if (!_isClosed)
                {
                    _isClosed = true;

                    // The enumerator is null if Reset was never called, so there is nothing to
                    // dispose.
                    if (_enumerator != null)
                    {
                        _enumerator.Dispose();
                    }
                }
            }

            public override bool NextResult()
            {
                return false;
            }

            public override bool Read()
            {
                if (_isClosed)
                {
                    return false;
                }

                if (_enumerator == null)
                {
                    throw new InvalidOperationException(Resources.DataReader_ResetNotCalled);
                }

                return _enumerator.MoveNext();
            }
        }

        private sealed class DataTableDbArrayValue : DbArrayValue
        {
            private readonly string _subType;
            private readonly DataTable _table;

            protected override string SubType
            {
                get { return _subType; }
            }

            public DataTableDbArrayValue(string subType, DataTable table)
                : base(table)
            {
                _subType = subType;
                _table = table;
            }

            protected override DataTable GetRepresentativeTable()
            {
                return _table;
            }

            public override IEnumerator<object[]> GetEnumerator()
            {
                // Each enumeration reads the live table rows, so rows changed between a retry and
                // the next send are picked up.
                return _table.Rows.Cast<DataRow>().Select(x => x.ItemArray).GetEnumerator();
            }
        }
    }
}
