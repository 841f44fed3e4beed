/*
 * Loads, creates (singly or in bulk), updates or inserts, deletes and lists rows of one object's
 * SQL table. Each operation opens a Dac from _dacSettings and runs its work through
 * ExecuteInTransactionScope, which commits only when the work finishes without throwing. SQL text
 * and parameters come from the query builder. When the object has security mappings, a reader of
 * (property name, XML id list) rows decides whether the values involved are permitted. Failures
 * set ServicePackage.IsSuccessful to false and add a resource message, so ServicePackage must be
 * assigned before any operation runs; results come back through ref or out DataTables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using System.Xml.XPath;
using System.Globalization;
using System.Text;
using SourceCode.Data;
using SourceCode.Data.DacClient;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services
{
	namespace SmartBox
	{
		internal class ServiceObjectInstanceStore
		{
			private const string HostServerSourceName = "HostServerDB";
			/// <summary>
			/// Cached database compatibility level, shared by every instance; 0 means it has not
			/// been read yet, and IncludeHeader fills it on first use.
			/// </summary>
			private static int sqlver;

			private DacSettings _dacSettings;
			private string _objectName;
			private string _tableName;
			private string _autoNumberRowName;
			private string _autoGuidRowName;
			private QueryBuilderHelper _queryBuilder;
			private bool _throwLoadError;
			private bool _throwCreateError;
			private string _username;

			/// <summary>
			/// Receives every success flag and error message these operations produce; Create also
			/// reads its bulk input table and Delete its result table, so it must be set before any
			/// call.
			/// </summary>
			internal ServicePackage ServicePackage;

			/// <summary>
			/// Wraps the bare connection string in a DacSettings and defers to the main
			/// constructor.
			/// </summary>
			internal ServiceObjectInstanceStore(string sqlConnection, string objectName, string autoNumberRowName, string autoGuidRowName, string username, SBMappings sbTypes, bool differentSQLServer)
				: this(new DacSettings() { ConnectionString = sqlConnection }, objectName, autoNumberRowName, autoGuidRowName, username, sbTypes, differentSQLServer)
			{
			}

			internal ServiceObjectInstanceStore(DacSettings dacSettings, string objectName, string autoNumberRowName, string autoGuidRowName, string username, SBMappings sbTypes, bool differentSQLServer)
			{
				_dacSettings = dacSettings;
				_objectName = objectName;
				_autoNumberRowName = autoNumberRowName;
				_autoGuidRowName = autoGuidRowName;
				_queryBuilder = new SqlQueryBuilderHelper(sbTypes, differentSQLServer);
				_username = username;

				// The table name is resolved once here from the object name, and every later query
				// uses it, so changing ObjectName afterwards does not change the table that is
				// used.
				_tableName = _queryBuilder.GetObjectTableName(_objectName, _dacSettings);
			}


			internal string ObjectName
			{
				get { return _objectName; }
				set { _objectName = value; }
			}

			internal string AutoNumberRowName
			{
				get { return _autoNumberRowName; }
				set { _autoNumberRowName = value; }
			}

			/// <summary>
			/// Only a setter exists; when true, Read reports an error if no row matches the ids
			/// instead of silently returning an empty table.
			/// </summary>
			internal bool ThrowLoadError
			{
				set
				{
					_throwLoadError = value;
				}
			}


			internal bool ThrowCreateError
			{
				get
				{
					return _throwCreateError;
				}
				set
				{
					_throwCreateError = value;
				}
			}


			/// <summary>
			/// Loads the single row matching idProperties into dataTable, adding one column per
			/// reader field. If the object has security mappings, the row is then checked against
			/// them and removed when it fails. When no row matches, the table is left empty and an
			/// error is reported only if ThrowLoadError was set.
			/// </summary>
			internal void Read(List<Property> idProperties, List<Property> allProperties, ref DataTable dataTable)
			{
				// A ref parameter cannot be used inside an anonymous method, so the table is
				// copied to a local that the delegate captures and is assigned back at the end.
				var dataTableLocal = dataTable;
				using (var dac = _dacSettings.Create())
				{
					ExecuteInTransactionScope(dac, AmbientTransactionOption.Default, delegate (IReliableDbTransaction x)
					{
						using (var loadCommand = dac.CreateCommand())
						using (var securityCommand = dac.CreateCommand())
						using (var objectMappingsCommand = dac.CreateCommand())
						{
							loadCommand.CommandText = _queryBuilder.SelectEntry(idProperties, allProperties, _tableName, loadCommand, _username);

							_queryBuilder.GetSecurityUserMappings(_username, _objectName, securityCommand);
							_queryBuilder.CheckForObjectMappings(_objectName, objectMappingsCommand);

							// The returns inside this delegate leave only the delegate, so the
							// transaction still commits and the assignment back to dataTable still
							// runs.
							using (var reader = loadCommand.ExecuteReader())
							{
								// Only the first row is read, so at most one row is ever loaded
								// even if several match.
								if (reader.Read())
								{
									for (int i = 0; i < reader.FieldCount; i++)
									{
										dataTableLocal.Columns.Add(reader.GetName(i));
									}
									dataTableLocal.TableName = _objectName;
									var row = dataTableLocal.NewRow();
									for (int i = 0; i < reader.FieldCount; i++)
									{
										row[i] = reader.GetValue(i);
									}
									dataTableLocal.Rows.Add(row);
									// The load reader is closed before the mapping count and
									// security queries run on the same connection.
									reader.Close();
									try
									{
										if (objectMappingsCommand.ExecuteScalar<int>() > 0)
										{
											using (var readerSecurity = securityCommand.ExecuteReader())
											{
												bool hasRows = false;
												while (readerSecurity.Read())
												{
													hasRows = true;
													string name = readerSecurity.GetString(0);
													string value = readerSecurity.GetValue(1).ToString();
													XmlDocument xmlDocument = new XmlDocument();
													xmlDocument.LoadXml(value);
													XPathNavigator xPathNav = xmlDocument.CreateNavigator();
													bool notAllowed = false;

													// For each mapping row, the loaded value for the
													// named column is compared case-insensitively with
													// each listed id. A match keeps the row; otherwise
													// an error is recorded and the table is emptied. For
													// example, a stored value of "North" passes against
													// the list North, South, while "East" clears the
													// table.
													foreach (XPathNavigator id in xPathNav.Select("/ids/id"))
													{
														if (dataTableLocal.Rows[0][name].ToString().ToLower().Equals(id.Value.ToLower()))
														{
															notAllowed = true;
															break;
														}
													}

													if (!notAllowed)
													{
														ServicePackage.IsSuccessful = false;

														string[] s = { name, dataTableLocal.Rows[0][name].ToString() };
														ServicePackage.ServiceMessages.Add(GetErrorMessage("Load", "InvalidSecurityValue", s));

														dataTableLocal.Rows.Clear();
													}
												}
												// A mapped object with no security rows for this
												// user is treated as having no allowed values, so
												// the row is withheld.
												if (!hasRows)
												{
													ServicePackage.IsSuccessful = false;
													string[] objectName = { _objectName };
													ServicePackage.ServiceMessages.Add(GetErrorMessage("Load", "InvalidSecurityValueList", objectName));
													dataTableLocal.Rows.Clear();
												}
											}
										}
										return;
									}
									catch
									{
										dataTableLocal.Rows.Clear();
										return;
									}
								}
								else if (_throwLoadError)
								{
									ServicePackage.IsSuccessful = false;
									ServicePackage.ServiceMessages.Add(GetErrorMessage("Load", "ObjectWithIdDoesNotExist", null));
								}
								return;
							}
						}
					});
				}
				dataTable = dataTableLocal;
			}

			/// <summary>
			/// Inserts either the whole bulk input table or one object built from allProperties,
			/// once the security mappings allow the given values. For single inserts it writes any
			/// generated GUID and auto number into dt as one row.
			/// </summary>
			internal void Create(List<Property> idProperties, List<Property> allProperties, bool hasAutoNumber, bool insertAutoNumber, bool hasAutoGuid, bool insertAutoGuid, ref DataTable dt)
			{
				var dtLocal = dt;
				using (var dac = _dacSettings.Create())
				{
					ExecuteInTransactionScope(dac, AmbientTransactionOption.Default, delegate (IReliableDbTransaction x)
					{
						using (var createCommand = dac.CreateCommand())
						using (var existsCommand = dac.CreateCommand())
						using (var securityCommand = dac.CreateCommand())
						using (var objectMappingsCommand = dac.CreateCommand())
						{
							_queryBuilder.GetSecurityUserMappings(_username, _objectName, securityCommand);
							_queryBuilder.CheckForObjectMappings(_objectName, objectMappingsCommand);

							// A count above zero means the object has security mappings; with
							// none, every create is allowed.
							int objectMappings = objectMappingsCommand.ExecuteScalar<int>();
							bool allowed = true;

							if (objectMappings > 0)
							{
								using (var reader = securityCommand.ExecuteReader())
								{
									allowed = SeeIfAllowedBySecurityMappings(allProperties, reader, "Create");
									reader.Close();
								}
							}

							if (allowed)
							{
								if (ServicePackage.HasBulkInputTable)
								{
									RowCopyOptions rowCopyOptions = new RowCopyOptions();
									// KeepIdentity is chosen only when no Number property is null
									// in any bulk row, so values supplied by the caller are copied
									// as they are. For example, if one row lacks a value in a
									// Number column, the database generates identities for the
									// whole copy.
									if (allProperties
										.Where(i => i.SoType == SoType.Number)
										.SelectMany(i => ServicePackage.BulkInputTable.AsEnumerable(), (i, c) => new { Property = i, Row = c })
										.Where(c => c.Row.Field<long?>(c.Property.Name) == null).Select(c => c.Row.Field<long?>(c.Property.Name)).Count() == 0)

									{
										rowCopyOptions = RowCopyOptions.KeepIdentity;
									}

									// Each null cell of a GUID property in the bulk table is
									// filled with a new GUID before copying; this changes
									// ServicePackage.BulkInputTable itself.
									foreach (var dr in allProperties
										.Where(i => i.SoType == SoType.GUID)
										.SelectMany(i => ServicePackage.BulkInputTable.AsEnumerable(), (i, c) => new { Property = i, Row = c })
										.Where(c => c.Row.Field<Guid?>(c.Property.Name) == null)
										.Select(c => new { Row = c.Row, ColumnName = c.Property.Name }))
									{
										dr.Row.SetField(dr.ColumnName, Guid.NewGuid());
									}

									BulkInsert(ServicePackage.BulkInputTable, _tableName, _dacSettings, rowCopyOptions);
								}
								else //Single input
								{
									// With no generated keys, the ids come from the caller.
									// createCommand counts existing rows with those ids and
									// existsCommand holds the insert; the insert runs only when
									// the count is zero.
									if (!hasAutoNumber && !hasAutoGuid)
									{
										//These are the checks for client side generated ids
										createCommand.CommandText = _queryBuilder.SelectNoOfEntries(idProperties, _tableName, createCommand, _username);
										existsCommand.CommandText = _queryBuilder.InsertEntry(allProperties, _tableName, existsCommand, _username);


										int retVal = createCommand.ExecuteScalar<int>();

										if (retVal.Equals(0))
										{
											int retVal2 = existsCommand.ExecuteNonQuery();
											if (retVal2.Equals(0))
											{
												// Throwing here makes ExecuteInTransactionScope skip
												// the commit, so nothing from this call is
												// committed.
												throw new Exception("No objects were created.");
											}
										}
										else
										{
											ServicePackage.IsSuccessful = false;
											ServicePackage.ServiceMessages.Add(GetErrorMessage("Create", "ObjectWithIdExists", null), MessageSeverity.Error);
											return;
										}
									}
									else
									{
										// When the caller supplies the auto number, or supplies
										// ids alongside an auto GUID, a duplicate check runs first
										// and the create stops with an error if a row already
										// exists.
										if (insertAutoNumber || (insertAutoGuid && idProperties.Count > 0))
										{
											createCommand.CommandText = _queryBuilder.SelectNoOfEntries(idProperties, _tableName, createCommand, _username);
											if (createCommand.ExecuteScalar<int>() > 0)
											{
												ServicePackage.IsSuccessful = false;
												ServicePackage.ServiceMessages.Add(GetErrorMessage("Create", "ObjectWithIdExists", null), MessageSeverity.Error);
												return;
											}
										}

										string guid = Guid.NewGuid().ToString();
										string tmpAutoNumber = string.Empty;
										string autoGuidName = string.Empty;

										// The GUID column name falls back to the auto number row
										// name when no separate GUID row name is set. Unless the
										// caller inserts the GUID, the new GUID overwrites that
										// property's value or is added as a new GUID property,
										// which changes the caller's list.
										if (hasAutoGuid)
										{
											if (!String.IsNullOrEmpty(_autoGuidRowName))
											{
												autoGuidName = _autoGuidRowName;
											}
											else
											{
												autoGuidName = _autoNumberRowName;
											}

											bool autoGuidFound = false;
											if (!insertAutoGuid)
											{
												for (int loop = 0; loop < allProperties.Count; loop++)
												{
													if (allProperties[loop].Name == autoGuidName)
													{
														allProperties[loop].Value = guid;
														autoGuidFound = true;
														break;
													}
												}
												if (!autoGuidFound)
												{
													Property propertyAutoGuid = new Property(autoGuidName);
													propertyAutoGuid.SoType = SoType.GUID;
													propertyAutoGuid.Value = guid;

													allProperties.Add(propertyAutoGuid);
												}
											}
										}

										// Three insert forms are used: one returning the generated
										// auto number as a string, one inserting a caller-supplied
										// identity value, and a plain insert for all other cases.
										if (hasAutoNumber && !insertAutoNumber)
										{
											existsCommand.CommandText = _queryBuilder.InsertEntryReturnId(allProperties, _tableName, existsCommand, _username);
											tmpAutoNumber = existsCommand.ExecuteScalar<string>();
										}
										else if (hasAutoNumber & insertAutoNumber)
										{
											existsCommand.CommandText = _queryBuilder.InsertEntryIdentity(allProperties, _tableName, existsCommand, _username);
											existsCommand.ExecuteNonQuery();
										}
										else
										{
											existsCommand.CommandText = _queryBuilder.InsertEntry(allProperties, _tableName, existsCommand, _username);
											existsCommand.ExecuteNonQuery();
										}

										// Columns are added only for values the database or this
										// method generated, and a row is added only when at least
										// one such column exists. Otherwise dt stays without
										// columns or rows.
										if (hasAutoGuid && !insertAutoGuid)
										{
											dtLocal.Columns.Add(autoGuidName);
										}

										if (!string.IsNullOrEmpty(tmpAutoNumber))
										{
											dtLocal.Columns.Add(_autoNumberRowName);
										}

										if (dtLocal.Columns.Count > 0)
										{
											DataRow dr = dtLocal.NewRow();
											if (hasAutoGuid && !insertAutoGuid)
											{
												dr[autoGuidName] = guid;
											}

											if (!string.IsNullOrEmpty(tmpAutoNumber))
											{
												dr[_autoNumberRowName] = tmpAutoNumber;
											}

											dtLocal.Rows.Add(dr);

											dtLocal.TableName = _tableName;
										}
									}
								}
							}
						}
					});
				}
				dt = dtLocal;
			}





			/// <summary>
			/// Updates the row matching idProperties, or creates it when none exists. All three
			/// property lists are merged so the security check covers every value being written.
			/// </summary>
			internal void Update(List<Property> idProperties, List<Property> otherProperties
				, List<Property> deleteProperties, bool hasAutoNumber, bool insertAutoNumber, bool hasAutoGuid, bool insertAutoGuid, ref DataTable result)
			{
				var resultLocal = result;
				List<Property> allProperties = new List<Property>();
				allProperties.AddRange(idProperties);
				allProperties.AddRange(otherProperties);
				allProperties.AddRange(deleteProperties);

				using (var dac = _dacSettings.Create())
				{
					ExecuteInTransactionScope(dac, AmbientTransactionOption.Default, delegate (IReliableDbTransaction x)
					{
						using (var selectCommand = dac.CreateCommand())
						using (var selectCommandInner = dac.CreateCommand())
						using (var updateCommand = dac.CreateCommand())
						using (var securityCommand = dac.CreateCommand())
						using (var objectMappingsCommand = dac.CreateCommand())
						{
							_queryBuilder.GetSecurityUserMappings(_username, _objectName, securityCommand);
							_queryBuilder.CheckForObjectMappings(_objectName, objectMappingsCommand);

							int objectMappings = objectMappingsCommand.ExecuteScalar<int>();
							bool allowed = true;

							if (objectMappings > 0)
							{
								using (var reader = securityCommand.ExecuteReader())
								{
									allowed = SeeIfAllowedBySecurityMappings(allProperties, reader, "Update");
									reader.Close();
								}
							}

							if (allowed)
							{
								int retVal = 0;
								DataTable originalResult = null;

								// With no id properties, no lookup runs and retVal stays 0, so
								// control goes to the create path below.
								if (idProperties.Count > 0)
								{
									// The current row is read so that security can be checked
									// against the stored values and not only the incoming ones.
									selectCommand.CommandText = _queryBuilder.SelectEntry(idProperties, null, _tableName, selectCommand, _username);

									using (var reader = selectCommand.ExecuteReader())
									{
										if (reader.Read())
										{
											originalResult = new DataTable(_objectName);
											for (int i = 0; i < reader.FieldCount; i++)
											{
												originalResult.Columns.Add(reader.GetName(i));
											}

											var row = originalResult.NewRow();
											for (int i = 0; i < reader.FieldCount; i++)
											{
												row[i] = reader.GetValue(i);
											}
											originalResult.Rows.Add(row);

											retVal = 1;
										}
										else
										{
											retVal = 0;
										}
										reader.Close();
									}
								}

								// Values are checked against the stored row, so a user cannot
								// change a row whose current security values are outside their id
								// list, even if the new values would pass. The update runs only
								// when there is something to set or clear.
								if (retVal == 1 && (otherProperties.Count > 0 || deleteProperties.Count > 0))
								{
									if (objectMappings > 0)
									{
										// The security command is run a second time here, because
										// SeeIfAllowedBySecurityMappings has already used and
										// closed its first reader.
										using (var readerSecurity = securityCommand.ExecuteReader())
										{
											bool hasRows = false;
											while (readerSecurity.Read())
											{
												hasRows = true;
												string name = readerSecurity.GetString(0);
												string value = readerSecurity.GetValue(1).ToString();
												XmlDocument xmlDocument = new XmlDocument();
												xmlDocument.LoadXml(value);
												XPathNavigator xPathNav = xmlDocument.CreateNavigator();
												bool exists = false;
												foreach (XPathNavigator id in xPathNav.Select("/ids/id"))
												{
													if (originalResult.Rows[0][name].ToString().ToLower().Equals(id.Value.ToLower()))
													{
														exists = true;
													}
												}

												if (!exists)
												{
													ServicePackage.IsSuccessful = false;
													string[] s = { name, originalResult.Rows[0][name].ToString() };

													ServicePackage.ServiceMessages.Add(GetErrorMessage("Update", "InvalidSecurityValueChange", s));
													// Returning leaves the update unexecuted, but the
													// transaction still commits because no exception was
													// thrown.
													return;
												}
											}
											if (!hasRows)
											{
												ServicePackage.IsSuccessful = false;
												string[] objectName = { _objectName };
												ServicePackage.ServiceMessages.Add(GetErrorMessage("Update", "InvalidSecurityValueList", objectName));
												return;
											}
											readerSecurity.Close();
										}
									}

									updateCommand.CommandText = _queryBuilder.UpdateEntry(idProperties, otherProperties, deleteProperties, _tableName, updateCommand, _username);
									retVal = updateCommand.ExecuteNonQuery();
									return;
								}

								if (retVal == 0)
								{
									// A missing row is created unless the caller inserts the auto
									// number and sends nothing besides ids; that case is skipped
									// without an error.
									if (!insertAutoNumber || otherProperties.Count != 0 || deleteProperties.Count != 0)
									{
										Create(idProperties, allProperties, hasAutoNumber, insertAutoNumber, hasAutoGuid, insertAutoGuid, ref resultLocal);
									}
								}
							}
						}
					});
				}
				result = resultLocal;
			}

			/// <summary>
			/// Deletes rows by id. When security mappings exist, the current row is read first so
			/// that its stored values can be checked. The delete text is extended with a WHERE
			/// built from ServicePackage.ResultTable.
			/// </summary>
			internal void Delete(List<Property> idProperties)
			{
				using (var dac = _dacSettings.Create())
				{
					ExecuteInTransactionScope(dac, AmbientTransactionOption.Default, delegate (IReliableDbTransaction x)
					{
						using (var command = dac.CreateCommand())
						using (var securityCommand = dac.CreateCommand())
						using (var objectMappingsCommand = dac.CreateCommand())
						using (var selectCommand = dac.CreateCommand())
						{
							command.CommandText = _queryBuilder.DeleteEntry(idProperties, _tableName, command, _username);

							_queryBuilder.GetSecurityUserMappings(_username, _objectName, securityCommand);
							_queryBuilder.CheckForObjectMappings(_objectName, objectMappingsCommand);

							selectCommand.CommandText = _queryBuilder.SelectEntry(idProperties, null, _tableName, selectCommand, _username);

							int objectMappings = objectMappingsCommand.ExecuteScalar<int>();
							bool allowed = true;
							int found = 0;

							if (objectMappings > 0)
							{
								// The stored row's columns become Property objects, so the shared
								// mapping check can compare stored values in the same way it
								// compares incoming ones.
								List<Property> dataProperties = new List<Property>();

								using (var reader = selectCommand.ExecuteReader())
								{
									if (reader.Read())
									{
										for (int i = 0; i < reader.FieldCount; i++)
										{
											Property property = new Property();
											property.Name = reader.GetName(i);
											property.Value = reader.GetValue(i);
											dataProperties.Add(property);
										}
										found = 1;
									}
									reader.Close();
								}

								using (var readerSecurity = securityCommand.ExecuteReader())
								{
									// If no row was found, dataProperties is empty, and every
									// mapping row then fails, which denies the delete.
									allowed = SeeIfAllowedBySecurityMappings(dataProperties, readerSecurity, "Delete");
									readerSecurity.Close();
								}
							}

							if (allowed)
							{
								// With mappings, the delete runs only when the row was found.
								// Without mappings, it runs without looking the row up.
								if (objectMappings == 0 || found > 0)
								{
									command.CommandText = command.CommandText + GetWhereClauseFromTable();
									command.ExecuteNonQuery();
								}
							}

							// The not-found error is reported only when the mapping count is
							// exactly 1; with no mappings, found stays 0 and nothing is reported.
							if (objectMappings == 1 && found.Equals(0))
							{
								ServicePackage.IsSuccessful = false;
								ServicePackage.ServiceMessages.Add(GetErrorMessage("Delete", "ObjectWithIdDoesNotExist", null), MessageSeverity.Error);
							}
						}
					});
				}
			}

			/// <summary>
			/// Builds an extra WHERE clause with one IN list per column of
			/// ServicePackage.ResultTable, joined by AND, and returns an empty string when that
			/// table is null or has no rows. For example, column Id with rows 1 and 2 gives WHERE,
			/// then [Id] IN ( followed by '1','2').
			/// </summary>
			string GetWhereClauseFromTable()
			{
				StringBuilder whereClause = new StringBuilder();
				string AND = string.Empty;

				if (ServicePackage.ResultTable != null && ServicePackage.ResultTable.Rows.Count > 0)
				{
					whereClause.AppendLine("WHERE");

					foreach (DataColumn col in ServicePackage.ResultTable.Columns)
					{
						// Column names are bracketed with any ] doubled, and values are
						// single-quoted with any ' doubled, so every value is compared as a string
						// literal.
						whereClause.AppendLine(string.Format("{0} {1} IN (", AND, "[" + col.ColumnName.Replace("]", "]]") + "]"));

						foreach (DataRow row in ServicePackage.ResultTable.Rows)
						{
							whereClause.Append(string.Format("'{0}',", row[col].ToString().Replace("'", "''")));
						}

						// The trailing comma after the last value becomes the closing parenthesis
						// of the IN list.
						whereClause.Replace(",", ")", whereClause.Length - 1, 1);
						AND = "\r\nAND";
					}
				}
				return whereClause.ToString();
			}

			/// <summary>
			/// Runs a list query and returns true when the query is handed back as a SqlExecute
			/// description instead of being executed. In that case dt is null; otherwise the rows
			/// are loaded into dt. Out parameters are set through locals because the delegate
			/// cannot capture them.
			/// </summary>
			internal bool GetList(string filter, List<Property> OutputProperties, out DataTable dt, out SqlExecute sqlExecute)
			{
				bool isSqlExecute = false;
				DataTable dtLocal = null;
				SqlExecute sqlExecuteLocal = null;
				using (var dac = _dacSettings.Create())
				{
					ExecuteInTransactionScope(dac, AmbientTransactionOption.Default, delegate (IReliableDbTransaction x)
					{
						using (var listCommand = dac.CreateCommand())
						using (var securityCommand = dac.CreateCommand())
						using (var objectMappingsCommand = dac.CreateCommand())
						{
							_queryBuilder.GetSecurityUserMappings(_username, _objectName, securityCommand);
							_queryBuilder.CheckForObjectMappings(_objectName, objectMappingsCommand);

							int objectMappings = objectMappingsCommand.ExecuteScalar<int>();
							IDataReader reader = null;

							if (objectMappings > 0)
							{
								// The security reader is passed to SelectList only when mappings
								// exist; a null reader means no row restriction.
								reader = securityCommand.ExecuteReader();
							}
							DacParameterCollection parameters;
							StringBuilder list = new StringBuilder();
							// SelectList returns empty text when the allowed values leave nothing
							// to query. That is reported below as an empty security value list.
							list.Append(_queryBuilder.SelectList(filter, OutputProperties, _tableName, listCommand, reader, out isSqlExecute, out parameters));
							if (reader != null)
							{
								reader.Close();
								reader.Dispose();
							}

							if (list.Length > 0)
							{
								if (isSqlExecute)
								{
									dtLocal = null;
									// Server, credentials and integrated-security setting are
									// taken from the connection string so that the query can be
									// run elsewhere, with the collected parameters attached.
									var builder = new SqlConnectionStringBuilder(_dacSettings.ConnectionString);

									sqlExecuteLocal = new SqlExecute();
									sqlExecuteLocal.ServerName = builder.DataSource;
									sqlExecuteLocal.Provider = "SQLOLEDB";
									sqlExecuteLocal.UserID = builder.UserID;
									sqlExecuteLocal.Password = builder.Password;
									sqlExecuteLocal.IntegratedSecurity = builder.IntegratedSecurity.ToString();
									sqlExecuteLocal.SqlQuery = list.ToString();
									sqlExecuteLocal.Parameters.AddRange(parameters.ToSqlParameterCollection());
									sqlExecuteLocal.DifferentSQLServer = _queryBuilder.DifferentSQLServer;
								}
								else
								{
									dtLocal = new DataTable();
									sqlExecuteLocal = null;

									// The session header must go into the same builder and command
									// that execute, because it adds the username parameter to
									// listCommand.
									PrependSessionHeader(list, listCommand, _username);

									listCommand.CommandText = list.ToString();
									using (var readDataTable = listCommand.ExecuteReader())
									{
										dtLocal.Load(readDataTable);
										dtLocal.TableName = _objectName;
										// The invariant culture keeps the table's string
										// comparisons and formatting the same whatever the
										// server's culture is.
										dtLocal.Locale = CultureInfo.InvariantCulture;
									}

								}
							}
							else
							{
								dtLocal = null;
								sqlExecuteLocal = null;
								ServicePackage.IsSuccessful = false;
								string[] objectName = { _objectName };
								ServicePackage.ServiceMessages.Add(GetErrorMessage("GetList", "InvalidSecurityValueList", objectName));
							}
						}
					});
				}
				dt = dtLocal;
				sqlExecute = sqlExecuteLocal;
				return isSqlExecute;
			}

			/// <summary>
			/// Returns true only when the user has at least one mapping row and every row's named
			/// property has a value matching, case-insensitively, one id in that row's XML. The
			/// first failing row records an error and returns false. For example, a row for Region
			/// listing North and South allows Region "north"; a missing or null Region, or an empty
			/// id list, is denied.
			/// </summary>
			private bool SeeIfAllowedBySecurityMappings(List<Property> allProperties, IDataReader reader, string methodName)
			{
				bool hasRows = false;

				while (reader.Read())
				{
					hasRows = true;
					string name = reader.GetString(0);
					string value = reader.GetValue(1).ToString();
					XmlDocument xmlDocument = new XmlDocument();
					xmlDocument.LoadXml(value);
					XPathNavigator xPathNav = xmlDocument.CreateNavigator();

					bool notAllowed = true;
					Property propertyTmp = null;

					foreach (XPathNavigator id in xPathNav.Select("/ids/id"))
					{
						foreach (Property property in allProperties)
						{
							if (property.Name == name)
							{
								propertyTmp = property;
								if (property.Value != null && property.Value.ToString().ToLower().Equals(id.Value.ToLower()))
								{
									notAllowed = false;
								}
								// The loop stops at the first property with the mapping's name, so
								// only that property is compared when names repeat.
								break;
							}
						}
					}

					if (notAllowed)
					{
						ServicePackage.IsSuccessful = false;

						string[] s = { name, (propertyTmp != null && propertyTmp.Value != null) ? propertyTmp.Value.ToString() : string.Empty };
						ServicePackage.ServiceMessages.Add(GetErrorMessage(methodName, "InvalidSecurityValueChange", s));

						return false;
					}
				}
				if (!hasRows)
				{
					ServicePackage.IsSuccessful = false;
					string[] objectName = { _objectName };
					ServicePackage.ServiceMessages.Add(GetErrorMessage(methodName, "InvalidSecurityValueList", objectName));
					return false;
				}
				else
				{
					return true;
				}
			}

			private string CreateSqlComparison(string variable, string comparisonOperator, string prefix, string suffix, XPathNavigator valueElem)
			{
				switch (comparisonOperator.ToLowerInvariant())
				{
					case "equal":
						return "=" + variable;
					case "greaterthan":
						return ">" + variable;
					case "lessthan":
						return "<" + variable;
					case "greaterthanorequal":
						return ">=" + variable;
					case "lessthanorequal":
						return "<=" + variable;
					// Like keeps the same operator but moves the wildcard into the value element.
					// For example, a prefix of % with an empty suffix turns value abc into %abc
					// and returns like @p. Any other combination of prefix and suffix returns an
					// empty string.
					case "like":
						if (string.IsNullOrEmpty(prefix) && suffix.Equals("%"))
						{
							valueElem.InnerXml = valueElem.InnerXml + "%";
							return "like " + variable;
						}
						else if (prefix.Equals("%") && string.IsNullOrEmpty(suffix))
						{
							valueElem.InnerXml = "%" + valueElem.InnerXml;
							return "like " + variable;
						}
						else if (prefix.Equals("%") && suffix.Equals("%"))
						{
							valueElem.InnerXml = "%" + valueElem.InnerXml + "%";
							return "like " + variable;
						}
						return "";
					case "notequal":
						return "!=" + variable;
					default:
						return "";
				}
			}

			/// <summary>
			/// An auto number counts as present exactly when its row name is not null or empty.
			/// </summary>
			internal bool HasAutoNumber()
			{
				return !string.IsNullOrEmpty(_autoNumberRowName);
			}

			/// <summary>
			/// Joins two resource strings: "Error" plus the method name, then "Error" plus the
			/// error name formatted with parameters when given. For example, Load with
			/// ObjectWithIdDoesNotExist joins ErrorLoad and ErrorObjectWithIdDoesNotExist.
			/// </summary>
			private string GetErrorMessage(string methodName, string errorName, string[] parameters)
			{
				string message = "";
				message = Properties.SmartBoxResources.ResourceManager.GetString("Error" + methodName);

				if (parameters != null)
				{
					message += string.Format(Properties.SmartBoxResources.ResourceManager.GetString("Error" + errorName), parameters);
				}
				else
				{
					message += Properties.SmartBoxResources.ResourceManager.GetString("Error" + errorName);
				}

				return message;
			}


			/// <summary>
			/// Copies every row of the given table into tableName in its own required transaction,
			/// mapping each column to a column of the same name. The table's name is set to the
			/// quoted target name, which changes the caller's table.
			/// </summary>
			private static void BulkInsert(DataTable dtDataTable, string tableName, DacSettings dacSettings, RowCopyOptions rowCopyOptions)
			{
				RowCopyInfo rowCopyInfo = null;
				List<ColumnMapping> columnMappings = null;

				try
				{
					using (var dac = dacSettings.Create())
					{
						dac.ExecuteInTransaction(AmbientTransactionOption.TransactionRequired, delegate (IReliableDbTransaction x)
						{
							dtDataTable.TableName = SqlQueryBuilderHelper.QuoteName(tableName, true);

							rowCopyInfo = new RowCopyInfo(dtDataTable, dtDataTable.TableName);
							rowCopyInfo.Behaviors = rowCopyOptions;
							rowCopyInfo.Timeout = 2100000000;
							columnMappings = new List<ColumnMapping>();
							foreach (DataColumn column in dtDataTable.Columns)
							{
								columnMappings.Add(new ColumnMapping(column.ColumnName, column.ColumnName));
							}
							rowCopyInfo.ColumnMappings = columnMappings;

							dac.CopyRows(rowCopyInfo);

							x.Commit();
						});
					}
				}
				finally
				{
					columnMappings = null;
					rowCopyInfo = null;
				}

			}

			/// <summary>
			/// Executes the transaction scope providing IDbTransaction
			/// </summary>
			/// <param name="dac">DAC to use for transaction</param>
			/// <param name="option">Transaction options</param>
			/// <param name="unitOfWork">The action to execute</param>
			/// <exception cref="ArgumentNullException">DAC is null</exception>
			private void ExecuteInTransactionScope(Dac dac, AmbientTransactionOption option, Action<IReliableDbTransaction> unitOfWork)
			{
				if (dac == default(Dac))
					throw new ArgumentNullException("dac");

				dac.ExecuteInTransaction(option, delegate (IReliableDbTransaction x)
				{
					bool complete = true;
					try
					{
						unitOfWork(x);
					}
					catch
					{
						complete = false;
						throw;
					}
					finally
					{
						if (complete)
						{
							x.Commit();
						}
					}
				});
			}

			/// <summary>
			/// Prepends T-SQL that stores the username in the session context as read-only, but
			/// only if the key is not already set to a non-empty value, so a later batch on the
			/// same session cannot replace it. The username is bound as a parameter, not written
			/// into the text. Nothing is added when IncludeHeader returns false.
			/// </summary>
			internal static void PrependSessionHeader(StringBuilder builder, DacCommand command, string username)
			{
				if (!IncludeHeader())
					return;

				string sessContext = "IF NULLIF(SESSION_CONTEXT(N'__k2_user_fqn'), N'') IS NULL \r\n                           BEGIN\r\n                               EXEC sp_set_session_context '__k2_user_fqn', @RowLevelSecurity_SessionContext_Username, @read_only = 1; \r\n                           END;";

				command.Parameters.AddWithValue("@RowLevelSecurity_SessionContext_Username", username);
				builder.Insert(0, sessContext);
			}

			/// <summary>
			/// Reads the host database's compatibility level once and caches it in sqlver for every
			/// instance. If the read fails, 130 is assumed, so the header is still included. The
			/// header is used only for levels 130 and above.
			/// </summary>
			private static bool IncludeHeader()
			{
				if (sqlver == 0)
				{
					try
					{
						using (Dac dac = new Dac(HostServerSourceName))
						{
							sqlver = dac.ExecuteScalar<int>("[Utility].[GetDatabaseCompatibilityLevel]");
						}
					}
					catch
					{
						sqlver = 130;
					}
				}
				return sqlver >= 130;
			}
		}
	}
}
