/*
 * Reads and writes a user's three language settings (designer, runtime, management workspace) as
 * name/value rows through stored procedures. Both directions pass the same user ID with type 0 and
 * an empty context GUID, so Load addresses the same rows Save writes. Load copies recognised names
 * into a TranslationSettingsEntry. Save issues one stored-procedure call per setting.
 */
using System;
using System.Data;

namespace SourceCode.SmartObjects.Services.Translation.Data
{
    public class TranslationSettingsDataAccess : ITranslationSettingsDataAccess
    {
        public TranslationSettingsEntry Load(string userFQN)
        {
            var translationSettingsEntry = new TranslationSettingsEntry();

            using (var command = DatabaseContext.CreateCommand())
            {
                command.CommandText = "[Form].[sGetUserSettingsForContext]";
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.Add(new SourceCode.Data.DacClient.DacParameter { ParameterName = "UserID", Value = userFQN });
                // TypeID 0 and an empty ContextID must stay equal to the values SaveSetting passes
                // so both address the same settings.
                command.Parameters.Add(new SourceCode.Data.DacClient.DacParameter { ParameterName = "TypeID", Value = 0 });
                command.Parameters.Add(new SourceCode.Data.DacClient.DacParameter { ParameterName = "ContextID", Value = Guid.Empty });

                using (var reader = command.ExecuteReader())
                {
                    if (reader != null)
                    {
                        // Column ordinals are looked up once, before the loop, rather than on each
                        // row.
                        int nameOrdinal = reader.GetOrdinal("Name");
                        int valueOrdinal = reader.GetOrdinal("Value");

                        while (reader.Read())
                        {
                            string name = reader.GetString(nameOrdinal);
                            string value = reader.GetString(valueOrdinal);

                            // Names other than these three are ignored, and a repeated name leaves
                            // the last row's value. A setting with no row keeps its null field, so
                            // its getter returns "Default".
                            switch (name)
                            {
                                case "DesignerLanguage":
                                    translationSettingsEntry.DesignerLanguage = value;
                                    break;
                                case "RuntimeLanguage":
                                    translationSettingsEntry.RuntimeLanguage = value;
                                    break;
                                case "ManagementWorkspaceLanguage":
                                    translationSettingsEntry.ManagementWorkspaceLanguage = value;
                                    break;
                            }
                        }
                    }

                    // The returned entry's UserFQN stays null; the user ID is only passed to the
                    // query. With no reader, all three languages read as "Default".
                    return translationSettingsEntry;
                }
            }
        }

        /// <summary>
        /// Writes the three settings in order, each through its own command, so if one throws the
        /// earlier ones have already been executed. Values pass through the getters, so an unset
        /// setting is written as "Default" rather than blank.
        /// </summary>
        public void Save(TranslationSettingsEntry translationSettingsEntry)
        {
            SaveSetting("DesignerLanguage", translationSettingsEntry.DesignerLanguage, translationSettingsEntry.UserFQN);
            SaveSetting("RuntimeLanguage", translationSettingsEntry.RuntimeLanguage, translationSettingsEntry.UserFQN);
            SaveSetting("ManagementWorkspaceLanguage", translationSettingsEntry.ManagementWorkspaceLanguage, translationSettingsEntry.UserFQN);
        }

        /// <summary>
        /// Stores one named setting for the user; the Name and Value written here are the pair
        /// Load's switch reads back.
        /// </summary>
        private void SaveSetting(string name, string value, string userFQN)
        {
            using (var command = DatabaseContext.CreateCommand())
            {
                command.CommandText = "[Form].[sSetUserSetting]";
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.Add(new SourceCode.Data.DacClient.DacParameter { ParameterName = "UserID", Value = userFQN });
                command.Parameters.Add(new SourceCode.Data.DacClient.DacParameter { ParameterName = "TypeID", Value = 0 });
                command.Parameters.Add(new SourceCode.Data.DacClient.DacParameter { ParameterName = "ContextID", Value = Guid.Empty });
                command.Parameters.Add(new SourceCode.Data.DacClient.DacParameter { ParameterName = "Name", Value = name });
                command.Parameters.Add(new SourceCode.Data.DacClient.DacParameter { ParameterName = "Value", Value = value });

                command.ExecuteNonQuery();
            }
        }
    }
}
