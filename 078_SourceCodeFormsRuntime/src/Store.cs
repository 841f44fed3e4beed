using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using SourceCode.Data;
using SourceCode.Forms.Management;
using SourceCode.Logging;

namespace SourceCode.Forms.Runtime
{
	/// <summary>
	/// Provides a mechanism for gaining access to the underlying storage.
	/// </summary>
	internal class Store
	{
		/// <summary>
		/// Read on every GetDac call. Each operation opens a new Dac with these settings.
		/// </summary>
		readonly string _connectionString;
		readonly int _commandTimeout;

		/// <summary>
		/// Groups rows by ViewID into one list of SourceIDs per view. Rows are skipped when a
		/// column is NULL, when the SourceID text does not parse as a Guid, or when either Guid is
		/// Guid.Empty.
		/// </summary>
		static IDictionary<Guid, List<Guid>> ReadObjectReferences(IDataReader reader)
		{
			ThrowHelper.CheckNull("reader", reader);

			var refs = new Dictionary<Guid, List<Guid>>();

			int viewidIndex = reader.GetOrdinal("ViewID");
			int sourceIdIndex = reader.GetOrdinal("SourceID");

			var current = Guid.Empty;

			Guid viewGuid;
			List<Guid> sourceGuids = null;
			while (reader.Read())
			{
				viewGuid = (!reader.IsDBNull(viewidIndex) ? reader.GetGuid(viewidIndex) : Guid.Empty);
				string sourceRef = (!reader.IsDBNull(sourceIdIndex) ? reader.GetString(sourceIdIndex) : null);
				Guid sourceGuid;
				if (!string.IsNullOrEmpty(sourceRef) && GuidHelper.TryParse(sourceRef, out sourceGuid) && !viewGuid.Equals(Guid.Empty) && !sourceGuid.Equals(Guid.Empty))
				{
					// Rows for a view already present append to its existing list, so rows for the
					// same view do not need to be adjacent.
					if (!viewGuid.Equals(current) && !refs.TryGetValue(viewGuid, out sourceGuids))
					{
						sourceGuids = new List<Guid>();
						refs.Add(viewGuid, sourceGuids);
					}
					if (sourceGuids != null)
						sourceGuids.Add(sourceGuid);
				}
			}

			return refs;
		}

		/// <summary>
		/// Groups ProcessName values by ContextID. Rows with an empty context or an empty name are
		/// skipped. Repeated names are kept as duplicates.
		/// </summary>
		static IDictionary<Guid, List<string>> ReadProcessReferences(IDataReader reader)
		{
			ThrowHelper.CheckNull("reader", reader);

			var refs = new Dictionary<Guid, List<string>>();

			int contextIdIndex = reader.GetOrdinal("ContextID");
			int processNameIndex = reader.GetOrdinal("ProcessName");

			var current = Guid.Empty;

			Guid contextGuid;
			List<string> processNames = null;
			while (reader.Read())
			{
				contextGuid = (!reader.IsDBNull(contextIdIndex) ? reader.GetGuid(contextIdIndex) : Guid.Empty);
				string processName = (!reader.IsDBNull(processNameIndex) ? reader.GetString(processNameIndex) : null);
				if (!contextGuid.Equals(Guid.Empty) && !string.IsNullOrEmpty(processName))
				{
					if (!contextGuid.Equals(current) && !refs.TryGetValue(contextGuid, out processNames))
					{
						processNames = new List<string>();
						refs.Add(contextGuid, processNames);
					}
					if (processNames != null)
						processNames.Add(processName);
				}
			}

			return refs;
		}

		/// <summary>
		/// Adds settings to the per-context collections, creating a collection for any context not
		/// already in containers. A NULL ContextID is filed under Guid.Empty.
		/// </summary>
		static void ReadSettings(IDictionary<Guid, SettingCollection> containers, SettingType settingType, IDataReader reader)
		{
			if (reader is null)
				throw new ArgumentNullException(nameof(reader));

			int contextGuidIndex = reader.GetOrdinal("ContextID");
			int nameIndex = reader.GetOrdinal("Name");
			int valueIndex = reader.GetOrdinal("Value");

			// A fresh Guid will not match any row, so the first row always goes through the
			// lookup.
			var previous = Guid.NewGuid();

			Guid contextGuid = Guid.Empty;
			string name = null;
			string value = null;

			SettingCollection coll = null;
			while (reader.Read())
			{
				if (!reader.IsDBNull(contextGuidIndex))
					contextGuid = reader.GetGuid(contextGuidIndex);
				else
					contextGuid = Guid.Empty;
				if (!reader.IsDBNull(nameIndex))
					name = reader.GetString(nameIndex);
				else
					name = null;
				if (!reader.IsDBNull(valueIndex))
					value = reader.GetString(valueIndex);
				else
					value = null;

				if (!contextGuid.Equals(previous) && !containers.TryGetValue(contextGuid, out coll))
				{
					coll = new SettingCollection(settingType, contextGuid);
					containers.Add(contextGuid, coll);
				}

				// A row with no name still creates its context's collection but adds no setting.
				if (!string.IsNullOrEmpty(name))
					coll.Add(new Setting(name, value));
			}
		}

		/// <summary>
		/// Adds rows to an existing collection. Rows with a NULL or empty Name are skipped, and a
		/// NULL Value is stored as null.
		/// </summary>
		static void ReadSettings(SettingCollection settings, IDataReader reader)
		{
			ThrowHelper.CheckNull("reader", reader);
			ThrowHelper.CheckNull("settings", settings);

			int nameIndex = reader.GetOrdinal("Name");
			int valueIndex = reader.GetOrdinal("Value");

			string name = null;
			string value = null;
			while (reader.Read())
			{
				if (!reader.IsDBNull(nameIndex))
					name = reader.GetString(nameIndex);
				else
					name = null;
				if (!reader.IsDBNull(valueIndex))
					value = reader.GetString(valueIndex);
				else
					value = null;

				if (!string.IsNullOrEmpty(name))
					settings.Add(new Setting(name, value));
			}
		}

		/// <summary>
		/// Builds the map from each ModifiedBy to its ModifiedDate. A NULL user becomes the empty
		/// string. Dictionary.Add throws if the same user name appears twice.
		/// </summary>
		static IDictionary<string, DateTime> ReadUserVersions(IDataReader reader)
		{
			ThrowHelper.CheckNull("reader", reader);

			var versions = new Dictionary<string, DateTime>();

			int userNameIndex = reader.GetOrdinal("ModifiedBy");
			int lastModifiedIndex = reader.GetOrdinal("ModifiedDate");

			while (reader.Read())
			{
				string userName = (!reader.IsDBNull(userNameIndex) ? reader.GetString(userNameIndex) : string.Empty);
				// ToLocalTime converts values of Unspecified kind as if they were UTC. A NULL date
				// becomes DateTime.MinValue without any conversion.
				var lastModified = (!reader.IsDBNull(lastModifiedIndex) ? reader.GetDateTime(lastModifiedIndex).ToLocalTime() : DateTime.MinValue);
				versions.Add(userName, lastModified);
			}

			return versions;
		}

		/// <summary>
		/// Initializes an instance of the <see cref="Store"/> class.
		/// </summary>
		/// <param name="connectionString">Represents the string used to connect to an instance of SQL Server.</param>
		/// <param name="commandTimeout">Represents the wait time before terminating the attempt to execute a command and generating an error.</param>
		internal Store(string connectionString, int commandTimeout)
		{
			#region SqlConnectionStringBuilder is_integrated

			// SqlConnectionStringBuilder throws on a malformed connection string, so a bad string
			// fails here rather than on the first command.
			var consBuilder = new System.Data.SqlClient.SqlConnectionStringBuilder(connectionString);
			IsIntegrated = consBuilder.IntegratedSecurity;

			#endregion is_integrated

			_connectionString = connectionString;
			_commandTimeout = commandTimeout;
		}

		/// <summary>
		/// Gets a value indicating whether the underlying store is accessed using Integrated Security.
		/// </summary>
		/// <value>A <see cref="Boolean"/> value indicating whether the store uses integrated security.</value>
		public bool IsIntegrated { get; private set; }

		#region Check

		/// <summary>
		/// Determines whether a <see cref="Form"/> with the specified Guid exists.
		/// </summary>
		/// <param name="userName">The user making the request.</param>
		/// <param name="guid">The Guid.</param>
		/// <returns><see langword="true"/> if a <see cref="Form"/> with the specified Guid exists; otherwise <see langword="false"/>.</returns>
		internal bool CheckFormExists(string userName, Guid guid)
		{
			// The procedure's return value is converted to bool, so any nonzero value means the
			// object exists.
			var output = DbRefValue.CreateReturn();
			ExecuteNonQuery("[Form].[mCheckFormExists]", "UserID", userName, "ID", guid, "ReturnValue", output);
			return Convert.ToBoolean(output.Result);
		}
		/// <summary>
		/// Determines whether a <see cref="Form"/> with the specified name exists.
		/// </summary>
		/// <param name="userName">The user making the request.</param>
		/// <param name="name">The name.</param>
		/// <returns><see langword="true"/> if a <see cref="Form"/> with the specified  name exists; otherwise <see langword="false"/>.</returns>
		internal bool CheckFormExists(string userName, string name)
		{
			var output = DbRefValue.CreateReturn();
			ExecuteNonQuery("[Form].[mCheckFormExists]", "UserID", userName, "Name", name, "ReturnValue", output);
			return Convert.ToBoolean(output.Result);
		}

		/// <summary>
		/// Determines whether a <see cref="View"/> with the specified Guid exists.
		/// </summary>
		/// <param name="userName">The user making the request.</param>
		/// <param name="guid">The Guid.</param>
		/// <returns><see langword="true"/> if a <see cref="View"/> with the specified Guid exists; otherwise <see langword="false"/>.</returns>
		internal bool CheckViewExists(string userName, Guid guid)
		{
			var output = DbRefValue.CreateReturn();
			ExecuteNonQuery("[Form].[mCheckViewExists]", "UserID", userName, "ID", guid, "ReturnValue", output);
			return Convert.ToBoolean(output.Result);
		}

		/// <summary>
		/// Determines whether a <see cref="View"/> with the specified name exists.
		/// </summary>
		/// <param name="userName">The user making the request.</param>
		/// <param name="name">The name.</param>
		/// <returns><see langword="true"/> if a <see cref="View"/> with the specified name exists; otherwise <see langword="false"/>.</returns>
		internal bool CheckViewExists(string userName, string name)
		{
			var output = DbRefValue.CreateReturn();
			ExecuteNonQuery("[Form].[mCheckViewExists]", "UserID", userName, "Name", name, "ReturnValue", output);
			return Convert.ToBoolean(output.Result);
		}

		/// <summary>
		/// Determines whether a <see cref="StyleProfile"/> with the specified Guid exists.
		/// </summary>
		/// <param name="userName">The user making the request.</param>
		/// <param name="guid">The Guid.</param>
		/// <returns><see langword="true"/> if a <see cref="StyleProfile"/> with the specified Guid exists; otherwise <see langword="false"/>.</returns>
		public bool CheckStyleProfileExists(string userName, Guid guid)
		{
			var output = DbRefValue.CreateReturn();
			ExecuteNonQuery("[Form].[mCheckStyleProfileExists]", "UserID", userName, "ID", guid, "ReturnValue", output);
			return Convert.ToBoolean(output.Result);
		}

		/// <summary>
		/// Determines whether a <see cref="StyleProfile"/> with the specified name exists.
		/// </summary>
		/// <param name="userName">The user making the request.</param>
		/// <param name="name">The name.</param>
		/// <returns><see langword="true"/> if a <see cref="StyleProfile"/> with the specified name exists; otherwise <see langword="false"/>.</returns>
		public bool CheckStyleProfileExists(string userName, string name)
		{
			var output = DbRefValue.CreateReturn();
			ExecuteNonQuery("[Form].[mCheckStyleProfileExists]", "UserID", userName, "Name", name, "ReturnValue", output);
			return Convert.ToBoolean(output.Result);
		}

		/// <summary>
		/// Determines whether an object with the specified <paramref name="displayName"/> and optional guids exists.
		/// </summary>
		/// <param name="userName">The user making the request.</param>
		/// <param name="contextType">The type context in which the check is performed.</param>
		/// <param name="displayName">The display name.</param>
		/// <param name="guids">The guids.</param>
		/// <returns><see langword="true"/> if an object with the specified <paramref name="displayName"/> and optional guids exists; otherwise <see langword="false"/>.</returns>
		internal bool CheckDisplayNameExists(string userName, ContextType contextType, string displayName, IEnumerable<Guid> guids)
		{
			// BuildGuidsString gives null for both a null and an empty list. The next step
			// restores the difference: null means no IDs were supplied, while an empty string
			// means an empty list was supplied.
			var guidText = BuildGuidsString(guids);
			if (guids != null && guidText == null)
				guidText = string.Empty;

			var output = DbRefValue.CreateReturn();
			ExecuteNonQuery("[Form].[mCheckDisplayNameExists]", "UserID", userName, "DisplayName", displayName, "ContextType", GetContextType(contextType), "IDString", guidText, "ReturnValue", output);
			return Convert.ToBoolean(output.Result);
		}
		#endregion

		/// <summary>
		/// Gets a unique name for an object of a specified type.
		/// </summary>
		/// <param name="userName">The user making the request.</param>
		/// <param name="contextType">The type context in which the check is performed.</param>
		/// <param name="requestedName">The starting name.</param>
		/// <returns>A unique name for the object.</returns>
		internal string GetUniqueName(string userName, ContextType contextType, string requestedName)
		{
			// The procedure chooses the unique name; this method only passes through its scalar
			// result.
			return ExecuteScalar<string>("[Form].[mGetUniqueName]",
				"UserID", userName,
				"RequestedName", requestedName,
				"ContextType", GetContextType(contextType)
			);
		}

		/// <summary>
		/// Gets the ids of the Views in a specific Form.
		/// </summary>
		/// <param name="userName">The user making the request.</param>
		/// <param name="formId">The Guid object for the Form.</param>
		/// <returns>A list of guids of the contained Views.</returns>
		internal List<Guid> GetViewIDsForForm(string userName, Guid formId)
		{
			using (var dac = GetDac())
			{
				var parameters = new object[] { "UserID", userName, "FormID", formId };
				// Rows with a NULL ID are skipped.
				return ExecuteReader(dac, "[Form].[mGetViewIdsForForm]", parameters, (IDataReader reader) =>
				{
					int idIndex = reader.GetOrdinal("ID");
					var result = new List<Guid>();
					while (reader.Read())
					{
						if (!reader.IsDBNull(idIndex))
							result.Add(reader.GetGuid(idIndex));
					}
					return result;
				});
			}
		}

		#region Create

		/// <summary>
		/// Adds a new <see cref="ControlType"/>.
		/// </summary>
		/// <param name="userName">The user making the request.</param>
		/// <param name="culture">The culture.</param>
		/// <param name="controlType">The control type.</param>
		/// <param name="files">The file references.</param>
		/// <returns>The inserted <see cref="ControlType"/>.</returns>
		internal ControlTypeInfo CreateControlType(string userName, string culture, ControlTypeInfo controlType, ref FileInfoCollection files)
		{
			// The data types and events are sent as single CSV records, not as table parameters.
			string dataTypeNames = CsvHelper.BuildRecord(controlType.DataTypes);

			string eventNames = CsvHelper.BuildRecord(controlType.Events);
			// The method table must be built before the parameter table. It assigns new Guids to
			// methods whose Guid is Guid.Empty, and the parameter rows take their method Guid from
			// those same objects.
			var controlTypeMethodTableType = GetControlTypeMethodTableType(controlType.Guid, controlType.Methods);
			var controlTypeMethodParameterTableType = GetControlTypeMethodParameterTableType(controlType.Guid, controlType.Methods);

			// Empty XML is sent as null so that the procedure sees no data instead of an empty
			// document.
			string implementationXml = controlType.Implementations.ToXml();
			string xml = files.ToXml();

			var parameters = new object[]
			{
				"UserID", userName,
				"Culture", culture,
				"ID", controlType.Guid,
				"CategoryID", (int)controlType.Category,
				"Flags", (int)controlType.Flags,
				"Name", controlType.Name,
				"DisplayName", controlType.DisplayName,
				"Group", controlType.Group,
				"Styles", controlType.Styles,
				"Properties", controlType.Properties,
				"DefaultEventName", controlType.DefaultEvent,
				"ExecuteMethod", controlType.ExecuteMethod,
				"GetValueMethod", controlType.GetValueMethod,
				"GetDefaultValueMethod", controlType.GetDefaultValueMethod,
				"GetItemsMethod", controlType.GetItemsMethod,
				"SetValueMethod", controlType.SetValueMethod,
				"SetItemsMethod", controlType.SetItemsMethod,
				"SettingItemsMethod", controlType.SettingItemsMethod,
				"GetPropertyMethod", controlType.GetPropertyMethod,
				"SetPropertyMethod", controlType.SetPropertyMethod,
				"SetRulesMethod", controlType.SetRulesMethod,
				"ValidationMethod", controlType.ValidationMethod,
				"AnalyzerFullName", controlType.AnalyzerFullName,
				"SaveStateMethod", controlType.SaveStateMethod,
				"LoadStateMethod", controlType.LoadStateMethod,
				"EventNames", eventNames,
				"DataTypeNames", dataTypeNames,
				"Methods", controlTypeMethodTableType,
				"MethodParameters", controlTypeMethodParameterTableType,
				"ImplementationXml", string.IsNullOrEmpty(implementationXml) ? null : implementationXml,
				"FileXml", string.IsNullOrEmpty(xml) ? null : xml
			};

			FileInfoCollection fileResults = null;

			// The reader is consumed in the exact order of the procedure's result sets: control
			// types, data types, events, methods, method parameters, implementations, control type
			// files, then files. Adding, removing or reordering a set in the procedure requires
			// the same change here.
			var output = this.ExecuteReader("[Form].[mCreateControlType]", parameters, (IDataReader reader) =>
			{
				var controlTypes = ControlTypeInfo.Read(reader);
				reader.NextResult();
				ControlTypeInfo.ReadDataTypes(controlTypes, reader);
				reader.NextResult();
				ControlTypeInfo.ReadEvents(controlTypes, reader);
				reader.NextResult();
				var methods = SourceCode.Forms.Management.ControlTypeMethod.Read(controlTypes, reader);
				reader.NextResult();
				SourceCode.Forms.Management.ControlTypeMethodParameter.Read(methods, reader);
				reader.NextResult();
				ControlTypeInfo.ReadImplementations(controlTypes, reader);
				reader.NextResult();
				ControlTypeInfo.ReadControlTypeFiles(controlTypes, reader);
				reader.NextResult();
				fileResults = FileInfoCollection.Read(reader);

				// Any result other than exactly one control type returns null. The file collection
				// is still read and handed back through files.
				if (controlTypes == null || controlTypes.Count != 1)
					return null;

				return controlTypes[0];
			});

			// files is replaced with what the database returned, so the caller's original
			// collection reference is lost even when the result is null.
			files = fileResults;

			return output;
		}

		/// <summary>
		/// Adds a new <see cref="SourceCode.Forms.Management.Filters.Function"/>.
		/// </summary>
		/// <param name="userName">The user making the request.</param>
		/// <param name="function">The function.</param>
		/// <returns>The created <see cref="SourceCode.Forms.Management.Filters.Function"/>.</returns>
		internal SourceCode.Forms.Management.Filters.Function CreateFunction(string userName, SourceCode.Forms.Management.Filters.Function function)
		{
			// Empty parameter XML is sent as null.
			string xml = function.Parameters.ToXml();

			var parameters = new object[]
			{
				"UserID", userName,
				"ReturnType", function.ReturnType.ToString(),
				"Name", function.Name,
				"DisplayName", function.DisplayName,
				"FullName", function.FullName,
				"Group", function.Group,
				"Platform", function.Platform,
				"Description", function.Description,
				"IsVariadic", function.IsVariadic,
				"OperatorPrecedence", function.OperatorPrecedence,
				"Icon", function.Icon,
				"ShortName", function.ShortName,
				"ParametersData", string.IsNullOrEmpty(xml) ? null : xml
			};

			var output = this.ExecuteReader("[Form].[mCreateFunction]", parameters, (IDataReader reader) =>
			{
				// Functions come first and their parameters second; the parameters are attached to
				// the functions already read.
				var functions = SourceCode.Forms.Management.Filters.Function.Read(reader);
				reader.NextResult();
				SourceCode.Forms.Management.Filters.FunctionParameter.Read(functions, reader);

				// Any result other than exactly one function returns null.
				if (functions == null || functions.Count != 1)
					return null;

				return functions[0];
			});

			return output;
		}

		#endregion Create

		#region Delete

		/// <summary>
		/// Deletes all specified <paramref name="contexts"/>.
		/// </summary>
		/// <remarks>Any <see cref="Guid"/> in a contained <see cref="Context"/> which is <see cref="Guid.Empty"/> will be populated with the correct <see cref="Guid"/> value.</remarks>
		/// <param name="userName">The user making the request.</param>
		/// <param name="contexts">A <see cref="ContextCollection"/> containing the contexts to delete.</param>
		/// <param name="clientStack">The connection stack for the client associated with this request.</param>
		/// <returns>A <see cref="ContextCollection"/> containing the contexts deleted.</returns>
		internal ContextCollection DeleteContexts(string userName, ContextCollection contexts, string clientStack)
		{
			// Contexts are resolved before the delete runs. The returned collection holds the
			// resolved copies, while the delete itself is sent the original contexts.
			var results = GetCompleteContexts(userName, contexts);

			ExecuteNonQuery("[Form].[mDeleteContexts]", "UserID", userName, "ContextData", GetContextTableType(contexts), "ClientStack", clientStack);

			return results;
		}

		/// <summary>
		/// Fills in missing Guids for form and view contexts by looking them up by name. This runs
		/// in DeleteContexts before the delete, while the names can still be resolved.
		/// </summary>
		ContextCollection GetCompleteContexts(string userName, ContextCollection contexts)
		{
			var results = new ContextCollection();
			results.AddRange(contexts);
			var fromCollection = results.Where(c => c.ContextType == ContextType.Form && c.Guid == Guid.Empty).ToList();

			if (fromCollection.Count > 0)
			{
				var criteria = BuildContextGuidsByNameCriteria(fromCollection.Select(x => x.Name), ContextType.Form);

				// 1L << 25 equals 0x2000000, the same rights value as the GetForms default.
				foreach (var form in this.GetForms(userName, null, criteria, 1L << 25).Forms)
				{
					// Names are matched with string.Equals, which is case-sensitive. Only the
					// first context still without a Guid and with a matching name receives it.
					var context = results.FirstOrDefault(c => c.ContextType == ContextType.Form && c.Guid == Guid.Empty && string.Equals(c.Name, form.Name));
					if (context != null)
						context.Guid = form.Guid;
				}
			}

			var viewCollection = results.Where(c => c.ContextType == ContextType.View && c.Guid == Guid.Empty).ToList();

			if (viewCollection.Count > 0)
			{
				var criteria = BuildContextGuidsByNameCriteria(viewCollection.Select(x => x.Name), ContextType.View);

				// Same rights value as the form lookup above.
				foreach (var view in this.GetViews(userName, null, criteria, 1L << 25).Views)
				{
					var context = results.FirstOrDefault(c => c.ContextType == ContextType.View && c.Guid == Guid.Empty && string.Equals(c.Name, view.Name));
					if (context != null)
						context.Guid = view.Guid;
				}
			}

			return results;
		}

		/// <summary>
		/// Builds a single OR of name equality tests. For example, the names "A" and "B" give Name
		/// = A OR Name = B.
		/// </summary>
		SourceCode.Forms.Management.Filters.Criteria BuildContextGuidsByNameCriteria(IEnumerable<string> names, ContextType contextType)
		{
			var nameProperty = contextType == ContextType.Form ? SourceCode.Forms.Management.Filters.FilterProperty.FormName : SourceCode.Forms.Management.Filters.FilterProperty.ViewName;
			var sets = new List<SourceCode.Forms.Management.Filters.LogicalExpression>(0);

			foreach (string name in names)
			{
				var expression = new SourceCode.Forms.Management.Filters.ValueExpression(name);
				var group = new SourceCode.Forms.Management.Filters.Equals(new SourceCode.Forms.Management.Filters.PropertyExpression(nameProperty), expression);
				sets.Add(group);
			}

			var orConditions = new SourceCode.Forms.Management.Filters.Or(sets.ToArray());

			// Zero for both leading arguments, as in the other name lookups here.
			return new SourceCode.Forms.Management.Filters.Criteria(0, 0, orConditions);
		}

		/// <summary>
		/// Deletes an existing <see cref="SourceCode.Forms.Management.Filters.Function"/>.
		/// </summary>
		/// <param name="userName">The user making the request.</param>
		/// <param name="name">The name.</param>
		internal void DeleteFunction(string userName, string name)
		{
			ExecuteNonQuery("[Form].[mDeleteFunction]", "UserID", userName, "Name", name);
		}

		/// <summary>
		/// Deletes an existing <see cref="ControlType"/> and optionally replaces it in the collection of <see cref="ControlType"/> objects.
		/// </summary>
		/// <param name="userName">The user making the request.</param>
		/// <param name="name">The name.</param>
		/// <param name="replaceWith">The optional name of a <see cref="ControlType"/> to replace the instances of the deleted <see cref="ControlType"/> with.</param>
		/// <param name="platform">The platform.</param>
		internal void DeleteControlType(string userName, string name, string replaceWith, string platform)
		{
			ExecuteNonQuery("[Form].[mDeleteControlType]", "UserID", userName, "Name", name, "ReplaceWithName", replaceWith, "Platform", platform);
		}

		/// <summary>
		/// Deletes an existing <see cref="ValidationPattern"/>.
		/// </summary>
		/// <param name="userName">The user making the request.</param>
		/// <param name="name">The name.</param>
		internal void DeleteValidationPattern(string userName, string name)
		{
			ExecuteNonQuery("[Form].[mDeleteValidationPattern]", "UserID", userName, "Name", name);
		}

		/// <summary>
		/// Deletes an existing <see cref="Font"/>.
		/// </summary>
		/// <param name="userName">The user making the request.</param>
		/// <param name="name">The name.</param>
		internal void DeleteFont(string userName, string name)
		{
			ExecuteNonQuery("[Form].[mDeleteFont]", "UserID", userName, "Name", name);
		}

		/// <summary>
		/// Deletes an existing <see cref="FormattingPattern"/>.
		/// </summary>
		/// <param name="userName">The user making the request.</param>
		/// <param name="name">The name.</param>
		internal void DeleteFormattingPattern(string userName, string name)
		{
			ExecuteNonQuery("[Form].[mDeleteFormattingPattern]", "UserID", userName, "Name", name);
		}

		/// <summary>
		/// Permanently deletes a <see cref="FileInfo"/>.
		/// </summary>
		/// <param name="flags">The file flags.</param>
		/// <param name="dateTime">The created date.</param>
		internal void PurgeFiles(int flags, DateTime dateTime)
		{
			ExecuteNonQuery("[Form].[mPurgeFiles]", "WithFlags", flags, "OlderThan", dateTime);
		}

		/// <summary>
		/// Deletes an existing <see cref="FileInfo"/>.
		/// </summary>
		/// <param name="hash">The name.</param>
		internal void DeleteFile(string hash)
		{
			ExecuteNonQuery("[Form].[mDeleteFile]", "Hash", hash);
		}
		#endregion

		#region Get

		/// <summary>
		/// Gets the <see cref="Form"/> with the specified Guid.
		/// </summary>
		/// <param name="userName">The user making the request.</param>
		/// <param name="culture">The culture.</param>
		/// <param name="guid">The Guid.</param>
		/// <returns>The <see cref="Form"/> or <see langword="null"/> if none exists.</returns>
		internal FormInfo GetForm(string userName, string culture, Guid guid)
		{
			var parameters = new object[] { "UserID", userName, "Culture", culture, "ID", guid };

			var output = this.ExecuteReader("[Form].[mGetForm]", parameters, (IDataReader reader) =>
			{
				// Single-item reads return null unless exactly one row comes back. More than one
				// match also yields null.
				var formCollection = FormInfo.Read(reader, false, null);

				if (formCollection == null || formCollection.Count != 1)
					return null;

				return formCollection[0];
			});

			return output;
		}

		/// <summary>
		/// Gets the <see cref="Form"/> with the specified name.
		/// </summary>
		/// <param name="userName">The user making the request.</param>
		/// <param name="culture">The culture.</param>
		/// <param name="name">The name.</param>
		/// <returns>The <see cref="Form"/> or <see langword="null"/> if none exists.</returns>
		internal FormInfo GetForm(string userName, string culture, string name)
		{
			var parameters = new object[] { "UserID", userName, "Culture", culture, "Name", name };

			var output = this.ExecuteReader("[Form].[mGetForm]", parameters, (IDataReader reader) =>
			{
				var formCollection = FormInfo.Read(reader, false, null);

				if (formCollection == null || formCollection.Count != 1)
					return null;

				return formCollection[0];
			});

			return output;
		}

		/// <summary>
		/// Gets a collection of Forms as a <see cref="FormExplorer"/> based on a specific <paramref name="criteria"/>.
		/// </summary>
		/// <param name="userName">The user making the request.</param>
		/// <param name="culture">The culture.</param>
		/// <param name="criteria">The filter criteria.</param>
		/// <param name="rights">The requested rights.</param>
		/// <returns>The <see cref="FormExplorer"/> that contains the <see cref="Form"/> information.</returns>
		internal FormExplorer GetForms(string userName, string culture, SourceCode.Forms.Management.Filters.Criteria criteria, long rights = 0x2000000L)
		{
			object[] parameters;
			string commandText = QueryBuilder.BuildCommandText(userName, QueryBuilder.ResultType.Form, criteria, rights, out parameters);

			// The command text is built as ad-hoc text, not as a stored procedure call. The
			// parameters come back through the out argument.
			var output = this.ExecuteReader(CommandType.Text, commandText, parameters, (IDataReader reader) =>
			{
				var formCollection = FormInfo.Read(reader, true, criteria);
				return formCollection.Explorer;
			});

			return output;
		}

		/// <summary>
		/// Gets a collection of Forms as a <see cref="FormExplorer"/> whose <see cref="Form"/> objects reference the specified StyleProfiles.
		/// </summary>
		/// <param name="userName">The user making the request.</param>
		/// <param name="culture">The culture.</param>
		/// <param name="styleProfileGuids">The StyleProfile guids.</param>
		/// <returns>The <see cref="FormExplorer"/> that contains the <see cref="Form"/> information.</returns>
		internal FormExplorer GetFormsForStyleProfiles(string userName, string culture, Guid[] styleProfileGuids)
		{
			string ids = BuildGuidsString(styleProfileGuids);

			var parameters = new object[] { "UserID", userName, "Culture", culture, "IDs", ids };

			var output = this.ExecuteReader("[Form].[mGetFormsForStyleProfiles]", parameters, (IDataReader reader) =>
			{
				var formCollection = FormInfo.Read(reader, true, null);
				return formCollection.Explorer;
			});

			return output;
		}

		/// <summary>
		/// Gets the <see cref="StyleProfile"/> with the specified Guid.
		/// </summary>
		/// <param name="userName">The user making the request.</param>
		/// <param name="culture">The culture.</param>
		/// <param name="guid">The Guid.</param>
		/// <returns>The <see cref="StyleProfile"/> or <see langword="null"/> if none exists.</returns>
		public StyleProfileInfo GetStyleProfile(string userName, string culture, Guid guid)
		{
			var parameters = new object[] { "UserID", userName, "Culture", culture, "ID", guid };

			var output = this.ExecuteReader("[Form].[mGetStyleProfile]", parameters, (IDataReader reader) =>
			{
				var profileCollection = StyleProfileInfo.Read(reader, false, null);

				if (profileCollection == null || profileCollection.Count != 1)
					return null;

				return profileCollection[0];
			});

			return output;
		}

		/// <summary>
		/// Gets the <see cref="StyleProfile"/> with the specified name.
		/// </summary>
		/// <param name="userName">The user making the request.</param>
		/// <param name="culture">The culture.</param>
		/// <param name="name">The name.</param>
		/// <returns>The <see cref="StyleProfile"/> or <see langword="null"/> if none exists.</returns>
		public StyleProfileInfo GetStyleProfile(string userName, string culture, string name)
		{
			var parameters = new object[] { "UserID", userName, "Culture", culture, "Name", name };

			var output = this.ExecuteReader("[Form].[mGetStyleProfile]", parameters, (IDataReader reader) =>
			{
				var profileCollection = StyleProfileInfo.Read(reader, false, null);

				if (profileCollection == null || profileCollection.Count != 1)
					return null;

				return profileCollection[0];
			});

			return output;
		}

		/// <summary>
		/// Gets a collection of StyleProfiles as a <see cref="StyleProfileExplorer"/> based on a specific <paramref name="criteria"/>.
		/// </summary>
		/// <param name="userName">The user making the request.</param>
		/// <param name="culture">The culture.</param>
		/// <param name="criteria">The filter criteria.</param>
		/// <param name="rights">The requested rights.</param>
		/// <returns>The <see cref="StyleProfileExplorer"/> that contains the <see cref="StyleProfile"/> information.</returns>
		public StyleProfileExplorer GetStyleProfiles(string userName, string culture, SourceCode.Forms.Management.Filters.Criteria criteria, long rights = 0x2000000L)
		{
			object[] parameters;
			string commandText = QueryBuilder.BuildCommandText(userName, QueryBuilder.ResultType.StyleProfile, criteria, rights, out parameters);

			var output = this.ExecuteReader(CommandType.Text, commandText, parameters, (IDataReader reader) =>
			{
				var profileCollection = StyleProfileInfo.Read(reader, true, criteria);
				return profileCollection.Explorer;
			});

			return output;
		}

		/// <summary>
		/// Gets a collection of StyleProfiles as a <see cref="StyleProfileExplorer"/> whose <see cref="StyleProfile"/> objects reference the specified Forms.
		/// </summary>
		/// <param name="userName">The user making the request.</param>
		/// <param name="culture">The culture.</param>
		/// <param name="formGuids">The Form guids.</param>
		/// <returns>The <see cref="StyleProfileExplorer"/> that contains the <see cref="StyleProfile"/> information.</returns>
		internal StyleProfileExplorer GetStyleProfilesForFroms(string userName, string culture, Guid[] formGuids)
		{
			string ids = BuildGuidsString(formGuids);

			var parameters = new object[] { "UserID", userName, "Culture", culture, "FormIDs", ids };

			var output = this.ExecuteReader("[Form].[mGetStyleProfilesForForms]", parameters, (IDataReader reader) =>
			{
				// Reads with an empty Criteria object rather than null.
				var profileCollection = ReadStyleProfiles(reader);
				return profileCollection.Explorer;
			});

			return output;
		}

		static StyleProfileInfoCollection ReadStyleProfiles(IDataReader reader)
		{
			return StyleProfileInfo.Read(reader, true, new SourceCode.Forms.Management.Filters.Criteria());
		}

		/// <summary>
		/// Gets a collection of <see cref="Theme"/> objects for the specified <paramref name="userName"/>.
		/// </summary>
		/// <param name="userName">The user making the request.</param>
		/// <param name="culture">The culture.</param>
		/// <returns>The <see cref="ThemeCollection"/> that represents the <see cref="Theme"/> objects.</returns>
		internal SourceCode.Forms.Management.ThemeCollection GetThemes(string userName, string culture)
		{
			var parameters = new object[] { "UserID", userName, "Culture", culture };

			var output = this.ExecuteReader("[Form].[mGetThemes]", parameters, (IDataReader reader) =>
			{
				return SourceCode.Forms.Management.Theme.Read(reader);
			});

			return output;
		}

		/// <summary>
		/// Gets a collection of <see cref="Theme"/> objects for the specified <paramref name="userName"/>.
		/// </summary>
		/// <param name="userName">The user making the request.</param>
		/// <param name="culture">The culture.</param>
		/// <returns>The <see cref="ThemeCollection"/> that represents the <see cref="Theme"/> objects.</returns>
		internal SourceCode.Forms.Runtime.ThemeCollection GetThemesForRuntime(string userName, string culture)
		{
			var parameters = new object[] { "UserID", userName, "Culture", culture };

			var output = this.ExecuteReader("[Form].[sGetThemes]", parameters, (IDataReader reader) =>
			{
				return SourceCode.Forms.Runtime.Theme.Read(reader);
			});

			return output;
		}

		/// <summary>
		/// Gets the <see cref="View"/> with the specified Guid.
		/// </summary>
		/// <param name="userName">The user making the request.</param>
		/// <param name="culture">The culture.</param>
		/// <param name="guid">The Guid.</param>
		/// <returns>The <see cref="View"/> or <see langword="null"/> if none exists.</returns>
		internal ViewInfo GetView(string userName, string culture, Guid guid)
		{
			var parameters = new object[] { "UserID", userName, "Culture", culture, "ID", guid };

			var output = this.ExecuteReader("[Form].[mGetView]", parameters, (IDataReader reader) =>
			{
				var viewCollection = ViewInfo.Read(reader, false, null);

				if (viewCollection == null || viewCollection.Count != 1)
					return null;

				return viewCollection[0];
			});

			return output;
		}

		/// <summary>
		/// Gets the <see cref="View"/> with the specified name.
		/// </summary>
		/// <param name="userName">The user making the request.</param>
		/// <param name="culture">The culture.</param>
		/// <param name="name">The name.</param>
		/// <returns>The <see cref="View"/> or <see langword="null"/> if none exists.</returns>
		internal ViewInfo GetView(string userName, string culture, string name)
		{
			var parameters = new object[] { "UserID", userName, "Culture", culture, "Name", name };

			var output = this.ExecuteReader("[Form].[mGetView]", parameters, (IDataReader reader) =>
			{
				var viewCollection = ViewInfo.Read(reader, false, null);

				if (viewCollection == null || viewCollection.Count != 1)
					return null;

				return viewCollection[0];
			});

			return output;
		}

		/// <summary>
		/// Gets a collection of Views as a <see cref="ViewExplorer"/> based on a specific <paramref name="criteria"/>.
		/// </summary>
		/// <param name="userName">The user making the request.</param>
		/// <param name="culture">The culture.</param>
		/// <param name="criteria">The filter criteria.</param>
		/// <param name="rights">The requested rights.</param>
		/// <returns>The <see cref="ViewExplorer"/> that contains the <see cref="View"/> information.</returns>
		internal ViewExplorer GetViews(string userName, string culture, SourceCode.Forms.Management.Filters.Criteria criteria, long rights = 0x2000000L)
		{
			object[] parameters;
			string commandText = QueryBuilder.BuildCommandText(userName, QueryBuilder.ResultType.View, criteria, rights, out parameters);

			var output = this.ExecuteReader(CommandType.Text, commandText, parameters, (IDataReader reader) =>
			{
				var viewCollection = ViewInfo.Read(reader, true, criteria);
				return viewCollection.Explorer;
			});

			return output;
		}

		/// <summary>
		/// Gets a dictionary of the Guids of the objects (keys) and a list of the Views (values) that reference them.
		/// </summary>
		/// <param name="userName">The user making the request.</param>
		/// <param name="culture">The culture.</param>
		/// <param name="viewGuids">The View Guids.</param>
		/// <param name="rights">The requested rights.</param>
		/// <returns>The <see cref="IDictionary{TKey, TValue}"/>.</returns>
		internal IDictionary<Guid, List<Guid>> GetObjectsForViews(string userName, string culture, Guid[] viewGuids, long rights)
		{
			// A null or empty viewGuids array is sent as a null ViewIDs list.
			var parameters = new List<object> { "UserID", userName, "Culture", culture, "ViewIDs", BuildGuidsString(viewGuids) };
			// long.MinValue means no rights were supplied. In that case the Rights parameter is
			// left out and the procedure's own default applies.
			if (rights != long.MinValue)
				parameters.AddRange(new object[] { "Rights", rights });

			var output = this.ExecuteReader("[Form].[mGetObjectsForViews]", parameters.ToArray(), (IDataReader reader) =>
			{
				var result = ReadObjectReferences(reader);
				return result;
			});

			return output;
		}

		/// <summary>
		/// Gets a dictionary of Processes (keys) and a list of the Contexts (values) that reference them based on a specific ProcessMethod.
		/// </summary>
		/// <param name="userName">The user making the request.</param>
		/// <param name="culture">The culture.</param>
		/// <param name="contextGuids">The Context Ids.</param>
		/// <param name="processMethod">The ProcessMethod used to determine the Processes.</param>
		/// <returns>The <see cref="IDictionary{TKey, TValue}"/>.</returns>
		internal IDictionary<Guid, List<string>> GetProcessesForContexts(string userName, string culture, Guid[] contextGuids, string processMethod)
		{
			// A null or empty contextGuids array is sent as a null ContextIDs list.
			var parameters = new object[] { "UserID", userName, "Culture", culture, "ContextIDs", BuildGuidsString(contextGuids), "ProcessMethod", processMethod };

			var output = this.ExecuteReader("[Form].[mGetProcessesForContexts]", parameters, (IDataReader reader) =>
			{
				var result = ReadProcessReferences(reader);
				return result;
			});

			return output;
		}

		/// <summary>
		/// Gets the <see cref="State"/> objects for the specified <paramref name="contexts"/>.
		/// </summary>
		/// <param name="userName">The user making the request.</param>
		/// <param name="contexts">The context guids for which to retrieve <see cref="State"/> objects.</param>
		/// <param name="parents">The collection containing the parent <see cref="State"/> objects.</param>
		/// <returns>The <see cref="StateCollection"/> object.</returns>
		internal StateCollection GetStatesForContexts(string userName, IEnumerable<Guid> contexts, IStateContainerCollection parents = null)
		{
			// The contexts are sent as a table parameter. parents is passed to State.Read and may
			// be null.
			var parameters = new object[] { "UserID", userName, "Contexts", new Runtime.Data.ContextTableType(contexts) };

			var output = this.ExecuteReader("[Form].[mGetStatesForContexts]", parameters, (IDataReader reader) =>
			{
				return State.Read(reader, parents);
			});

			return output;
		}

		/// <summary>
		/// Gets all the <see cref="View"/> objects that are children of the specified Form.
		/// </summary>
		/// <param name="userName">The user making the request.</param>
		/// <param name="culture">The culture.</param>
		/// <param name="guid">The guid of the Form.</param>
		/// <returns>The <see cref="ViewInfoCollection"/> that represents <see cref="View"/> information.</returns>
		internal ViewInfoCollection GetSubViews(string userName, string culture, Guid guid)
		{
			var parameters = new object[] { "UserID", userName, "Culture", culture, "ContextID", guid };

			var output = this.ExecuteReader("[Form].[mGetSubViews]", parameters, (IDataReader reader) =>
			{
				return ViewInfo.Read(reader, false, null);
			});

			return output;
		}

		/// <summary>
		/// Gets all the <see cref="Form"/> objects that are directly bound to the View with the specified guid.
		/// </summary>
		/// <param name="userName">The user making the request.</param>
		/// <param name="culture">The culture.</param>
		/// <param name="guid">The guid of the View.</param>
		/// <returns>The <see cref="FormInfoCollection"/> that represents <see cref="Form"/> information.</returns>
		internal FormInfoCollection GetSubForms(string userName, string culture, Guid guid)
		{
			var parameters = new object[] { "UserID", userName, "Culture", culture, "ContextID", guid };

			var output = this.ExecuteReader("[Form].[mGetSubForms]", parameters, (IDataReader reader) =>
			{
				return FormInfo.Read(reader, false, null);
			});

			return output;
		}

		/// <summary>
		/// Gets a listing of <see cref="ControlType"/> objects as a <see cref="ControlTypeExplorer"/>.
		/// </summary>
		/// <param name="userName">The user making the request.</param>
		/// <param name="culture">The culture.</param>
		/// <param name="platform">The platform for which to get the control types.</param>
		/// <returns>The <see cref="ControlTypeExplorer"/> that contains <see cref="ControlType"/> objects.</returns>
		internal ControlTypeExplorer GetControlTypes(string userName, string culture, string platform)
		{
			using (var dac = GetDac())
			{
				var parameters = new object[] { "UserID", userName, "Culture", culture, "Platform", platform };

				// These result sets have no data-type set, unlike create and save. The data-type
				// mappings come from the second procedure below, run on the same Dac.
				var controlTypes = this.ExecuteReader(dac, "[Form].[mGetControlTypes]", parameters, (IDataReader reader) =>
				{
					var controlTypeCollection = ControlTypeInfo.Read(reader);
					reader.NextResult();
					ControlTypeInfo.ReadEvents(controlTypeCollection, reader);
					reader.NextResult();
					var methodCollection = SourceCode.Forms.Management.ControlTypeMethod.Read(controlTypeCollection, reader);
					reader.NextResult();
					SourceCode.Forms.Management.ControlTypeMethodParameter.Read(methodCollection, reader);
					reader.NextResult();
					ControlTypeInfo.ReadImplementations(controlTypeCollection, reader);
					reader.NextResult();
					ControlTypeInfo.ReadControlTypeFiles(controlTypeCollection, reader);
					reader.NextResult();
					// The final result set of files is attached to the explorer, not to the
					// individual control types.
					controlTypeCollection.Explorer.Files = FileInfoCollection.Read(reader);

					return controlTypeCollection;
				});

				// Fills data-type mappings into the collection read above. The lambda's return
				// value is discarded, so this call only has an effect through that mutation. The
				// parameters array is reused.
				this.ExecuteReader(dac, "[Form].[mGetDataTypeControlTypes]", parameters, (IDataReader reader) =>
				{
					ControlTypeInfo.ReadDataTypeControlTypes(controlTypes, reader);
					return controlTypes;
				});

				return controlTypes.Explorer;
			}
		}

		/// <summary>
		/// Gets a listing of <see cref="ControlType"/> objects as a <see cref="ControlTypeCollection"/>.
		/// </summary>
		/// <param name="userName">The user making the request.</param>
		/// <param name="culture">The culture.</param>
		/// <param name="platform">The platform for which to get the control types.</param>
		/// <returns>The <see cref="ControlTypeCollection"/> that contains <see cref="ControlType"/> objects.</returns>
		internal SourceCode.Forms.Runtime.ControlTypeCollection GetControlTypesForRuntime(string userName, string culture, string platform)
		{
			var parameters = new object[] { "UserID", userName, "Culture", culture, "Platform", platform };

			// The runtime procedure returns no file-list set after the control type files, so
			// reading stops there.
			var controlTypes = this.ExecuteReader("[Form].[sGetControlTypes]", parameters, (IDataReader reader) =>
			{
				var controlTypeCollection = SourceCode.Forms.Runtime.ControlType.Read(reader);
				reader.NextResult();
				SourceCode.Forms.Runtime.ControlType.ReadEvents(controlTypeCollection, reader);
				reader.NextResult();
				SourceCode.Forms.Runtime.ControlTypeMethodCollection methodCollection = SourceCode.Forms.Runtime.ControlTypeMethod.Read(controlTypeCollection, reader);
				reader.NextResult();
				SourceCode.Forms.Runtime.ControlTypeMethodParameter.Read(methodCollection, reader);
				reader.NextResult();
				SourceCode.Forms.Runtime.ControlType.ReadImplementations(controlTypeCollection, reader);
				reader.NextResult();
				SourceCode.Forms.Runtime.ControlType.ReadControlTypeFiles(controlTypeCollection, reader);

				return controlTypeCollection;
			});

			return controlTypes;
		}

		/// <summary>
		/// Gets a listing of <see cref="SourceCode.Forms.Management.Filters.Function"/> objects as a <see cref="FunctionExplorer"/>.
		/// </summary>
		/// <param name="userName">The user making the request.</param>
		/// <param name="culture">The culture.</param>
		/// <returns>The <see cref="FunctionExplorer"/> that contains <see cref="SourceCode.Forms.Management.Filters.Function"/> objects.</returns>
		internal SourceCode.Forms.Management.Filters.FunctionExplorer GetFunctions(string userName, string culture)
		{
			var parameters = new object[] { "UserID", userName, "Culture", culture };

			var output = this.ExecuteReader("[Form].[mGetFunctions]", parameters, (IDataReader reader) =>
			{
				var functions = SourceCode.Forms.Management.Filters.Function.Read(reader);
				reader.NextResult();
				SourceCode.Forms.Management.Filters.FunctionParameter.Read(functions, reader);

				return functions.Explorer;
			});

			return output;
		}

		/// <summary>
		/// Gets a listing of <see cref="ValidationPattern"/> objects as a <see cref="ValidationPatternExplorer"/>.
		/// </summary>
		/// <param name="userName">The user making the request.</param>
		/// <param name="culture">The culture.</param>
		/// <returns>The <see cref="ValidationPatternExplorer"/> that contains <see cref="ValidationPattern"/> objects.</returns>
		internal ValidationPatternExplorer GetValidationPatterns(string userName, string culture)
		{
			var parameters = new object[] { "UserID", userName, "Culture", culture };

			var output = this.ExecuteReader("[Form].[mGetValidationPatterns]", parameters, (IDataReader reader) =>
			{
				return SourceCode.Forms.Management.ValidationPattern.Read(reader).Explorer;
			});

			return output;
		}

		/// <summary>
		/// Gets a listing of <see cref="Font"/> objects as a <see cref="FontExplorer"/>.
		/// </summary>
		/// <param name="userName">The user making the request.</param>
		/// <param name="culture">The culture.</param>
		/// <returns>The <see cref="FontExplorer"/> that contains <see cref="Font"/> objects.</returns>
		internal FontExplorer GetFonts(string userName, string culture)
		{
			var parameters = new object[] { "UserID", userName, "Culture", culture };

			var output = this.ExecuteReader("[Form].[mGetFonts]", parameters, (IDataReader reader) =>
			{
				return Font.Read(reader).Explorer;
			});

			return output;
		}

		/// <summary>
		/// Tries to get the file contents.
		/// </summary>
		internal byte[] TryGetFileContents(string userName, string hash, long offset, int bufferSize)
		{
			// Callers pass a zero-based offset; the procedure is sent offset + 1, so reading from
			// 0 asks for position 1. Keep the caller's offset zero-based.
			var parameters = new object[] { "UserID", userName, "Hash", hash, "Offset", offset + 1, "BufferSize", bufferSize };

			var output = this.ExecuteReader("[Form].[mTryGetFileContents]", parameters, (IDataReader reader) =>
			{
				int lengthIndex = reader.GetOrdinal("Length");
				int dataIndex = reader.GetOrdinal("Data");
				if (reader.Read() && !reader.IsDBNull(lengthIndex) && !reader.IsDBNull(dataIndex))
				{
					var length = BitConverter.GetBytes(reader.GetInt64(lengthIndex));
					var data = (byte[])reader.GetValue(dataIndex);

					// The buffer returned to callers is an 8-byte total length, from BitConverter
					// in machine byte order, followed by the chunk. For example, a 1000-byte file
					// read with bufferSize 4096 gives a 1008-byte array.
					var merge = new byte[length.Length + data.Length];
					Buffer.BlockCopy(length, 0, merge, 0, length.Length);
					Buffer.BlockCopy(data, 0, merge, length.Length, data.Length);
					return merge;
				}

				// No row, a NULL length or NULL data all yield null, so callers cannot tell a
				// missing file from an unreadable chunk.
				return null;
			});

			return output;
		}

		/// <summary>
		/// Gets a listing of <see cref="SourceCode.Forms.Management.FormattingPattern"/> objects as a <see cref="FormattingPatternExplorer"/>.
		/// </summary>
		/// <param name="userName">The user making the request.</param>
		/// <param name="culture">The culture.</param>
		/// <returns>The <see cref="FormattingPatternExplorer"/> that contains <see cref="SourceCode.Forms.Management.FormattingPattern"/> objects.</returns>
		internal FormattingPatternExplorer GetFormattingPatterns(string userName, string culture)
		{
			var parameters = new object[] { "UserID", userName, "Culture", culture };

			var output = this.ExecuteReader("[Form].[mGetFormattingPatterns]", parameters, (IDataReader reader) =>
			{
				// Patterns are read first and their instances second; the instances are attached
				// to the patterns already read.
				var formattingPatterns = SourceCode.Forms.Management.FormattingPattern.Read(reader);
				reader.NextResult();
				SourceCode.Forms.Management.FormattingPatternInstance.Read(reader, formattingPatterns);

				return formattingPatterns.Explorer;
			});

			return output;
		}

		/// <summary>
		/// Resolves a Guid into its name, if one exists.
		/// </summary>
		/// <param name="userName">The user making the request.</param>
		/// <param name="culture">The culture.</param>
		/// <param name="guid">The Guid.</param>
		/// <param name="itemType">The type of item the <paramref name="guid"/> represents.</param>
		/// <param name="includeCheckedIn">A value indicating whether checked in objects should be included in the search for the Id.</param>
		/// <returns>The name associated with the Guid or <see langword="null"/>.</returns>
		internal string ResolveGuidToName(string userName, string culture, Guid guid, string itemType, bool includeCheckedIn)
		{
			// Returns null when the procedure returns NULL for a string result.
			return ExecuteScalar<string>("[Form].[mResolveIDToName]", "UserID", userName, "Culture", culture, "ItemID", guid, "ItemType", itemType, "IncludeCheckedIn", includeCheckedIn);
		}

		/// <summary>
		/// Resolves a name into its Id, if one exists.
		/// </summary>
		/// <param name="userName">The user making the request.</param>
		/// <param name="culture">The culture.</param>
		/// <param name="itemName">The name of the item.</param>
		/// <param name="itemType">The type of item the name represents.</param>
		/// <returns>The Guid associated with the name or <see cref="Guid.Empty"/>.</returns>
		internal Guid ResolveNameToGuid(string userName, string culture, string itemName, string itemType)
		{
			// The value is unboxed directly to Guid.
			return ExecuteScalar<Guid>("[Form].[mResolveNameToID]", "UserID", userName, "Culture", culture, "ItemName", itemName, "ItemType", itemType);
		}

		#endregion

		#region GetFileInfo
		/// <summary>
		/// Gets file info about the file with the specified <paramref name="hash"/>.
		/// </summary>
		/// <param name="hash">The hash of the file.</param>
		internal FileInfo GetFileInfo(string hash)
		{
			var parameters = new object[] { "Hash", hash };

			var output = this.ExecuteReader("[Form].[mGetFileInfo]", parameters, (IDataReader reader) =>
			{
				return FileInfo.Read(reader);
			});

			return output;
		}

		#endregion

		#region Save

		/// <summary>
		/// Saves a <see cref="SourceCode.Forms.Management.Filters.Function"/> with the specified values.
		/// </summary>
		/// <param name="function">The function.</param>
		internal SourceCode.Forms.Management.Filters.Function SaveFunction(string userName, SourceCode.Forms.Management.Filters.Function function)
		{
			string xml = function.Parameters.ToXml();

			var parameters = new object[]
			{
				"UserID", userName,
				"ID", function.Guid,
				"ReturnType", function.ReturnType.ToString(),
				"Name", function.Name,
				"DisplayName", function.DisplayName,
				"FullName", function.FullName,
				"Group", function.Group,
				"Platform", function.Platform,
				"Description", function.Description,
				"IsVariadic", function.IsVariadic,
				"OperatorPrecedence", function.OperatorPrecedence,
				"Icon", function.Icon,
				"ShortName", function.ShortName,
				"ParametersData", string.IsNullOrEmpty(xml) ? null : xml
			};

			var output = this.ExecuteReader("[Form].[mSaveFunction]", parameters, (IDataReader reader) =>
			{
				var functions = SourceCode.Forms.Management.Filters.Function.Read(reader);
				reader.NextResult();
				SourceCode.Forms.Management.Filters.FunctionParameter.Read(functions, reader);

				if (functions == null || functions.Count != 1)
					return null;

				return functions[0];
			});

			return output;
		}

		/// <summary>
		/// Saves a <see cref="ControlType"/> with the specified values.
		/// </summary>
		/// <param name="userName">The user making the request.</param>
		/// <param name="culture">The culture.</param>
		/// <param name="controlType">The control type.</param>
		/// <param name="files">The file references.</param>
		internal ControlTypeInfo SaveControlType(string userName, string culture, ControlTypeInfo controlType, ref FileInfoCollection files)
		{
			string dataTypeNames = CsvHelper.BuildRecord(controlType.DataTypes);

			string eventNames = CsvHelper.BuildRecord(controlType.Events);
			// Same order rule as in CreateControlType: the methods table assigns missing method
			// Guids before the parameter table reads them.
			var controlTypeMethodTableType = GetControlTypeMethodTableType(controlType.Guid, controlType.Methods);
			var controlTypeMethodParameterTableType = GetControlTypeMethodParameterTableType(controlType.Guid, controlType.Methods);

			string implementationXml = controlType.Implementations.ToXml();
			string xml = files.ToXml();

			var parameters = new object[]
			{
				"UserID", userName,
				"Culture", culture,
				"ID", controlType.Guid,
				"CategoryID", (int)controlType.Category,
				"Flags", (int)controlType.Flags,
				"Name", controlType.Name,
				"DisplayName", controlType.DisplayName,
				"Group", controlType.Group,
				"Styles", controlType.Styles,
				"Properties", controlType.Properties,
				"ExecuteMethod", controlType.ExecuteMethod,
				"DefaultEventName", controlType.DefaultEvent,
				"GetValueMethod", controlType.GetValueMethod,
				"GetDefaultValueMethod", controlType.GetDefaultValueMethod,
				"GetItemsMethod", controlType.GetItemsMethod,
				"SetValueMethod", controlType.SetValueMethod,
				"SetItemsMethod", controlType.SetItemsMethod,
				"SettingItemsMethod", controlType.SettingItemsMethod,
				"GetPropertyMethod", controlType.GetPropertyMethod,
				"SetPropertyMethod", controlType.SetPropertyMethod,
				"SetRulesMethod", controlType.SetRulesMethod,
				"ValidationMethod", controlType.ValidationMethod,
				"AnalyzerFullName", controlType.AnalyzerFullName,
				"SaveStateMethod", controlType.SaveStateMethod,
				"LoadStateMethod", controlType.LoadStateMethod,
				"EventNames", eventNames,
				"DataTypeNames", dataTypeNames,
				"Methods", controlTypeMethodTableType,
				"MethodParameters", controlTypeMethodParameterTableType,
				"ImplementationXml", string.IsNullOrEmpty(implementationXml) ? null : implementationXml,
				"FileXml", string.IsNullOrEmpty(xml) ? null : xml
			};

			FileInfoCollection fileResults = null;

			// Reads the same result-set sequence as CreateControlType and must stay in step with
			// the procedure.
			var output = this.ExecuteReader("[Form].[mSaveControlType]", parameters, (IDataReader reader) =>
			{
				var controlTypes = ControlTypeInfo.Read(reader);
				reader.NextResult();
				ControlTypeInfo.ReadDataTypes(controlTypes, reader);
				reader.NextResult();
				ControlTypeInfo.ReadEvents(controlTypes, reader);
				reader.NextResult();
				var methods = SourceCode.Forms.Management.ControlTypeMethod.Read(controlTypes, reader);
				reader.NextResult();
				SourceCode.Forms.Management.ControlTypeMethodParameter.Read(methods, reader);
				reader.NextResult();
				ControlTypeInfo.ReadImplementations(controlTypes, reader);
				reader.NextResult();
				ControlTypeInfo.ReadControlTypeFiles(controlTypes, reader);
				reader.NextResult();
				fileResults = FileInfoCollection.Read(reader);

				if (controlTypes == null || controlTypes.Count != 1)
					return null;

				return controlTypes[0];
			});

			// The caller's files reference is overwritten with the returned file records.
			files = fileResults;

			return output;
		}

		/// <summary>
		/// Saves a <see cref="SourceCode.Forms.Management.FormattingPattern"/> with the specified values.
		/// </summary>
		/// <param name="userName">The user making the request.</param>
		/// <param name="formattingPattern">The formatting pattern.</param>
		/// <returns>The inserted/updated <see cref="SourceCode.Forms.Management.FormattingPattern"/>.</returns>
		internal SourceCode.Forms.Management.FormattingPattern SaveFormattingPattern(string userName, SourceCode.Forms.Management.FormattingPattern formattingPattern)
		{
			var parameters = new object[]
			{
				"UserID", userName,
				"ID", formattingPattern.Guid,
				"Name", formattingPattern.Name,
				"Instance", GetFormattingPatternInstanceTableType(formattingPattern.Guid, formattingPattern.Instances)
			};

			var formattingPatternCollection = ExecuteReader("[Form].[mSetFormattingPattern]", parameters, (IDataReader reader) =>
			{
				var result = SourceCode.Forms.Management.FormattingPattern.Read(reader);

				if (result == null || result.Count != 1)
					return null;

				return result[0];
			});

			return formattingPatternCollection;
		}

		/// <summary>
		/// Saves the specified content to a database.
		/// </summary>
		/// <param name="userName">The user making the request.</param>
		/// <param name="hash">The hash.</param>
		/// <param name="data">The data (a chunk or all of the file).</param>
		/// <param name="offset">The offset into the file (determines whether file is new or existing).</param>
		/// <param name="isLastWrite">Specifies whether the data is the last chunk of the file.</param>
		internal void SetFileContents(string userName, string hash, byte[] data, long offset, bool isLastWrite)
		{
			var parameters = new object[]
			{
				"UserID", userName,
				"Hash", hash,
				"Data", data,
				"Offset", offset,
				"IsLastWrite", isLastWrite
			};

			// Offset and IsLastWrite are passed through unchanged. The procedure decides from them
			// whether this is a new file and when it is complete.
			ExecuteNonQuery("[Form].[mSetFileContents]", parameters);
		}

		/// <summary>
		/// Sets the specified <see cref="DataType"/> with the specified <see cref="ControlType"/>.
		/// </summary>
		internal void SetDefaultControlType(string userName, ControlDataType dataType, string controlTypeName)
		{
			// The data type is sent by its enum name, from ToString, so renaming an enum member
			// changes the stored key.
			ExecuteNonQuery("[Form].[mSetDataTypeDefaultControlType]", "UserID", userName, "DataTypeName", dataType.ToString(), "ControlTypeName", controlTypeName);
		}

		/// <summary>
		/// Sets the specified <see cref="DataType"/> in read only mode with the specified <see cref="ControlType"/>.
		/// </summary>
		internal void SetDefaultReadOnlyControlType(string userName, ControlDataType dataType, string controlTypeName)
		{
			ExecuteNonQuery("[Form].[mSetDataTypeReadOnlyControlType]", "UserID", userName, "DataTypeName", dataType.ToString(), "ControlTypeName", controlTypeName);
		}

		/// <summary>
		/// Sets/creates the specified <paramref name="validationPattern"/>.
		/// </summary>
		/// <param name="userName">The user making the request.</param>
		/// <param name="validationPattern">The <see cref="ValidationPattern"/> to set.</param>
		/// <returns>The <see cref="ValidationPattern"/> that was set into the collection.</returns>
		internal SourceCode.Forms.Management.ValidationPattern SetValidationPattern(string userName, SourceCode.Forms.Management.ValidationPattern validationPattern)
		{
			var parameters = new object[]
			{
				"UserID", userName,
				"ID", validationPattern.Guid,
				"Name", validationPattern.Name,
				"Pattern", validationPattern.Pattern,
				"Message", validationPattern.Message,
				"Example", validationPattern.Example,
				"Flags", validationPattern.Flags
			};

			var validationPatternCollection = ExecuteReader("[Form].[mSetValidationPattern]", parameters, (IDataReader reader) =>
			{
				var result = SourceCode.Forms.Management.ValidationPattern.Read(reader);

				if (result == null || result.Count != 1)
					return null;

				return result[0];
			});

			return validationPatternCollection;
		}

		/// <summary>
		/// Sets/creates the specified <paramref name="Font"/>.
		/// </summary>
		/// <param name="userName">The user making the request.</param>
		/// <param name="Font">The <see cref="Font"/> to set.</param>
		/// <returns>The <see cref="Font"/> that was set into the collection.</returns>
		internal Font SetFont(string userName, Font Font)
		{
			var parameters = new object[]
			{
				"ID", Font.Guid,
				"Name", Font.Name,
				"FontFamily", Font.FontFamily,
			};

			var FontCollection = ExecuteReader("[Form].[mSetFont]", parameters, (IDataReader reader) =>
			{
				var result = Font.Read(reader);

				if (result == null || result.Count != 1)
					return null;

				return result[0];
			});

			return FontCollection;
		}

		/// <summary>
		/// Sets/creates the specified <paramref name="File"/>.
		/// </summary>
		/// <param name="userName">The user making the request.</param>
		/// <param name="File">The <see cref="FileInfo"/> to set.</param>
		internal void SetFile(string userName, FileInfo File)
		{
			var parameters = new object[]
			{
				"UserID", userName,
				"ID", File.Guid,
				"Hash", File.Hash,
				"Data", File.Data,
				"Name", File.Name,
				"Extension", File.Extension,
				"Flags", File.Flags
			};

			ExecuteNonQuery("[Form].[mSetFile]", parameters);
		}

		/// <summary>
		/// Archives all messages in the dbo.LogMessage table into the Log.Message table.
		/// </summary>
		internal void ArchiveAuditLogEntries()
		{
			ExecuteNonQuery("[Form].[eLogMessageArchive]");
		}

		/// <summary>
		/// Gets the user profile for the specified user.
		/// </summary>
		internal User GetUserProfile(string userName)
		{
			var parameters = new object[] { "UserID", userName };

			var user = ExecuteReader("[Form].[sGetUserProfile]", parameters, (IDataReader reader) =>
			{
				// Settings are read only when a user row was found. Otherwise the next result set
				// is left unread and null is returned.
				var usr = User.Read(null, reader);
				if (usr != null)
				{
					reader.NextResult();
					ReadSettings(usr.Settings, reader);
				}
				return usr;
			});

			return user;
		}

		/// <summary>
		/// Gets the latest modified timestamps for users.
		/// </summary>
		/// <returns>The <see cref="IDictionary{TKey, TValue}"/> containing the users and modified timestamps in local time.</returns>
		internal IDictionary<string, DateTime> GetUserVersions()
		{
			// The procedure takes no parameters. The array is empty rather than null because the
			// wrappers reject null.
			var parameters = new object[] { };

			var user = ExecuteReader("[Form].[sGetUserVersions]", parameters, (IDataReader reader) =>
			{
				return ReadUserVersions(reader);
			});

			return user;
		}

		/// <summary>
		/// Gets the value for a specific user setting.
		/// </summary>
		internal string GetUserSetting(string userName, int settingType, Guid settingContext, string settingName)
		{
			var value = ExecuteScalar<string>("[Form].[sGetUserSetting]", "UserID", userName, "TypeID", settingType, "ContextID", settingContext, "Name", settingName);
			return value;
		}

		/// <summary>
		/// Gets a collection of user settings.
		/// </summary>
		internal IDictionary<Guid, SettingCollection> GetUserSettingsForContexts(string userName, SettingType settingType, Guid[] contexts)
		{
			// The settingType enum is passed as is, not cast to int as the other setting calls do.
			var parameters = new object[] { "UserID", userName, "TypeID", settingType, "ContextIDs", new SourceCode.Forms.Runtime.Data.ContextTableType(contexts) };

			var settings = ExecuteReader("[Form].[sGetUserSettingsForContexts]", parameters, (IDataReader reader) =>
			 {
				 // Every requested context is seeded first, so each one has a collection even when
				 // it has no rows. A repeated Guid in contexts makes Add throw.
				 var sets = new Dictionary<Guid, SettingCollection>(contexts.Length);
				 foreach (var context in contexts)
					 sets.Add(context, new SettingCollection(settingType, context));
				 ReadSettings(sets, settingType, reader);
				 return sets;
			 });

			return settings;
		}

		/// <summary>
		/// Sets/creates the value for a specific user setting.
		/// </summary>
		internal void SetUserSetting(string userName, int settingType, Guid settingContext, string settingName, string settingValue)
		{
			// A null settingValue is passed through as is.
			ExecuteNonQuery("[Form].[sSetUserSetting]", "UserID", userName, "TypeID", settingType, "ContextID", settingContext, "Name", settingName, "Value", settingValue);
		}
		#endregion

		#region Peers

		internal void SetPeer(string userName, string url)
		{
			ExecuteNonQuery("[Form].[mSetPeer]", "UserID", userName, "Url", url);
		}

		internal List<string> GetPeers(string userName)
		{
			// No parameters are sent, so userName does not affect which peers are returned.
			var parameters = new object[] { };

			var user = ExecuteReader("[Form].[mGetPeers]", parameters, (IDataReader reader) =>
			{
				var urls = new List<string>();
				int urlIndex = reader.GetOrdinal("Url");
				while (reader.Read())
				{
					// NULL and empty URLs are dropped.
					if (!reader.IsDBNull(urlIndex))
					{
						string url = reader.GetString(urlIndex);
						if (!string.IsNullOrEmpty(url))
							urls.Add(url);
					}
				}
				return urls;
			});

			return user;
		}

		internal void DeletePeer(string userName, string url)
		{
			ExecuteNonQuery("[Form].[mDeletePeer]", "UserID", userName, "Url", url);
		}
		#endregion

		#region Check-in/Check-out

		/// <summary>
		/// Checks in all contexts (views/forms/styleProfiles) regardless of who the holder of the lock is.
		/// </summary>
		internal void CheckInContexts(string userName, ContextCollection contexts, string clientStack)
		{
			// Sends the contexts as a table parameter. The lock holder is not checked.
			ExecuteNonQuery("[Form].[aCheckInContexts]", "UserID", userName, "ContextData", GetContextTableType(contexts), "ClientStack", clientStack);
		}

		internal void ValidateCheckedInContexts(string userName, ContextCollection contexts)
		{
			ExecuteNonQuery("[Form].[mValidateCheckedInContexts]", "UserID", userName, "Contexts", GetContextTableType(contexts));
		}

		/// <summary>
		/// Checks out the contexts (views/forms/styleProfiles) specified and locks them to the user.
		/// </summary>
		internal void CheckOutContexts(string userName, ContextCollection contexts, string clientStack)
		{
			// Locks the listed contexts to userName through the table parameter.
			ExecuteNonQuery("[Form].[aCheckOutContexts]", "UserID", userName, "ContextData", GetContextTableType(contexts), "ClientStack", clientStack);
		}
		#endregion

		#region Deployment

		/// <summary>
		/// Deploys a process-based UI for a <see cref="View"/> or <see cref="Form"/>.
		/// </summary>
		internal void Deploy(string userName, string definition, DeploymentData deploymentData, bool checkIn, string clientStack, bool skipReferenceValidation, bool logDefinition)
		{
			var parameters = new object[]
			{
				"UserID", userName,
				"Form", DbArrayValue.FromTable("Form.FormTableType", deploymentData.FormTable),
				"View", DbArrayValue.FromTable("Form.ViewTableType", deploymentData.ViewTable),
				"StyleProfile", DbArrayValue.FromTable("Form.StyleProfileTableType", deploymentData.StyleProfileTable),
				"Control", DbArrayValue.FromTable("Form.ControlTableType", deploymentData.ControlTable),
				"Panel", DbArrayValue.FromTable("Form.PanelTableType", deploymentData.PanelTable),
				"Area", DbArrayValue.FromTable("Form.AreaTableType", deploymentData.AreaTable),
				"AreaItem", DbArrayValue.FromTable("Form.AreaItemTableType", deploymentData.AreaItemTable),
				"Source", DbArrayValue.FromTable("Form.SourceTableType", deploymentData.SourceTable),
				"Field", DbArrayValue.FromTable("Form.FieldTableType", deploymentData.FieldTable),
				"State", DbArrayValue.FromTable("Form.StateTableType", deploymentData.StateTable),
				"EventInstance", DbArrayValue.FromTable("Form.EventTableType", deploymentData.EventTable),
				"HandlerInstance", DbArrayValue.FromTable("Form.HandlerTableType", deploymentData.HandlerTable),
				"ConditionInstance", DbArrayValue.FromTable("Form.ConditionTableType", deploymentData.ConditionTable),
				"ActionInstance", DbArrayValue.FromTable("Form.ActionTableType", deploymentData.ActionTable),
				"ValidationGroup", DbArrayValue.FromTable("Form.ValidationGroupTableType", deploymentData.ValidationGroupTable),
				"ValidationGroupControl", DbArrayValue.FromTable("Form.ValidationGroupControlTableType", deploymentData.ValidationGroupControlTable),
				"CheckIn", checkIn,
				"Data", logDefinition ? definition : null,
				"ClientStack", clientStack,
				"SkipReferenceValidation", skipReferenceValidation
			};

			ExecuteNonQuery("[Form].[aDeploy]", parameters);
		}

		internal string GetStateDefinition(string userName, string culture, Guid guid, int version)
		{
			var parameters = new object[]
			{
				"UserID", userName,
				"Culture", culture,
				"ID", guid,
				"Version", version
			};

			// Returns the outer XML of the first node, or null when the procedure returns nothing.
			var xml = ExecuteXmlReader("[Form].[aGetStateDefinition]", parameters);
			return xml;
		}

		#endregion

		#region Undo Check-outs

		internal void UndoFormsCheckOut(string userName, Guid[] guids, string clientStack)
		{
			// A null or empty guids array sends a null IDs list.
			ExecuteNonQuery("[Form].[aUndoFormsCheckOut]", "UserID", userName, "IDs", BuildGuidsString(guids), "ClientStack", clientStack);
		}

		internal void UndoViewsCheckOut(string userName, Guid[] guids, string clientStack)
		{
			ExecuteNonQuery("[Form].[aUndoViewsCheckOut]", "UserID", userName, "IDs", BuildGuidsString(guids), "ClientStack", clientStack);
		}

		public void UndoStyleProfilesCheckOut(string userName, Guid[] guids, string clientStack)
		{
			ExecuteNonQuery("[Form].[aUndoStyleProfilesCheckOut]", "UserID", userName, "IDs", BuildGuidsString(guids), "ClientStack", clientStack);
		}
		#endregion

		#region Helper Methods
		/// <summary>
		/// Returns a comma-separated list such as "guidA,guidB". A null sequence and an empty
		/// sequence both give null, never an empty string.
		/// </summary>
		static string BuildGuidsString(IEnumerable<Guid> guids)
		{
			string ids = null;
			if (guids != null)
			{
				var text = new StringBuilder();
				foreach (var guid in guids)
				{
					if (text.Length > 0)
						text.Append(",");
					text.Append(guid.ToString());
				}

				if (text.Length > 0)
					ids = text.ToString();
			}
			return ids;
		}

		/// <summary>
		/// Maps a context type to the single character the procedures expect: 'F', 'V' or 'S'. Any
		/// other type gives null, which reaches the database as a null type.
		/// </summary>
		static char? GetContextType(ContextType contextType)
		{
			switch (contextType)
			{
				case ContextType.Form:
					return 'F';
				case ContextType.View:
					return 'V';
				case ContextType.StyleProfile:
					return 'S';
				default:
					return null;
			}
		}

		static SourceCode.Forms.Runtime.Data.ContextTableType GetContextTableType(IEnumerable<SourceCode.Forms.Management.Context> items)
		{
			// Preserves the input order. A null items sequence throws when enumerated.
			var contextCollection = new List<Runtime.Data.ContextTableType.Context>();

			foreach (var item in items)
			{
				var context = new Runtime.Data.ContextTableType.Context(item.Guid, item.Name, GetContextType(item.ContextType));
				contextCollection.Add(context);
			}

			return new Runtime.Data.ContextTableType(contextCollection);
		}

		static SourceCode.Forms.Runtime.Data.FormattingPatternInstanceTableType GetFormattingPatternInstanceTableType(Guid formattingPatternGuid, IEnumerable<SourceCode.Forms.Management.FormattingPatternInstance> items)
		{
			var formattingPatternInstanceCollection = new List<SourceCode.Forms.Runtime.Data.FormattingPatternInstanceTableType.FormattingPatternInstance>();

			foreach (var item in items)
			{
				// Each instance row carries the owning pattern's Guid, so every instance is tied
				// to formattingPatternGuid.
				var formattingPatternInstance = new Runtime.Data.FormattingPatternInstanceTableType.FormattingPatternInstance(item.Guid, formattingPatternGuid, item.Name, item.PreviewText, item.Culture, item.Pattern);
				formattingPatternInstanceCollection.Add(formattingPatternInstance);
			}

			return new Runtime.Data.FormattingPatternInstanceTableType(formattingPatternInstanceCollection);
		}

		static SourceCode.Forms.Runtime.Data.ControlTypeMethodTableType GetControlTypeMethodTableType(Guid controlTypeGuid, IEnumerable<SourceCode.Forms.Management.ControlTypeMethod> items)
		{
			var elementCollection = new List<Runtime.Data.ControlTypeMethodTableType.ControlTypeMethod>();

			foreach (var item in items)
			{
				// Assigns the Guid on the caller's method object, so the value survives into the
				// parameter table built afterwards and is visible to the caller.
				if (item.Guid == Guid.Empty)
					item.Guid = Guid.NewGuid();

				var element = new Runtime.Data.ControlTypeMethodTableType.ControlTypeMethod(item.Guid, controlTypeGuid, item.Name, item.DisplayName, item.Description, (int)item.ReturnType);
				elementCollection.Add(element);
			}

			return new Runtime.Data.ControlTypeMethodTableType(elementCollection);
		}

		static SourceCode.Forms.Runtime.Data.ControlTypeMethodParameterTableType GetControlTypeMethodParameterTableType(Guid controlTypeGuid, IEnumerable<SourceCode.Forms.Management.ControlTypeMethod> items)
		{
			var elementCollection = new List<Runtime.Data.ControlTypeMethodParameterTableType.ControlTypeMethodParameter>();

			foreach (var item in items)
			{
				for (int i = 0; i < item.Parameters.Count; i++)
				{
					var parameter = item.Parameters[i];
					// Parameters without an ID get a new Guid in place, the same way methods do.
					if (parameter.Guid == Guid.Empty)
						parameter.Guid = Guid.NewGuid();

					// The parameter position is passed one-based (i + 1), so the first parameter
					// is 1. This preserves the list order in the stored rows.
					var element = new Runtime.Data.ControlTypeMethodParameterTableType.ControlTypeMethodParameter(parameter.Guid, controlTypeGuid, item.Guid, (int)parameter.DataType, i + 1, parameter.Name, parameter.DisplayName, parameter.Description, parameter.IsRequired);
					elementCollection.Add(element);
				}
			}

			return new Runtime.Data.ControlTypeMethodParameterTableType(elementCollection);
		}
		#endregion

		#region DAC wrapper methods

		/// <summary>
		/// Each call returns a new Dac that the caller must dispose. Every wrapper below wraps it
		/// in using.
		/// </summary>
		internal SourceCode.Data.Dac GetDac()
		{
			var settings = new DacSettings
			{
				CommandTimeout = _commandTimeout,
				ConnectionString = _connectionString,
			};
			return new SourceCode.Data.Dac(settings);
		}

		T ExecuteScalar<T>(string storedProcedureName, params object[] parameters)
		{
			if (string.IsNullOrEmpty(storedProcedureName))
				throw new ArgumentOutOfRangeException(nameof(storedProcedureName));
			if (parameters is null)
				throw new ArgumentNullException(nameof(parameters));

			using (var dac = GetDac())
			{
				// The cast is unboxing or a reference cast, so a DBNull or a differently typed
				// scalar throws InvalidCastException.
				var results = (T)dac.ExecuteScalar(storedProcedureName, parameters);
				return results;
			}
		}

		int ExecuteNonQuery(string storedProcedureName, params object[] parameters)
		{
			if (string.IsNullOrEmpty(storedProcedureName))
				throw new ArgumentOutOfRangeException(nameof(storedProcedureName));
			if (parameters is null)
				throw new ArgumentNullException(nameof(parameters));

			using (var dac = GetDac())
			{
				var results = dac.ExecuteNonQuery(storedProcedureName, parameters);
				return results;
			}
		}

		string ExecuteXmlReader(string storedProcedureName, params object[] parameters)
		{
			if (string.IsNullOrEmpty(storedProcedureName))
				throw new ArgumentOutOfRangeException(nameof(storedProcedureName));
			if (parameters is null)
				throw new ArgumentNullException(nameof(parameters));

			string result = null;
			using (var dac = GetDac())
			{
				// The XML is read fully with ReadOuterXml before the reader closes. If the first
				// Read fails, the result stays null.
				dac.ExecuteInTransaction(AmbientTransactionOption.Required, (transaction) =>
				{
					using (var reader = dac.ExecuteXmlReader(storedProcedureName, parameters))
					{
						if (reader != null && reader.Read())
							result = reader.ReadOuterXml();
					}
					transaction.Commit();
				});
			}
			return result;
		}

		T ExecuteReader<T>(CommandType commandType, string commandText, object[] parameters, Func<IDataReader, T> unitOfWork)
		{
			if (string.IsNullOrEmpty(commandText))
				throw new ArgumentOutOfRangeException(nameof(commandText));
			if (parameters is null)
				throw new ArgumentNullException(nameof(parameters));
			if (unitOfWork is null)
				throw new ArgumentNullException(nameof(unitOfWork));

			using (var dac = GetDac())
			{
				var results = ExecuteReader(dac, commandType, commandText, parameters, unitOfWork);
				return results;
			}
		}

		/// <summary>
		/// Runs the command in an ambient transaction, joining an existing one or starting a new
		/// one. The reader is disposed before the commit. If unitOfWork throws, Commit is never
		/// reached.
		/// </summary>
		T ExecuteReader<T>(Dac dac, CommandType commandType, string commandText, object[] parameters, Func<IDataReader, T> unitOfWork)
		{
			if (string.IsNullOrEmpty(commandText))
				throw new ArgumentOutOfRangeException(nameof(commandText));
			if (parameters is null)
				throw new ArgumentNullException(nameof(parameters));
			if (unitOfWork is null)
				throw new ArgumentNullException(nameof(unitOfWork));

			// Stays default(T) when nothing is assigned. Callers see null for reference types.
			T result = default(T);
			dac.ExecuteInTransaction(AmbientTransactionOption.Required, (transaction) =>
			{
				using (var dataReader = dac.ExecuteReader(commandType, commandText, parameters))
					result = unitOfWork(dataReader);
				transaction.Commit();
			});
			return result;
		}

		T ExecuteReader<T>(string storedProcedureName, object[] parameters, Func<IDataReader, T> unitOfWork)
		{
			if (string.IsNullOrEmpty(storedProcedureName))
				throw new ArgumentOutOfRangeException(nameof(storedProcedureName));
			if (parameters is null)
				throw new ArgumentNullException(nameof(parameters));
			if (unitOfWork is null)
				throw new ArgumentNullException(nameof(unitOfWork));

			using (var dac = GetDac())
			{
				var results = ExecuteReader(dac, storedProcedureName, parameters, unitOfWork);
				return results;
			}
		}

		/// <summary>
		/// Overload for callers that run several commands on one Dac, such as GetControlTypes and
		/// GetUserObjectCount. The caller owns and disposes the Dac.
		/// </summary>
		T ExecuteReader<T>(Dac dac, string storedProcedureName, object[] parameters, Func<IDataReader, T> unitOfWork)
		{
			if (dac is null)
				throw new ArgumentNullException(nameof(dac));
			if (string.IsNullOrEmpty(storedProcedureName))
				throw new ArgumentOutOfRangeException(nameof(storedProcedureName));
			if (parameters is null)
				throw new ArgumentNullException(nameof(parameters));
			if (unitOfWork is null)
				throw new ArgumentNullException(nameof(unitOfWork));

			T result = default(T);
			dac.ExecuteInTransaction(AmbientTransactionOption.Required, (transaction) =>
			{
				using (var dataReader = dac.ExecuteReader(storedProcedureName, parameters))
					result = unitOfWork(dataReader);
				transaction.Commit();
			});
			return result;
		}

		public int GetUserObjectCount()
		{
			int count = 0;
			using (var dac = GetDac())
			{
				// Both procedures run on one Dac, each in its own transaction. The count adds
				// every row's first column from both.
				object[] parameters = { };

				count += ExecuteReader<int>(dac, "[Form].[GetObjectCountsForForm]", parameters, (reader) =>
				{
					int viewsCount = 0;
					// Each row's first column is converted with Convert.ToInt32 and added to the
					// total, which overflows past int.MaxValue.
					while (reader.Read())
						viewsCount += Convert.ToInt32(reader[0]);
					return viewsCount;
				});

				count += ExecuteReader<int>(dac, "[Form].[GetObjectCountsForView]", parameters, (reader) =>
				{
					int formsCount = 0;
					while (reader.Read())
						formsCount += Convert.ToInt32(reader[0]);
					return formsCount;
				});
			}
			return count;
		}

		public int GetLicensedObjects()
		{
			int count = 0;
			using (var dac = GetDac())
			{
				// Only the form counts procedure is summed here.
				object[] parameters = { };

				count += ExecuteReader<int>(dac, "[Form].[GetObjectCountsForForm]", parameters, (reader) =>
				{
					int viewsCount = 0;
					while (reader.Read())
						viewsCount += Convert.ToInt32(reader[0]);
					return viewsCount;
				});
			}
			return count;
		}
		#endregion
	}
}
