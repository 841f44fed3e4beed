/*
 * Presents SmartObject SQL query results through the standard DbDataReader surface by forwarding
 * every member to one of two backends. The constructor picks the backend once. A SmartObjectReader
 * is returned by the server when the connection uses DirectExecution and the command parses as a
 * SELECT. Otherwise the private DataRetriever runs the query through QueryParser and holds the
 * whole result in a DataTable in memory. IsReader is the only switch, and each forwarding member
 * reads only the field that matches it. DataRetriever walks its table with a row cursor, can copy
 * row values into output parameters, and builds and caches a schema table on demand.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Security.Permissions;
using SourceCode.SmartObjects.Client;
using SourceCode.Data.Common;
using SourceCode.Data.Properties;

namespace SourceCode.Data.SmartObjectsClient
{
	/// <summary>
	/// Every caller that links to this class must hold full trust, as required by the link demand.
	/// </summary>
	[PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
	public sealed class SODataReader : DbDataReader, IDataReader, IDisposable, IDataRecord, IEnumerable<IDataReader>, IEnumerable
	{
		/// <summary>
		/// Assigned only on the direct-execution path when the server call succeeds, so it is used
		/// only while IsReader is true.
		/// </summary>
		private SmartObjectReader _smartObjectReader;
		/// <summary>
		/// Assigned whenever IsReader ends up false, including after the server reader call fails.
		/// </summary>
		private DataRetriever _dataRetriever;
		/// <summary>
		/// Fixed by the constructor; every member below branches on it to pick the backend.
		/// </summary>
		private bool _isReader;

		internal bool IsReader
		{
			get { return _isReader; }
		}

		/// <summary>
		/// On the retriever path this hands back the retriever's own query table rather than a
		/// copy, so the caller shares the instance that the retriever disposes when it is disposed.
		/// </summary>
		internal DataTable GetDataTable()
		{
			if (IsReader)
				return _smartObjectReader.GetDataTable();
			else
				return _dataRetriever.DataTable;
		}

		/// <summary>
		/// On the retriever path rows are merged with preserveChanges false, and AddWithKey adds
		/// any missing columns and the primary key from the source table's schema.
		/// </summary>
		internal void GetDataTable(DataTable dataTable)
		{
			if (IsReader)
				_smartObjectReader.GetDataTable(dataTable);
			else
				dataTable.Merge(_dataRetriever.DataTable, false, MissingSchemaAction.AddWithKey);
		}

		/// <summary>
		/// Leaves both backends unset and IsReader false; only the internal constructors choose and
		/// create a backend.
		/// </summary>
		public SODataReader()
			: base()
		{
		}

		/// <summary>
		/// startRecord and maxRecords reach only the server reader; the DataRetriever path receives
		/// the command and behavior alone.
		/// </summary>
		internal SODataReader(SOCommand command, CommandBehavior cmdBehaviour, int startRecord, int maxRecords)
			: this()
		{
			// Be silent if this is a datatable fill, no one has claimed ownership for the exception
			// Datatable filling will also use the DataRetriever

			bool isSelectQuery;

			// This parser is disposed as soon as the query is classified, and DataRetriever later
			// builds its own parser to fetch the data.
			using (QueryParser query = new QueryParser(command))
				isSelectQuery = query.IsSelect();

			// All three conditions must hold for streaming; for example, an UPDATE statement on a
			// DirectExecution connection still goes to DataRetriever.
			if (command != null && command.Connection != null
					&& isSelectQuery
					&& command.Connection.DirectExecution)
			{
				// Set before the call so the catch below can reset it, which keeps a constructed
				// instance from reporting IsReader while holding no server reader.
				_isReader = true;
				try
				{
					// Sends the command text, the parameters as a DbParameter array, the
					// connection's AutoAlias setting and the paging values to the server.
					_smartObjectReader = command.Connection.SOClientServer.ExecuteSQLQueryReader(command.CommandText, (DbParameter[])command.Parameters.ToArray(), command.Connection.AutoAlias, 0, startRecord, maxRecords);
				}
				catch (SmartObjectException e)
				{
					// If HandleSOError returns normally, the command falls back to DataRetriever,
					// which runs the query again through QueryParser.
					SOUtils.HandleSOError(command, e);
					_isReader = false;
					_dataRetriever = new DataRetriever(command, cmdBehaviour);
				}
			}
			else
			{
				_isReader = false;
				_dataRetriever = new DataRetriever(command, cmdBehaviour);
			}
		}

		/// <summary>
		/// Unpaged overload that passes 0 for both startRecord and maxRecords.
		/// </summary>
		internal SODataReader(SOCommand command, CommandBehavior cmdBehaviour)
			: this(command, cmdBehaviour, 0, 0)
		{
		}

		/// <summary>
		/// Gets the value of the column at the specified ordinal.
		/// </summary>
		public override object this[int i]
		{
			get
			{
				return GetValue(i);
			}
		}

		/// <summary>
		/// Gets the value of the column with the specified name.
		/// </summary>
		public override object this[string name]
		{
			get
			{
				// Resolves the name through the active backend's GetOrdinal before reading the
				// value.
				return GetValue(GetOrdinal(name));
			}
		}

		#region Specific implementation
		/// <summary>
		/// On the retriever path this only sets a flag; the query table is released by Dispose, not
		/// by Close.
		/// </summary>
		public override void Close()
		{
			if (IsReader)
				_smartObjectReader.Close();
			else
				_dataRetriever.Close();
		}

		public override int Depth
		{
			get
			{
				if (IsReader)
					return _smartObjectReader.Depth;
				else
					return _dataRetriever.Depth;
			}
		}

		public override int FieldCount
		{
			get
			{
				if (IsReader)
					return _smartObjectReader.FieldCount;
				else
					return _dataRetriever.FieldCount;
			}
		}

		public override bool GetBoolean(int i)
		{
			if (IsReader)
				return _smartObjectReader.GetBoolean(i);
			else
				return _dataRetriever.GetBoolean(i);
		}

		public override byte GetByte(int i)
		{
			if (IsReader)
				return _smartObjectReader.GetByte(i);
			else
				return _dataRetriever.GetByte(i);
		}

		/// <summary>
		/// Reads a stream of bytes from the specified column offset into the buffer an array starting at the given buffer offset.
		/// </summary>
		public override long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
		{
			// The retriever path always throws NotSupportedException here once it has checked that
			// it is not disposed.
			if (IsReader)
				return _smartObjectReader.GetBytes(i, fieldOffset, buffer, bufferoffset, length);
			else
				return _dataRetriever.GetBytes(i, fieldOffset, buffer, bufferoffset, length);
		}

		public override char GetChar(int i)
		{
			if (IsReader)
				return _smartObjectReader.GetChar(i);
			else
				return _dataRetriever.GetChar(i);
		}

		public override long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
		{
			if (IsReader)
				return _smartObjectReader.GetChars(i, fieldoffset, buffer, bufferoffset, length);
			else
				return _dataRetriever.GetChars(i, fieldoffset, buffer, bufferoffset, length);
		}

		public override string GetDataTypeName(int i)
		{
			if (IsReader)
				return _smartObjectReader.GetDataTypeName(i);
			else
				return _dataRetriever.GetDataTypeName(i);
		}

		public override DateTime GetDateTime(int i)
		{
			if (IsReader)
				return _smartObjectReader.GetDateTime(i);
			else
				return _dataRetriever.GetDateTime(i);
		}

		public override decimal GetDecimal(int i)
		{
			if (IsReader)
				return _smartObjectReader.GetDecimal(i);
			else
				return _dataRetriever.GetDecimal(i);
		}

		public override double GetDouble(int i)
		{
			if (IsReader)
				return _smartObjectReader.GetDouble(i);
			else
				return _dataRetriever.GetDouble(i);
		}

		/// <summary>
		/// Returns an IEnumerator that can be used to iterate through the rows in the data reader.
		/// </summary>
		public override IEnumerator GetEnumerator()
		{
			if (IsReader)
				return _smartObjectReader.GetEnumerator();
			else
				return _dataRetriever.GetEnumerator();
		}

		public override Type GetFieldType(int i)
		{
			if (IsReader)
				return _smartObjectReader.GetFieldType(i);
			else
				return _dataRetriever.GetFieldType(i);
		}

		public override float GetFloat(int i)
		{
			if (IsReader)
				return _smartObjectReader.GetFloat(i);
			else
				return _dataRetriever.GetFloat(i);
		}

		public override Guid GetGuid(int i)
		{
			if (IsReader)
				return _smartObjectReader.GetGuid(i);
			else
				return _dataRetriever.GetGuid(i);
		}

		public override short GetInt16(int i)
		{
			if (IsReader)
				return _smartObjectReader.GetInt16(i);
			else
				return _dataRetriever.GetInt16(i);
		}

		public override int GetInt32(int i)
		{
			if (IsReader)
				return _smartObjectReader.GetInt32(i);
			else
				return _dataRetriever.GetInt32(i);
		}

		public override long GetInt64(int i)
		{
			if (IsReader)
				return _smartObjectReader.GetInt64(i);
			else
				return _dataRetriever.GetInt64(i);
		}

		public override string GetName(int i)
		{
			if (IsReader)
				return _smartObjectReader.GetName(i);
			else
				return _dataRetriever.GetName(i);
		}

		public override int GetOrdinal(string name)
		{
			if (IsReader)
				return _smartObjectReader.GetOrdinal(name);
			else
				return _dataRetriever.GetOrdinal(name);
		}

		#region Provider specific overrides, extended methods, etc
		/// <summary>
		/// Not an override; on the retriever path it returns -1 when there are no results or the
		/// ordinal is at or past the column count.
		/// </summary>
		public int GetProviderType(int ordinal)
		{
			if (IsReader)
				return _smartObjectReader.GetProviderType(ordinal);
			else
				return _dataRetriever.GetProviderType(ordinal);
		}

		public override Type GetProviderSpecificFieldType(int ordinal)
		{
			if (IsReader)
				return _smartObjectReader.GetProviderSpecificFieldType(ordinal);
			else
				return _dataRetriever.GetProviderSpecificFieldType(ordinal);
		}

		public override object GetProviderSpecificValue(int ordinal)
		{
			if (IsReader)
				return _smartObjectReader.GetProviderSpecificValue(ordinal);
			else
				return _dataRetriever.GetProviderSpecificValue(ordinal);
		}

		public override int GetProviderSpecificValues(object[] values)
		{
			if (IsReader)
				return _smartObjectReader.GetProviderSpecificValues(values);
			else
				return _dataRetriever.GetProviderSpecificValues(values);
		}
		#endregion

		public override DataTable GetSchemaTable()
		{
			if (IsReader)
				return _smartObjectReader.GetSchemaTable();
			else
				return _dataRetriever.GetSchemaTable();
		}

		public override string GetString(int i)
		{
			if (IsReader)
				return _smartObjectReader.GetString(i);
			else
				return _dataRetriever.GetString(i);
		}

		public override object GetValue(int i)
		{
			if (IsReader)
				return _smartObjectReader.GetValue(i);
			else
				return _dataRetriever.GetValue(i);
		}

		public override int GetValues(object[] values)
		{
			if (IsReader)
				return _smartObjectReader.GetValues(values);
			else
				return _dataRetriever.GetValues(values);
		}

		public override bool HasRows
		{
			get
			{
				if (IsReader)
					return _smartObjectReader.HasRows;
				else
					return _dataRetriever.HasRows;
			}
		}

		public override bool IsClosed
		{
			get
			{
				if (IsReader)
					return _smartObjectReader.IsClosed;
				else
					return _dataRetriever.IsClosed;
			}
		}

		public override bool IsDBNull(int i)
		{
			if (IsReader)
				return _smartObjectReader.IsDBNull(i);
			else
				return _dataRetriever.IsDBNull(i);
		}

		/// <summary>
		/// The retriever holds a single result set, so on that path this returns false after
		/// validating state.
		/// </summary>
		public override bool NextResult()
		{
			if (IsReader)
				return _smartObjectReader.NextResult();
			else
				return _dataRetriever.NextResult();
		}

		/// <summary>
		/// Advances the active backend; on the retriever path this can also update output
		/// parameters.
		/// </summary>
		public override bool Read()
		{
			if (IsReader)
				return _smartObjectReader.Read();
			else
				return _dataRetriever.Read();
		}

		/// <summary>
		/// On the retriever path this is the number of rows in the result table, or 0 when there
		/// are none.
		/// </summary>
		public override int RecordsAffected
		{
			get
			{
				if (IsReader)
					return _smartObjectReader.RecordsAffected;
				else
					return _dataRetriever.RecordsAffected;
			}
		}
		#endregion

		#region Explicit implementations
		/// <summary>
		/// The retriever path throws NotSupportedException, so nested readers exist only on the
		/// server path.
		/// </summary>
		IDataReader IDataRecord.GetData(int i)
		{
			if (IsReader)
				return _smartObjectReader.GetData(i);
			else
				return _dataRetriever.GetData(i);
		}

		/// <summary>
		/// Each backend is cast to IEnumerable&lt;IDataReader&gt;; the retriever yields itself once
		/// per row it reads.
		/// </summary>
		IEnumerator<System.Data.IDataReader> IEnumerable<IDataReader>.GetEnumerator()
		{
			if (IsReader)
				return ((IEnumerable<IDataReader>)_smartObjectReader).GetEnumerator();
			else
				return ((IEnumerable<IDataReader>)_dataRetriever).GetEnumerator();
		}
		#endregion

		/// <summary>
		/// DataRetriever's Dispose(bool) is protected and cannot be called through an instance from
		/// this outer class, so its internal Disposing wrapper is used instead.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (IsReader)
				_smartObjectReader.Dispose(disposing);
			else
				_dataRetriever.Disposing(disposing);
		}

		/// <summary>
		/// A DbDataReader over a DataTable that is loaded eagerly from QueryParser. A cursor
		/// indexes its rows, value getters read the current row, and the schema table is built once
		/// and cached.
		/// </summary>
		private class DataRetriever : System.Data.Common.DbDataReader, IDataReader, IDisposable, IDataRecord, IEnumerable<IDataReader>, IEnumerable
		{
			/// <summary>
			/// Set at the end of Disposing; once set, most members throw ObjectDisposedException.
			/// </summary>
			private bool _disposed;
			/// <summary>
			/// Set only by Close; members that call ValidateState throw after it is set.
			/// </summary>
			private bool _isClosed;
			private SOCommand _command;
			/// <summary>
			/// Cache filled by the first GetSchemaTable call and returned unchanged afterwards.
			/// </summary>
			private DataTable _schemaTable;
			/// <summary>
			/// Null when there is no command or the query produced no table; FieldCount, HasRows
			/// and RecordsAffected then report 0 or false.
			/// </summary>
			private DataTable _queryResults;
			/// <summary>
			/// Starts at -1, before the first row; Read moves it forward and clamps it at
			/// Rows.Count once the rows run out.
			/// </summary>
			private int _curRow = -1;

			public DataRetriever()
				: base()
			{
			}

			/// <summary>
			/// The behavior is stored on the command before the query runs; with a null command
			/// nothing is loaded and ValidateState later throws ADP_E_NoResults.
			/// </summary>
			internal DataRetriever(SOCommand command, CommandBehavior cmdBehaviour)
				: this()
			{
				_command = command;
				if (_command != null)
				{
					_command.Behavior = cmdBehaviour;
					Initialize();
				}
			}

			/// <summary>
			/// Returns the live result table, so later changes or disposal affect every holder.
			/// </summary>
			internal DataTable DataTable
			{
				get
				{
					if (_disposed) { throw new ObjectDisposedException(this.ToString()); }
					return _queryResults;
				}
			}

			/// <summary>
			/// Runs the query immediately, so the whole result is in memory before the first Read.
			/// </summary>
			private void Initialize()
			{
				using (QueryParser query = new QueryParser(_command))
					_queryResults = query.Data;
			}

			/// <summary>
			/// Builds an empty schema table with the standard schema column names and an invariant
			/// locale; "IsIdentity" and "DataTypeName" are added by literal name and filled per
			/// column in GetSchemaTable.
			/// </summary>
			private static DataTable GetSchemaTableStructure()
			{
				return new DataTable("SchemaTable")
				{
					Locale = CultureInfo.InvariantCulture,
					Columns = {
		{SchemaTableColumn.ColumnName, Type.GetType("System.String")},
		{SchemaTableColumn.ColumnOrdinal, Type.GetType("System.Int32")},
		{SchemaTableColumn.ColumnSize, Type.GetType("System.Int32")},
		{SchemaTableColumn.NumericPrecision, Type.GetType("System.Int16")},
		{SchemaTableColumn.NumericScale, Type.GetType("System.Int16")},
		{SchemaTableColumn.IsUnique, Type.GetType("System.Boolean")},
		{SchemaTableColumn.IsKey, Type.GetType("System.Boolean")},
		{SchemaTableOptionalColumn.BaseServerName, Type.GetType("System.String")},
		{SchemaTableOptionalColumn.BaseCatalogName, Type.GetType("System.String")},
		{SchemaTableColumn.BaseColumnName, Type.GetType("System.String")},
		{SchemaTableColumn.BaseSchemaName, Type.GetType("System.String")},
		{SchemaTableColumn.BaseTableName, Type.GetType("System.String")},
		{SchemaTableColumn.DataType, Type.GetType("System.Type")},
		{SchemaTableColumn.AllowDBNull, Type.GetType("System.Boolean")},
		{SchemaTableColumn.ProviderType, Type.GetType("System.Int32")},
		{SchemaTableColumn.IsAliased, Type.GetType("System.Boolean")},
		{SchemaTableColumn.IsExpression, Type.GetType("System.Boolean")},
		{"IsIdentity", Type.GetType("System.Boolean")},
		{SchemaTableOptionalColumn.IsAutoIncrement, Type.GetType("System.Boolean")},
		{SchemaTableOptionalColumn.IsRowVersion, Type.GetType("System.Boolean")},
		{SchemaTableOptionalColumn.IsHidden, Type.GetType("System.Boolean")},
		{SchemaTableColumn.IsLong, Type.GetType("System.Boolean")},
		{SchemaTableOptionalColumn.IsReadOnly, Type.GetType("System.Boolean")},
		{SchemaTableOptionalColumn.ProviderSpecificDataType, Type.GetType("System.Type")},
		{SchemaTableOptionalColumn.DefaultValue, Type.GetType("System.Object")},
		{"DataTypeName", Type.GetType("System.String")},
		{SchemaTableColumn.NonVersionedProviderType, Type.GetType("System.Int32")}
		}
				};
			}

			/// <summary>
			/// Parameters are matched by the column Caption, not the ColumnName; for example, a
			/// column captioned Total updates a parameter named Total only if its Direction is
			/// Output or InputOutput.
			/// </summary>
			private void SetOutputParameters()
			{
				DataRow row = _queryResults.Rows[_curRow];

				for (int i = 0; i < row.ItemArray.Length; i++)
				{
					DataColumn column = row.Table.Columns[i];
					SOParameter param = _command.Parameters[column.Caption];

					if (param != null)
						if (param.Direction == ParameterDirection.Output || param.Direction == ParameterDirection.InputOutput)
						{
							// The parameter type is derived from the column's CLR type before the
							// value is assigned.
							param.SODbType = (SODbType)SOUtils.SystemTypeToSOType(column.DataType);
							param.Value = row.ItemArray[i];
						}
				}
			}

			/// <summary>
			/// Checks disposal first, then missing results, then Close. It does not check the
			/// cursor, so value getters need a prior Read that returned true.
			/// </summary>
			private void ValidateState()
			{
				if (_disposed) { throw new ObjectDisposedException(this.ToString()); }
				if (_queryResults == null) { throw new InvalidOperationException(Resources.ADP_E_NoResults); }
				if (IsClosed) { throw new InvalidOperationException(Resources.ADP_E_NotConnected); }
			}
			#region specific implementation overrides
			public override object this[int i]
			{
				get
				{
					if (_disposed) { throw new ObjectDisposedException(this.ToString()); }
					return GetValue(i);
				}
			}

			public override object this[string name]
			{
				get
				{
					if (_disposed) { throw new ObjectDisposedException(this.ToString()); }
					// An empty name throws ArgumentNullException just as null does.
					if (string.IsNullOrEmpty(name)) { throw new ArgumentNullException("name"); }
					return GetValue(GetOrdinal(name));
				}
			}

			/// <summary>
			/// Members that check only _disposed, such as FieldCount and GetSchemaTable, keep
			/// working after Close.
			/// </summary>
			public override void Close()
			{
				_isClosed = true;
			}

			public override int Depth
			{
				get
				{
					if (_disposed) { throw new ObjectDisposedException(this.ToString()); }

					// No nested result sets exist, so depth is always 0.
					return 0;
				}
			}

			public override int FieldCount
			{
				get
				{
					if (_disposed) { throw new ObjectDisposedException(this.ToString()); }

					if (_queryResults == null)
						return 0;
					else
						return _queryResults.Columns.Count;
				}
			}

			public override bool GetBoolean(int i)
			{
				ValidateState();
				object temp = _queryResults.Rows[_curRow].ItemArray[i];
				// Typed getters share one pattern: a string value is parsed into the target type,
				// and any other value is unboxed by a direct cast. For example, the string "42"
				// read through GetInt32 gives 42, while a boxed int read through GetInt64 throws
				// InvalidCastException because unboxing needs the exact type.
				return (temp is string) ? bool.Parse(temp.ToString()) : (bool)temp;
			}

			public override byte GetByte(int i)
			{
				ValidateState();
				object temp = _queryResults.Rows[_curRow].ItemArray[i];
				return (temp is string) ? byte.Parse(temp.ToString()) : (byte)temp;
			}

			public override long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
			{
				if (_disposed) { throw new ObjectDisposedException(this.ToString()); }
				// Byte streaming is not available from the in-memory table.
				throw new NotSupportedException();
			}

			public override char GetChar(int i)
			{
				ValidateState();
				object temp = _queryResults.Rows[_curRow].ItemArray[i];
				// char.Parse accepts only a string of exactly one character.
				return (temp is string) ? char.Parse(temp.ToString()) : (char)temp;
			}

			public override long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
			{
				ValidateState();
				// Converts the value to a string, skips fieldoffset characters and copies up to
				// length of the rest. For example, "abcdef" with offset 2 and length 3 copies
				// "cde" and returns 3; with length 10 it copies "cdef" and returns 4.
				string value = _queryResults.Rows[_curRow].ItemArray[i].ToString().Substring((int)fieldoffset);
				int count = Math.Min(length, value.Length);
				if (count > 0)
					value.CopyTo(0, buffer, bufferoffset, count);
				return count;
			}

			public override string GetDataTypeName(int i)
			{
				if (_disposed) { throw new ObjectDisposedException(this.ToString()); }
				// Works from the column's CLR type alone, so no current row is needed; it returns
				// the name of the mapped SODbType value.
				return ((SODbType)SOUtils.SystemTypeToSOType(_queryResults.Columns[i].DataType)).ToString();
			}

			public override DateTime GetDateTime(int i)
			{
				ValidateState();
				object temp = _queryResults.Rows[_curRow].ItemArray[i];
				return (temp is string) ? DateTime.Parse(temp.ToString()) : (DateTime)temp;
			}

			public override decimal GetDecimal(int i)
			{
				ValidateState();
				object temp = _queryResults.Rows[_curRow].ItemArray[i];
				return (temp is string) ? decimal.Parse(temp.ToString()) : (decimal)temp;
			}

			public override double GetDouble(int i)
			{
				ValidateState();
				object temp = _queryResults.Rows[_curRow].ItemArray[i];
				return (temp is string) ? double.Parse(temp.ToString()) : (double)temp;
			}

			public override System.Collections.IEnumerator GetEnumerator()
			{
				if (_disposed) { throw new ObjectDisposedException(this.ToString()); }
				// DbEnumerator drives this reader through Read and exposes each row as a record.
				return new DbEnumerator(this);
			}

			public override Type GetFieldType(int i)
			{
				if (_disposed) { throw new ObjectDisposedException(this.ToString()); }
				return _queryResults.Columns[i].DataType;
			}

			public override float GetFloat(int i)
			{
				ValidateState();
				object temp = _queryResults.Rows[_curRow].ItemArray[i];
				return (temp is string) ? float.Parse(temp.ToString()) : (float)temp;
			}

			public override Guid GetGuid(int i)
			{
				ValidateState();
				object temp = _queryResults.Rows[_curRow].ItemArray[i];
				// A Guid is built from the string by the Guid constructor, not by a Parse call.
				return (temp is string) ? new Guid(temp.ToString()) : (Guid)temp;
			}

			public override short GetInt16(int i)
			{
				ValidateState();
				object temp = _queryResults.Rows[_curRow].ItemArray[i];
				return (temp is string) ? short.Parse(temp.ToString()) : (short)temp;
			}

			public override int GetInt32(int i)
			{
				ValidateState();
				object temp = _queryResults.Rows[_curRow].ItemArray[i];
				return (temp is string) ? int.Parse(temp.ToString()) : (int)temp;
			}

			public override long GetInt64(int i)
			{
				ValidateState();
				object temp = _queryResults.Rows[_curRow].ItemArray[i];
				return (temp is string) ? long.Parse(temp.ToString()) : (long)temp;
			}

			public override string GetName(int i)
			{
				ValidateState();
				// Goes through ValidateState, so it throws after Close; GetOrdinal calls it in its
				// loop and therefore throws after Close too whenever there are columns.
				return _queryResults.Columns[i].ColumnName;
			}

			/// <summary>
			/// Returns -1 instead of throwing when there are no results or no match. The comparison
			/// ignores case under the current culture and the first match wins; with columns ID and
			/// Name, "name" gives 1.
			/// </summary>
			public override int GetOrdinal(string name)
			{
				if (_disposed) { throw new ObjectDisposedException(this.ToString()); }
				if (string.IsNullOrEmpty(name)) { throw new ArgumentNullException("name"); }
				if (_queryResults == null)
					return -1;

				if (_queryResults.Columns.Count == 0)
					return -1;

				for (int i = 0; i < _queryResults.Columns.Count; i++)
					if (GetName(i).Equals(name, StringComparison.CurrentCultureIgnoreCase))
						return i;
				return -1;
			}

			/// <summary>
			/// Prefers the column's "PropertyType" extended property, which must hold a boxed int;
			/// otherwise it maps the CLR type. It returns -1 when there are no results or the
			/// ordinal is at or past the column count.
			/// </summary>
			public int GetProviderType(int ordinal)
			{
				if (_disposed) { throw new ObjectDisposedException(this.ToString()); }

				if (_queryResults == null) { return -1; }
				if (ordinal >= _queryResults.Columns.Count) { return -1; }

				DataColumn column = _queryResults.Columns[ordinal];

				if (column.ExtendedProperties.ContainsKey("PropertyType"))
				{
					return (int)column.ExtendedProperties["PropertyType"];
				}
				else
				{
					return SOUtils.SystemTypeToSOType(column.DataType);
				}

			}

			/// <summary>
			/// The provider-specific variants return the same types and values as the standard
			/// getters.
			/// </summary>
			public override Type GetProviderSpecificFieldType(int ordinal)
			{
				if (_disposed) { throw new ObjectDisposedException(this.ToString()); }
				return GetFieldType(ordinal);
			}

			public override object GetProviderSpecificValue(int ordinal)
			{
				if (_disposed) { throw new ObjectDisposedException(this.ToString()); }
				return GetValue(ordinal);
			}

			public override int GetProviderSpecificValues(object[] values)
			{
				if (_disposed) { throw new ObjectDisposedException(this.ToString()); }
				if (values == null) { throw new ArgumentNullException("values"); }
				return GetValues(values);
			}

			public override DataTable GetSchemaTable()
			{
				if (_disposed) { throw new ObjectDisposedException(this.ToString()); }
				if (_schemaTable != null) { return _schemaTable; }

				//Datatable filling "magic": ExtendedProperties, IsSmartObject & PropertyName = this table has been extended
				//http://msdn.microsoft.com/en-us/library/system.data.common.dbdatareader.getschematable(v=VS.90).aspx
				//This property is only available for table adapters.
				bool getCrafted;
				// Under direct execution the table's own reader schema is used whenever results
				// exist; otherwise it is used only when the table's "IsSmartObject" extended
				// property equals false.
				if (_command.Connection.DirectExecution)
					getCrafted = _queryResults != null;
				else
					getCrafted = _queryResults != null && _queryResults.ExtendedProperties["IsSmartObject"].Equals(false);

				//Ugly but fast
				if (getCrafted)
				{
					// A DataTableReader over the result table supplies its standard schema, and
					// that schema is cached.
					_schemaTable = _queryResults.CreateDataReader().GetSchemaTable();
					return _schemaTable;
				}

				// Run time defaults
				_schemaTable = GetSchemaTableStructure();
				// _queryResults == null if the Data Source cannot result in results. (i.e. A non-select only SmartSQL command)
				if (_queryResults == null)
					return _schemaTable;

				// BeginLoadData suspends notifications and constraint checks while one schema row
				// is added per result column.
				_schemaTable.BeginLoadData();

				// Don't pass aliases, the client won't either. IE User alias only for display purposes
				foreach (DataColumn dc in _queryResults.Columns)
				{
					DataRow schemaRow = _schemaTable.NewRow();
					var dcName = dc.ColumnName;

					// When the SmartObject property name is present it becomes the base column
					// name, and the column counts as aliased if its Caption differs ignoring case;
					// for example, PropertyName FirstName with Caption First gives IsAliased true.
					if (dc.ExtendedProperties.ContainsKey("PropertyName"))
					{
						// Populated from the smart object
						var baseColumnName = (string)dc.ExtendedProperties["PropertyName"];
						schemaRow[SchemaTableColumn.BaseColumnName] = baseColumnName;
						if (baseColumnName.Equals(dc.Caption, StringComparison.CurrentCultureIgnoreCase))
							schemaRow[SchemaTableColumn.IsAliased] = false;
						else
							schemaRow[SchemaTableColumn.IsAliased] = true;
					}
					else
					{
						// Best guess
						schemaRow[SchemaTableColumn.BaseColumnName] = dcName;
						schemaRow[SchemaTableColumn.IsAliased] = false;
					}

					// The base table name is the result DataTable's name.
					schemaRow[SchemaTableColumn.BaseTableName] = dc.Table.TableName;

					schemaRow[SchemaTableColumn.ColumnName] = dcName;
					schemaRow[SchemaTableColumn.ColumnOrdinal] = dc.Ordinal;

					// Size, default value, provider types and identity are filled only for a
					// non-negative provider type; otherwise those cells stay DBNull.
					int providerType = GetProviderType(dc.Ordinal);
					if (providerType > -1)
					{
						// The column size and default value come from SOUtils lookups on the
						// provider type, cast to SODbType and PropertyType respectively.
						schemaRow[SchemaTableColumn.ColumnSize] = SOUtils.GetPropertyMaxLength((SODbType)providerType);
						schemaRow[SchemaTableOptionalColumn.DefaultValue] = SOUtils.GetDefaultValue((PropertyType)providerType);

						schemaRow[SchemaTableColumn.ProviderType] = providerType;
						schemaRow[SchemaTableOptionalColumn.ProviderSpecificDataType] = dc.DataType;
						schemaRow[SchemaTableColumn.NonVersionedProviderType] = providerType;
						schemaRow["DataTypeName"] = ((SODbType)providerType).ToString();
						// Only AutoGuid and Autonumber are reported as identity columns.
						if (providerType == (int)SODbType.AutoGuid || providerType == (int)SODbType.Autonumber)
							schemaRow["IsIdentity"] = true;
						else
							schemaRow["IsIdentity"] = false;
					}

					schemaRow[SchemaTableColumn.AllowDBNull] = dc.AllowDBNull;
					schemaRow[SchemaTableOptionalColumn.IsAutoIncrement] = dc.AutoIncrement;


					schemaRow[SchemaTableColumn.DataType] = dc.DataType;




					schemaRow[SchemaTableColumn.IsExpression] = false;

					schemaRow[SchemaTableOptionalColumn.IsHidden] = false;
					// A column is a key only when it appears in the result table's PrimaryKey
					// array.
					schemaRow[SchemaTableColumn.IsKey] = (Array.IndexOf(_queryResults.PrimaryKey, dc) < 0 ? false : true);
					schemaRow[SchemaTableColumn.IsUnique] = dc.Unique;
					// Unique columns report IsLong false; any other column reports true only when
					// its type is Int64.
					if (dc.Unique)
						schemaRow[SchemaTableColumn.IsLong] = false;
					else
						schemaRow[SchemaTableColumn.IsLong] = (dc.DataType == typeof(Int64));


					// Decimal columns report 255 for both precision and scale; every other type
					// reports 0.
					if (dc.DataType == typeof(decimal))
					{
						schemaRow[SchemaTableColumn.NumericPrecision] = 255;
						schemaRow[SchemaTableColumn.NumericScale] = 255;
					}
					else
					{
						schemaRow[SchemaTableColumn.NumericPrecision] = 0;
						schemaRow[SchemaTableColumn.NumericScale] = 0;
					}

					schemaRow[SchemaTableOptionalColumn.IsReadOnly] = dc.ReadOnly;

					schemaRow[SchemaTableOptionalColumn.IsRowVersion] = false;
					schemaRow[SchemaTableOptionalColumn.BaseCatalogName] = DBNull.Value;
					schemaRow[SchemaTableColumn.BaseSchemaName] = DBNull.Value;
					schemaRow[SchemaTableOptionalColumn.BaseServerName] = DBNull.Value;

					_schemaTable.Rows.Add(schemaRow);
				}
				// AcceptChanges leaves every schema row Unchanged before EndLoadData restores
				// normal checking.
				_schemaTable.AcceptChanges();
				_schemaTable.EndLoadData();
				return _schemaTable;
			}

			public override string GetString(int i)
			{
				ValidateState();
				// The value is returned through ToString, so a DBNull cell reads as an empty
				// string instead of throwing.
				return _queryResults.Rows[_curRow].ItemArray[i].ToString();
			}

			public override object GetValue(int i)
			{
				ValidateState();
				return _queryResults.Rows[_curRow].ItemArray[i];
			}

			public override int GetValues(object[] values)
			{
				if (_disposed) { throw new ObjectDisposedException(this.ToString()); }
				// An empty array throws ArgumentNullException just as a null one does.
				if (values == null || values.Length == 0) { throw new ArgumentNullException("values"); }
				ValidateState();
				// The array could be different length than the dataset
				int count = Math.Min(values.Length, _queryResults.Rows[_curRow].ItemArray.Length);
				for (int i = 0; i < count; i++)
				{
					values[i] = _queryResults.Rows[_curRow].ItemArray[i];
				}
				return count;
			}

			public override bool HasRows
			{
				get
				{
					if (_disposed) { throw new ObjectDisposedException(this.ToString()); }
					// Depends only on the table's row count, not on the cursor position.
					if (_queryResults == null)
						return false;
					else
						return _queryResults.Rows.Count > 0 ? true : false;
				}
			}

			public override bool IsClosed
			{
				get
				{
					if (_disposed) { throw new ObjectDisposedException(this.ToString()); }
					return _isClosed;
				}
			}

			public override bool IsDBNull(int i)
			{
				ValidateState();
				return _queryResults.Rows[_curRow].ItemArray[i] is DBNull;
			}

			public override bool NextResult()
			{
				ValidateState();
				// Only one result set is ever held, so there is never a next one.
				return false;
			}

			public override bool Read()
			{
				ValidateState();
				// With 2 rows, successive calls move the cursor -1 to 0 (true), then to 1 (true),
				// then to 2 (false). The clamp keeps later calls returning false without the
				// cursor growing.
				_curRow++;

				if (_curRow < _queryResults.Rows.Count)
				{
					// Output parameters are refreshed on every row read, so after a full loop they
					// hold the values from the last row.
					if (_command.UpdatedRowSource == UpdateRowSource.OutputParameters || _command.UpdatedRowSource == UpdateRowSource.Both)
						SetOutputParameters();
					return true;
				}

				_curRow = _queryResults.Rows.Count;
				return false;
			}

			public override int RecordsAffected
			{
				get
				{
					if (_disposed) { throw new ObjectDisposedException(this.ToString()); }
					// Reports the number of result rows rather than a count returned by the
					// server.
					if (_queryResults != null)
						return _queryResults.Rows.Count;
					else
						return 0;
				}
			}
			#endregion

			#region explicit interface implementations
			IDataReader IDataRecord.GetData(int i)
			{
				if (_disposed) { throw new ObjectDisposedException(this.ToString()); }
				// Nested readers are not supported on this path.
				throw new NotSupportedException();
			}

			IEnumerator<IDataReader> IEnumerable<IDataReader>.GetEnumerator()
			{
				// Each item is this same reader positioned on the next row, so enumerating
				// consumes the rows and ends when Read returns false.
				while (Read())
					yield return this;
			}
			#endregion

			protected override void Dispose(bool disposing)
			{
				Disposing(disposing);
			}

			/// <summary>
			/// A second call only forwards to base.Dispose and returns. On the first call the
			/// tables are disposed only when disposing is true, and the references are cleared
			/// either way.
			/// </summary>
			internal void Disposing(bool disposing)
			{
				if (_disposed) { base.Dispose(disposing); return; }
				try
				{
					if (disposing)
					{
						if (_schemaTable != null) { _schemaTable.Dispose(); }
						if (_queryResults != null) { _queryResults.Dispose(); }
					}
					_command = null;
					_schemaTable = null;
					_queryResults = null;
				}
				finally
				{
					// base.Dispose runs even if disposing a table throws, but _disposed is set
					// only when the try block completes without throwing.
					base.Dispose(disposing);
				}
				_disposed = true;
			}
		}
	}
}
