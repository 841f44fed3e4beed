/*
 * Development helpers that act directly on a live server: they delete a view through the forms
 * manager, rebind generated SmartObject models to SmartObjects already deployed and clear those
 * SmartObjects' data, and run the app-setting injection steps of AppSettingInjector by reflection.
 * UseExistingSmartObjects opens one SmartObject client connection, passes it to
 * ClearSmartObjectValues for every model, and closes it at the end. The other methods use the
 * shared objects on ConnectionSettings. Inject looks up three non-public static methods by name,
 * so renaming them breaks it at run time rather than at compile time.
 */
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Services.AppWizard.Generation;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base;
using FormsMan = SourceCode.Forms.Management;


namespace SourceCode.SmartObjects.Services.AppWizard.Debugging
{
    static class DevelopmentAid
    {
        public static void DeleteView(System.Guid id)
        {
            // The manager comes from ConnectionSettings, and its connection is closed right after
            // the single delete.
            FormsMan.FormsManager man = ConnectionSettings.FormsManager;
            man.DeleteView(id);
            man.Connection.Close();
        }

        public static void UseExistingSmartObjects(IntermediateApp iApp)
        {
            SmartObjectClientServer smartObjectServer = new SourceCode.SmartObjects.Client.SmartObjectClientServer();
            smartObjectServer.CreateConnection();
            smartObjectServer.Connection.Open(ConnectionSettings.HostServerConnection.ToString());

            // AppFramework components are skipped, and the SmartObject models of every other
            // component are matched to deployed SmartObjects.
            foreach (IntermediateAppComponent appComponent in iApp.AppComponents.Where(i => i.AppComponentType != AppComponentType.AppFramework))
            {
                foreach (IntermediateSmartObject iSmartObject in appComponent.IntermediateSmartObjects)
                {
                    // The deployed SmartObject is found by system name with dots turned into
                    // underscores, so "App.Request" is looked up as "App_Request". Its Guid
                    // overwrites the model's Guid, and ClearSmartObjectValues then uses that Guid.
                    iSmartObject.Guid = smartObjectServer.GetSmartObject(iSmartObject.SystemName.Replace('.', '_')).Guid;
                    ClearSmartObjectValues(smartObjectServer, iSmartObject);
                }
            }

            smartObjectServer.Connection.Close();
        }

        /// <summary>
        /// Removes every row of the SmartObject. One GetList call gathers each row's IDColumn
        /// value, then one Delete per ID runs on the same working instance.
        /// </summary>
        private static void ClearSmartObjectValues(SmartObjectClientServer smartObjectServer, IntermediateSmartObject iSmartObject)
        {
            SmartObject workingSmo = smartObjectServer.GetSmartObject(iSmartObject.Guid);
            workingSmo.MethodToExecute = "GetList";
            SmartObjectList list = smartObjectServer.ExecuteList(workingSmo);
            // The IDs are copied into a list before any delete is made. An empty list means no
            // Delete calls run.
            List<string> ids = list.SmartObjectsList.Cast<SmartObject>().Select(s => s.Properties[iSmartObject.IDColumn].Value).ToList();

            foreach (var id in ids)
            {
                // The working instance is reset before each Delete is set up with its method and
                // ID.
                workingSmo.Reset();
                workingSmo.MethodToExecute = "Delete";
                workingSmo.Properties[iSmartObject.IDColumn].Value = id;
                smartObjectServer.ExecuteScalar(workingSmo);
            }
        }

        internal static void Inject(AppCreator appCreator)
        {
            // Both URLs are read from environment fields and passed to FormatAppSettings before
            // any setting is injected.
            string appUrl = appCreator.GetEnvironmentField(Constants.smartFormsRuntimeSSLTypeId).Value;
            string workspaceUrl = appCreator.GetEnvironmentField(Constants.workspaceUrlTypeId).Value;
            appCreator.IApp.FormatAppSettings(appCreator, appUrl, workspaceUrl);
            // The three AppSettingInjector steps run in this order: default values, app
            // registration, then workspace registration. GetMethod returns null if a name or
            // binding no longer matches, and the Invoke on it then throws.
            System.Reflection.MethodInfo dynMethod = typeof(AppSettingInjector).GetMethod("InjectDefaultValues", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            dynMethod.Invoke(null, new object[] { appCreator });
            // The creation date is the local time, rendered in the current culture's default
            // format.
            var creationDate = System.DateTime.Now.ToString();
            var owner = appCreator.IApp.AppOwnerFQN;
            var adminName = appCreator.IApp.AppOwnerDisplayName;
            dynMethod = typeof(AppSettingInjector).GetMethod("RegisterApp", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            dynMethod.Invoke(null, new object[] { appCreator, creationDate, owner, adminName });
            dynMethod = typeof(AppSettingInjector).GetMethod("RegisterWorkspace", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            dynMethod.Invoke(null, new object[] { appCreator });
        }

        private static void DevInjectAppSettings(AppCreator appCreator)
        {
            // Writes one AppSetting row per intermediate app setting through Create. Every value
            // is converted to a string, and IsDeleted is set to "false".
            IntermediateSmartObject appSettingSmartObject = appCreator.IApp.GetSmartObjectByObjectName("AppSetting");
            SmartObject workingSmo = ConnectionSettings.SmartObjectClientServer.GetSmartObject(appSettingSmartObject.Guid);
            foreach (IntermediateAppSetting appSetting in appCreator.IApp.AppSettings)
            {
                workingSmo.MethodToExecute = "Create";
                workingSmo.Properties[appSettingSmartObject.IDColumn].Value = appSetting.Guid.ToString();
                workingSmo.Properties[nameof(appSetting.Title)].Value = appSetting.Title;
                workingSmo.Properties[nameof(appSetting.Value)].Value = appSetting.Value;
                workingSmo.Properties["Description"].Value = appSetting.Detail;
                workingSmo.Properties["IsDeleted"].Value = "false";
                workingSmo.Properties["SortBy"].Value = appSetting.SortBy.ToString();
                workingSmo.Properties["AppSettingGroupID"].Value = appSetting.AppSettingGroup.Guid.ToString();
                ConnectionSettings.SmartObjectClientServer.ExecuteScalar(workingSmo);
            }
        }
    }
}
