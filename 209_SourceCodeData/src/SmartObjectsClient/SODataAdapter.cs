using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Security.Permissions;
using System.Text;
using SourceCode.Data.Properties;

namespace SourceCode.Data.SmartObjectsClient
{
	/// <summary>Represents a set of data commands and a database connection that are used to fill the <see cref="DataSet">DataSet</see> and update an SmartObjects data source.</summary>
	/// <remarks>
	/// <para>The <see cref="SODataAdapter">SODataAdapter</see> exposes a <see cref="SODataAdapter.SelectCommand">SelectCommand</see> property that is a representation of the SmartObject method to run query SmartObjects. The <see cref="SODataAdapter">SODataAdapter</see> also exposes <see cref="SODataAdapter.InsertCommand">InsertCommand</see>, <see cref="SODataAdapter.UpdateCommand">UpdateCommand</see>, and <see cref="SODataAdapter.DeleteCommand">DeleteCommand</see> properties to enable you to modify data in the data source.</para>
	/// <para>When the <see cref="SODataAdapter.Fill(DataSet)">Fill</see> or <see cref="SODataAdapter.FillSchema(DataSet,SchemaType)">FillSchema</see> method of <see cref="SODataAdapter">SODataAdapter</see> is called, the associated <see cref="IDataReader">IDataReader</see> is closed. You can retrieve output parameters or return values mapped to <see cref="IDataParameter">IDataParameter</see> objects by using the <see cref="SODataAdapter.Update(DataSet,String)">Update</see> method.</para>
	/// </remarks>
	[DefaultEvent("RowUpdated")]
	[PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
	public sealed class SODataAdapter : DbDataAdapter, IDbDataAdapter, IDataAdapter, ICloneable, IDisposable
	{
		/// <summary>
		/// Keys for the base class's Events list; each event is stored and raised under its own key
		/// object, so the two must never share an instance.
		/// </summary>
		private static readonly object EventRowUpdated = new object();
		private static readonly object EventRowUpdating = new object();

		/// <summary>
		/// Set only at the very end of Dispose; every public and protected member checks it first
		/// and throws ObjectDisposedException once it is set.
		/// </summary>
		private bool _disposed;
		/// <summary>
		/// The four _dispose flags mark commands this adapter created itself and therefore owns.
		/// Commands handed in by the caller are never disposed here.
		/// </summary>
		private bool _disposeDelete;
		private bool _disposeInsert;
		private bool _disposeSelect;
		private bool _disposeUpdate;
		/// <summary>
		/// Starts at 1. The setter accepts any value of zero or more, but Update below runs one
		/// command per row whatever the value is.
		/// </summary>
		private int _updateBatchSize;

		private SOConnection _connection;
		private SOCommand _deleteCommand;
		private SOCommand _insertCommand;
		private SOCommand _selectCommand;
		private SOCommand _updateCommand;

		/// <summary>Initializes a new instance of the SODataAdapter class.</summary>
		public SODataAdapter()
		{
			// Only the default constructor sets the batch size; every other public constructor
			// chains to it through this().
			_updateBatchSize = 1;
		}

		/// <summary>Initializes a new instance of the SODataAdapter class.</summary>
		/// <param name="command">A <see cref="SOCommand">SOCommand</see> object to be used by the <see cref="SODataAdapter.SelectCommand">SelectCommand</see> property.</param>
		public SODataAdapter(SOCommand command)
			: this()
		{
			if (command == null)
			{
				throw new ArgumentNullException("command");
			}

			// The command belongs to the caller, so _disposeSelect stays false and Dispose leaves
			// this command alone.
			_selectCommand = command;
		}

		/// <summary>Initializes a new instance of the SODataAdapter class.</summary>
		/// <param name="commandText">A String that is an SQL query to be used by the <see cref="SODataAdapter.SelectCommand">SelectCommand</see> property.</param>
		/// <param name="connection">A <see cref="SOConnection">SOConnection</see> that represents the connection.</param>
		public SODataAdapter(string commandText, SOConnection connection)
			: this()
		{
			if (string.IsNullOrEmpty(commandText))
			{
				throw new ArgumentNullException("commandText");
			}

			if (connection == null)
			{
				throw new ArgumentNullException("connection");
			}

			_selectCommand = new SOCommand(commandText, connection);
			// The adapter built this command, so it owns it and disposes it. The connection is the
			// caller's and is not tracked.
			_disposeSelect = true;
		}

		/// <summary>Initializes a new instance of the SODataAdapter class.</summary>
		/// <param name="commandText">A String that is an SQL query to be used by the <see cref="SODataAdapter.SelectCommand">SelectCommand</see> property.</param>
		/// <param name="connectionString">A String that contains the connection string.</param>
		public SODataAdapter(string commandText, string connectionString)
			: this()
		{
			if (string.IsNullOrEmpty(commandText))
			{
				throw new ArgumentNullException("commandText");
			}

			if (string.IsNullOrEmpty(connectionString))
			{
				throw new ArgumentNullException("connectionString");
			}

			// The adapter creates the connection here as well, so _connection is set and Dispose
			// closes it. The other constructors leave _connection null.
			_connection = new SOConnection(connectionString);
			_selectCommand = new SOCommand(commandText, _connection);
			_disposeSelect = true;
		}

		/// <summary>
		/// Copies for ICloneable. The clone shares the same command instances but takes none of the
		/// ownership flags or the connection, so disposing the clone never disposes the shared
		/// commands.
		/// </summary>
		private SODataAdapter(SODataAdapter source)
			: base(source)
		{
			_deleteCommand = source._deleteCommand;
			_insertCommand = source._insertCommand;
			_selectCommand = source._selectCommand;
			_updateCommand = source._updateCommand;
		}

		/// <summary>Occurs during <see cref="SODataAdapter.Update(DataSet,String)">Update</see> before a <see cref="SmartObject">SmartObject</see> service is executed. This allows interception of the update operation.</summary>
		/// <remarks>
		/// <para>Before a <see cref="SODataAdapter">SODataAdapter</see> executes an <see cref="IDbCommand">IDbCommand</see> against a data source, the <see cref="SODataAdapter.RowUpdating">RowUpdating</see> event is raised. When used with an <see cref="SODataAdapter">SODataAdapter</see>, the <see cref="SORowUpdatingEventArgs">SORowUpdatingEventArgs</see> type enables you to view the <see cref="SmartObject">SmartObject</see> being executed, the type of statement being executed (<see cref="StatementType.Select">Select</see>, <see cref="StatementType.Insert">Insert</see>, <see cref="StatementType.Update">Update</see>, or <see cref="StatementType.Delete">Delete</see>), data relating to the update, and any errors that were returned by SourceCode SmartObjects Services.</para>
		/// </remarks>
		public event EventHandler<SORowUpdatingEventArgs> RowUpdating
		{
			add
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(ToString());
				}

				Events.AddHandler(EventRowUpdating, value);
			}
			remove
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(ToString());
				}

				Events.RemoveHandler(EventRowUpdating, value);
			}
		}

		/// <summary>Occurs after a <see cref="SODataAdapter">SODataAdapter</see> executes a <see cref="SmartObject">SmartObject</see> service.</summary>
		/// <remarks>
		/// <para>When an <see cref="SODataAdapter">SODataAdapter</see> executes an <see cref="IDbCommand">IDbCommand</see> against a data source, the <see cref="SODataAdapter.RowUpdated">RowUpdated</see> event is raised. When used with an <see cref="SODataAdapter">SODataAdapter</see>, the <see cref="SORowUpdatedEventArgs">SORowUpdatedEventArgs</see> type enables you to view the SmartObject being executed, the type of statement being executed (<see cref="StatementType.Select">Select</see>, <see cref="StatementType.Insert">Insert</see>, <see cref="StatementType.Update">Update</see>, or <see cref="StatementType.Delete">Delete</see>), data relating to the update, and any errors that were returned by SourceCode SmartObjects Services.</para>
		/// </remarks>
		public event EventHandler<SORowUpdatedEventArgs> RowUpdated
		{
			add
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(ToString());
				}

				Events.AddHandler(EventRowUpdated, value);
			}
			remove
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(ToString());
				}

				Events.RemoveHandler(EventRowUpdated, value);
			}
		}

		/// <summary>Initializes a new instance of the RowUpdatingEventArgs class.</summary>
		/// <param name="dataRow">The DataRow to be updated.</param>
		/// <param name="command">The IDbCommand to execute during Update.</param>
		/// <param name="statementType">One of the StatementType values that specifies the statement of the command.</param>
		/// <param name="tableMapping">The DataTableMapping to send through to the <see cref="RowUpdating">RowUpdating</see> or <see cref="RowUpdated">RowUpdated</see> event.</param>
		/// <returns>A new instance of the SORowUpdatingEventArgs class.</returns>
		protected override RowUpdatingEventArgs CreateRowUpdatingEvent(DataRow dataRow, IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(ToString());
			}

			return new SORowUpdatingEventArgs(dataRow, command, statementType, tableMapping);
		}

		/// <summary>Initializes a new instance of the SORowUpdatedEventArgs class.</summary>
		/// <param name="dataRow">The DataRow used by the command executed to Update the data source.</param>
		/// <param name="command">The IDbCommand executed to Update the data source.</param>
		/// <param name="statementType">One of the StatementType values that specifies the statement of the command.</param>
		/// <param name="tableMapping">The DataTableMapping sent through the Update method.</param>
		/// <returns>A new instance of the SORowUpdatedEventArgs class.</returns>
		protected override RowUpdatedEventArgs CreateRowUpdatedEvent(DataRow dataRow, IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(ToString());
			}

			return new SORowUpdatedEventArgs(dataRow, command, statementType, tableMapping);
		}

		/// <summary>Raises the RowUpdating event.</summary>
		/// <param name="value">A SORowUpdatingEventArgs that contains the event data.</param>
		protected override void OnRowUpdating(RowUpdatingEventArgs value)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(ToString());
			}

			// A handler that was attached under a different delegate type comes back as null from
			// this cast and is skipped.
			EventHandler<SORowUpdatingEventArgs> del = Events[EventRowUpdating] as EventHandler<SORowUpdatingEventArgs>;

			if (del != null)
			{
				// The arguments normally come from CreateRowUpdatingEvent. Arguments of any other
				// type reach no handler, and no exception is raised.
				SORowUpdatingEventArgs args = value as SORowUpdatingEventArgs;

				if (args != null)
				{
					del(this, args);
				}
			}
		}

		/// <summary>Raises the RowUpdated event.</summary>
		/// <param name="value">A SORowUpdatedEventArgs that contains the event data.</param>
		protected override void OnRowUpdated(RowUpdatedEventArgs value)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(ToString());
			}

			EventHandler<SORowUpdatedEventArgs> del = Events[EventRowUpdated] as EventHandler<SORowUpdatedEventArgs>;

			if (del != null)
			{
				SORowUpdatedEventArgs args = value as SORowUpdatedEventArgs;

				if (args != null)
				{
					del(this, args);
				}
			}
		}

		/// <summary>
		/// Closes only the connections that Update opened itself, then empties the list so the same
		/// connections are not closed twice.
		/// </summary>
		private static void CloseConnections(ICollection<IDbConnection> connections)
		{
			foreach (IDbConnection connection in connections)
			{
				connection.Close();
			}

			connections.Clear();
		}

		/// <summary>
		/// Builds the message for a row whose command is null. For example, Insert gives "Update
		/// requires a valid InsertCommand when passed DataRow collection with new rows."
		/// </summary>
		private static string CreateExceptionMessage(StatementType statementType)
		{
			StringBuilder builder = new StringBuilder();

			builder.Append("Update requires a valid ");
			builder.Append(statementType.ToString());
			builder.Append("Command when passed DataRow collection with ");

			switch (statementType)
			{
				case StatementType.Insert:
					builder.Append("new");
					break;

				case StatementType.Update:
					builder.Append("modified");
					break;

				case StatementType.Delete:
					builder.Append("deleted");
					break;
			}

			builder.Append(" rows.");

			return builder.ToString();
		}

		/// <summary>
		/// Opens the connection only if it was closed and restores that state in finally, even when
		/// the reader or the fill throws. dataTables takes precedence over dataSet, and only
		/// dataTables[0] is filled.
		/// </summary>
		private int FillInternal(DataSet dataSet, DataTable[] dataTables, int startRecord, int maxRecords, string srcTable, SOCommand command, CommandBehavior behavior)
		{
			if (MissingSchemaAction == MissingSchemaAction.AddWithKey)
			{
				// When keys are wanted in the schema, the reader is asked for key information as
				// well.
				behavior |= CommandBehavior.KeyInfo;
			}

			// Starts as Open so that QuietClose does nothing if QuietOpen throws before it records
			// the real state.
			ConnectionState originalState = ConnectionState.Open;

			try
			{
				QuietOpen(command.Connection, out originalState);

				using (SODataReader dataReader = command.ExecuteReader(behavior, startRecord, maxRecords))
				{
					if (dataTables != null)
					{
						return FillFromReader(null, dataTables[0], srcTable, dataReader, startRecord, maxRecords);
					}
					else
					{
						return FillFromReader(dataSet, null, srcTable, dataReader, startRecord, maxRecords);
					}
				}
			}
			finally
			{
				QuietClose(command.Connection, originalState);
			}
		}

		/// <summary>
		/// Two paths. A reader with IsReader set fills the table directly and returns
		/// RecordsAffected. Any other reader is loaded in full, trimmed in memory by startRecord
		/// and maxRecords, then merged, and the count of kept rows is returned. With no fields it
		/// returns 0 and leaves the target untouched.
		/// </summary>
		private static int FillFromReader(DataSet dataSet, DataTable dataTable, string srcTable, SODataReader dataReader, int startRecord, int maxRecords)
		{
			if ((dataReader != null) && (dataReader.FieldCount > 0))
			{
				if (dataReader.IsReader)
				{
					if (dataTable != null)
					{
						dataReader.GetDataTable(dataTable);
					}
					else
					{
						if (dataSet.Tables.Contains(srcTable))
						{
							dataReader.GetDataTable(dataSet.Tables[srcTable]);
						}
						else
						{
							dataTable = dataReader.GetDataTable();
							dataTable.TableName = srcTable;
							dataSet.Tables.Add(dataTable);
						}
					}

					return dataReader.RecordsAffected;
				}
				else
				{
					DataTable results = dataReader.GetDataTable();

					// 0 and 0 means no paging, so the whole result is kept.
					if ((startRecord == 0) && (maxRecords == 0))
					{
						results.TableName = srcTable;
					}
					else
					{
						if (startRecord > 0)
						{
							// Each pass deletes the row at the top of the view, which drops the
							// first startRecord rows. For example, 10 rows with startRecord 3
							// leave rows 3 to 9. When the view runs out of rows the loop does
							// nothing more, so 0 rows remain.
							for (int i = 0; i < startRecord; i++)
							{
								if (results.DefaultView.Count > 0)
								{
									results.DefaultView.Delete(0);
								}
							}

							// View deletions only mark the rows as deleted; ToTable copies just
							// the rows that remain into a fresh table.
							results = results.DefaultView.ToTable(srcTable);
						}

						if ((maxRecords > 0) && (results.Rows.Count > maxRecords))
						{
							// Deletes from the end so the earlier indexes do not shift. For
							// example, 7 rows with maxRecords 5 delete indexes 6 and 5.
							for (int i = results.Rows.Count; i > maxRecords; i--)
							{
								results.DefaultView.Delete(i - 1);
							}

							results = results.DefaultView.ToTable(srcTable);
						}

						if (string.IsNullOrEmpty(results.TableName))
						{
							results.TableName = srcTable;
						}
					}

					if (dataTable != null)
					{
						// preserveChanges is false, so incoming values overwrite local edits on
						// rows with matching keys. Columns that are missing are added together
						// with their keys.
						dataTable.Merge(results, false, MissingSchemaAction.AddWithKey);
					}
					else
					{
						if (dataSet.Tables.Contains(srcTable))
						{
							dataSet.Tables[srcTable].Merge(results, false, MissingSchemaAction.AddWithKey);
						}
						else
						{
							dataSet.Tables.Add(results);
						}
					}

					return results.Rows.Count;
				}
			}
			else
			{
				return 0;
			}
		}

		/// <summary>
		/// Covers both a CLR null and a database null.
		/// </summary>
		private static bool IsNull(object value)
		{
			return ((value == null) || (value == DBNull.Value));
		}

		/// <summary>
		/// Closes only a connection that QuietOpen found closed; one that the caller left open
		/// stays open.
		/// </summary>
		private static void QuietClose(IDbConnection connection, ConnectionState originalState)
		{
			if ((connection != null) && (originalState == ConnectionState.Closed))
			{
				connection.Close();
			}
		}

		private static void QuietOpen(IDbConnection connection, out ConnectionState originalState)
		{
			if (connection == null)
			{
				// A command with no connection fails here, before any reader is created.
				throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, Resources.ADP_E_NotConnected));
			}

			originalState = connection.State;

			if (originalState == ConnectionState.Closed)
			{
				connection.Open();
			}
		}

		/// <summary>
		/// Copies row values into the input parameters. Inserts read the Current version and
		/// deletes read the Original version. Updates read whatever SourceVersion the parameter
		/// asks for. Parameters with no source column, or with no mapping or column found, are left
		/// as they are.
		/// </summary>
		private void UpdateParameterValues(IDbCommand command, StatementType statementType, DataRow row, DataTableMapping tableMapping)
		{
			foreach (DbParameter parameter in command.Parameters)
			{
				if ((parameter.Direction == ParameterDirection.Input) || (parameter.Direction == ParameterDirection.InputOutput))
				{
					if (!string.IsNullOrEmpty(parameter.SourceColumn))
					{
						DataColumn column = null;
						DataColumnMapping columnMapping = tableMapping.GetColumnMappingBySchemaAction(parameter.SourceColumn, MissingMappingAction);

						if (columnMapping != null)
						{
							column = columnMapping.GetDataColumnBySchemaAction(row.Table, null, MissingSchemaAction);

							if (column != null)
							{
								DataRowVersion version = DataRowVersion.Default;

								if (statementType == StatementType.Insert)
								{
									version = DataRowVersion.Current;
								}
								else if (statementType == StatementType.Update)
								{
									version = parameter.SourceVersion;
								}
								else if (statementType == StatementType.Delete)
								{
									version = DataRowVersion.Original;
								}

								// A null-mapping parameter carries a flag rather than the value: 1
								// when the source value is null or DBNull, otherwise 0.
								if (parameter.SourceColumnNullMapping)
								{
									parameter.Value = IsNull(row[column, version]) ? 1 : 0;
								}
								else
								{
									parameter.Value = row[column, version];
								}
							}
						}
					}
				}
			}
		}

		/// <summary>Gets or sets a SOCommand to perform deletes on the data source.</summary>
		/// <value>A <see cref="SOCommand">SOCommand</see> used during <see cref="SODataAdapter.Update(DataSet,String)">Update</see> to delete records in a data source for deleted rows in the data set.</value>
		[Category("Update")]
		[DefaultValue(null)]
		public SOCommand DeleteCommand
		{
			get
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(ToString());
				}

				// The first time this is read while unset, SOCommandBuilder generates the command
				// and the adapter owns it. This getter therefore never returns null unless the
				// builder does.
				if (_deleteCommand == null)
				{
					SOCommandBuilder builder = new SOCommandBuilder(this);
					_deleteCommand = builder.GetDeleteCommand(true);
					_disposeDelete = true;
				}

				return _deleteCommand;
			}
			set
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(ToString());
				}

				// Disposes only a command this adapter generated or created, before replacing it.
				// An assigned command is never disposed.
				if (_disposeDelete)
				{
					_deleteCommand.Dispose();
					_disposeDelete = false;
				}

				_deleteCommand = value;
			}
		}

		/// <summary>Gets or sets a SOCommand to insert new records into the data source.</summary>
		/// <value>A <see cref="SOCommand">SOCommand</see> used during <see cref="SODataAdapter.Update(DataSet,String)">Update</see> to insert records in a data source for new rows in the data set.</value>
		[Category("Update")]
		[DefaultValue(null)]
		public SOCommand InsertCommand
		{
			get
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(ToString());
				}

				// Built on first read in the same way as DeleteCommand, and owned by the adapter.
				if (_insertCommand == null)
				{
					SOCommandBuilder builder = new SOCommandBuilder(this);
					_insertCommand = builder.GetInsertCommand(true);
					_disposeInsert = true;
				}

				return _insertCommand;
			}
			set
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(ToString());
				}

				if (_disposeInsert)
				{
					_insertCommand.Dispose();
					_disposeInsert = false;
				}

				_insertCommand = value;
			}
		}

		/// <summary>Gets or sets a SOCommand that is used during <see cref="SODataAdapter.Fill(DataSet)">Fill</see> to select records from the data source for placement in the data set.</summary>
		/// <value>A <see cref="SOCommand">SOCommand</see> used during <see cref="SODataAdapter.Fill(DataSet)">Fill</see> to select records from the data source for placement in the data set.</value>
		[Category("Fill")]
		[DefaultValue(null)]
		public SOCommand SelectCommand
		{
			get
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(ToString());
				}

				return _selectCommand;
			}
			set
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(ToString());
				}

				// The setter is the only place a generated select command is disposed. Unlike the
				// other three commands, the getter never builds one.
				if (_disposeSelect)
				{
					_selectCommand.Dispose();
					_disposeSelect = false;
				}

				_selectCommand = value;
			}
		}

		/// <summary>Gets or sets a SOCommand used during <see cref="SODataAdapter.Update(DataSet,String)">Update</see> to update records in the data source for modified rows in the data set.</summary>
		/// <value>A <see cref="SOCommand">SOCommand</see> used during <see cref="SODataAdapter.Update(DataSet,String)">Update</see> to update records in the data source for modified rows in the data set.</value>
		[Category("Update")]
		[DefaultValue(null)]
		public SOCommand UpdateCommand
		{
			get
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(ToString());
				}

				// Built on first read in the same way as DeleteCommand, and owned by the adapter.
				if (_updateCommand == null)
				{
					SOCommandBuilder builder = new SOCommandBuilder(this);
					_updateCommand = builder.GetUpdateCommand(true);
					_disposeUpdate = true;
				}

				return _updateCommand;
			}
			set
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(ToString());
				}

				if (_disposeUpdate)
				{
					_updateCommand.Dispose();
					_disposeUpdate = false;
				}

				_updateCommand = value;
			}
		}

		/// <summary>Adds a System.Data.Common.DbCommand to the current batch.</summary>
		/// <param name="command">The System.Data.Common.DbCommand to add to the batch.</param>
		/// <returns>The number of commands in the batch before adding the specified command.</returns>
		protected override int AddToBatch(IDbCommand command)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(ToString());
			}

			return base.AddToBatch(command);
		}

		/// <summary>Removes all System.Data.Common.DbCommand objects from the batch.</summary>
		protected override void ClearBatch()
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(ToString());
			}

			base.ClearBatch();
		}

		/// <summary>Executes the current batch.</summary>
		/// <returns>The number of rows affected.</returns>
		protected override int ExecuteBatch()
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(ToString());
			}

			return base.ExecuteBatch();
		}

		/// <summary>Initializes batching for the adapter.</summary>
		protected override void InitializeBatching()
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(ToString());
			}

			base.InitializeBatching();
		}

		/// <summary>Ends batching for the adapter.</summary>
		protected override void TerminateBatching()
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(ToString());
			}

			base.TerminateBatching();
		}

		/// <summary>Gets or sets the number of rows that are processed in each round-trip to the server.</summary>
		/// <value>The number of rows to process per-batch. The value of this property defaults to 1.</value>
		public override int UpdateBatchSize
		{
			get
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(ToString());
				}

				return _updateBatchSize;
			}
			set
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(ToString());
				}

				// Zero is accepted. In ADO.NET zero means the largest batch the server can handle.
				if (value < 0)
				{
					throw new ArgumentOutOfRangeException("value");
				}

				_updateBatchSize = value;
			}
		}

		/// <summary>Adds or refreshes rows in a DataTable.</summary>
		/// <param name="dataTable">A DataTable to fill with records and, if necessary, schema.</param>
		/// <param name="command">A SOCommand that is used during Fill to select records from the data source for placement in the.</param>
		/// <param name="behavior">One of the CommandBehavior values.</param>
		/// <returns>The number of rows successfully added to or refreshed in the DataTable. This does not include rows affected by statements that do not return rows.</returns>
		protected override int Fill(DataTable dataTable, IDbCommand command, CommandBehavior behavior)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(ToString());
			}

			if (dataTable == null)
			{
				throw new ArgumentNullException("dataTable");
			}

			if (command == null)
			{
				throw new ArgumentNullException("command");
			}

			SOCommand soCommand = command as SOCommand;

			if (soCommand == null)
			{
				throw new ArgumentException(Resources.ADP_E_ArgumentType, "command");
			}

			// Unpaged fill (0 and 0) into the one table, keyed by that table's own name.
			return FillInternal(null, new DataTable[] { dataTable }, 0, 0, dataTable.TableName, soCommand, behavior);
		}

		/// <summary>Adds or refreshes rows in the DataSet to match those in a SmartObject.</summary>
		/// <param name="dataTables">An array of one or more DataTable objects to fill with records and, if necessary, schema.</param>
		/// <param name="startRecord">The zero-based record number to start with.</param>
		/// <param name="maxRecords">The maximum number of records to retrieve.</param>
		/// <param name="command">A SOCommand that is used during Fill to select records from the data source for placement in the.</param>
		/// <param name="behavior">One of the following values: SequentialAccess, KeyInfo, SingleRow, or SingleResult. These values can be combined by using the bitwise operator OR.</param>
		/// <returns>The number of rows successfully added to or refreshed in the DataTable objects. This does not include rows affected by statements that do not return rows.</returns>
		protected override int Fill(DataTable[] dataTables, int startRecord, int maxRecords, IDbCommand command, CommandBehavior behavior)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(ToString());
			}

			// Only the first table is ever filled, so that is the only one that has to be
			// non-null.
			if ((dataTables == null) || (dataTables.Length == 0) || (dataTables[0] == null))
			{
				throw new ArgumentNullException("dataTables");
			}

			if (startRecord < 0)
			{
				throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, Resources.ADP_E_InvalidValue, startRecord), "startRecord");
			}

			if (maxRecords < 0)
			{
				throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, Resources.ADP_E_InvalidValue, maxRecords), "maxRecords");
			}

			if (command == null)
			{
				throw new ArgumentNullException("command");
			}

			SOCommand soCommand = command as SOCommand;

			if (soCommand == null)
			{
				throw new ArgumentException(Resources.ADP_E_ArgumentType, "command");
			}

			return FillInternal(null, dataTables, startRecord, maxRecords, dataTables[0].TableName, soCommand, behavior);
		}

		/// <summary>Adds or refreshes rows in a DataSet to match those in a SmartObject.</summary>
		/// <param name="dataSet">A DataSet to fill with records and, if necessary, schema.</param>
		/// <param name="startRecord">The zero-based record number to start with.</param>
		/// <param name="maxRecords">The maximum number of records to retrieve.</param>
		/// <param name="srcTable">The name of the source table to use for table mapping.</param>
		/// <param name="command">A SOCommand that is used during Fill to select records from the data source for placement in the.</param>
		/// <param name="behavior">One of the following values: SequentialAccess, KeyInfo, SingleRow, or SingleResult. These values can be combined by using the bitwise operator OR.</param>
		/// <returns>The number of rows successfully added to or refreshed in the DataSet. This does not include rows affected by statements that do not return rows.</returns>
		protected override int Fill(DataSet dataSet, int startRecord, int maxRecords, string srcTable, IDbCommand command, CommandBehavior behavior)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(ToString());
			}

			if (dataSet == null)
			{
				throw new ArgumentNullException("dataSet");
			}

			if (startRecord < 0)
			{
				throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, Resources.ADP_E_InvalidValue, startRecord), "startRecord");
			}

			if (maxRecords < 0)
			{
				throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, Resources.ADP_E_InvalidValue, maxRecords), "maxRecords");
			}

			if (string.IsNullOrEmpty(srcTable))
			{
				throw new ArgumentNullException("srcTable");
			}

			if (command == null)
			{
				throw new ArgumentNullException("command");
			}

			SOCommand soCommand = command as SOCommand;

			if (soCommand == null)
			{
				throw new ArgumentException(Resources.ADP_E_ArgumentType, "command");
			}

			return FillInternal(dataSet, null, startRecord, maxRecords, srcTable, soCommand, behavior);
		}

		/// <summary>Adds or refreshes rows in a DataTable.</summary>
		/// <param name="dataTable">A DataTable to fill with records and, if necessary, schema.</param>
		/// <param name="dataReader">An IDataReader to use as the data source.</param>
		/// <returns>The number of rows successfully added to or refreshed in the DataTable. This does not include rows affected by statements that do not return rows.</returns>
		protected override int Fill(DataTable dataTable, IDataReader dataReader)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(ToString());
			}

			if (dataTable == null)
			{
				throw new ArgumentNullException("dataTable");
			}

			if (dataReader == null)
			{
				throw new ArgumentNullException("dataReader");
			}

			SODataReader soDataReader = dataReader as SODataReader;

			if (soDataReader == null)
			{
				throw new ArgumentException(Resources.ADP_E_ArgumentType, "dataReader");
			}

			return FillFromReader(null, dataTable, dataTable.TableName, soDataReader, 0, 0);
		}

		/// <summary>Adds or refreshes rows in the DataTable objects to match those in an existing data source.</summary>
		/// <param name="dataTables">An array of DataTable objects to fill with records and, if necessary, schema.</param>
		/// <param name="dataReader">An IDataReader to use as the data source.</param>
		/// <param name="startRecord">The zero-based record number to start with.</param>
		/// <param name="maxRecords">The maximum number of records to retrieve.</param>
		/// <returns>The number of rows successfully added to or refreshed in the DataTable objects. This does not include rows affected by statements that do not return rows.</returns>
		protected override int Fill(DataTable[] dataTables, IDataReader dataReader, int startRecord, int maxRecords)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(ToString());
			}

			if ((dataTables == null) || (dataTables.Length == 0) || (dataTables[0] == null))
			{
				throw new ArgumentNullException("dataTables");
			}

			if (dataReader == null)
			{
				throw new ArgumentNullException("dataReader");
			}

			if (startRecord < 0)
			{
				throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, Resources.ADP_E_InvalidValue, startRecord), "startRecord");
			}

			if (maxRecords < 0)
			{
				throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, Resources.ADP_E_InvalidValue, maxRecords), "maxRecords");
			}

			SODataReader soDataReader = dataReader as SODataReader;

			if (soDataReader == null)
			{
				throw new ArgumentException(Resources.ADP_E_ArgumentType, "dataReader");
			}

			return FillFromReader(null, dataTables[0], dataTables[0].TableName, soDataReader, startRecord, maxRecords);
		}

		/// <summary>Adds or refreshes rows in a DataSet to match those in an existing data source.</summary>
		/// <param name="dataSet">A DataSet to fill with records and, if necessary, schema.</param>
		/// <param name="srcTable">The name of the source table to use for table mapping.</param>
		/// <param name="dataReader">An IDataReader to use as the data source.</param>
		/// <param name="startRecord">The zero-based record number to start with.</param>
		/// <param name="maxRecords">The maximum number of records to retrieve.</param>
		/// <returns>The number of rows successfully added to or refreshed in the DataSet. This does not include rows affected by statements that do not return rows.</returns>
		protected override int Fill(DataSet dataSet, string srcTable, IDataReader dataReader, int startRecord, int maxRecords)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(ToString());
			}

			if (dataSet == null)
			{
				throw new ArgumentNullException("dataSet");
			}

			if (string.IsNullOrEmpty(srcTable))
			{
				throw new ArgumentNullException("srcTable");
			}

			if (dataReader == null)
			{
				throw new ArgumentNullException("dataReader");
			}

			if (startRecord < 0)
			{
				throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, Resources.ADP_E_InvalidValue, startRecord), "startRecord");
			}

			if (maxRecords < 0)
			{
				throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, Resources.ADP_E_InvalidValue, maxRecords), "maxRecords");
			}

			SODataReader soDataReader = dataReader as SODataReader;

			if (soDataReader == null)
			{
				throw new ArgumentException(Resources.ADP_E_ArgumentType, "dataReader");
			}

			return FillFromReader(dataSet, null, srcTable, soDataReader, startRecord, maxRecords);
		}

		/// <summary>Updates the SmartObject data source with the <see cref="SODataAdapter.UpdateCommand">UpdateCommand</see>, <see cref="SODataAdapter.InsertCommand">InsertCommand</see>, or <see cref="SODataAdapter.DeleteCommand">DeleteCommand</see> when calling <see cref="SODataAdapter.Update(DataSet,String)">Update</see>.</summary>
		/// <param name="dataRows">An array of DataRow objects to use to update the data source.</param>
		/// <param name="tableMapping">The DataTableMapping object to use.</param>
		/// <returns>The number of rows successfully updated from the DataSet.</returns>
		protected override int Update(DataRow[] dataRows, DataTableMapping tableMapping)
		{
			// Processes rows one at a time in array order. Rows that are detached or unchanged are
			// skipped and not counted. Rows skipped by a handler and rows executed successfully
			// are counted. A row that fails gets RowError set, and the run stops unless
			// ContinueUpdateOnError is set.
			if (_disposed)
			{
				throw new ObjectDisposedException(ToString());
			}

			int rows = 0;

			IDbCommand command = null;
			StatementType statementType = StatementType.Insert;
			ICollection<IDbConnection> connections = new List<IDbConnection>();
			RowUpdatingEventArgs args = null;
			Exception errors = null;

			foreach (DataRow row in dataRows)
			{
				// Cleared for each row so that a failure on one row is not held against the next.
				errors = null;

				if ((row.RowState != DataRowState.Detached) && (row.RowState != DataRowState.Unchanged))
				{
					// Each of these calls reads a command property, and reading it builds the
					// command through SOCommandBuilder if none was set.
					switch (row.RowState)
					{
						case DataRowState.Added:
							command = InsertCommand;
							statementType = StatementType.Insert;
							break;

						case DataRowState.Modified:
							command = UpdateCommand;
							statementType = StatementType.Update;
							break;

						case DataRowState.Deleted:
							command = DeleteCommand;
							statementType = StatementType.Delete;
							break;
					}

					try
					{
						args = CreateRowUpdatingEvent(row, command, statementType, tableMapping);

						// Parameter values are filled in before RowUpdating fires, so handlers see
						// the values that will be sent. A failure while filling them is reported
						// through the event rather than thrown straight away.
						if ((command != null) && (command.Parameters.Count > 0))
						{
							try
							{
								UpdateParameterValues(command, statementType, row, tableMapping);
							}
							catch (Exception ex)
							{
								args.Errors = ex;
								args.Status = UpdateStatus.ErrorsOccurred;
							}
						}

						OnRowUpdating(args);

						if (args.Status == UpdateStatus.SkipAllRemainingRows)
						{
							// Stops the loop but still falls through to CloseConnections and
							// returns the count so far.
							break;
						}

						if (args.Status == UpdateStatus.ErrorsOccurred)
						{
							if (args.Errors == null)
							{
								throw new InvalidOperationException("RowUpdatingEvent: Errors occurred; no additional is information available.");
							}
							else
							{
								throw args.Errors;
							}
						}

						// A row that a handler skips is still counted as processed, and RowUpdated
						// does not fire for it.
						if (args.Status == UpdateStatus.SkipCurrentRow)
						{
							rows++;
							continue;
						}

						if (args.Status == UpdateStatus.Continue)
						{
							if (!ReferenceEquals(command, args.Command))
							{
								// A handler may swap the command. Later steps use the swapped one.
								command = args.Command;
							}

							if (command == null)
							{
								throw new InvalidOperationException(CreateExceptionMessage(statementType));
							}

							// Only connections opened here are tracked, so connections the caller
							// opened stay open after Update.
							if (command.Connection.State == ConnectionState.Closed)
							{
								command.Connection.Open();
								connections.Add(command.Connection);
							}

							// Zero affected rows is treated as a concurrency conflict. It goes to
							// the catch below and is recorded on the row.
							if (command.ExecuteNonQuery() == 0)
							{
								throw new DBConcurrencyException("An attempt to execute an INSERT, UPDATE, or DELETE statement resulted in zero records affected.");
							}
							else
							{
								rows++;

								if (statementType == StatementType.Insert)
								{
									// Added rows are accepted at once, before any output
									// parameters are written back, so written values leave the row
									// Modified again unless AcceptChangesDuringUpdate accepts it
									// later.
									row.AcceptChanges();
								}

								if ((command.UpdatedRowSource == UpdateRowSource.OutputParameters) || (command.UpdatedRowSource == UpdateRowSource.Both))
								{
									foreach (IDataParameter parameter in command.Parameters)
									{
										if ((parameter.Direction == ParameterDirection.Output) || (parameter.Direction == ParameterDirection.ReturnValue) || (parameter.Direction == ParameterDirection.InputOutput))
										{
											if (!string.IsNullOrEmpty(parameter.SourceColumn))
											{
												DataColumnMapping columnMapping = tableMapping.GetColumnMappingBySchemaAction(parameter.SourceColumn, MissingMappingAction);

												if (columnMapping != null)
												{
													DataColumn column = columnMapping.GetDataColumnBySchemaAction(row.Table, null, MissingSchemaAction);

													if (column != null)
													{
														// Output, InputOutput and ReturnValue parameters are
														// written into the mapped column of the row.
														row[column] = parameter.Value;
													}
												}
											}
										}
									}
								}
							}
						}
					}
					catch (Exception ex)
					{
						row.RowError = ex.Message;
						errors = ex;
					}

					// RowUpdated fires only when RowUpdating let the row continue. That includes a
					// row whose execution then failed; its exception sits in errors and is thrown
					// after the event.
					if ((args != null) && (args.Status == UpdateStatus.Continue))
					{
						RowUpdatedEventArgs rowEvent = CreateRowUpdatedEvent(row, command, statementType, tableMapping);

						OnRowUpdated(rowEvent);

						if (rowEvent.Status == UpdateStatus.SkipAllRemainingRows)
						{
							break;
						}

						// Exceptions thrown here skip CloseConnections, so connections opened
						// earlier in this call stay open.
						if (rowEvent.Status == UpdateStatus.ErrorsOccurred)
						{
							if (rowEvent.Errors == null)
							{
								throw new InvalidOperationException("RowUpdatedEvent: Errors occurred; no additional information available.");
							}
							else
							{
								throw rowEvent.Errors;
							}
						}

						if (rowEvent.Status != UpdateStatus.SkipCurrentRow)
						{
							if (args.Status == UpdateStatus.Continue)
							{
								if (!ContinueUpdateOnError && (errors != null))
								{
									CloseConnections(connections);
									throw errors;
								}

								if (AcceptChangesDuringUpdate && (errors == null))
								{
									row.AcceptChanges();
								}
							}
						}
					}
					else
					{
						// The RowUpdating path: its exceptions were caught above and are thrown
						// here unless ContinueUpdateOnError is set.
						if (!ContinueUpdateOnError && (errors != null))
						{
							CloseConnections(connections);
							throw errors;
						}
					}
				}
			}

			CloseConnections(connections);

			return rows;
		}

		IDbCommand IDbDataAdapter.DeleteCommand
		{
			get
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(ToString());
				}

				return DeleteCommand;
			}
			set
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(ToString());
				}

				// A command that is not an SOCommand makes this cast throw InvalidCastException.
				// Null passes through.
				DeleteCommand = (SOCommand)value;
			}
		}

		IDbCommand IDbDataAdapter.InsertCommand
		{
			get
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(ToString());
				}

				return InsertCommand;
			}
			set
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(ToString());
				}

				InsertCommand = (SOCommand)value;
			}
		}

		IDbCommand IDbDataAdapter.SelectCommand
		{
			get
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(ToString());
				}

				return SelectCommand;
			}
			set
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(ToString());
				}

				SelectCommand = (SOCommand)value;
			}
		}

		IDbCommand IDbDataAdapter.UpdateCommand
		{
			get
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(ToString());
				}

				return UpdateCommand;
			}
			set
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(ToString());
				}

				UpdateCommand = (SOCommand)value;
			}
		}

		object ICloneable.Clone()
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(ToString());
			}

			return new SODataAdapter(this);
		}

		/// <summary>Releases the resources used by the SODataAdapter.</summary>
		/// <param name="disposing">True to release both managed and unmanaged resources; False to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			// A second Dispose only passes the call on to the base class.
			if (_disposed)
			{
				base.Dispose(disposing);
				return;
			}
			else
			{
				try
				{
					if (disposing)
					{
						// Disposes only the commands this adapter owns; commands the caller
						// supplied are just dropped from the fields.
						if (_disposeDelete && (_deleteCommand != null))
						{
							_deleteCommand.Dispose();
						}

						if (_disposeInsert && (_insertCommand != null))
						{
							_insertCommand.Dispose();
						}

						if (_disposeSelect && (_selectCommand != null))
						{
							_selectCommand.Dispose();
						}

						if (_disposeUpdate && (_updateCommand != null))
						{
							_updateCommand.Dispose();
						}

						if (_connection != null)
						{
							_connection.Dispose();
						}
					}

					_connection = null;
					_deleteCommand = null;
					_insertCommand = null;
					_selectCommand = null;
					_updateCommand = null;
				}
				finally
				{
					base.Dispose(disposing);
				}
			}

			// Set after the base dispose, so overrides called during disposal do not yet see the
			// adapter as disposed.
			_disposed = true;
		}
	}
}
