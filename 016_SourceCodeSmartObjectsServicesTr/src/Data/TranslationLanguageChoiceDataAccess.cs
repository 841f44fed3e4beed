/*
 * Builds the language pick lists offered to users from database queries. Runtime choices come from
 * the workspace translation-language table. Designer and management workspace choices share one
 * query against a system-language function. Each list ends with a "Use Browser Preference" choice
 * whose code is "Default", the same value TranslationSettingsEntry returns for an unset language.
 */
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.Translation.Data
{

    public class TranslationLanguageChoiceDataAccess : ITranslationLanguageChoiceDataAccess
    {
        /// <summary>
        /// Reads the Language and LocaleCode columns row by row, keeping the order the query
        /// returns since it has no ORDER BY.
        /// </summary>
        public List<TranslationLanguageChoiceEntry> LoadRuntimeLanguage()
        {
            using (var command = DatabaseContext.CreateCommand())
            {
                command.CommandText = "SELECT [LocaleCode], [Language] FROM [Workspace].[ManagementSite_TranslationLanguage]";

                using (var reader = command.ExecuteReader())
                {
                    var translationLanguageChoiceEntries = new List<TranslationLanguageChoiceEntry>();
                    // When no reader is returned the loop is skipped and the list holds only the
                    // browser-preference choice.
                    if (reader != null)
                    {
                        while (reader.Read())
                        {
                            var name = reader["Language"].ToString();
                            var localCode = reader["LocaleCode"]?.ToString();
                            translationLanguageChoiceEntries.Add(new TranslationLanguageChoiceEntry(name, localCode));
                        }
                    }

                    // Appended after the database rows, so the browser-preference choice is always
                    // last, even when the query returns no rows.
                    translationLanguageChoiceEntries.Add(new TranslationLanguageChoiceEntry("Use Browser Preference", "Default"));
                    return translationLanguageChoiceEntries;
                }
            }
        }

        public List<TranslationLanguageChoiceEntry> LoadDesignerLanguage()
        {
            return LoadFixedSystemLanguages();
        }

        public List<TranslationLanguageChoiceEntry> LoadManagementWorkspaceLanguage()
        {
            return LoadFixedSystemLanguages();
        }


        /// <summary>
        /// Same shape as LoadRuntimeLanguage, but the code is read from the function's Locale
        /// column instead of LocaleCode.
        /// </summary>
        private List<TranslationLanguageChoiceEntry> LoadFixedSystemLanguages()
        {
            using (var command = DatabaseContext.CreateCommand())
            {
                command.CommandText = "SELECT * FROM [Workspace].[GetSystemLangauges]()";

                using (var reader = command.ExecuteReader())
                {
                    var translationLanguageChoiceEntries = new List<TranslationLanguageChoiceEntry>();
                    if (reader != null)
                    {
                        while (reader.Read())
                        {
                            var name = reader["Language"].ToString();
                            var localCode = reader["Locale"]?.ToString();
                            translationLanguageChoiceEntries.Add(new TranslationLanguageChoiceEntry(name, localCode));
                        }
                    }

                    translationLanguageChoiceEntries.Add(new TranslationLanguageChoiceEntry("Use Browser Preference", "Default"));
                    return translationLanguageChoiceEntries;
                }
            }
        }
    }

    /// <summary>
    /// Pairs a display Name with the locale code in LocalCode; the parameterless constructor leaves
    /// both null.
    /// </summary>
    public class TranslationLanguageChoiceEntry
    {
        public string Name { get; set; }
        public string LocalCode { get; set; }

        public TranslationLanguageChoiceEntry()
        {
        }

        public TranslationLanguageChoiceEntry(string name, string localCode)
        {
            Name = name;
            LocalCode = localCode;
        }
    }
}
