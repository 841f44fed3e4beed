/*
 * Loads and saves a user's designer, runtime and management-workspace language choices. Both
 * methods resolve the user through UserFQN: the injected name when it is not blank, otherwise the
 * session user from ServiceConfiguration, which must then be set beforehand. Load copies the three
 * stored values onto this object. Save packs the current three values and the user into a
 * TranslationSettingsEntry and passes it to the data access.
 */
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.Translation.Data;

namespace SourceCode.SmartObjects.Services.Translation.ServiceObjects
{
    [ServiceObject("TranslationSettings", "TranslationSettings", "TranslationSettings")]
    public class TranslationSettings
    {
        private readonly ITranslationSettingsDataAccess _db;
        private readonly string _userFQN;

        /// <summary>
        /// Leaves _userFQN null, so the user always comes from the session configuration.
        /// </summary>
        public TranslationSettings()
        {
            _db = new TranslationSettingsDataAccess();
        }

        public TranslationSettings(ITranslationSettingsDataAccess translationSettingDatabase, string userFQN)
        {
            _db = translationSettingDatabase;
            _userFQN = userFQN;
        }

        [Property("DesignerLanguage", SoType.Text, "DesignerLanguage", "DesignerLanguage")]
        public string DesignerLanguage { get; set; }

        [Property("RuntimeLanguage", SoType.Text, "RuntimeLanguage", "RuntimeLanguage")]
        public string RuntimeLanguage { get; set; }

        [Property("ManagementWorkspaceLanguage", SoType.Text, "ManagementWorkspaceLanguage", "ManagementWorkspaceLanguage")]
        public string ManagementWorkspaceLanguage { get; set; }

        /// <summary>
        /// Not marked as a SmartObject property; UserFQN reads the session user name from it.
        /// </summary>
        public ServiceConfiguration ServiceConfiguration { get; set; }

        public ServicePackage ServicePackage { get; set; }

        private string UserFQN
        {
            get
            {
                // An injected name that is only whitespace also falls back to the session user.
                return (string.IsNullOrWhiteSpace(_userFQN)) ? ServiceConfiguration.ServiceAuthentication.SessionUserName : _userFQN;
            }
        }

        [Method("Load", MethodType.Read, "Load", "Load Translation Language Settings", new string[] { }, new string[] { }, new[] { "DesignerLanguage", "RuntimeLanguage", "ManagementWorkspaceLanguage" })]
        public TranslationSettings Load()
        {
            var sce = _db.Load(UserFQN);

            DesignerLanguage = sce.DesignerLanguage;
            RuntimeLanguage = sce.RuntimeLanguage;
            ManagementWorkspaceLanguage = sce.ManagementWorkspaceLanguage;
            return this;
        }

        [Method("Save", MethodType.Save, "Save", "Save Translation Language Settings", new string[] { }, new[] { "DesignerLanguage", "RuntimeLanguage", "ManagementWorkspaceLanguage" }, new[] { "DesignerLanguage", "RuntimeLanguage", "ManagementWorkspaceLanguage" })]
        public TranslationSettings Save()
        {
            // Null properties are passed on unchanged, and returning this gives the caller back
            // the values just saved.
            var ts = new TranslationSettingsEntry(DesignerLanguage,
                RuntimeLanguage,
                ManagementWorkspaceLanguage,
                UserFQN);

            _db.Save(ts);

            return this;
        }
    }
}
