/*
 * Reads environment field rows from an environment library database to map a runtime URL to a
 * field name and to read its default flag. All three methods run the same join query, each on its
 * own connection, and scan its rows forward only. Every failure is caught and traced, so callers
 * get an empty string or false instead of an exception.
 */
using System;
using System.Data.SqlClient;

namespace SourceCode.Install.Common.Classes
{
	public class DefaultRuntime
	{
		/// <summary>
		/// Joins each field to its values and their environment, filtered to one fixed TypeId; the
		/// methods read FieldName, FieldValue and IsDefault from it by column name.
		/// </summary>
		private const string queryStr = "SELECT [Field].[FieldId], [Field].[FieldName], [Field].[IsDefault], " +
										"[FieldValue].[FieldValue], [Environment].[EnvironmentName] " +
										"FROM [Environment].[Field] " +
										"INNER JOIN [Environment].[FieldValue] ON [Field].[FieldId] = [FieldValue].[FieldId] " +
										"INNER JOIN [Environment].[Environment] ON [FieldValue].[EnvironmentId] = [Environment].[EnvironmentId] " +
										"WHERE TypeId = 'EC07ABC1-259D-40CE-9485-04EEB3E5DCF0'";

		/// <summary>
		/// Gets the FieldName for a given URL.
		/// </summary>
		/// <param name="url"> The URL of the SmartForms Runtime </param>
		/// <param name="environmentLibConn"> EnvironmentLib DB Connection string </param>
		/// <param name="type"> The base SmartForms feild name, usually one of: Runtime, Rendering, Server, App, or SharePoint.  The later two apps systems do not have a third section of the feild name. </param>
		/// <returns>A FieldName if it finds a matching URL or a suggested new name based on what fields already exist.  Empty string on error.</returns>
		public static string GetFieldNameForUrl(string url, string oldUrl, string environmentLibConn, string type)
		{
			SC_Trace.Write("Get Field Name from URL: {0}", url);
			try
			{
				string returnMatchingFieldName;
				// Holds the highest trailing number seen among field names of this type. It stays
				// 0 when none parse, so the first new name ends in 1.
				int returnBestGuess = 0;

				using (SqlConnection sqlConn = new SqlConnection(environmentLibConn))
				{
					using (SqlCommand sqlComm = new SqlCommand())
					{
						sqlComm.Connection = sqlConn;
						sqlComm.CommandText = queryStr;
						sqlConn.Open();

						SqlDataReader dataReader = sqlComm.ExecuteReader();
						while (dataReader.Read())
						{
							// The first row whose value equals either url or oldUrl, ignoring
							// case, ends the scan and its field name is returned unchanged; a null
							// oldUrl simply never matches.
							string fieldName = dataReader["FieldName"].ToString();
							SC_Trace.Write("Found field name: {0}", fieldName);
							//Check if the URL exists in the DB already
							// Or if the Old URL matches
							if (dataReader["FieldValue"].ToString().Equals(url, StringComparison.OrdinalIgnoreCase) 
								|| dataReader["FieldValue"].ToString().Equals(oldUrl, StringComparison.OrdinalIgnoreCase))
							{
								SC_Trace.Write("Fieldname does not match"); 
								//We found a matching name so return it.
								return fieldName;
							}
							//If this field contains a the field type (Rendering, Runtime, etc.) then
							// dig out the number at the end and see if its bigger than what we saw before
							if (fieldName.Contains(type))
							{
								//Get an array of names based on the spaces in the name
								string[] splitName = fieldName.Split(new Char[] { ' ' });
								int num;
								// Only the last space-separated token counts, and names whose last
								// token is not an integer are skipped. For type "Runtime",
								// "SmartForms Runtime 3" gives 3 while "SmartForms Runtime" gives
								// nothing. The Contains test above is case-sensitive.
								if (int.TryParse(splitName[splitName.Length - 1], out num) && num > returnBestGuess)
								{
									returnBestGuess = num;
								}
							}
						}
					}
					sqlConn.Close();
				}
				//Advance our bestGuess by one
				returnBestGuess++;

				//If we didn't find a matching field name than make a new one
				//Name the field the field type (Rendering, Runtime, etc.), a space, and returnBestGuess
				returnMatchingFieldName = "SmartForms " + type + " " + returnBestGuess;
				// With fields "SmartForms Runtime 1" and "SmartForms Runtime 3" and no URL match,
				// the name built above is "SmartForms Runtime 4".
				SC_Trace.Write("Could not find matching field name for type using: {0}", returnMatchingFieldName);

				return returnMatchingFieldName;
			}
			catch (Exception ex)
			{
				SC_Trace.Write("Could not add environment Field, Exception: {0}", ex.ToString());
			}

			// Reached only after an exception, so an empty string always means failure and never a
			// real name.
			return string.Empty;
		}

		/// <summary>
		/// Checks that the passed in URL is flaged as the default runtime.
		/// </summary>
		/// <param name="url"> The URL of the SmartForms Runtime </param>
		/// <param name="environmentLibConn"> EnvironmentLib DB Connection string </param>
		/// <returns> True will be returned if the specific url is default, if its not a match then false will be returned</returns>
		public static bool IsDefaultRuntime(string url, string environmentLibConn)
		{
			SC_Trace.Write("Check if {0} is the default runtime", url);
			try
			{
				using (SqlConnection sqlConn = new SqlConnection(environmentLibConn))
				{
					using (SqlCommand sqlComm = new SqlCommand())
					{
						sqlComm.Connection = sqlConn;
						sqlComm.CommandText = queryStr;
						sqlConn.Open();

						SqlDataReader dataReader = sqlComm.ExecuteReader();
						while (dataReader.Read())
						{
							SC_Trace.Write("Found URL: {0}", dataReader["FieldValue"].ToString());
							//Check if the URL exists in the DB already
							if (dataReader["FieldValue"].ToString().Equals(url, StringComparison.OrdinalIgnoreCase))
							{
								// Only the first row with a matching URL is considered. IsDefault
								// is parsed from its string form: a bit column gives "True" or
								// "False", while a NULL gives an empty string that bool.Parse
								// rejects, and that FormatException is caught below and turns into
								// false.
								bool isDefault = bool.Parse(dataReader["IsDefault"].ToString());
								SC_Trace.Write("Found URL match: IsDefault: {0}", isDefault);
								return isDefault;
							}
						}
					}
					sqlConn.Close();
				}
			}
			catch (Exception ex)
			{
				SC_Trace.Write("Could not find if this is the default runtime, Exception: {0}", ex.ToString());
			}

			SC_Trace.Write("URL not default runtime");

			// False covers three cases alike: no matching URL, a matching URL not flagged as
			// default, and any database or parse error.
			return false;
		}

		/// <summary>
		/// Checks if the a default runtime url is set in the environment lib
		/// </summary>
		/// <param name="environmentLibConn"> EnvironmentLib DB Connection string </param>
		/// <returns> Will return true if one of the field entries is flaged as default, false otherwise </returns>
		public static bool DefualRutimeSet(string environmentLibConn)
		{
			SC_Trace.Write("Check if a default runtime url is set.");

			try
			{
				using (SqlConnection sqlConn = new SqlConnection(environmentLibConn))
				{
					using (SqlCommand sqlComm = new SqlCommand())
					{
						sqlComm.Connection = sqlConn;
						sqlComm.CommandText = queryStr;
						sqlConn.Open();

						SqlDataReader dataReader = sqlComm.ExecuteReader();
						while (dataReader.Read())
						{
							// Stops at the first row flagged as default. A row whose IsDefault
							// cannot be parsed throws out of the loop, so rows after it are never
							// checked and false is returned.
							if (bool.Parse(dataReader["IsDefault"].ToString()))
							{
								SC_Trace.Write("Found default");
								return true;
							}
						}
					}
					sqlConn.Close();
				}
			}
			catch (Exception ex)
			{
				SC_Trace.Write("Could not get default runtime, Exception: {0}", ex.ToString());
			}

			SC_Trace.Write("Could not find default runtime url");
			return false;
		}
	}
}
