using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Drawing.Design;
using System.Globalization;
using System.Diagnostics.CodeAnalysis;
using System.Security.Permissions;
using SourceCode.Data.Common;

namespace SourceCode.Data.SmartObjectsClient
{
    /// <summary>
    /// Represents a SQL statement or stored procedure to execute against a K2 SmartObject.
    /// </summary>
    [PermissionSetAttribute(SecurityAction.LinkDemand, Name = "FullTrust")]
    public sealed class SOCommand : DbCommand, ICloneable
    {
        private bool _disposed;
        private bool _designTimeVisible;
        /// <summary>
        /// Null means IsScalar has not been evaluated since the last Prepare.
        /// </summary>
        private bool? _isScalar;
        private int _timeout;
        private string _cmdText;
        /// <summary>
        /// Holds the caller's procedure text while _cmdText holds the generated EXEC statement.
        /// Empty means nothing has been built since the text was last set.
        /// </summary>
        private string _cmdTextOriginal;
        private CommandBehavior _cmdBehavior;
        private CommandType _cmdType = CommandType.Text;
        private SOConnection _connection;
        private SOParameterCollection _parameterCollection;
        private SOTransaction _transaction;
        /// <summary>
        /// Starts as Both, although the property declares FirstReturnedRecord as its default.
        /// </summary>
        private UpdateRowSource _update = UpdateRowSource.Both;

        /// <summary>
        /// Initializes a new instance of the SourceCode.Data.SmartObjectsClient.SOCommand class.
        /// </summary>
        public SOCommand()
        {
            _designTimeVisible = true;
        }

        /// <summary>
        /// Initializes a new instance of the SourceCode.Data.SmartObjectsClient.SOCommand class with the text of the query.
        /// </summary>
        /// <param name="cmdText">The text of the query.</param>
        public SOCommand(string cmdText)
            : this()
        {
            // An empty string is rejected like null, so the public text constructors never leave
            // _cmdText empty.
            if (string.IsNullOrEmpty(cmdText))
                throw new ArgumentNullException("cmdText");
            _cmdText = cmdText;
        }

        /// <summary>
        /// Initializes a new instance of the SourceCode.Data.SmartObjectsClient.SOCommand class with the text of the query and a SOConnection.
        /// </summary>
        /// <param name="cmdText">The text of the query.</param>
        /// <param name="connection">A SourceCode.Data.SmartObjectsClient.SOConnection that represents the connection to an instance of K2.</param>
        public SOCommand(string cmdText, SOConnection connection)
            : this(cmdText)
        {
            // These checks repeat the chained constructor's checks. Only the connection test adds
            // anything here.
            if (string.IsNullOrEmpty(cmdText))
                throw new ArgumentNullException("cmdText");
            if (connection == null)
                throw new ArgumentNullException("connection");
            _connection = connection;
        }

        /// <summary>
        /// Initializes a new instance of the SourceCode.Data.SmartObjectsClient.SOCommand class with the text of the query, a SourceCode.Data.SmartObjectsClient.SOConnection, and the SourceCode.Data.SmartObjectsClient.SOTransaction in which the SourceCode.Data.SmartObjectsClient.SOCommand executes.
        /// </summary>
        /// <param name="cmdText">The text of the query.</param>
        /// <param name="connection">A SourceCode.Data.SmartObjectsClient.SOConnection that represents the connection to an instance of K2.</param>
        /// <param name="transaction">The SourceCode.Data.SmartObjectsClient.SOTransaction in which the new SourceCode.Data.SmartObjectsClient.SOCommand executes.</param>
        public SOCommand(string cmdText, SOConnection connection, SOTransaction transaction)
            : this(cmdText, connection)
        {
            if (string.IsNullOrEmpty(cmdText))
                throw new ArgumentNullException("cmdText");
            if (connection == null)
                throw new ArgumentNullException("connection");
            // The transaction is not compared with the connection, so a transaction from another
            // connection is accepted.
            if (transaction == null)
                throw new ArgumentNullException("transaction");
            _transaction = transaction;
        }

        /// <summary>
        /// Unlike the public constructors, this one accepts a null connection without checking.
        /// </summary>
        internal SOCommand(SOConnection connection)
            : this()
        {
            _connection = connection;
        }

        /// <summary>
        /// Used by Clone. Scalar settings are copied, and each parameter is cloned, so the copy can
        /// change its parameters independently. The connection and transaction objects are shared
        /// with the source, not copied.
        /// </summary>
        internal SOCommand(SOCommand source)
            : this()
        {
            _cmdBehavior = source._cmdBehavior;
            _cmdText = source._cmdText;
            _cmdType = source._cmdType;
            _connection = source._connection;
            _designTimeVisible = source._designTimeVisible;
            _isScalar = source._isScalar;
            _timeout = source._timeout;
            _transaction = source._transaction;
            _update = source._update;

            // base.Parameters resolves to this command's lazily created SOParameterCollection.
            // Every parameter must implement ICloneable or the cast throws.
            for (int i = 0; i < source.Parameters.Count; i++)
                base.Parameters.Add(((ICloneable)source.Parameters[i]).Clone());

        }

        #region Public properties and methods

        /// <summary>
        /// The type of K2 system command of this SourceCode.Data.SmartObjectsClient.SOCommand. Setting this property automatically sets the CommandText property. SourceCode.Data.SmartObjectsClient.SOCommand.SOCommandType.Empty is not valid when using the SystemCommand property as part of an assignment. The SystemCommand property is used for command discovery rather than when executing a command. As such, only some system commands can be retrieved by this property. Specifically, the SOCommandTypes that have a signature of @TableName are retrievable; all others will yield a value of SOCommandType.Empty.
        /// </summary> 
        [DefaultValueAttribute(SOCommandType.Empty)]
        [RefreshProperties(RefreshProperties.All)]
        public SOCommandType SystemCommand
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(this.ToString());
                
                if (string.IsNullOrEmpty(CommandText))
                    return SOCommandType.Empty;

                try
                {
                    // Only text that parses as an SOCommandType name, ignoring case, maps to a value.
                    // Any other text, including a built EXEC statement, yields Empty.
                    return (SOCommandType)Enum.Parse(typeof(SOCommandType), CommandText, true);
                }
                catch (ArgumentException)
                {
                    return SOCommandType.Empty;
                }
            }
            set
            {
                if (_disposed)
                    throw new ObjectDisposedException(this.ToString());
                
                // Assigning Empty clears the text but leaves CommandType unchanged.
                if (value == SOCommandType.Empty)
                {
                    CommandText = string.Empty;
                }
                else
                {
                    // A named system command is stored as upper-case text and also switches the
                    // command to StoredProcedure, so Prepare wraps it into an EXEC statement.
                    CommandText = value.ToString().ToUpper(CultureInfo.InvariantCulture);
                    CommandType = CommandType.StoredProcedure;
                }
            }
        }


        /// <summary>
        /// Creates a new instance of a SourceCode.Data.SmartObjectsClient.SOParameter object.
        /// </summary>
        /// <returns>A SourceCode.Data.SmartObjectsClient.SOParameter object.</returns>
        public new SOParameter CreateParameter()
        {
            if (_disposed)
                throw new ObjectDisposedException(this.ToString());
            return new SOParameter();
        }


        /// <summary>
        /// Sends the CommandText to the Connection and builds a SourceCode.Data.SmartObjectsClient.SODataReader.
        /// </summary>
        /// <returns>A SourceCode.Data.SmartObjectsClient.SODataReader object.</returns>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Client code is responsible to dispose of reader.")]
        public new SODataReader ExecuteReader()
        {
            if (_disposed)
                throw new ObjectDisposedException(this.ToString());
            
            return (SODataReader)ExecuteDbDataReader(CommandBehavior.Default);
        }


        /// <summary>
        /// Sends the CommandText to the Connection, and builds a SourceCode.Data.SmartObjectsClient.SODataReader using one of the CommandBehavior values.
        /// </summary>
        /// <param name="behavior">One of the CommandBehavior values, indicating options for statement execution and data retrieval.</param>
        /// <returns>A SourceCode.Data.SmartObjectsClient.SODataReader object.</returns>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Client code is responsible to dispose of reader.")]
        public new SODataReader ExecuteReader(CommandBehavior behavior)
        {
            // 0 and 0 are passed as the start record and record limit, the same values the
            // parameterless overloads use.
            return ExecuteReader(behavior, 0, 0);
        }


        /// <summary>
        /// Sends the CommandText to the Connection, and builds a SourceCode.Data.SmartObjectsClient.SODataReader using one of the CommandBehavior values.
        /// </summary>
        /// <param name="behavior">One of the CommandBehavior values, indicating options for statement execution and data retrieval.</param>
        /// <param name="startRecord">First record to return in the result.</param>
        /// <param name="maxRecords">Maximum number of records to return in the result.</param>
        /// <returns>A SourceCode.Data.SmartObjectsClient.SODataReader object.</returns>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Client code is responsible to dispose of reader.")]
        public SODataReader ExecuteReader(CommandBehavior behavior, int startRecord, int maxRecords)
        {
            if (_disposed)
                throw new ObjectDisposedException(this.ToString());
            // CommandBehavior is a flags enum, so any combination of the defined flags is accepted
            // and only bits outside them are rejected.
            if ((behavior & ~(CommandBehavior.SingleResult | CommandBehavior.SchemaOnly | CommandBehavior.KeyInfo | CommandBehavior.SingleRow | CommandBehavior.SequentialAccess | CommandBehavior.CloseConnection)) != 0)
                throw new InvalidEnumArgumentException("behavior", (int)behavior, typeof(CommandBehavior));
            return (SODataReader)ExecuteDbDataReader(behavior, startRecord, maxRecords);
        }

        /// <summary>
        /// Tries to cancel the execution of a SourceCode.Data.SmartObjectsClient.SOCommand. The provider currently does not support this functionality, so this operation is ignored by the Data Provider.
        /// </summary>         
        public override void Cancel()
        {
            // Cancel has no effect. It throws only when the command is disposed.
            if (_disposed)
                throw new ObjectDisposedException(this.ToString());
        }

        /// <summary>
        /// Behavior of SOCommand.
        /// </summary>
        internal CommandBehavior Behavior
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(this.ToString());
                return _cmdBehavior;
            }
            set
            {
                if (_disposed)
                    throw new ObjectDisposedException(this.ToString());
                _cmdBehavior = value;
            }
        }

        /// <summary>
        /// Gets or sets the text of the query to execute against the underlying SmartBox, SmartObject or K2.
        /// </summary>      
        [DefaultValue("")]
        [Editor("Microsoft.VSDesigner.Data.SQL.Design.SqlCommandTextEditor, Microsoft.VSDesigner, Version=8.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor))]
        [RefreshProperties(RefreshProperties.All)]
        public override string CommandText
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(this.ToString());
                return _cmdText;
            }
            set
            {
                if (_disposed)
                    throw new ObjectDisposedException(this.ToString());
                // New text starts a fresh build cycle. See BuildStoredProcedureSql.
                _cmdText = value;
                _cmdTextOriginal = string.Empty;
            }
        }

        /// <summary>
        /// Gets or sets the wait time before terminating the attempt to execute a command and generating an error.
        /// </summary>   
        [DefaultValue(30)]
        public override int CommandTimeout
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(this.ToString());
                // _timeout starts at 0, not at the declared default of 30. The value is stored
                // here and is not used anywhere in this class.
                return _timeout;
            }
            set
            {
                if (_disposed)
                    throw new ObjectDisposedException(this.ToString());
                _timeout = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating how the CommandText property is to be interpreted.
        /// </summary>   
        [DefaultValue(CommandType.Text)]
        [RefreshProperties(RefreshProperties.All)]
        public override CommandType CommandType
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(this.ToString());
                return _cmdType;
            }
            set
            {
                if (_disposed)
                    throw new ObjectDisposedException(this.ToString());
                // Only Text and StoredProcedure are accepted. TableDirect and any out-of-range
                // value throw NotSupportedException, and the previous value is kept.
                switch (value)
                {
                    case CommandType.Text:
                    case CommandType.StoredProcedure:
                        _cmdType = value;
                        break;
                    case CommandType.TableDirect:
                    default:
                        throw new NotSupportedException();
                }
            }
        }

        /// <summary>
        /// This member overrides <see cref="DbCommand.CreateDbParameter"/>.
        /// </summary>
        /// <returns>A new <see cref="DbParameter"/>.</returns>
        protected override DbParameter CreateDbParameter()
        {
            if (_disposed)
                throw new ObjectDisposedException(this.ToString());
            return CreateParameter();
        }

        /// <summary>
        /// Gets or sets the SourceCode.Data.SmartObjectsClient.SOConnection used by this instance of the SourceCode.Data.SmartObjectsClient.SOCommand.
        /// </summary>      
        [DefaultValue((string)null)]
        [Editor("Microsoft.VSDesigner.Data.Design.DbConnectionEditor, Microsoft.VSDesigner, Version=8.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor))]
        public new SOConnection Connection
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(this.ToString());
                return _connection;
            }
            set
            {
                if (_disposed)
                    throw new ObjectDisposedException(this.ToString());
                // Switching to a different connection drops the current transaction. Assigning the
                // same instance again keeps it.
                if ((_connection != value))
                    Transaction = null;
                _connection = value;
            }
        }

        /// <summary>
        /// This member overrides <see cref="DbCommand.DbConnection"/>.
        /// </summary>
        protected override DbConnection DbConnection
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(this.ToString());
                return Connection;
            }
            set
            {
                if (_disposed)
                    throw new ObjectDisposedException(this.ToString());
                // The cast throws InvalidCastException for any DbConnection that is not an
                // SOConnection. Null is accepted.
                Connection = (SOConnection)value;
            }
        }

        /// <summary>
        /// Gets the SourceCode.Data.SmartObjectsClient.SOParameterCollection.
        /// </summary>      
        [SuppressMessage("Microsoft.Design", "CA1010:CollectionsShouldImplementGenericInterface", Justification = "Parameters are untyped and use a non-generic interface to add them.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public new SOParameterCollection Parameters
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(this.ToString());

                // The collection is created on first access, so this getter never returns null
                // before Dispose.
                if (_parameterCollection == null)
                    _parameterCollection = new SOParameterCollection();
                return _parameterCollection;
            }
        }

        /// <summary>
        /// The collection of parameters as a <see cref="DbParameterCollection" />.
        /// </summary>
        protected override DbParameterCollection DbParameterCollection
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(this.ToString());
                return Parameters;
            }
        }

        /// <summary>
        /// Gets or sets the SourceCode.Data.SmartObjectsClient.SOTransaction within which the SourceCode.Data.SmartObjectsClient.SOCommand executes.
        /// </summary>      
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new SOTransaction Transaction
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(this.ToString());
                return _transaction;
            }
            set
            {
                if (_disposed)
                    throw new ObjectDisposedException(this.ToString());
                // The transaction is stored without checking that it belongs to the current
                // connection.
                _transaction = value;
            }
        }

        /// <summary>
        /// This member overrides <see cref="DbCommand.DbTransaction"/>.
        /// </summary>
        protected override DbTransaction DbTransaction
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(this.ToString());
                return Transaction;
            }
            set
            {
                if (_disposed)
                    throw new ObjectDisposedException(this.ToString());
                // The cast throws for any DbTransaction that is not an SOTransaction.
                Transaction = (SOTransaction)(value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether there is a visible control that represents this <see cref="DbCommand"/>.
        /// </summary>
        [Browsable(false)]
        [DefaultValue(true)]
        [DesignOnly(true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override bool DesignTimeVisible
        {
            get 
            {
                if (_disposed)
                    throw new ObjectDisposedException(this.ToString());
                return _designTimeVisible; 
            }
            set 
            {
                if (_disposed)
                    throw new ObjectDisposedException(this.ToString());
                _designTimeVisible = value;
            }
        }

        /// <summary>
        /// This member overrides <see cref="DbCommand.ExecuteDbDataReader()"/>. 
        /// </summary>
        /// <param name="behavior">One of the <see cref="CommandBehavior"/> values, indicating options for statement execution and data retrieval.</param>
        /// <returns>A <see cref="SODataReader"/>.</returns>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Client code is responsible to dispose of reader.")]
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return ExecuteDbDataReader(behavior, 0, 0);
        }

        /// <summary>
        /// Executes the command with a range of records and returns a SODataReader object. 
        /// </summary>
        /// <param name="behavior">One of the <see cref="CommandBehavior"/> values, indicating options for statement execution and data retrieval.</param>
        /// <param name="startRecord">Start index of the first record to return</param>
        /// <param name="maxRecords">Maximum number of records to return</param>
        /// <returns>A <see cref="SODataReader"/>.</returns>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Client code is responsible to dispose of reader.")]
        internal DbDataReader ExecuteDbDataReader(CommandBehavior behavior, int startRecord, int maxRecords)
        {
            if (_disposed)
                throw new ObjectDisposedException(this.ToString());
            // Prepare handles the rest of this for us
            Prepare();
            // The reader is constructed here and is returned open. The caller owns it and must
            // dispose it.
            SODataReader rdr = new SODataReader(this, behavior, startRecord, maxRecords);
            return rdr;
        }

        /// <summary>
        /// Executes a Transact-SQL statement against the connection and returns the number of rows affected.
        /// </summary>
        /// <returns>The number of rows affected.</returns>
        public override int ExecuteNonQuery()
        {
            if (_disposed)
                throw new ObjectDisposedException(this.ToString());
            // Prepare handles the rest of this for us
            Prepare();
            // Only the first row's RecordsAffected is returned. -1 means the reader produced no
            // row.
            using (SODataReader rdr = new SODataReader(this, CommandBehavior.SingleResult))
                if (rdr.Read())
                    return rdr.RecordsAffected;
            return -1;
        }

        /// <summary>
        /// Executes the query, and returns the first column of the first row in the result set returned by the query. Extra columns or rows are ignored.
        /// </summary>
        /// <returns>The first column of the first row in the result set, or a null reference.</returns>
        public override object ExecuteScalar()
        {
            if (_disposed)
                throw new ObjectDisposedException(this.ToString());
            // Prepare handles the rest of this for us
            Prepare();
            // Returns the first column of the first row, or null when there are no rows. A null
            // here does not distinguish an empty result from a null value.
            using (SODataReader rdr = new SODataReader(this, CommandBehavior.SingleRow))
                if (rdr.Read())
                    return rdr.GetValue(0);
            return null;
        }

        /// <summary>
        /// Creates a prepared (or compiled) version of the command.
        /// </summary>
        public override void Prepare()
        {
            if (_disposed)
                throw new ObjectDisposedException(this.ToString());
            // Clear the isScalar indicator so the next time checking if the command is scalar returns the current value.
            _isScalar = null;
            
            // Text commands run exactly as written. Only StoredProcedure commands are rewritten
            // into an EXEC statement from their parameters.
            if (_cmdType == CommandType.StoredProcedure)
            {
                // This case is required to build the stored procedure SQL statement based on the stored proc and its parameters
                BuildStoredProcedureSql();
            }
        }

        /// <summary>
        /// Gets or sets how command results are applied to the DataRow when used by the <see cref="DbDataAdapter"/>.<see cref="DbDataAdapter.Update(DataSet)"/> method.
        /// </summary>
        /// <returns>One of the <see cref="UpdateRowSource" /> values.</returns>
        [DefaultValue(UpdateRowSource.FirstReturnedRecord)]
        public override UpdateRowSource UpdatedRowSource
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(this.ToString());
                return _update;
            }
            set
            {
                if (_disposed)
                    throw new ObjectDisposedException(this.ToString());
                _update = value;
            }
        }
        #endregion

        #region Internal properties and methods

        /// <summary>
        /// Builds a SmartObject-compatible (and SmartBox- selectively) SQL statement suitable for direct execution against the K2 SmartBroker. Statements are returned as "EXEC [Entity Name].[Method/Procedure Name] [Input Parameters]". Unlike standard SQL OUTPUT parameters (or otherwise accessible via SOParameter.Direction), SmartObjects do not support @Parameter Output.
        /// </summary>
        internal void BuildStoredProcedureSql()
        {
            if (_disposed)
                throw new ObjectDisposedException(this.ToString());
            
            // BuildStoredProcedureSql overwrites _cmdText with the generated EXEC statement, so
            // the text as the caller set it is kept in _cmdTextOriginal. On every later Prepare
            // the build starts again from that original. Without this, each call would wrap the
            // already built statement again. The CommandText setter empties _cmdTextOriginal, so
            // newly assigned text is captured on the next build.
            if (string.IsNullOrEmpty(_cmdTextOriginal))
                _cmdTextOriginal = _cmdText;
            else
                _cmdText = _cmdTextOriginal;

            // Empty text and text that already begins with EXEC (in any case) are left as they
            // are. Only a bare name such as "Entity.Method" is turned into a call statement.
            if ((_cmdText.Length > 0) && (!_cmdText.StartsWith("EXEC", StringComparison.OrdinalIgnoreCase)))
            {
                System.Text.StringBuilder sqlCmd = new System.Text.StringBuilder("EXEC ", 128);
                // Allow for the common convention [Database].[Entity] but maintain the ability to pass in only the Entity as well. Remove _all_ brackets as they can't and don't belong here.
                string[] spNameArray = System.Text.RegularExpressions.Regex.Split(StrUtils.RemoveQuotes(CommandText), "\\.");
                
                // Only the last two dot-separated parts are kept. For example, "Db.Entity.Method"
                // becomes "Entity" and "Method", which gives "EXEC Entity.Method".
                if (spNameArray.Length > 2)
                    spNameArray = new string[]{spNameArray[spNameArray.Length - 2], spNameArray[spNameArray.Length - 1]};
                
                // Where the Method or Stored Procedure is being called along with its encapsulating object...
                if (spNameArray.Length > 1)
                {
                    string entityName = StrUtils.RemoveQuotes(spNameArray[0]);
                    sqlCmd.Append(entityName);
                    sqlCmd.Append('.');
                    string methodAndParams = StrUtils.RemoveQuotes(spNameArray[1]);
                    sqlCmd.Append(methodAndParams);
                }
                // Where just the Method or Stored Procedure name is being called, use that.
                else if (spNameArray.Length == 1)
                {
                    sqlCmd.Append(spNameArray[0]);
                }
                else
                    return;
                
                if (Parameters.Count > 0)
                {
                    // This is the index of the first parameter that could start the argument list.
                    // Leading Output or ReturnValue parameters move it forward so the first input
                    // gets a space instead of a comma. With parameters Out, In, In it ends at 1:
                    // p=1 writes " @a=..." and p=2 writes ",@b=...". A non-input parameter after
                    // an input does not move it.
                    int firstParamIndex = 0;
                    for (int p = 0; p < Parameters.Count; p++)
                    {
                        // Only Input and InputOutput parameters are written into the statement.
                        // Other directions produce no text.
                        if (Parameters[p].Direction == ParameterDirection.Input || Parameters[p].Direction == ParameterDirection.InputOutput)
                        {
                            // first param detected and added - no commas to be had in this case, or an extra space for readability
                            if (p > firstParamIndex)
                                sqlCmd.Append(',');
                            else
                                sqlCmd.Append(' ');
                            // Our K2 Entity Methods/Procedures will throw an exception when it does not match a method. An extra '@' is not one of these cases.
                            string paramName = Parameters[p].ParameterName;
                            // A name given as "Id" or "@Id" is written as "@Id" either way.
                            if (!paramName.StartsWith("@"))
                                sqlCmd.Append('@');
                            sqlCmd.Append(paramName);
                            sqlCmd.Append('=');
                            // A null value is sent as the quoted string "NULL", not as a bare SQL
                            // NULL.
                            if (Parameters[p].IsNull)
                                sqlCmd.Append("\"NULL\"");
                            else if ( Parameters[p].IsImage || Parameters[p].IsFile )
                            {
                                string formResourcePath = string.Empty;
                                string temp = null;												
								// The path is appended in the finally block, so it is written even
								// when GetFileInfo throws, and the exception still propagates
								// afterward. If the path is empty, nothing follows the '=' sign.
								try
								{
									SOUtils.GetFileInfo(Parameters[p].Value, ref formResourcePath, ref temp);
								}
								finally
								{
									if(!string.IsNullOrEmpty(formResourcePath))
									{
										sqlCmd.Append('\'');
										sqlCmd.Append(formResourcePath.Replace("'", "''"));
										sqlCmd.Append('\'');
									}
								}
                            }
                            else
                            {
                                // Value.ToString() is called for every non-null, non-file
                                // parameter, so the value must be set whenever IsNull is false.
                                string value = Parameters[p].Value.ToString();
                                if (Parameters[p].IsBoolean)
                                {
                                    // always append "TRUE" or "FALSE" in this case, regardless of what the "yes" or "true" "1" and "0" values are.
                                    sqlCmd.Append('\'');
                                    // Lowercasing uses the current culture. Any text that is not
                                    // one of the listed forms, for example "2" or "on", is written
                                    // as 'False'.
                                    switch (value.ToLower(CultureInfo.CurrentCulture))
                                    {
                                        case "0":
                                        case "false":
                                        case "no":
                                            sqlCmd.Append("False");
                                            break;
                                        case "1":
                                        case "true":
                                        case "yes":
                                            sqlCmd.Append("True");
                                            break;
                                        default:
                                            sqlCmd.Append("False");
                                            break;
                                    }
                                    sqlCmd.Append('\'');
                                }
                                else if (Parameters[p].IsNumeric)
                                    sqlCmd.Append(value);
                                else
                                {
                                    // Single quotes are doubled inside the literal. For example,
                                    // O'Brien becomes 'O''Brien'.
                                    sqlCmd.Append('\'');
                                    sqlCmd.Append(value.Replace("'", "''"));
                                    sqlCmd.Append('\'');
                                }

                            }
                        }
                        // If, after adding one or more arguments, the first argument encountered is an OUTPUT, increment the firstParamIndex to account for the added argument(s).
                        else
                            if (p == firstParamIndex)
                                firstParamIndex++;
                    }
                }

                // Example result: "Entity.Method" with @Id=5 (numeric) and Name="a" gives "EXEC
                // Entity.Method @Id=5,@Name='a'".
                _cmdText = sqlCmd.ToString();
            }
        }

        /// <summary>
        /// Gets a value indicating whether the command is supported for execution, as determined by the SOCommand's attribute for SchemaOnly.
        /// </summary>
        internal bool IsExecutable
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(this.ToString());
                // A command whose Behavior includes SchemaOnly reports itself as not executable.
                // Every other behavior combination is executable.
                if ((this.Behavior & CommandBehavior.SchemaOnly) == 0)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the command is scalar, as determined by the presence of certain required (or more accurately: not excluded) SOCommand attributes.
        /// </summary>
        internal bool IsScalar
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(this.ToString());
                
                // The value is cached until Prepare or Dispose resets it. Prepare clears it so
                // that a changed Behavior or object cache is picked up on the next execution.
                if(_isScalar != null)
                    return (bool)_isScalar;

                // Single Record
                if ((Behavior & CommandBehavior.SingleResult) == 0)
                {
                    _isScalar = true;
                    return (bool)_isScalar;
                }

                // Single Row
                if ((Behavior & CommandBehavior.SingleRow) == 0)
                {
                    _isScalar = true;
                    return (bool)_isScalar;
                }

                // A single cached SmartObject whose method to execute is a scalar method.
                if (_connection.ObjectCache.Count == 1)
                {
                    // This requires a non-null connection. The method is treated as scalar only
                    // when exactly one SmartObject is cached and its MethodToExecute is a scalar
                    // method.
                    foreach (KeyValuePair<string, SourceCode.SmartObjects.Client.SmartObject> kvp in _connection.ObjectCache)
                    {
                        SourceCode.SmartObjects.Client.SmartObject smo = kvp.Value;
                        if (smo != null && SOUtils.IsScalarMethod(smo, smo.MethodToExecute))
                        {
                            _isScalar = true;
                            return (bool)_isScalar;
                        }
                    }
                }

                // No rule matched, so the command is cached as not scalar.
                _isScalar = false;
                return (bool)_isScalar;
            }
        }

        /// <summary>
        /// Creates a new SOCommand that is a copy of the current instance.
        /// </summary>
        /// <returns>A new SOCommand that is a copy of this instance.</returns>
        public object Clone()
        {
            if (_disposed)
                throw new ObjectDisposedException(this.ToString());
            return new SOCommand(this);
        }

        /// <summary>
        /// Releases the resources used by the SOCommand.
        /// </summary>
        /// <param name="disposing">Indicating whether the Dispose method was called explicitly by user code (true) or whether the resources are being released implicitly by the runtime (false).</param>
        protected override void Dispose(bool disposing)
        {
            // A second Dispose only forwards to the base class. The fields are already cleared,
            // and the parameter collection is not disposed again.
            if (_disposed)
            {
                base.Dispose(disposing);
                return;
            }

            try
            {
                // The parameter collection is disposed only on an explicit Dispose. The references
                // are dropped in both cases.
                if (disposing)
                {
                    if (_parameterCollection != null)
                        _parameterCollection.Dispose();
                }
                _isScalar = null;
                _cmdText = null;
                _cmdTextOriginal = null;
                _connection = null;
                _parameterCollection = null;
                _transaction = null;
            }
            finally
            {
                base.Dispose(disposing);
            }

            // This is set only after the base Dispose returns. If that call throws, the command is
            // not marked disposed.
            _disposed = true;
        }
        #endregion

        /// <summary>
        /// The type of K2 system command of this SOCommand. Setting this property automatically sets the CommandText property.
        /// </summary>  
        public enum SOCommandType
        {
            /// <summary>
            /// An empty SourceCode.Data.SmartObjectsClient.SOCommand.SOCommandType indicates an uninitialized system command.
            /// </summary>        
            Empty,
            /// <summary>
            /// Retrieves all categories stored in K2 as rows. Call no input parameters. No input parameters are needed as there is no (documented) way to filter this set. Results should be rare, numbering in the hundreds in most K2 environments.
            /// </summary>
            GetAllCategories,
            /// <summary>
            /// Retrieves all methods defined for a particular business entity. Call with @SmartObjectName as an input parameter. Results are quite numerous depending on how the SmartObject was defined. On the order of 4 methods per Property generally. A typical entity, such as an Org or Role Chart can contain 2000 methods.
            /// </summary>
            GetAllMethods,
            /// <summary>
            /// Returns all SmartObjects, along with their various properties. 
            /// </summary>
            GetAllObjects,
            /// <summary>
            /// Retrieves all properties for a business entity. Call with @SmartObjectName as an input parameter.
            /// </summary>
            GetAllProperties,
            /// <summary>
            /// Retrieves all relationships between entities stored in K2. Note that these are not the SmartObject-level Related Fields or the Associations they manifest as, but the underlying data model or schema relationships stored in the core K2 database.
            /// </summary>
            GetAllRelatedObjects,
            /// <summary>
            /// This stored procedure returns a list of methods defined for a business entity. Call with @SmartObjectName as an input parameter.
            /// </summary>
            GetListMethods,
            /// <summary>
            /// This stored procedure returns the parameters of a given method. Returns required input parameters along with their types. Call with @SmartObjectName and @MethodName as input parameters.
            /// </summary>
            GetMethodInputs,
            /// <summary>
            /// Returns the required output parameters of a specific method. Call with @SmartObjectName and @MethodName as input parameters.
            /// </summary>
            GetMethodOutputs,
            /// <summary>
            /// Returns Boolean values for whether each input parameter is required to be passed a value in order for the method to be invoked. Call with @SmartObjectName and @MethodName as input parameters.
            /// </summary>
            GetMethodRequireds,
            /// <summary>
            /// Returns the method type of a K2 method. K2 method types are defined in a separate stored procedure or by SourceCode.SmartObjects.Management.SmartObject.Methods[].Type.
            /// </summary>
            GetMethodType,
            /// <summary>
            /// Returns the methods that can be used for message sets. Call with @SmartObjectName as an input parameter.
            /// </summary>
            GetRelatedObjects,
            /// <summary>
            /// This stored procedure returns the methods that can be used for scalar operations. Call with @SmartObjectName as an input parameter.
            /// </summary>
            GetScalarMethods
        }
    }
}
