/*
 * Turns an EXEC or EXECUTE command text into a DataTable. Pattern builds a regex from StrUtils
 * fragments, and Parse matches it against the whole query. Parse then branches on the captured
 * method name: a catalogue query (categories, objects, methods, properties, related objects,
 * method type), or RunSmartObject for an Object.Method name, which runs the method through the
 * connection's client server. The table is built lazily: the Data getter parses on first access
 * while _data is null and keeps the result. Most loaders create _data only if it is null, wrap row
 * loading in BeginLoadData/EndLoadData, and commit with AcceptChanges, or call RejectChanges and
 * rethrow on failure. Dispose drops the command, table and query, after which the public members
 * throw ObjectDisposedException.
 */
using System;
using System.Data;
using System.Text.RegularExpressions;
using SourceCode.Data.SmartObjectsClient;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Client.Filters;
using SourceCode.SmartObjects.Management;
using SourceCode.Categories.Client;
using SC = SourceCode.SmartObjects.Client;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using SourceCode.Data.Properties;

namespace SourceCode.Data.Common
{
	internal class ExecParser : IDisposable
	{
		/// <summary>
		/// Set once by Dispose and never cleared, so a disposed parser cannot be reused.
		/// </summary>
		private bool _disposed = false;
		private SOCommand _cmd;
		/// <summary>
		/// Result table; it stays null until Parse runs, and a null value makes the Data getter
		/// parse again.
		/// </summary>
		private DataTable _data;
		/// <summary>
		/// Taken from the command here, and read again from CommandText just before each parse, so
		/// text changed before the first Data access is the text that gets parsed.
		/// </summary>
		private string _query;

		public ExecParser(SOCommand command)
		{
			_cmd = command;
			_query = command.CommandText;
		}

		/// <summary>
		/// Finalizer path; Dispose(false) only drops references, so it does the same work as an
		/// explicit Dispose.
		/// </summary>
		~ExecParser()
		{
			Dispose(false);
		}

		public SOCommand Command
		{
			get
			{
				if (_disposed)
					throw new ObjectDisposedException(ToString());

				return _cmd;
			}
		}

		public DataTable Data
		{
			get
			{
				if (_disposed)
					throw new ObjectDisposedException(ToString());

				// Parses only while no table exists, so later changes to CommandText are ignored
				// once a table has been built. Parse paths that leave _data null, such as an
				// unknown SmartObject in RunSmartObject, cause a fresh parse on the next access.
				if (_data == null && Command != null)
				{
					_query = _cmd.CommandText;
					Parse();
				}

				return _data;
			}
		}

		public string Pattern
		{
			get
			{
				if (_disposed)
					throw new ObjectDisposedException(ToString());

				string identifier =
		StrUtils.Identifier;
				// Captures one identifier or two joined by a dot, so both "Name" and
				// "Object.Method" land in the method group.
				string methodexp =
					@"(?<method>(?:" + identifier +
					@"{1}\x2E?){1,2})";

				string inputname =
					StrUtils.Parameter;
				string inputtext =
					StrUtils.Text;
				string inputnumber =
					StrUtils.Number;
				string keywordnull =
					StrUtils.Keyword;
				string inputexp =
					@"(?<value>(?:" +
					inputname.Replace(@"<parameter>",":") + @"{1}(?:\s+\bOUTPUT\b)?){1}" + @"|" +
					inputtext + @"{1}" + @"|" +
					inputnumber + @"{1}" + @"|" +
					keywordnull + @"{1}" +
					@")";
				// Anchored at the start only: keyword, method, then zero or more name = value
				// pairs, then zero or more positional values, each optionally comma-separated. The
				// end is not anchored, so Parse must compare the match length with the query
				// length.
				string execexp =
					@"^\s*(?:EXEC(?:UTE)?){1}\s+" +
					methodexp + @"{1}\s*" +
					@"(?:,?\s*" +
					inputname + @"{1}\s*=\s*" + inputexp + @"{1}\s*)*" +
					@"(?:,?\s*" +
					inputexp + @"{1}\s*)*";
				return execexp;
			}
		}

		private void Parse()
		{
			// IgnoreCase lets the EXEC, EXECUTE and OUTPUT keywords appear in any case. Method
			// names are upper-cased below with the invariant culture before the switch.
			Match match = Regex.Match(_query, Pattern, RegexOptions.IgnoreCase);
			// Requires the regex to consume the entire query. Trailing text the pattern cannot
			// absorb leaves a shorter match and falls through to the syntax error at the end.
			if (match.Success && match.Length == _query.Length)
			{
				string method = match.Groups["method"].Value;
				switch (method.ToUpper(CultureInfo.InvariantCulture))
				{
					case "GETALLCATEGORIES":
						GetAllCategories();
						break;
					case "GETALLMETHODS":
						// With no object name in the call, the connection's SmartObjects value is
						// used instead, so a connection scoped to some objects can list their
						// methods without naming them.
						string strObjectName = StrUtils.GetObjectName(match);
						if (string.IsNullOrEmpty(strObjectName) && !string.IsNullOrEmpty(_cmd.Connection.SmartObjects))
							strObjectName = _cmd.Connection.SmartObjects;

						GetAllMethods(strObjectName);
						break;
					case "GETALLOBJECTS":
						string strObjectNames = StrUtils.GetObjectName(match);
						if (string.IsNullOrEmpty(strObjectNames) && !string.IsNullOrEmpty(_cmd.Connection.SmartObjects))
							strObjectNames = _cmd.Connection.SmartObjects;

						// The second right-hand value, if any, becomes a LIKE filter applied by
						// GetAllObjects.
						string strFilter = StrUtils.GetMatchRHSValue(match, 1);
						GetAllObjects(strObjectNames, strFilter);
						break;
					case "GETALLPROPERTIES":
						// The first right-hand value is split on dots: "Obj" lists properties of
						// all list methods, and "Obj.Method" lists that method's parameters in
						// both directions. Any split other than two parts goes to GetAllProperties
						// with the first part only.
						string[] GetAllPropertiesMembers = Regex.Split(StrUtils.GetMatchRHSValue(match, 0), @"\.");
						GetAllPropertiesMembers[0] = StrUtils.RemoveQuotes(GetAllPropertiesMembers[0]);

						if (string.IsNullOrEmpty(GetAllPropertiesMembers[0]))
							throw new SODataProviderException(
							    						string.Format(
							    							CultureInfo.CurrentCulture,
							    							Resources.ADP_E_UndeclaredSmartObject,
							    							"EXEC(UTE)"));

						if (GetAllPropertiesMembers.Length == 2)
						{
							GetAllPropertiesMembers[1] = StrUtils.RemoveQuotes(GetAllPropertiesMembers[1]);

							if (string.IsNullOrEmpty(GetAllPropertiesMembers[1]))
								throw new SODataProviderException(
								    							string.Format(
								    								CultureInfo.CurrentCulture,
								    								Resources.ADP_E_UndeclaredSmartMethod,
								    								"EXEC(UTE)"));

							GetMethodProperties(GetAllPropertiesMembers[0], GetAllPropertiesMembers[1], "ALL");
						}
						else
							GetAllProperties(GetAllPropertiesMembers[0]);
						break;
					case "GETALLRELATEDOBJECTS":
						string GetAllRelatedObjectsName = StrUtils.GetObjectName(match);
						GetRelatedObjects(GetAllRelatedObjectsName, null);
						break;
					case "GETLISTMETHODS":
						string strObjectNamesListMethods = StrUtils.GetObjectName(match);
						GetListMethods(strObjectNamesListMethods);
						break;
					case "GETMETHODINPUTS":
					case "GETMETHODOUTPUTS":
					case "GETMETHODREQUIREDS":
						string[] GetMethodIOMembers = Regex.Split(StrUtils.GetMatchRHSValue(match, 0), @"\.");
						GetMethodIOMembers[0] = StrUtils.RemoveQuotes(GetMethodIOMembers[0]);
						if (string.IsNullOrEmpty(GetMethodIOMembers[0]))
							throw new SODataProviderException(
							    						string.Format(
							    							CultureInfo.CurrentCulture,
							    							Resources.ADP_E_UndeclaredSmartObject,
							    							"EXEC(UTE)"));

						if (GetMethodIOMembers.Length == 2)
						{
							GetMethodIOMembers[1] = StrUtils.RemoveQuotes(GetMethodIOMembers[1]);
							if (string.IsNullOrEmpty(GetMethodIOMembers[1]))
								throw new SODataProviderException(
								    						string.Format(
								    							CultureInfo.CurrentCulture,
								    							Resources.ADP_E_UndeclaredSmartMethod,
								    							"EXEC(UTE)"));

							// An explicit second value overrides the direction implied by the
							// method name.
							string strMethodDir = StrUtils.GetMatchRHSValue(match, 1);
							if (string.IsNullOrEmpty(strMethodDir))
								strMethodDir = System.Text.RegularExpressions.Regex.Replace(method, "GETMETHOD(?<Direction>IN|OUT|REQUIRED)\\w+", "${Direction}", RegexOptions.IgnoreCase);

							GetMethodProperties(GetMethodIOMembers[0], GetMethodIOMembers[1], strMethodDir);
						}
						else
							throw new SODataProviderException(
							    					string.Format(
							    						CultureInfo.CurrentCulture,
							    						Resources.ADP_E_UndeclaredSmartMethod,
							    						"EXEC(UTE)"));
						break;
					case "GETMETHODTYPE":
						string[] GetMethodTypeMembers = Regex.Split(
							StrUtils.GetMatchRHSValue(match, 0), @"\.");
						GetMethodTypeMembers[0] = StrUtils.RemoveQuotes(GetMethodTypeMembers[0]);
						if (string.IsNullOrEmpty(GetMethodTypeMembers[0]))
							throw new SODataProviderException(
							    					string.Format(
							    						CultureInfo.CurrentCulture,
							    						Resources.ADP_E_UndeclaredSmartObject,
							    						"EXEC(UTE)"));

						if (GetMethodTypeMembers.Length == 2)
						{
							GetMethodTypeMembers[1] = StrUtils.RemoveQuotes(GetMethodTypeMembers[1]);
							if (string.IsNullOrEmpty(GetMethodTypeMembers[1]))
								throw new SODataProviderException(
								    						string.Format(
								    							CultureInfo.CurrentCulture,
								    							Resources.ADP_E_UndeclaredSmartMethod,
								    							"EXEC(UTE)"));

							GetMethodType(GetMethodTypeMembers[0], GetMethodTypeMembers[1]);
						}
						else
							throw new SODataProviderException(
							    					string.Format(
							    						CultureInfo.CurrentCulture,
							    						Resources.ADP_E_UndeclaredSmartMethod,
							    						"EXEC(UTE)"));
						break;
					case "GETRELATEDOBJECTS":
						// Parameters come from the query text only when the caller has not
						// supplied any, so explicitly added parameters take precedence.
						if (_cmd.Parameters.Count == 0)
							SOUtils.ParseParameters(match, _cmd.Parameters);

						string strObjectName2 = StrUtils.GetObjectName(match);
						GetRelatedObjects(strObjectName2, _cmd.Parameters);
						break;
					case "GETSCALARMETHODS":
						string strObjectNamesScalarMethods = StrUtils.GetObjectName(match);
						GetScalarMethods(strObjectNamesScalarMethods);
						break;
					default:
						// Any method name that is not a built-in keyword must be Object.Method. A
						// dotted name that does not split into exactly two non-empty parts does
						// nothing and leaves _data null.
						if (method.Contains("."))
						{
							string[] methodcall = Regex.Split(
							StrUtils.RemoveQuotes(method), @"\.");

							if (methodcall.Length == 2 && !string.IsNullOrEmpty(methodcall[0])
								&& !string.IsNullOrEmpty(methodcall[1]))
							{
								// Parameters are parsed from the match only when the query carries
								// values, either positional or in name = value form.
								if (match.Groups["value"].Captures.Count > 0)
									SOUtils.ParseParameters(match, _cmd.Parameters);


								// Quotes are stripped from the whole name before splitting and
								// again from each part, so quoted parts such as "Obj"."Method"
								// also resolve.
								methodcall[0] = StrUtils.RemoveQuotes(methodcall[0]);
								methodcall[1] = StrUtils.RemoveQuotes(methodcall[1]);
								RunSmartObject(methodcall[0], methodcall[1]);
							}
						}
						else
							throw new SODataProviderException(
							    					string.Format(
							    						CultureInfo.CurrentCulture,
							    						Resources.ADP_E_UndeclaredSmartMethod,
							    						"EXEC(UTE)"));
						break;
				}
			}
			else
				throw new SODataProviderException(
				    					string.Format(
				    						CultureInfo.CurrentCulture,
				    						Resources.ADP_E_SyntaxAtPosition,
				    						"EXEC(UTE)", 
				    						(match.Length > 0) ? (match.Length - 1) : 6));
		}

		private void GetAllCategories()
		{
			if (_data == null)
				_data = SOUtils.CreateCategoriesTable();

			// When no category server is available, the empty categories table is returned without
			// any rows.
			CategoryServer catserver = _cmd.Connection.SOCategoryServer;
			if (catserver != null)
			{
				_data.BeginLoadData();
				try
				{
					SOUtils.AddCategories(_data, catserver);
					_data.AcceptChanges();
					_data.EndLoadData();
				}
				catch
				{
					_data.RejectChanges();
					_data.EndLoadData();
					throw;
				}
			}
		}

		/// <summary>
		/// Both scalar and list methods go into the same methods table, since this creates it first
		/// and the two helpers reuse a non-null _data.
		/// </summary>
		private void GetAllMethods(string ObjectNames)
		{
			if (_data == null)
				_data = SOUtils.CreateMethodsTable();

			if (string.IsNullOrEmpty(ObjectNames) || ObjectNames == "*")
			{
				SmartObjectManagementServer soMgmtServer = _cmd.Connection.SOManagementServer;
				if (soMgmtServer != null)
				{
					try
					{
						// we need to transform the enumeration into a string,
						// which is neccessary for the legacy state and for the new
						// "*" character which is distributed by Designtime/Runtime
						//
						SmartObjectExplorer SmartObjectExplorer = 
							soMgmtServer.GetSmartObjects();
						// Joins every SmartObject name with commas so the helpers get the same
						// input as an explicit list: names A and B give "A,B," and then, after the
						// trim, "A,B". If the server has no objects, the string is empty and
						// GetScalarMethods throws ArgumentNullException.
						StringBuilder sbTmp = new StringBuilder();
						foreach (SmartObjectInfo soinfo in 
							SmartObjectExplorer.SmartObjects)
						{
							sbTmp.Append(soinfo.Name);
							sbTmp.Append(',');
						}
						// remove last comma, since it is not needed
						if(sbTmp.Length > 0 )
							sbTmp.Remove(sbTmp.Length - 1, 1);

						GetScalarMethods(sbTmp.ToString());
						GetListMethods(sbTmp.ToString());
					}
					catch
					{
						throw;
					}
				}
			}
			else
			{
				GetScalarMethods(ObjectNames);
				GetListMethods(ObjectNames);
			}
		}

		private void GetAllObjects(string ObjectNames, string Filter)
		{
			if (_data == null)
				_data = SOUtils.CreateObjectsTable();

			SmartObjectManagementServer soMgmtServer = _cmd.Connection.SOManagementServer;
			if (soMgmtServer != null)
			{
				_data.BeginLoadData();
				try
				{
					SmartObjectExplorer SmartObjectExplorer = null;
					if (!string.IsNullOrEmpty(ObjectNames))
					{
						// If the first entry parses as a GUID, every entry is converted with new
						// Guid, which throws FormatException on a non-GUID entry further down the
						// list.
						string[] strArrayList = Regex.Split(ObjectNames, ",");
						if (StrUtils.IsGuid(strArrayList[0]))
						{
							Guid[] guids = new Guid[strArrayList.Length];
							for (int i = 0; i < strArrayList.Length; i++)
							{
								guids[i] = new Guid(strArrayList[i]);
							}
							SmartObjectExplorer = soMgmtServer.GetSmartObjects(guids);
						}
						else
						{
							SmartObjectExplorer = soMgmtServer.GetSmartObjects(strArrayList);
						}
					}
					else
					{
						SmartObjectExplorer = soMgmtServer.GetSmartObjects();
					}
					SOUtils.AddObjects(_data, _cmd.Connection.SOCategoryServer, SmartObjectExplorer, true, false);

					if (!string.IsNullOrEmpty(Filter))
					{
						// Deletes rows whose MethodName does not match the filter, so the filter
						// keeps matches; "Get%" keeps names beginning with Get. Single quotes are
						// doubled so that they cannot end the expression literal early.
						DataRow[] rows = _data.Select("MethodName NOT LIKE '" + Filter.Replace("'", "''") + "'");
						if (rows != null && rows.Length > 0)
						{
							foreach (DataRow row in rows)
								row.Delete();
						}
					}

					// Commits the deletions above, removing the filtered rows from the table for
					// good.
					_data.AcceptChanges();
					_data.EndLoadData();
				}
				catch
				{
					_data.RejectChanges();
					_data.EndLoadData();
					throw;
				}
			}
		}

		private void GetAllProperties(string ObjectName)
		{
			// Unlike the other loaders, this one passes the object name when it creates the table.
			if (_data == null)
				_data = SOUtils.CreatePropertiesTable(ObjectName);

			_data.BeginLoadData();
			try
			{
				SmartObject smartObject = GetSmartObject(ObjectName);
				if (smartObject != null)
					foreach (SmartListMethod lmethod in smartObject.ListMethods)
						SOUtils.AddProperties(_data, lmethod.Name, lmethod.ReturnProperties);

				_data.AcceptChanges();
				_data.EndLoadData();
			}
			catch
			{
				_data.RejectChanges();
				_data.EndLoadData();
				throw;
			}
		}

		private void GetListMethods(string ObjectNames)
		{
			if (string.IsNullOrEmpty(ObjectNames))
				throw new ArgumentNullException("ObjectNames");

			if (_data == null)
				_data = SOUtils.CreateMethodsTable();

			_data.BeginLoadData();
			try
			{
				string[] objectArrayList = Regex.Split(ObjectNames, ",");
				// Several names are fetched in one SOUtils.GetSmartObjects call and null entries
				// are skipped. A single name goes through GetSmartObject. "A," splits into two
				// entries and so takes the batch path.
				if (objectArrayList != null && objectArrayList.Length > 1)
				{
					SmartObject[] objects = SOUtils.GetSmartObjects(_cmd.Connection, objectArrayList, false);
					if (objects != null && objects.Length > 0)
					{
						foreach (SmartObject o in objects)
						{
							if (o != null)
								SOUtils.AddListMethods(_data, o.Name, o.ListMethods);
						}
					}
				}
				else if (objectArrayList != null && !string.IsNullOrEmpty(objectArrayList[0]))
				{
					SmartObject o = GetSmartObject(objectArrayList[0]);
					if (o != null)
						SOUtils.AddListMethods(_data, o.Name, o.ListMethods);
				}
				_data.AcceptChanges();
				_data.EndLoadData();
			}
			catch
			{
				_data.RejectChanges();
				_data.EndLoadData();
				throw;
			}
		}

		private void GetMethodProperties(string ObjectName, string MethodName, string Direction)
		{
			if (string.IsNullOrEmpty(ObjectName))
				throw new ArgumentNullException("ObjectName");

			if (string.IsNullOrEmpty(MethodName))
				throw new ArgumentNullException("MethodName");

			if (string.IsNullOrEmpty(Direction))
				throw new ArgumentNullException("Direction");

			if (_data == null)
				_data = SOUtils.CreateParametersTable();

			_data.BeginLoadData();
			try
			{
				SmartObject smartObject = GetSmartObject(ObjectName);
				if (smartObject != null)
				{
					string smType = SOUtils.FindSmartMethodType(smartObject, MethodName);
					if (string.IsNullOrEmpty(smType))
						throw new SODataProviderException(
						    			string.Format(
						    				CultureInfo.CurrentCulture,
						    				Resources.ADP_E_MethodInvalid,
						    				smartObject.Name,
						    				MethodName));

					SmartMethodBase method = null;
					// FindSmartMethodType tells which collection holds the method; list methods
					// and other methods are looked up by name in separate collections.
					if (smType == MethodType.list.ToString())
						method = smartObject.ListMethods[MethodName];
					else
						method = smartObject.Methods[MethodName];

					if (method != null)
					{
						// Uses the offset of Direction inside "ALLINOUTREQUIRED": ALL is 0, IN is
						// 3, OUT is 5 and REQUIRED is 8. Any other offset, including -1 for no
						// match, falls to default, which adds the return properties labeled with
						// the given Direction.
						switch ("ALLINOUTREQUIRED".IndexOf(Direction, StringComparison.OrdinalIgnoreCase))
						{
							case 0:
								SOUtils.AddMethodParameters(_data, method, "IN", method.InputProperties);
								SOUtils.AddMethodParameters(_data, method, "OUT", method.ReturnProperties);
								break;
							case 3:
								SOUtils.AddMethodParameters(_data, method, "IN", method.InputProperties);
								break;
							case 5:
								SOUtils.AddMethodParameters(_data, method, "OUT", method.ReturnProperties);
								break;
							case 8:
								SOUtils.AddMethodParameters(_data, method, "IN", method.RequiredProperties);
								break;
							default:
								SOUtils.AddMethodParameters(_data, method, Direction, method.ReturnProperties);
								break;
						}
					}
					// Commits only when the object was found. EndLoadData still runs in every case
					// so the table leaves load mode.
					_data.AcceptChanges();
				}
				_data.EndLoadData();
			}
			catch
			{
				_data.RejectChanges();
				_data.EndLoadData();
				throw;
			}
		}

		private void GetMethodType(string soObjectName, string soMethodName)
		{
			if (_data == null)
				_data = SOUtils.CreateMethodsTable();

			_data.BeginLoadData();
			try
			{
				SmartObject smartObject = GetSmartObject(soObjectName);
				if (smartObject != null)
				{
					string smType = SOUtils.FindSmartMethodType(smartObject, soMethodName);
					if (string.IsNullOrEmpty(smType))
						throw new SODataProviderException(
						    			string.Format(
						    				CultureInfo.CurrentCulture,
						    				Resources.ADP_E_MethodInvalid,
						    				smartObject.Name,
						    				soMethodName));

					// Writes a single row labeled "List" or "Scalar" according to the collection
					// that holds the method; no row is added if the lookup returns null.
					if (smType == MethodType.list.ToString())
					{
						SmartListMethod method = smartObject.ListMethods[soMethodName];
						if (method != null)
							SOUtils.AddMethodSchema(_data, soObjectName, soMethodName, "List");
					}
					else
					{
						SmartMethod method = smartObject.Methods[soMethodName];
						if (method != null)
							SOUtils.AddMethodSchema(_data, soObjectName, soMethodName, "Scalar");
					}

					_data.AcceptChanges();
				}
				_data.EndLoadData();
			}
			catch
			{
				_data.RejectChanges();
				_data.EndLoadData();
				throw;
			}
		}

		private void GetRelatedObjects(string objectName, SOParameterCollection cmdParameters)
		{
			if (string.IsNullOrEmpty(objectName))
				throw new ArgumentNullException("objectName");

			if (_data == null)
				_data = SOUtils.CreateObjectsTable();

			// A name starting with "@" is read from the command parameters. GETALLRELATEDOBJECTS
			// passes null parameters, so there such a name always ends in the undeclared-object
			// error.
			if (objectName.StartsWith("@"))
			{
				if (cmdParameters != null && cmdParameters.Count > 0 &&
					cmdParameters.Contains(objectName))
					objectName = SOUtils.GetPropertyValue(objectName, cmdParameters);
				else
					objectName = null;

				if (string.IsNullOrEmpty(objectName))
					throw new SODataProviderException(
					    				string.Format(
					    					CultureInfo.CurrentCulture,
					    					Resources.ADP_E_UndeclaredSmartObject,
					    					"EXEC(UTE)"));
			}

			// -1 is passed on when no @Levels value is given. @Levels is read only when there are
			// at least two parameters, and int.Parse throws on a non-numeric value.
			int levels = -1;
			if (cmdParameters != null && cmdParameters.Count > 1 &&
				cmdParameters.Contains("@Levels") && cmdParameters["@Levels"].Value != null)
				levels = int.Parse(cmdParameters["@Levels"].Value.ToString(), CultureInfo.InvariantCulture);

			// Rows are collected into a list before the table is touched, so a failure in
			// FindRelatedObjects leaves _data unchanged. This method has no RejectChanges path.
			List<object[]> recordList = new List<object[]>();
			SmartObject smartObject = GetSmartObject(objectName);
			if (smartObject != null)
				SOUtils.FindRelatedObjects(_cmd.Connection, smartObject.Name, levels, ref recordList);

			if (recordList.Count > 0)
			{
				_data.BeginLoadData();
				foreach (object[] values in recordList)
					_data.Rows.Add(values);

				_data.AcceptChanges();
				_data.EndLoadData();
			}
		}

		private void GetScalarMethods(string ObjectNames)
		{
			if (string.IsNullOrEmpty(ObjectNames))
				throw new ArgumentNullException("ObjectNames");

			if (_data == null)
				_data = SOUtils.CreateMethodsTable();

			_data.BeginLoadData();
			try
			{
				// Same single-versus-batch lookup as GetListMethods, filling scalar method rows
				// from each object's Methods collection.
				string[] objectArrayList = Regex.Split(ObjectNames, ",");
				if (objectArrayList != null && objectArrayList.Length > 1)
				{
					SmartObject[] objects = SOUtils.GetSmartObjects(_cmd.Connection, objectArrayList, false);
					if (objects != null && objects.Length > 0)
					{
						foreach (SmartObject o in objects)
						{
							if (o != null)
								SOUtils.AddScalarMethods(_data, o.Name, o.Methods);
						}
					}
				}
				else if (objectArrayList != null && !string.IsNullOrEmpty(objectArrayList[0]))
				{
					SmartObject o = GetSmartObject(objectArrayList[0]);
					if (o != null)
						SOUtils.AddScalarMethods(_data, o.Name, o.Methods);
				}
				_data.AcceptChanges();
				_data.EndLoadData();
			}
			catch
			{
				_data.RejectChanges();
				_data.EndLoadData();
				throw;
			}
		}

		private void RunSmartObject(string ObjectName, string MethodName)
		{
			if (string.IsNullOrEmpty(ObjectName))
				throw new ArgumentNullException("ObjectName");

			if (string.IsNullOrEmpty(MethodName))
				throw new ArgumentNullException("MethodName");

			SmartObject smartObject = GetSmartObject(ObjectName);
			if (smartObject != null)
			{
				string smType = SOUtils.FindSmartMethodType(smartObject, MethodName);
				if (string.IsNullOrEmpty(smType))
					throw new SODataProviderException(
					    			string.Format(
					    				CultureInfo.CurrentCulture,
					    				Resources.ADP_E_MethodInvalid,
					    				smartObject.Name,
					    				MethodName));

				// Sets the method to run on the object before it is passed to ExecuteList or
				// ExecuteScalar below.
				smartObject.MethodToExecute = MethodName;
				if (smType == MethodType.list.ToString())
				{
					SmartListMethod method = smartObject.ListMethods[MethodName];
					SmartObjectList soList = null;

					try
					{
						// The result table is always replaced here, even if _data already exists.
						// When the command is not executable, the caller gets these columns with
						// no rows.
						_data = SOUtils.CreateSOMethodTable(
							method, _cmd.Connection.AutoAlias, null, null, null, true);
						if (_cmd.IsExecutable)
						{
							// A filter built from the command is attached only when one is
							// returned, leaving the method's existing filter in place otherwise.
							LogicalFilter filter = SOUtils.GetFilterFromProperties(_cmd, method);
							if (filter != null)
								method.Filter = filter;

							SOUtils.SetPropertiesFromParameters(method, _cmd.Parameters, null);
							soList = _cmd.Connection.SOClientServer.ExecuteList(smartObject);
						}
					}
					catch (SmartObjectException soex)
					{
						// SmartObject errors go to HandleSOError. If that returns normally, soList
						// stays null and only the empty schema table is returned.
						SOUtils.HandleSOError(_cmd, soex);
					}

					if (soList != null)
						SOUtils.PopulateSOCollectionTable(_data, soList.SmartObjectsList, _cmd.Connection.AutoAlias);
				}
				else
				{
					SmartMethod method = smartObject.Methods[MethodName];
					SC.SmartObject so = null;

					try
					{
						// Create methods build their table with the final flag true, like list
						// methods; every other scalar method passes false.
						if (smType == MethodType.create.ToString())
							_data = SOUtils.CreateSOMethodTable(
								method, _cmd.Connection.AutoAlias, null, null, null, true);
						else
							_data = SOUtils.CreateSOMethodTable(
								method, _cmd.Connection.AutoAlias, null, null, null, false);

						if (_cmd.IsExecutable)
						{
							SOUtils.SetPropertiesFromParameters(method, _cmd.Parameters, null);
							so = _cmd.Connection.SOClientServer.ExecuteScalar(smartObject);
						}
					}
					catch (SmartObjectException soex)
					{
						SOUtils.HandleSOError(_cmd, soex);
					}

					if (so != null)
						SOUtils.PopulateSOTable(_data, so, _cmd.Connection.AutoAlias);
				}
			}
		}

		/// <summary>
		/// Central lookup used by every loader, always going through the command's current
		/// connection.
		/// </summary>
		private SmartObject GetSmartObject(string ObjectName)
		{
			return SOUtils.GetSmartObject(_cmd.Connection, ObjectName);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Idempotent: a second call returns at once. Both the disposing and the finalizer paths
		/// only drop references and set the flag.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (_disposed)
				return;

			_cmd = null;
			_data = null;
			_query = null;
			_disposed = true;
		}
	}
}
