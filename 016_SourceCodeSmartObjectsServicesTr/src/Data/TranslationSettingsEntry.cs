/*
 * Holds a user's three language choices plus the user ID. Each language getter returns the stored
 * value unless it is null, empty or whitespace, in which case it returns "Default". Setters store
 * whatever they are given, so a blank value stays blank in the field but reads back as "Default".
 */
namespace SourceCode.SmartObjects.Services.Translation.Data
{
    public class TranslationSettingsEntry
    {
        /// <summary>
        /// These fields may hold null or blank text; only the property getters apply the "Default"
        /// fallback.
        /// </summary>
        private string _designerLanguage;
        private string _runtimeLanguage;
        private string _managementWorkspaceLanguage;

        public string DesignerLanguage
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(_designerLanguage))
                {
                    return _designerLanguage;
                }

                return "Default"; // Use the default value when _designerLanguage is null or whitespace
            }
            set { _designerLanguage = value; }
        }

        public string RuntimeLanguage
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(_runtimeLanguage))
                {
                    return _runtimeLanguage;
                }

                return "Default"; // Use the default value when _runtimeLanguage is null or whitespace
            }
            set { _runtimeLanguage = value; }
        }

        public string ManagementWorkspaceLanguage
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(_managementWorkspaceLanguage))
                {
                    return _managementWorkspaceLanguage;
                }

                return "Default"; // Use the default value when _managementWorkspaceLanguage is null or whitespace
            }
            set { _managementWorkspaceLanguage = value; }
        }

        /// <summary>
        /// Passed as the user ID when the entry is saved.
        /// </summary>
        public string UserFQN { get; set; }

        public TranslationSettingsEntry()
        {
        }

        /// <summary>
        /// Example: new TranslationSettingsEntry(null, "fr-FR", " ", u) reads back as "Default",
        /// "fr-FR" and "Default".
        /// </summary>
        public TranslationSettingsEntry(string designerLanguage, string runtimeLanguage, string managementWorkspaceLanguage, string userFQN)
        {
            DesignerLanguage = designerLanguage;
            RuntimeLanguage = runtimeLanguage;
            ManagementWorkspaceLanguage = managementWorkspaceLanguage;
            UserFQN = userFQN;
        }
    }
}
