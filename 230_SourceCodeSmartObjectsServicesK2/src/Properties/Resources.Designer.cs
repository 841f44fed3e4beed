namespace SourceCode.SmartObjects.Services.K2GenericSettings.Properties
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// The strongly typed resource class of Resources.resx: one property per string the code reads.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new ResourceManager("SourceCode.SmartObjects.Services.K2GenericSettings.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        internal static string Create
        {
            get { return ResourceManager.GetString("Create", Culture); }
        }

        internal static string Delete
        {
            get { return ResourceManager.GetString("Delete", Culture); }
        }

        internal static string GenericID
        {
            get { return ResourceManager.GetString("GenericID", Culture); }
        }

        internal static string GetList
        {
            get { return ResourceManager.GetString("GetList", Culture); }
        }

        internal static string ID
        {
            get { return ResourceManager.GetString("ID", Culture); }
        }

        internal static string K2GenericSettingsService_Description
        {
            get { return ResourceManager.GetString("K2GenericSettingsService_Description", Culture); }
        }

        internal static string K2GenericSettingsService_DisplayName
        {
            get { return ResourceManager.GetString("K2GenericSettingsService_DisplayName", Culture); }
        }

        internal static string K2GenericSettings_PersonalSetting_DisplayName
        {
            get { return ResourceManager.GetString("K2GenericSettings_PersonalSetting_DisplayName", Culture); }
        }

        internal static string K2GenericSettings_SharedSetting_DisplayName
        {
            get { return ResourceManager.GetString("K2GenericSettings_SharedSetting_DisplayName", Culture); }
        }

        internal static string Load
        {
            get { return ResourceManager.GetString("Load", Culture); }
        }

        internal static string Name
        {
            get { return ResourceManager.GetString("Name", Culture); }
        }

        internal static string Save
        {
            get { return ResourceManager.GetString("Save", Culture); }
        }

        internal static string SectionName
        {
            get { return ResourceManager.GetString("SectionName", Culture); }
        }

        internal static string ServiceErrorCreateFailed
        {
            get { return ResourceManager.GetString("ServiceErrorCreateFailed", Culture); }
        }

        internal static string ServiceErrorDeleteFailed
        {
            get { return ResourceManager.GetString("ServiceErrorDeleteFailed", Culture); }
        }

        internal static string ServiceErrorSaveFailed
        {
            get { return ResourceManager.GetString("ServiceErrorSaveFailed", Culture); }
        }

        internal static string SettingKey
        {
            get { return ResourceManager.GetString("SettingKey", Culture); }
        }

        internal static string SettingValue
        {
            get { return ResourceManager.GetString("SettingValue", Culture); }
        }
    }
}
