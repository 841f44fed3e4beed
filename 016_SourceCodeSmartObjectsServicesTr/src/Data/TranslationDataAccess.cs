/*
 * Reads and writes translation data in the database. Imports pass every entry to one stored
 * procedure as a single table-valued parameter. Reads run inline SQL against the workspace
 * translation, selected-language and default-language tables, or a stored procedure for usages,
 * and map each row to a model object. GetAllTranslations chains three queries: it reads every
 * stored row, then calls GetAllSelectedLocales and GetDefaultLocale and hands all three to
 * TranslationInjection before returning. Each method creates and disposes its own command or Dac,
 * so calls share no state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SourceCode.Data;
using SourceCode.Data.DacClient;
using SourceCode.SmartObjects.Services.Translation.Model;

namespace SourceCode.SmartObjects.Services.Translation.Data
{
    public class TranslationDataAccess : ITranslationDataAccess
    {
        public void AddEntries(List<TranslationEntry> translationEntries)
        {
            using (Dac command = new Dac(DatabaseContext.CreateDacSettings())) 
            {
                // GetDataTable supplies the column layout; the column names set below must exist
                // in it, or the DataRow indexer throws.
                DataTable dTable = TranslationEntry.GetDataTable();
                // An empty list still sends an empty table to the procedure; a null list throws
                // here before any database call.
                foreach (TranslationEntry entry in translationEntries) 
                {
                    DataRow tableRow = dTable.NewRow();
                    tableRow["Key"] = entry.Key;
                    tableRow["Value"] = entry.Value;
                    tableRow["Locale"] = entry.Locale;
                    tableRow["Source"] = entry.Source;
                    tableRow["Description"] = entry.Description;
                    tableRow["TemplateValue"] = entry.TemplateValue;
                    tableRow["TemplateDescription"] = entry.TemplateDescription;
                    dTable.Rows.Add(tableRow);
                }

                // The array holds the parameter name followed by its value; the whole table is
                // sent as one value of type [Form].[TranslationImportType], so all rows go in one
                // call.
                object[] @params = {
                    "TranslationTable", DbArrayValue.FromTable("[Form].[TranslationImportType]", dTable)
                };

                command.ExecuteNonQuery("[Form].[aImportTranslations]", @params);
            }
        }

        public List<TranslationEntry> GetAllKeysForDefaultLocale()
        {
            using(DacCommand command = DatabaseContext.CreateCommand())
            {
                // The inner join keeps only translation rows whose Locale matches a
                // default-language LocaleCode, so with no default-language row the list comes back
                // empty.
                command.CommandText = @"SELECT t.[Key], t.[Value], t.[Locale], t.[Source], t.[Description], t.[TemplateValue], t.[TemplateDescription]
                                        FROM [Workspace].[ManagementSite_DefaultLanguage] as d
                                        INNER JOIN [Workspace].[ManagementSite_Translation] as t
                                        ON d.LocaleCode = t.Locale";

                using (IDataReader reader = command.ExecuteReader())
                {
                    List<TranslationEntry> result = new List<TranslationEntry>();
                    // A null reader yields an empty list rather than an exception.
                    if (reader != null)
                    {
                        while (reader.Read())
                        {
                            // A database NULL arrives as DBNull, whose ToString gives an empty
                            // string, so the ?. guards only a C# null from the reader; Key and
                            // Locale are converted without it.
                            result.Add(new TranslationEntry(
                                reader["Key"].ToString(),
                                reader["Value"]?.ToString(),
                                reader["Locale"].ToString(),
                                reader["Source"]?.ToString(),
                                reader["Description"]?.ToString(),
                                reader["TemplateValue"]?.ToString(),
                                reader["TemplateDescription"]?.ToString()));
                        }
                    }
                    return result;
                }
            }
        }

        public HashSet<string> GetAllSelectedLocales()
        {
            using (DacCommand command = DatabaseContext.CreateCommand())
            {
                command.CommandText = "SELECT [LocaleCode] FROM [Workspace].[ManagementSite_TranslationLanguage]";

                using (IDataReader reader = command.ExecuteReader())
                {
                    // Duplicate locale codes collapse into one set entry.
                    HashSet<string> result = new HashSet<string>();
                    if (reader != null)
                    {
                        while (reader.Read())
                        {
                            result.Add(reader["LocaleCode"].ToString());
                        }
                    }
                    return result;
                }
            }
        }

        public List<TranslationEntry> GetAllTranslations()
        {
            using (DacCommand command = DatabaseContext.CreateCommand())
            {
                // Rows come back grouped by Key and, within each key, ordered by Locale.
                command.CommandText = "SELECT [Key], [Value], [Locale], [Source], [Description], [TemplateValue], [TemplateDescription] FROM [Workspace].[ManagementSite_Translation] ORDER BY [Key], [Locale]";

                using (IDataReader reader = command.ExecuteReader())
                {
                    List<TranslationEntry> result = new List<TranslationEntry>();
                    if (reader != null)
                    {
                        while (reader.Read())
                        {
                            result.Add(new TranslationEntry(
                                reader["Key"].ToString(),
                                reader["Value"]?.ToString(),
                                reader["Locale"].ToString(),
                                reader["Source"]?.ToString(),
                                reader["Description"]?.ToString(),
                                reader["TemplateValue"]?.ToString(),
                                reader["TemplateDescription"]?.ToString()));
                        }
                    }

                    // Callers receive the list returned by FillMissingTranslations, not the raw
                    // rows; the two helper calls each run their own query while this reader is
                    // still open.
                    TranslationInjection inJector = new TranslationInjection();
                    return inJector.FillMissingTranslations(result, GetAllSelectedLocales(), GetDefaultLocale());
                }
            }
        }

        public List<TranslationUsage> GetUsages(string searchString)
        {
            using (Dac command = new Dac(DatabaseContext.CreateDacSettings()))
            {
                // The search text is bound to the procedure's Key parameter.
                object[] @params = { "Key", searchString };
                using (IDataReader reader = command.ExecuteReader("[Form].[sGetUsagesForTranslation]", @params))
                {
                    List<TranslationUsage> result = new List<TranslationUsage>();

                    if (reader != null)
                    {
                        while (reader.Read())
                        {
                            // Every column is converted with plain ToString, so a database NULL
                            // becomes an empty string.
                            result.Add(new TranslationUsage(
                                reader["Name"].ToString(),
                                reader["DisplayName"].ToString(),
                                reader["Key"].ToString(),
                                reader["Direction"].ToString(),
                                reader["ID"].ToString(),
                                reader["Type"].ToString()));
                        }
                    }
                    return result;
                }
            }
        }

        public string GetDefaultLocale()
        {
            using (DacCommand command = DatabaseContext.CreateCommand())
            {
                // Reads one LocaleCode from the default-language table as a string.
                command.CommandText = "SELECT TOP 1 [LocaleCode] FROM [Workspace].[ManagementSite_DefaultLanguage]";
                return command.ExecuteScalar<string>();
            }
        }

        public bool HasTranslations()
        {
            using (DacCommand command = DatabaseContext.CreateCommand())
            {
                command.CommandText = "SELECT TOP 1 1 FROM [Workspace].[ManagementSite_Translation]";
                // SELECT TOP 1 1 yields the value 1 only when at least one translation row exists;
                // any result other than the string "1" gives false.
                return command.ExecuteScalar<string>() == "1";
            }
        }
    }
}
