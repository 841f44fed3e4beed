using System;
using SourceCode.Install.Logging;

namespace SourceCode.Install.SQL
{
	using static SourceCode.Install.Logging.CommonAttribute;

	/// <summary>
	/// Resolves which environment field record holds a given web address, preferring an exact match
	/// over an empty slot over a brand new id.
	/// </summary>
	public class EnvironmentFieldHelper
	{
		/// <summary>
		/// Gets the id of the environment field that holds the given uri.
		/// </summary>
		/// <param name="siteUrl">Web uri.</param>
		/// <param name="oldSiteUrl">Previous web uri.</param>
		/// <param name="typeId">Field type id.</param>
		/// <param name="ssl">SSL switch.</param>
		/// <param name="environmentConnectionString">Environment connection string.</param>
		/// <returns>The matching field id, the id of an empty field, or a new id.</returns>
		// ReSharper disable once MemberCanBePrivate.Global
		[AvailableAsVariable]
		public static string GetFieldId(string siteUrl, string oldSiteUrl, string typeId, string environmentConnectionString, bool ssl)
		{
			Log.WriteIndent("Start get field id");

			Log.Write("siteUrl:    {0}", siteUrl);
			Log.Write("oldSiteUrl: {0}", oldSiteUrl);
			Log.Write("typeId:     {0}", typeId);
			Log.Write("ssl:        {0}", ssl);

			// A fresh GUID is the fallback, so callers always get an id back even when nothing
			// matches or the lookup throws.
			string result = Guid.NewGuid().ToString();
			Log.Write("New ID if no id is found: {0}", result);
			try
			{
				string emptyValueFieldId = string.Empty;
				bool foundAValidFieldValue = false;

				// One field row per type, each checked against its value; the first row passing
				// every test wins.
				string query = $"SELECT [FieldID], [FieldName] FROM [Environment].[Field] WHERE [TypeId]='{SqlHelper.EscapeLiteral(typeId)}'";
				foreach (var row in DBQuery.RunQuery(query, environmentConnectionString))
				{
					string fieldValue = GetFieldValueForEnvironmentField(row["FieldID"], environmentConnectionString);
					Log.Write("Checking uri: {0}", fieldValue);

					// Only the last empty field seen is kept, and it is used only if no row
					// matches the address.
					if (string.IsNullOrEmpty(fieldValue))
					{
						// We found an empty field value, so set the (possible) id of the value field
						emptyValueFieldId = row["FieldID"];
						Log.Write("An empty field value was found for field ID '{0}'", emptyValueFieldId);
						continue;
					}

					// Either the current or the previous address counts as a match, so a changed
					// address still reuses its old field.
					if (!fieldValue.Equals(siteUrl, StringComparison.InvariantCultureIgnoreCase) &&
					    !fieldValue.Equals(oldSiteUrl, StringComparison.InvariantCultureIgnoreCase))
					{
						continue;
					}

					Log.Write("Uri matches, verifying id: {0}", row["FieldID"]);
					// The SSL flag must agree with whether the field name contains "SSL", since
					// both variants can carry the same address.
					if (!ssl && row["FieldName"].Contains("SSL"))
					{
						// dont match ssl field when not using ssl
						Log.Write("Found matching field but it was for the SSL field");
						continue;
					}

					if (ssl && !row["FieldName"].Contains("SSL"))
					{
						// dont match non-ssl field when using ssl
						Log.Write("Found matching field but it was for the non-SSL field");
						continue;
					}

					// matches all conditions, get id
					result = row["FieldID"];
					foundAValidFieldValue = true;

					Log.Write("Got ID");
					break;
				}

				// We did not find a valid field value and we found an empty field, set the result (possible) to the empty values field id
				if (!foundAValidFieldValue && !string.IsNullOrEmpty(emptyValueFieldId))
				{
					Log.Write("An empty field value was found and no other matching field value was found. Setting ID to the empty value field.");
					result = emptyValueFieldId;
				}
			}
			catch (Exception)
			{
				// Any failure is swallowed and the GUID is returned, so a broken lookup looks like
				// a new field to the caller.
				Log.Write("Could not get webservice ID, using default: {0}", result);
			}

			Log.WriteUnindent("End get field id: {0}", result);
			return result;
		}

		/// <summary>
		/// Get field value for environment field.
		/// </summary>
		/// <param name="fieldId">Field id.</param>
		/// <param name="environmentConnectionString">Environment connection string.</param>
		/// <returns>The environment field value.</returns>
		private static string GetFieldValueForEnvironmentField(string fieldId, string environmentConnectionString)
		{
			string query = $"SELECT [FieldValue] FROM [Environment].[FieldValue] WHERE [FieldID]='{SqlHelper.EscapeLiteral(fieldId)}'";
			// If several value rows exist for the field, only the first result is compared.
			return DBQuery.RunQuery(query, environmentConnectionString).FirstResult;
		}
	}
}
