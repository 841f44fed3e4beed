/*
 * Reads forms, views, style profiles, control types, themes, patterns, user settings and
 * translations from SQL Server stored procedures, and writes user settings back. Each public
 * method builds a flat array of alternating parameter names and values. It then hands the
 * procedure name and a callback to ExecuteReader, or calls ExecuteScalar or ExecuteNonQuery. Those
 * helpers create a fresh Dac from the stored connection string and timeout for every call. Reader
 * calls run inside a required ambient transaction that commits after the callback has consumed the
 * reader. The Read helpers step through result sets with NextResult in a fixed order, so they
 * depend on the procedure returning its sets in exactly that sequence.
 */
using System;
using System.Collections.Generic;
using SqlConnectionStringBuilder = System.Data.SqlClient.SqlConnectionStringBuilder;
using StringBuilder = System.Text.StringBuilder;

namespace SourceCode.Forms.Runtime
{
	using Common;

	internal class FormsStore
	{
		/// <summary>
		/// Kept as given and copied into every Dac that GetDac creates; the store itself opens no
		/// connection.
		/// </summary>
		private readonly string _connectionString;
		private readonly int _commandTimeout;

		internal FormsStore(string connectionString, int commandTimeout)
		{
			// Parsing here means a malformed connection string throws at construction rather than
			// at the first query; only the integrated-security flag is kept from the parsed
			// result.
			var builder = new SqlConnectionStringBuilder(connectionString);

			IsIntegrated = builder.IntegratedSecurity;
			_connectionString = connectionString;
			_commandTimeout = commandTimeout;
		}

		public bool IsIntegrated
		{
			get;
			private set;
		}

		#region Control Members

		#region Control Type Members

		internal ControlTypeCollection GetControlTypes(string userName, string culture, string platform)
		{
			// Names and values alternate in one array, the same shape passed inline to
			// ExecuteScalar and ExecuteNonQuery.
			var parameters = new object[]
			{
				"UserID",
				userName,
				"Culture",
				culture,
				"Platform",
				platform,
			};
			return ExecuteReader(
				"[Form].[sGetControlTypes]",
				parameters,
				reader =>
			{
				// Six result sets are read in a fixed order, and later readers attach rows to
				// collections built by earlier ones. Methods must therefore be read before their
				// parameters, and types before events, implementations and files.
				ControlTypeCollection result = ControlType.Read(reader);
				reader.NextResult();
				ControlType.ReadEvents(result, reader);
				reader.NextResult();
				ControlTypeMethodCollection methods = ControlTypeMethod.Read(result, reader);
				reader.NextResult();
				ControlTypeMethodParameter.Read(methods, reader);
				reader.NextResult();
				ControlType.ReadImplementations(result, reader);
				reader.NextResult();
				ControlType.ReadControlTypeFiles(result, reader);

				return result;
			});
		}

		#endregion

		#endregion

		#region Form Members

		internal Form GetForm(string userName, string culture, Guid guid, int version, bool ignoreExecuteRights)
		{
			var parameters = new object[]
			{
				"UserID",
				userName,
				"Culture",
				culture,
				"ID",
				guid,
				"Version",
				version,
				"IgnoreExecuteRights",
				ignoreExecuteRights,
			};
			return ExecuteReader(
				"[Form].[sGetForm]",
				parameters,
				reader =>
			{
				FormCollection result = ReadForms(reader, userName);
				// ReadForms returns null when no form row came back, so a miss yields null here
				// rather than an exception; extra forms beyond the first are ignored.
				return result == null || result.Count <= 0 ? null : result[0];
			});
		}

		/// <summary>
		/// Same procedure and result handling as the ID overload, but the form is selected by Name
		/// instead of ID.
		/// </summary>
		internal Form GetForm(string userName, string culture, string name, int version, bool ignoreExecuteRights)
		{
			var parameters = new object[]
			{
				"UserID",
				userName,
				"Culture",
				culture,
				"Name",
				name,
				"Version",
				version,
				"IgnoreExecuteRights",
				ignoreExecuteRights,
			};
			return ExecuteReader(
				"[Form].[sGetForm]",
				parameters,
				reader =>
			{
				FormCollection result = ReadForms(reader, userName);
				return result == null || result.Count <= 0 ? null : result[0];
			});
		}

		internal FormCollection GetForms(string userName, string culture, Guid[] guids, string[] names)
		{
			// Null or empty arrays turn into null parameter values. IDs and names can be supplied
			// together in one call.
			string guidsString = BuildGuidsString(guids);
			string namesString = BuildNamesString(names);
			var parameters = new object[]
			{
				"UserID",
				userName,
				"Culture",
				culture,
				"IDs",
				guidsString,
				"Names",
				namesString,
			};
			return ExecuteReader(
				"[Form].[sGetForms]",
				parameters,
				reader =>
			{
				return ReadForms(reader, userName);
			});
		}

		#endregion

		#region Style Profile Members

		internal StyleProfile GetStyleProfile(string userName, string culture, Guid guid, int version)
		{
			var parameters = new object[]
			{
				"UserID",
				userName,
				"Culture",
				culture,
				"ID",
				guid,
				"Version",
				version,
			};
			return ExecuteReader(
				"[Form].[sGetStyleProfile]",
				parameters,
				reader =>
			{
				StyleProfileCollection result = ReadStyleProfiles(reader, userName);
				// Style profiles come from a single result set; no settings or child sets are read
				// for them.
				return result == null || result.Count <= 0 ? null : result[0];
			});
		}

		internal StyleProfile GetStyleProfile(string userName, string culture, string name, int version)
		{
			var parameters = new object[]
			{
				"UserID",
				userName,
				"Culture",
				culture,
				"Name",
				name,
				"Version",
				version,
			};
			return ExecuteReader(
				"[Form].[sGetStyleProfile]",
				parameters,
				reader =>
			{
				StyleProfileCollection result = ReadStyleProfiles(reader, userName);
				return result == null || result.Count <= 0 ? null : result[0];
			});
		}

		internal StyleProfileCollection GetStyleProfiles(string userName, string culture, Guid[] guids, string[] names)
		{
			string guidsString = BuildGuidsString(guids);
			string namesString = BuildNamesString(names);
			var parameters = new object[]
			{
				"UserID",
				userName,
				"Culture",
				culture,
				"IDs",
				guidsString,
				"Names",
				namesString,
			};
			return ExecuteReader(
				"[Form].[sGetStyleProfiles]",
				parameters,
				reader =>
			{
				return ReadStyleProfiles(reader, userName);
			});
		}

		#endregion

		#region Validation Pattern Members

		internal ValidationPatternCollection GetValidationPatterns(string userName, string culture)
		{
			var parameters = new object[]
			{
				"UserID",
				userName,
				"Culture",
				culture,
			};
			return ExecuteReader(
				"[Form].[mGetValidationPatterns]",
				parameters,
				reader =>
			{
				return ValidationPattern.Read(reader);
			});
		}

		#endregion

		#region View Members

		internal View GetView(string userName, string culture, Guid guid, int version, bool ignoreExecuteRights)
		{
			var parameters = new object[]
			{
				"UserID",
				userName,
				"Culture",
				culture,
				"ID",
				guid,
				"Version",
				version,
				"IgnoreExecuteRights",
				ignoreExecuteRights,
			};
			return ExecuteReader(
				"[Form].[sGetView]",
				parameters,
				reader =>
			{
				ViewCollection result = ReadViews(reader, userName);
				return result == null || result.Count <= 0 ? null : result[0];
			});
		}

		internal View GetView(string userName, string culture, string name, int version, bool ignoreExecuteRights)
		{
			var parameters = new object[]
			{
				"UserID",
				userName,
				"Culture",
				culture,
				"Name",
				name,
				"Version",
				version,
				"IgnoreExecuteRights",
				ignoreExecuteRights,
			};
			return ExecuteReader(
				"[Form].[sGetView]",
				parameters,
				reader =>
			{
				ViewCollection result = ReadViews(reader, userName);
				return result == null || result.Count <= 0 ? null : result[0];
			});
		}

		internal ViewCollection GetViews(string userName, string culture, Guid[] guids, string[] names)
		{
			string guidsString = BuildGuidsString(guids);
			string namesString = BuildNamesString(names);
			var parameters = new object[]
			{
				"UserID",
				userName,
				"Culture",
				culture,
				"IDs",
				guidsString,
				"Names",
				namesString,
			};
			return ExecuteReader(
				"[Form].[sGetViews]",
				parameters,
				reader =>
			{
				return ReadViews(reader, userName);
			});
		}

		#endregion

		internal ThemeCollection GetThemes(string userName, string culture)
		{
			var parameters = new object[]
			{
				"UserID",
				userName,
				"Culture",
				culture,
			};

			return ExecuteReader("[Form].[sGetThemes]", parameters, reader =>
			{
				return Theme.Read(reader);
			});
		}

		#region User Profile Members

		internal User GetUserProfile(string userName)
		{
			var parameters = new object[]
			{
				"UserID",
				userName,
			};
			return ExecuteReader(
				"[Form].[sGetUserProfile]",
				parameters,
				reader =>
			{
				// A settings result set is read only when a profile row was found. A missing user
				// therefore returns null without advancing past the first result set.
				User profile = User.Read(null, reader);
				if (profile != null)
				{
					reader.NextResult();
					ReadSettings(profile.Settings, reader, userName);
				}
				return profile;
			});
		}

		internal IDictionary<string, DateTime> GetUserVersions()
		{
			// An empty array rather than null is required because ExecuteReader rejects null
			// parameters.
			var parameters = new object[0];
			return ExecuteReader(
				"[Form].[sGetUserVersions]",
				parameters,
				reader =>
				{
					return ReadUserVersions(reader);
				});
		}

		#endregion

		#region User Settings Members

		internal SettingCollection GetUserSettings(string userName, int settingType, Guid settingContext)
		{
			var parameters = new object[]
			{
				"UserID",
				userName,
				"TypeID",
				settingType,
				"ContextID",
				settingContext
			};
			return ExecuteReader(
				"[Form].[sGetUserSettingsForContext]",
				parameters,
				reader =>
			{
				// The integer type is cast to SettingType so the empty collection carries the same
				// type and context that were queried.
				var settings = new SettingCollection((SettingType)settingType, settingContext);
				ReadSettings(settings, reader, userName);
				return settings;
			});
		}

		internal string GetUserSetting(string userName, int settingType, Guid settingContext, string settingName)
		{
			return ExecuteScalar<string>(
				"[Form].[sGetUserSetting]",
				"UserID", userName,
				"TypeID", settingType,
				"ContextID", settingContext,
				"Name", settingName
				);
		}

		internal IDictionary<Guid, SettingCollection> GetUserSettingsForContexts(string userName, SettingType settingType, Guid[] contexts)
		{
			var parameters = new object[]
			{
				"UserID",
				userName,
				"TypeID",
				settingType,
				"ContextIDs",
				new SourceCode.Forms.Runtime.Data.ContextTableType(contexts)
			};
			return ExecuteReader(
				"[Form].[sGetUserSettingsForContexts]",
				parameters,
				reader =>
			{
				// Every requested context gets an empty collection up front, so contexts with no
				// stored rows still appear in the result. The reader can also add contexts the
				// procedure returns that were not requested.
				var settings = new Dictionary<Guid, SettingCollection>(contexts.Length);
				foreach (Guid context in contexts)
				{
					settings.Add(context, new SettingCollection(settingType, context));
				}
				ReadSettings(settings, settingType, reader);
				return settings;
			});
		}

		internal void SetUserSetting(string userName, int settingType, Guid settingContext, string settingName, string settingValue)
		{
			ExecuteNonQuery("[Form].[sSetUserSetting]",
				"UserID", userName,
				"TypeID", settingType,
				"ContextID", settingContext,
				"Name", settingName,
				"Value", settingValue
				);
		}

		#endregion

		internal FormattingPatternCollection GetFormattingPatterns(string userName, string culture)
		{
			using (SourceCode.Data.Dac dac = GetDac())
			{
				// This bypasses the transaction-wrapped ExecuteReader helper and reads two result
				// sets directly: patterns first, then the instances attached to them.
				using (System.Data.IDataReader reader = dac.ExecuteReader("[Form].[mGetFormattingPatterns]", "UserID", userName, "Culture", culture))
				{
					FormattingPatternCollection result = FormattingPattern.Read(reader);
					reader.NextResult();
					FormattingPatternInstance.Read(reader, result);
					return result;
				}
			}
		}

		internal bool CheckSubtypeExists(System.Guid ActionInstanceID, System.Guid ViewID, System.Guid SubformID, string UserID)
		{
			return ExecuteScalar<bool>("[Form].[mCheckSubtypeExists]", "ActionInstanceID", ActionInstanceID, "ViewID", ViewID, "SubformID", SubformID, "UserID", UserID);
		}

		#region Read Members

		private static FormCollection ReadForms(System.Data.IDataReader reader, string userName)
		{
			// Later result sets are read only when at least one form came back. Otherwise they are
			// left unread and null is returned, not an empty collection.
			FormCollection forms = Form.Read(reader);
			if (forms != null && forms.Count > 0)
			{
				// Each NextResult advances to the next set in the procedure's fixed order. Child
				// readers receive the parent collection produced just before: panels, then areas,
				// then area items; states, then events, then handlers, then conditions and
				// actions. Reordering these steps would feed every later set to the wrong reader.
				reader.NextResult();
				ReadSettings(forms, reader, userName);

				reader.NextResult();
				Control.Read(forms, reader);

				reader.NextResult();
				PanelCollection panels = Panel.Read(forms, reader);

				reader.NextResult();
				AreaCollection areas = Area.Read(panels, reader);

				reader.NextResult();
				AreaItem.Read(areas, reader);

				reader.NextResult();
				Eventing.StateCollection states = Eventing.State.Read(forms, reader);

				reader.NextResult();
				Eventing.EventCollection events = Eventing.Event.Read(states, reader);

				reader.NextResult();
				Eventing.HandlerCollection handlers = Eventing.Handler.Read(events, reader);

				reader.NextResult();
				Eventing.Condition.Read(handlers, reader);

				reader.NextResult();
				Eventing.Action.Read(handlers, reader);

				reader.NextResult();
				ValidationGroupCollection validationGroups = ValidationGroup.Read(forms, reader);

				reader.NextResult();
				ValidationGroupControl.Read(validationGroups, reader);

				return forms;
			}
			return null;
		}

		private static StyleProfileCollection ReadStyleProfiles(System.Data.IDataReader reader, string userName)
		{
			// The collection is returned as read, so an empty one is passed back unchanged;
			// callers that take the first item check the count themselves.
			StyleProfileCollection profiles = StyleProfile.Read(reader);
			return profiles;
		}

		private static ViewCollection ReadViews(System.Data.IDataReader reader, string userName)
		{
			ViewCollection views = View.Read(reader);
			// Same sequence as ReadForms, with data sources and their fields in place of panels
			// and areas. As there, nothing past the first set is read when no view came back.
			if (views != null && views.Count > 0)
			{
				reader.NextResult();
				ReadSettings(views, reader, userName);

				reader.NextResult();
				SourceCollection sources = Source.Read(views, reader);

				reader.NextResult();
				Field.Read(sources, reader);

				reader.NextResult();
				Control.Read(views, reader);

				reader.NextResult();
				Eventing.StateCollection states = Eventing.State.Read(views, reader);

				reader.NextResult();
				Eventing.EventCollection events = Eventing.Event.Read(states, reader);

				reader.NextResult();
				Eventing.HandlerCollection handlers = Eventing.Handler.Read(events, reader);

				reader.NextResult();
				Eventing.Condition.Read(handlers, reader);

				reader.NextResult();
				Eventing.Action.Read(handlers, reader);

				reader.NextResult();
				ValidationGroupCollection validationGroups = ValidationGroup.Read(views, reader);

				reader.NextResult();
				ValidationGroupControl.Read(validationGroups, reader);

				return views;
			}
			return null;
		}

		private static void ReadSettings(SettingCollection settings, System.Data.IDataReader reader, string userName)
		{
			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}
			if (settings == null)
			{
				throw new ArgumentNullException("settings");
			}

			// Ordinals are resolved once before the loop, so a result set without Name or Value
			// columns fails here before any row is read.
			int ni = reader.GetOrdinal("Name");
			int vi = reader.GetOrdinal("Value");

			settings.UserName = userName;

			while (reader.Read())
			{
				string name = reader.IsDBNull(ni) ? null : reader.GetString(ni);
				string value = reader.IsDBNull(vi) ? null : reader.GetString(vi);

				// Rows with a null or empty name are skipped, while a null value is kept as a
				// setting with a null value.
				if (!string.IsNullOrEmpty(name))
				{
					settings.Add(new Setting(name, value));
				}
			}
		}

		private static void ReadSettings(ISettingsContainerCollection containers, System.Data.IDataReader reader, string userName)
		{
			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}
			int ci = reader.GetOrdinal("ContextID");
			int ni = reader.GetOrdinal("Name");
			int vi = reader.GetOrdinal("Value");

			Guid lastContextId = Guid.Empty;
			ISettingsContainer lastContext = null;

			for (int i = 0; i < containers.Count; i++)
			{
				// UserName is stamped on every container, including ones that receive no rows.
				containers[i].Settings.UserName = userName;
			}

			while (reader.Read())
			{
				Guid contextId = reader.IsDBNull(ci) ? Guid.Empty : reader.GetGuid(ci);
				string name = reader.IsDBNull(ni) ? null : reader.GetString(ni);
				string value = reader.IsDBNull(vi) ? null : reader.GetString(vi);

				// The container lookup is reused while consecutive rows share a context id. For
				// example, rows for contexts A, A, B cost two lookups. The null check forces a
				// lookup on the first row even when its id equals the initial Guid.Empty, and a
				// null ContextID is looked up as Guid.Empty.
				if (!contextId.Equals(lastContextId) || lastContext == null)
				{
					lastContext = containers[contextId];
				}

				if (!string.IsNullOrEmpty(name))
				{
					lastContext.Settings.Add(new Setting(name, value));
				}
			}
		}

		private System.Collections.Generic.Dictionary<string, string> ReadTranslations(System.Data.IDataReader reader)
		{
			System.Collections.Generic.Dictionary<string, string> result = new Dictionary<string, string>();

			int ki = reader.GetOrdinal("Key");
			int vi = reader.GetOrdinal("Value");

			while (reader.Read())
			{
				// Only add if we actually got a translation from the database
				string translatedValue = reader.IsDBNull(vi) ? null : reader.GetString(vi);
				// Whitespace-only values are treated as missing too. A key that appears twice with
				// a non-blank value makes Dictionary.Add throw.
				if (!string.IsNullOrWhiteSpace(translatedValue))
				{
					result.Add(reader.GetString(ki), translatedValue);
				}
			}

			return result;
		}

		private static void ReadSettings(IDictionary<Guid, SettingCollection> containers, SettingType settingType, System.Data.IDataReader reader)
		{
			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}
			int ci = reader.GetOrdinal("ContextID");
			int ni = reader.GetOrdinal("Name");
			int vi = reader.GetOrdinal("Value");

			Guid lastContextId = Guid.NewGuid();
			SettingCollection lastContext = null;

			while (reader.Read())
			{
				Guid contextId = reader.IsDBNull(ci) ? Guid.Empty : reader.GetGuid(ci);
				string name = reader.IsDBNull(ni) ? null : reader.GetString(ni);
				string value = reader.IsDBNull(vi) ? null : reader.GetString(vi);

				// A context id absent from the dictionary gets a new collection added under that
				// id, so the caller's dictionary is modified in place.
				if (!contextId.Equals(lastContextId) && !containers.TryGetValue(contextId, out lastContext))
				{
					lastContext = new SettingCollection(settingType, contextId);
					containers.Add(contextId, lastContext);
				}

				if (!string.IsNullOrEmpty(name))
				{
					// As in the other settings readers, nameless rows are skipped even though
					// their context may already have been created above.
					lastContext.Add(new Setting(name, value));
				}
			}
		}

		private static IDictionary<string, DateTime> ReadUserVersions(System.Data.IDataReader reader)
		{
			ThrowHelper.CheckNull("reader", reader);

			var result = new Dictionary<string, DateTime>();

			int ui = reader.GetOrdinal("ModifiedBy");
			int di = reader.GetOrdinal("ModifiedDate");

			while (reader.Read())
			{
				string userName = reader.IsDBNull(ui) ? string.Empty : reader.GetString(ui);
				// A null user becomes an empty string and a null date becomes DateTime.MinValue.
				// Dates pass through ToLocalTime, which treats an unspecified kind as UTC. A
				// repeated user name makes Add throw.
				DateTime date = reader.IsDBNull(di) ? DateTime.MinValue : reader.GetDateTime(di).ToLocalTime();
				result.Add(userName, date);
			}

			return result;
		}

		#endregion

		internal System.Collections.Generic.Dictionary<string, string> GetTranslations(string culture, bool isSystem)
		{
			var parameters = new object[]
			{
				"Culture",
				culture,
				"IsSystem",
				isSystem,
			};
			return ExecuteReader("[Form].[sGetTranslations]", parameters, reader =>
			{
				return ReadTranslations(reader);
			});
		}


		internal string GetDefaultLocale()
		{
			using (SourceCode.Data.Dac dac = GetDac())
			{
				// Calls the Dac directly with no parameters and outside the transaction wrapper
				// used by the reader helpers.
				return dac.ExecuteScalar<string>("[Form].[sGetDefaultLocale]");
			}
		}

		internal List<string> GetTranslationLanguages()
		{
			var parameters = new object[0];
			return ExecuteReader("[Form].[sGetTranslationLanguages]", parameters, reader =>
		  {
			  var result = new List<string>();

			  int li = reader.GetOrdinal("LocaleCode");

			  while (reader.Read())
			  {
				  result.Add(reader.GetString(li));
			  }
			  return result;
		  });
		}

		#region Support Members

		/// <summary>
		/// Ids are joined with commas in Guid.ToString's default hyphenated form, e.g. two ids give
		/// "first,second". A null or empty array yields null rather than an empty string.
		/// </summary>
		private static string BuildGuidsString(Guid[] guids)
		{
			string guidsString = null;
			if (guids != null && guids.Length != 0)
			{
				var builder = new StringBuilder();
				foreach (Guid guid in guids)
				{
					// The comma is written only before non-first items, so there is no leading or
					// trailing separator.
					if (builder.Length > 0)
					{
						builder.Append(",");
					}
					builder.Append(guid.ToString());
				}
				guidsString = builder.ToString();
			}
			return guidsString;
		}

		private static string BuildNamesString(string[] names)
		{
			string namesString = null;
			if (names != null && names.Length != 0)
			{
				// Names go through CsvHelper instead of the plain comma join used for ids.
				namesString = CsvHelper.BuildRecord(names);
			}
			return namesString;
		}

		/// <summary>
		/// Each call builds a new Dac with this store's timeout and connection string; callers wrap
		/// it in using so it is disposed after one operation.
		/// </summary>
		internal SourceCode.Data.Dac GetDac()
		{
			return new SourceCode.Data.Dac(new SourceCode.Data.DacSettings()
			{
				CommandTimeout = _commandTimeout,
				ConnectionString = _connectionString
			});
		}


		/// <summary>
		/// The (T) cast unboxes or casts whatever the Dac returns, so T must match its runtime type
		/// exactly. For example, ExecuteScalar&lt;bool&gt; needs the procedure to yield a boolean.
		/// </summary>
		private T ExecuteScalar<T>(string storedProcedureName, params object[] parameters)
		{
			// A null or empty procedure name both raise ArgumentOutOfRangeException, not
			// ArgumentNullException.
			if (string.IsNullOrEmpty(storedProcedureName))
			{
				throw new ArgumentOutOfRangeException("storedProcedureName");
			}
			if (parameters == null)
			{
				throw new ArgumentNullException("parameters");
			}

			using (SourceCode.Data.Dac dac = GetDac())
			{
				return (T)dac.ExecuteScalar(storedProcedureName, parameters);
			}
		}

		private int ExecuteNonQuery(string storedProcedureName, params object[] parameters)
		{
			if (string.IsNullOrEmpty(storedProcedureName))
			{
				throw new ArgumentOutOfRangeException("storedProcedureName");
			}
			if (parameters == null)
			{
				throw new ArgumentNullException("parameters");
			}

			using (SourceCode.Data.Dac dac = GetDac())
			{
				return dac.ExecuteNonQuery(storedProcedureName, parameters);
			}
		}

		/// <summary>
		/// Owns the Dac's lifetime for one call, then delegates to the overload that accepts an
		/// existing Dac.
		/// </summary>
		private T ExecuteReader<T>(string storedProcedureName, object[] parameters, Func<System.Data.IDataReader, T> unitOfWork)
		{
			if (string.IsNullOrEmpty(storedProcedureName))
			{
				throw new ArgumentOutOfRangeException("storedProcedureName");
			}
			if (parameters == null)
			{
				throw new ArgumentNullException("parameters");
			}
			if (unitOfWork == null)
			{
				throw new ArgumentNullException("unitOfWork");
			}

			using (SourceCode.Data.Dac dac = GetDac())
			{
				return ExecuteReader(dac, storedProcedureName, parameters, unitOfWork);
			}
		}

		private T ExecuteReader<T>(SourceCode.Data.Dac dac, string storedProcedureName, object[] parameters, Func<System.Data.IDataReader, T> unitOfWork)
		{
			if (dac == null)
			{
				throw new ArgumentNullException("dac");
			}
			if (string.IsNullOrEmpty(storedProcedureName))
			{
				throw new ArgumentOutOfRangeException("storedProcedureName");
			}
			if (parameters == null)
			{
				throw new ArgumentNullException("parameters");
			}
			if (unitOfWork == null)
			{
				throw new ArgumentNullException("unitOfWork");
			}

			// The result starts as default(T) and is assigned inside the transaction callback,
			// which is why it is declared outside the lambda.
			T result = default(T);
			dac.ExecuteInTransaction(
				SourceCode.Data.AmbientTransactionOption.Required,
				transaction =>
			{
				// The reader is disposed before Commit, so the unit of work must finish all
				// reading inside the callback. If the callback throws, Commit is not reached and
				// the exception leaves the callback.
				using (System.Data.IDataReader reader = dac.ExecuteReader(storedProcedureName, parameters))
				{
					result = unitOfWork(reader);
				}
				transaction.Commit();
			});
			return result;
		}

		#endregion
	}
}
