namespace SourceCode.Security.Claims
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Globalization;
    using System.Security.Principal;
    using SourceCode.Security.Claims.Properties;

	/// <summary>
	/// Helper class for working with the SqlClient classes.
	/// </summary>
	internal class SqlHelper : IDisposable
	{
		/// <summary>
		/// Shared by every instance and every static overload, and set only through Initialize.
		/// </summary>
		private static string _defaultConnectionString;
		private static int _defaultCommandTimeout;
		private static bool _isInitialized;

		private SqlCommand _command;
		private SqlConnection _connection;
		private SqlTransaction _transaction;
		private bool _disposed;

        /// <summary>
        /// Gets or sets Command.
        /// </summary>
        public SqlCommand Command
		{
			get
			{
				return _command;
			}
			// Attaches the current connection and transaction to the new command. Assign
			// Connection and Transaction before Command, because setting them afterwards does not
			// reach the command.
			set
			{
				_command = value;
				if(_connection != null)
				{
					_command.Connection = _connection;
				}
				if(_transaction != null)
				{
					_command.Transaction = _transaction;
				}
			}
		}

		/// <summary>
		/// Gets or sets connection.
		/// </summary>
		public SqlConnection Connection
		{
			get
			{
				return _connection;
			}
			set
			{
				_connection = value;
			}
		}

		/// <summary>
		/// Gets or sets transaction.
		/// </summary>
		public SqlTransaction Transaction
		{
			get
			{
				return _transaction;
			}
			set
			{
				_transaction = value;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the SqlHelper class has been initialized.
		/// </summary>
		public static bool IsInitialized
		{
			get { return _isInitialized; }
		}

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the SqlHelper class.
		/// </summary>
		/// <param name="useTransaction">Indicates if a new connection should be opened and a new transaction should be used.</param>
		public SqlHelper(bool useTransaction)
			: this(GetConnectionString(), useTransaction)
		{
		}

		/// <summary>
		/// Initializes a new instance of the SqlHelper class.
		/// </summary>
		/// <param name="connectionString">The connection string to use.</param>
		public SqlHelper(string connectionString)
			: this(connectionString, false)
		{
		}

		/// <summary>
		/// Initializes a new instance of the SqlHelper class.
		/// </summary>
		/// <param name="connectionString">The connection string to use.</param>
		/// <param name="useTransaction">Indicates if a new connection should be opened and a new transaction should be used.</param>
		public SqlHelper(string connectionString, bool useTransaction)
		{
			// Without a transaction the connection stays closed until GetReader opens it.
			_connection = new SqlConnection(connectionString);

			if (useTransaction)
			{
				// A transaction needs an open connection, so it is opened here and stays open
				// until Dispose.
				_connection.Open();
				_transaction = _connection.BeginTransaction("SqlHelperTransaction");
			}

			_command = new SqlCommand();
			_command.Connection = _connection;
			_command.Transaction = _transaction;
		}

		/// <summary>
		/// Initializes a new instance of the SqlHelper class.
		/// </summary>
		/// <param name="commandText">The stored procedure name or T-SQL statement</param>
		/// <param name="commandType">The <see cref="CommandType"/>.</param>
		public SqlHelper(string commandText, CommandType commandType)
			: this(GetConnectionString(), commandText, commandType, GetCommandTimeout(), false)
		{
		}

		/// <summary>
		/// Initializes a new instance of the SqlHelper class.
		/// </summary>
		/// <param name="commandText">The stored procedure name or T-SQL statement</param>
		/// <param name="commandType">The <see cref="CommandType"/>.</param>
		/// <param name="useTransaction">Indicates if a new connection should be opened and a new transaction should be used.</param>
		public SqlHelper(string commandText, CommandType commandType, bool useTransaction)
			: this(GetConnectionString(), commandText, commandType, GetCommandTimeout(), useTransaction)
		{
		}

		/// <summary>
		/// Initializes a new instance of the SqlHelper class.
		/// </summary>
		/// <param name="connectionString">The connection string to use.</param>
		/// <param name="commandText">The stored procedure name or T-SQL statement.</param>
		/// <param name="commandType">The <see cref="CommandType"/>.</param>
		/// <param name="commandTimeout">The command timeout.</param>
		/// <param name="useTransaction">Indicates if a new connection should be opened and a new transaction should be used.</param>
		public SqlHelper(string connectionString, string commandText, CommandType commandType, int commandTimeout, bool useTransaction)
		{
			_connection = new SqlConnection(connectionString);

			_command = new SqlCommand(commandText, _connection);
			_command.CommandType = commandType;
			_command.CommandTimeout = commandTimeout;

			if (useTransaction)
			{
				// A transaction needs an open connection, so it is opened now instead of waiting
				// for the first command.
				_connection.Open();
				_transaction = _connection.BeginTransaction("SqlHelperTransaction");
				// Every command run through this instance now takes part in the transaction.
				// Commit or rollback is left to the caller through the Transaction property.
				_command.Transaction = _transaction;
			}
		}

		#endregion

		#region GetReader methods

		/// <summary>
		/// Returns a data reader from the current connection and command.
		/// </summary>
		/// <returns>A SqlDataReader instance.</returns>
		public SqlDataReader GetReader()
		{
            // The checks run in this order so a disposed instance reports ObjectDisposedException
            // rather than a missing connection or command.
            if (_disposed) {
                throw new ObjectDisposedException(Resources.ErrorObjectDisposed, GetType().FullName);
            }

            if (_connection == null) {
                throw new InvalidOperationException(Resources.ErrorConnectionNotInitialized);
            }

            if (_command == null) {
                throw new InvalidOperationException(Resources.ErrorCommandNotInitialized);
            }

            // The connection is opened only when needed, so one already opened for a transaction
            // is reused.
            if (_connection.State != ConnectionState.Open) {
                _connection.Open();
            }

            // Without a transaction, CloseConnection makes closing the reader also close this
            // instance's connection; with a transaction the connection stays open until Dispose.
            // The caller must close the reader before running anything else on this connection.
            return _command.ExecuteReader(_transaction != null ? CommandBehavior.Default : CommandBehavior.CloseConnection);
		}

		#endregion

		/// <summary>
		/// Initializes this class with default connection string and command timeout.
		/// </summary>
		/// <param name="connectionString">The default connection string.</param>
		/// <param name="commandTimeout">The command timeout for the server.</param>
		public static void Initialize(string connectionString, int commandTimeout)
		{
			// Must run before any overload that takes no connection string. Until then the
			// connection string is null and the timeout is 0, which SqlClient treats as no time
			// limit. The values are shared by the whole process, and a later call replaces them
			// for every command that follows.
			_defaultConnectionString = connectionString;
			_defaultCommandTimeout = commandTimeout;
			_isInitialized = true;
		}

		#region ExecuteNonQuery methods

		/// <summary>
		/// Executes the command.
		/// </summary>
		/// <param name="commandText">The stored procedure name or T-SQL statement.</param>
		/// <param name="parameters">The parameters that should be passed to the command.</param>
		/// <returns>The number of rows affected.</returns>
		public static int ExecuteNonQuery(string commandText, params object[] parameters)
		{
			// Overloads without a command type assume a stored procedure, so plain SQL text needs
			// CommandType.Text.
			return ExecuteNonQuery(GetConnectionString(), commandText, CommandType.StoredProcedure, parameters);
		}

		/// <summary>
		/// Executes the command.
		/// </summary>
		/// <param name="commandText">The stored procedure name or T-SQL statement.</param>
		/// <param name="commandType">The <see cref="CommandType"/>.</param>
		/// <param name="parameters">The parameters that should be passed to the command.</param>
		/// <returns>The number of rows affected.</returns>
		public static int ExecuteNonQuery(string commandText, CommandType commandType, params object[] parameters)
		{
			return ExecuteNonQuery(GetConnectionString(), commandText, commandType, parameters);
		}

		/// <summary>
		/// Executes the command.
		/// </summary>
		/// <param name="commandText">The stored procedure name or T-SQL statement.</param>
		/// <param name="commandType">The <see cref="CommandType"/>.</param>
		/// <param name="parameters">The SQLParameter collection to be included.</param>
		/// <returns>The number of rows affected.</returns>
		public static int ExecuteNonQuery(string commandText, CommandType commandType, SqlParameter[] parameters)
		{
			return ExecuteNonQuery(GetConnectionString(), commandText, commandType, parameters);
		}

		/// <summary>
		/// Executes the command.
		/// </summary>
		/// <param name="connectionString">The connection string</param>
		/// <param name="commandText">The stored procedure name or T-SQL statement.</param>
		/// <param name="commandType">The <see cref="CommandType"/>.</param>
		/// <param name="parameters">The SQLParameter collection to be included.</param>
		/// <returns>The number of rows affected.</returns>
		public static int ExecuteNonQuery(string connectionString, string commandText, CommandType commandType, SqlParameter[] parameters)
		{
            // Impersonate(IntPtr.Zero) reverts the thread to the process identity, so the database
            // sees the service account rather than the calling user. Disposing the context
            // restores the caller's identity, even when the command throws.
            using (WindowsIdentity.Impersonate(IntPtr.Zero)) {
                using (var connection = new SqlConnection(connectionString)) {
                    using (var sqlCmd = new SqlCommand(commandText, connection)) {
                        sqlCmd.CommandType = commandType;
                        // Even with an explicit connection string, the timeout is the process-wide
                        // default set by Initialize.
                        sqlCmd.CommandTimeout = GetCommandTimeout();
                        // AddRange takes ready-made SqlParameter objects, so their names, types
                        // and directions are entirely the caller's choice.
                        sqlCmd.Parameters.AddRange(parameters);
                        // Opened last so the connection is held only while the command executes;
                        // the using blocks close it even on failure.
                        connection.Open();
                        return sqlCmd.ExecuteNonQuery();
                    }
                }
            }
		}

		/// <summary>
		/// Executes the command.
		/// </summary>
		/// <param name="connectionString">The connection string.</param>
		/// <param name="commandText">The stored procedure name or T-SQL statement.</param>
		/// <param name="commandType">The command type.</param>
		/// <param name="parameters">The list of parameters.</param>
		/// <returns>The number of affected rows.</returns>
		public static int ExecuteNonQuery(string connectionString, string commandText, CommandType commandType, params object[] parameters)
		{
            using (WindowsIdentity.Impersonate(IntPtr.Zero)) {
                using (var connection = new SqlConnection(connectionString)) {
                    using (var command = new SqlCommand(commandText, connection)) {
                        command.CommandType = commandType;
                        command.CommandTimeout = GetCommandTimeout();
                        AddParameters(parameters, command);
                        connection.Open();
                        return command.ExecuteNonQuery();
                    }
                }
            }
		}

		#endregion

		#region ExecuteScalar methods

		/// <summary>
		/// Executes the command and returns a scalar value.
		/// </summary>
		/// <param name="commandText">The stored procedure name or T-SQL statement.</param>
		/// <param name="parameters">The list of parameters.</param>
		/// <returns>The scalar result value.</returns>
		public static object ExecuteScalar(string commandText, params object[] parameters)
		{
			return ExecuteScalar(GetConnectionString(), commandText, CommandType.StoredProcedure, parameters);
		}

		/// <summary>
		/// Executes the command and returns a scalar value.
		/// </summary>
		/// <param name="commandText">The stored procedure name or T-SQL statement.</param>
		/// <param name="commandType">The command type.</param>
		/// <param name="parameters">The list of parameters.</param>
		/// <returns>The scalar result value.</returns>
		public static object ExecuteScalar(string commandText, CommandType commandType, params object[] parameters)
		{
			return ExecuteScalar(GetConnectionString(), commandText, commandType, parameters);
		}

		/// <summary>
		/// Executes the command and returns a scalar value.
		/// </summary>
		/// <param name="connectionString">The connection string.</param>
		/// <param name="commandText">The stored procedure name or T-SQL statement.</param>
		/// <param name="commandType">The command type.</param>
		/// <param name="parameters">The list of parameters.</param>
		/// <returns>The scalar result value.</returns>
		public static object ExecuteScalar(string connectionString, string commandText, CommandType commandType, params object[] parameters)
		{
            using (WindowsIdentity.Impersonate(IntPtr.Zero)) {
                using (var connection = new SqlConnection(connectionString)) {
                    using (var command = new SqlCommand(commandText, connection)) {
                        command.CommandType = commandType;
                        command.CommandTimeout = GetCommandTimeout();
                        AddParameters(parameters, command);
                        connection.Open();
                        return command.ExecuteScalar();
                    }
                }
            }
		}

		#endregion

		#region ExecuteDataSet methods

		/// <summary>
		/// Executes the command and returns a dataset.
		/// </summary>
		/// <param name="commandText">The stored procedure name or T-SQL statement.</param>
		/// <param name="parameters">The list of parameters.</param>
		/// <returns>A DataSet instance with the result.</returns>
		public static DataSet ExecuteDataSet(string commandText, params object[] parameters)
		{
			return ExecuteDataSet(GetConnectionString(), commandText, CommandType.StoredProcedure, parameters);
		}

		/// <summary>
		/// Executes the command and returns a dataset.
		/// </summary>
		/// <param name="commandText">The stored procedure name or T-SQL statement.</param>
		/// <param name="commandType">The command type.</param>
		/// <param name="parameters">The list of parameters.</param>
		/// <returns>A DataSet instance with the result.</returns>
		public static DataSet ExecuteDataSet(string commandText, CommandType commandType, params object[] parameters)
		{
			return ExecuteDataSet(GetConnectionString(), commandText, commandType, parameters);
		}

		/// <summary>
		/// Executes the command and returns a dataset.
		/// </summary>
		/// <param name="connectionString">The connection string.</param>
		/// <param name="commandText">The stored procedure name or T-SQL statement.</param>
		/// <param name="commandType">The command type.</param>
		/// <param name="parameters">The list of parameters.</param>
		/// <returns>A DataSet instance with the result.</returns>
		public static DataSet ExecuteDataSet(string connectionString, string commandText, CommandType commandType, params object[] parameters)
		{
			var result = new DataSet();
			// An invariant locale keeps string comparison, sorting and filtering in the returned
			// DataSet independent of the server's culture.
			result.Locale = CultureInfo.InvariantCulture;

            using (WindowsIdentity.Impersonate(IntPtr.Zero)) {
                using (var connection = new SqlConnection(connectionString)) {
                    using (var selectCommand = new SqlCommand(commandText, connection)) {
                        selectCommand.CommandType = commandType;
                        selectCommand.CommandTimeout = GetCommandTimeout();
                        AddParameters(parameters, selectCommand);

                        using (var dataAdapter = new SqlDataAdapter(selectCommand)) {
                            // Because the connection is opened explicitly, Fill leaves it open,
                            // and the using block closes it afterwards.
                            connection.Open();
                            dataAdapter.Fill(result);
                            return result;
                        }
                    }
                }
            }
		}

		#endregion

		#region ExecuteReader methods

		/// <summary>
		/// Executes a data reader.
		/// </summary>
		/// <param name="commandText">The stored procedure name or T-SQL statement.</param>
		/// <param name="parameters">The list of parameters.</param>
		/// <returns>A DataReader instance with the result.</returns>
		public static SqlDataReader ExecuteReader(string commandText, params object[] parameters)
		{
			return ExecuteReader(GetConnectionString(), commandText, CommandType.StoredProcedure, parameters);
		}

		/// <summary>
		/// Executes a data reader.
		/// </summary>
		/// <param name="commandText">The stored procedure name or T-SQL statement.</param>
		/// <param name="parameters">The SqlParameters object.</param>
		/// <returns>A DataReader instance with the result.</returns>
		public static SqlDataReader ExecuteReader(string commandText, SqlParameter[] parameters)
		{
			return ExecuteReader(GetConnectionString(), commandText, CommandType.StoredProcedure, parameters);
		}

		/// <summary>
		/// Executes a data reader.
		/// </summary>
		/// <param name="commandText">The stored procedure name or T-SQL statement.</param>
		/// <param name="commandType">The command type.</param>
		/// <param name="parameters">Parameters list.</param>
		/// <returns>A DataReader instance with the result.</returns>
		public static SqlDataReader ExecuteReader(string commandText, CommandType commandType, params object[] parameters)
		{
			return ExecuteReader(GetConnectionString(), commandText, commandType, parameters);
		}

		/// <summary>
		/// Executes a data reader.
		/// </summary>
		/// <param name="commandText">The stored procedure name or T-SQL statement.</param>
		/// <param name="commandType">The command type.</param>
		/// <param name="parameters">The SqlParameters object.</param>
		/// <returns>A DataReader instance with the result.</returns>
		public static SqlDataReader ExecuteReader(string commandText, CommandType commandType, SqlParameter[] parameters)
		{
			return ExecuteReader(GetConnectionString(), commandText, commandType, parameters);
		}

		/// <summary>
		/// Executes a data reader.
		/// </summary>
		/// <param name="connectionString">The connection string.</param>
		/// <param name="commandText">The stored procedure name or T-SQL statement.</param>
		/// <param name="commandType">The command type.</param>
		/// <param name="parameters">The list of parameters.</param>
		/// <returns>A DataReader instance with the result.</returns>
		public static SqlDataReader ExecuteReader(string connectionString, string commandText, CommandType commandType, params object[] parameters)
		{
            // Impersonation ends when this method returns. Reading then continues on the
            // connection that was opened under the service identity.
            using (WindowsIdentity.Impersonate(IntPtr.Zero)) {
                // Not in a using block because the returned reader owns the connection.
                // CommandBehavior.CloseConnection closes it when the reader is closed, so the
                // caller must close or dispose the reader.
                var connection = new SqlConnection(connectionString);
                using (var command = new SqlCommand(commandText, connection)) {
                    command.CommandType = commandType;
                    command.CommandTimeout = GetCommandTimeout();
                    AddParameters(parameters, command);
                    connection.Open();
                    return command.ExecuteReader(CommandBehavior.CloseConnection);
                }
            }
		}

		/// <summary>
		/// Executes a data reader.
		/// </summary>
		/// <param name="connectionString">The connection string.</param>
		/// <param name="commandText">The stored procedure name or T-SQL statement.</param>
		/// <param name="commandType">The command type.</param>
		/// <param name="parameters">The SqlParameters object.</param>
		/// <returns>A DataReader instance with the result.</returns>
		public static SqlDataReader ExecuteReader(string connectionString, string commandText, CommandType commandType, SqlParameter[] parameters)
		{
            using (WindowsIdentity.Impersonate(IntPtr.Zero)) {
                // Left undisposed on purpose: the reader closes this connection through
                // CommandBehavior.CloseConnection, so the caller must close or dispose the reader.
                var connection = new SqlConnection(connectionString);
                using (var command = new SqlCommand(commandText, connection)) {
                    command.CommandType = commandType;
                    command.CommandTimeout = GetCommandTimeout();
                    command.Parameters.AddRange(parameters);
                    connection.Open();
                    return command.ExecuteReader(CommandBehavior.CloseConnection);
                }
            }
		}

		#endregion

		#region ExecuteResult methods

		/// <summary>
		/// Gets a result parameter after executing a procedure.
		/// </summary>
		/// <param name="commandText">The stored procedure name or T-SQL statement.</param>
		/// <param name="parameters">The list of parameters.</param>
		/// <returns>The value of the @Return_Value parameter.</returns>
		public static object ExecuteResult(string commandText, params object[] parameters)
		{
			return ExecuteResult(GetConnectionString(), commandText, CommandType.StoredProcedure, parameters);
		}

		/// <summary>
		/// Gets a result parameter after executing a procedure.
		/// </summary>
		/// <param name="commandText">The stored procedure name or T-SQL statement.</param>
		/// <param name="commandType">The command type.</param>
		/// <param name="parameters">The list of parameters.</param>
		/// <returns>The value of the @Return_Value parameter.</returns>
		public static object ExecuteResult(string commandText, CommandType commandType, params object[] parameters)
		{
			return ExecuteResult(GetConnectionString(), commandText, commandType, parameters);
		}

		/// <summary>
		/// Gets a result parameter after executing a procedure.
		/// </summary>
		/// <param name="connectionString">The connection string.</param>
		/// <param name="commandText">The stored procedure name or T-SQL statement.</param>
		/// <param name="commandType">The command type.</param>
		/// <param name="parameters">The list of parameters.</param>
		/// <returns>The value of the @Return_Value parameter.</returns>
		public static object ExecuteResult(string connectionString, string commandText, CommandType commandType, params object[] parameters)
		{
            using (WindowsIdentity.Impersonate(IntPtr.Zero)) {
                using (var connection = new SqlConnection(connectionString)) {
                    using (var command = new SqlCommand(commandText, connection)) {
                        command.CommandType = commandType;
                        command.CommandTimeout = GetCommandTimeout();
                        // Added before the caller's parameters. With ReturnValue direction no
                        // input is sent; the parameter only receives the procedure's return code.
                        var returnValue = new SqlParameter();
                        returnValue.ParameterName = "@Return_value";
                        returnValue.Direction = ParameterDirection.ReturnValue;
                        command.Parameters.Add(returnValue);
                        AddParameters(parameters, command);
                        connection.Open();
                        // Return values are filled in only once execution completes, so the
                        // parameter is read after this call.
                        command.ExecuteNonQuery();
                        return command.Parameters["@Return_value"].Value;
                    }
                }
            }
		}

		#endregion

		#region ExecuteXmlReader methods

		/// <summary>
		/// Gets a Xml output by using a XmlReader.
		/// </summary>
		/// <param name="commandText">The stored procedure name or T-SQL statement.</param>
		/// <param name="parameters">The list of parameters.</param>
		/// <returns>The Xml string.</returns>
		public static string ExecuteXmlReader(string commandText, params object[] parameters)
		{
			return ExecuteXmlReader(GetConnectionString(), commandText, CommandType.StoredProcedure, parameters);
		}

		/// <summary>
		/// Gets a Xml output by using a XmlReader.
		/// </summary>
		/// <param name="commandText">The stored procedure name or T-SQL statement.</param>
		/// <param name="commandType">Type of the command.</param>
		/// <param name="parameters">The list of parameters.</param>
		/// <returns>The Xml string.</returns>
		public static string ExecuteXmlReader(string commandText, CommandType commandType, params object[] parameters)
		{
			return ExecuteXmlReader(GetConnectionString(), commandText, commandType, parameters);
		}

		/// <summary>
		/// Gets a Xml output by using a XmlReader.
		/// </summary>
		/// <param name="connectionString">The connection string.</param>
		/// <param name="commandText">The stored procedure name or T-SQL statement.</param>
		/// <param name="commandType">Type of the command.</param>
		/// <param name="parameters">The list of parameters.</param>
		/// <returns>The Xml string.</returns>
		public static string ExecuteXmlReader(string connectionString, string commandText, CommandType commandType, params object[] parameters)
		{
			// Returned as null when the first Read finds nothing.
			string xml = null;

            using (WindowsIdentity.Impersonate(IntPtr.Zero)) {
                using (var connection = new SqlConnection(connectionString)) {
                    using (var command = new SqlCommand(commandText, connection)) {
                        command.CommandType = commandType;
                        command.CommandTimeout = GetCommandTimeout();
                        AddParameters(parameters, command);
                        connection.Open();

                        System.Xml.XmlReader reader = command.ExecuteXmlReader();
                        // Only the first top-level element is read, and any elements after it are
                        // dropped. If the query yields no XML, the method returns null.
                        if (reader.Read()) {
                            xml = reader.ReadOuterXml();
                        }

                        // Closed explicitly because the reader is not in a using block and must
                        // finish before the connection is disposed.
                        reader.Close();
                        return xml;
                    }
                }
            }
		}
		#endregion

		private static string GetConnectionString()
		{
            return _defaultConnectionString;
		}

		private static int GetCommandTimeout()
		{
            return _defaultCommandTimeout;
		}

		private static void AddParameters(object[] parameters, SqlCommand command)
		{
			for (int i = 1; i < parameters.Length; i += 2)
			{
				// A null value is sent as DBNull.Value so the column receives SQL NULL.
				if (parameters[i] == null)
				{
				    command.Parameters.AddWithValue((string)parameters[i-1], DBNull.Value);
				}
				else
				{
					// AddWithValue infers the SQL type from the .NET type of the value.
					command.Parameters.AddWithValue((string)parameters[i-1], parameters[i]);
				}
			}
		}

		/// <summary>
		/// Disposes the instance.
		/// </summary>
		~SqlHelper()
		{
			// Passing false means only the disposed flag is set; the command and connection are
			// left to their own finalizers.
			Dispose(false);
		}

		#region IDisposable Members

		/// <summary>
		/// Disposes the instance.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Disposes the instance.
		/// </summary>
		/// <param name="disposeManagedResources">Value indicating whether managed resources should be disposed.</param>
		private void Dispose(bool disposeManagedResources)
		{
			// Calls after the first do nothing.
			if (!_disposed)
			{
				if (disposeManagedResources)
				{
					if (_command != null)
					{
						// Cancel stops any command still executing on the server before the
						// command is released.
						_command.Cancel();
						_command.Dispose();
						_command = null;
					}
					if (_connection != null)
					{
						if (_connection.State != ConnectionState.Closed)
						{
							// Closing the connection rolls back any transaction begun by the
							// constructor that has not been committed.
							_connection.Close();
						}
						_connection.Dispose();
						_connection = null;
					}
				}
				// Set on both paths, so GetReader throws ObjectDisposedException afterwards.
				_disposed = true;
			}
		}

		#endregion
	}
}
