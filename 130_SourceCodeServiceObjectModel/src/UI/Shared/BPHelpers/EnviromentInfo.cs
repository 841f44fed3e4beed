/*
 * Looks up the connection string of the host server. It first reads the registry and falls back to
 * the default SmartObjectField of the environment-settings store. It also holds the class name and
 * the service type and instance GUID strings that ServiceHelper uses.
 */
using System;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.EnvironmentSettings.Interfaces;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.ServiceObjectModel.Core;

namespace SourceCode.ServiceObjectModel.UI.Shared.BPHelpers
{
    public class EnviromentInfo
    {
        public const string CLASSNAME = "SourceCode.SmartObjects.Services.ConnectService.ConnectService";

        public const string SERVICETYPEGUID = "3986997c-5696-425c-a44c-1cd4722ee4d6";
        public const string SERVICEINSTANCEGUID = "e8bf532a-920b-4aed-af2b-d5876ab36cbd";

        /// <summary>
        /// Returns the registry value when it is not null or empty. Otherwise it returns the
        /// environment-settings result, which can itself be null.
        /// </summary>
        public string GetSmartObjectServer()
        {
            string smartObjectServer = Core.Configuration.Registry.GetHostServerConnectionString ();

            if (string.IsNullOrEmpty(smartObjectServer))
                smartObjectServer = GetSmartObjectServer(true);

            return smartObjectServer;
        }

        /// <summary>
        /// Points the settings manager at ConfigurationManager.HostServer and loads it. Returns
        /// null when there is no current environment or that environment has no default
        /// SmartObjectField.
        /// </summary>
        public string GetSmartObjectServer(bool useEnvironment)
        {
            EnvironmentSettingsManager client = new EnvironmentSettingsManager(false);
            client.ConnectionString = GetConnectionString();
            client.InitializeSettingsManager(false);

            // When no templates are loaded, the manager connects, reloads with the true flag and
            // then disconnects. This happens before CurrentEnvironment is read.
            if (client.EnvironmentTemplates.Count <= 0)
            {
                client.ConnectToServer();
                client.InitializeSettingsManager(true);
                client.Disconnect();
            }

            SmartObjectField field = null;
            if (client.CurrentEnvironment != null)
                field = ((SmartObjectField)(client.CurrentEnvironment.GetDefaultField(typeof(SmartObjectField))));

            if (field != null)
                return field.ConnectionString;

            return null;
        }

        private string GetConnectionString()
        {
            return SourceCode.Configuration.ConfigurationManager.HostServer;
        }
    }
}
