/*
 * Seeds a newly created app's data through the SmartObject client server held in
 * ConnectionSettings. Inject is the only entry point and runs every step in a fixed order. It
 * formats the app settings, writes them as AppSetting rows, and creates a row for each
 * default-value set of each non-framework SmartObject. It then registers the app and its forms,
 * adds a workspace navigation link if none exists, and records the owner as an administrator. The
 * registration steps reuse one timestamp and one owner identity, so their audit fields match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Services.AppWizard.Debugging;
using SourceCode.SmartObjects.Services.ServiceSDK.Service;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation
{
    /// <summary>
    /// Stateless helper; every method works only on the AppCreator passed in and on the shared
    /// SmartObject client server.
    /// </summary>
    internal static class AppSettingInjector
    {

        /// <summary>
        /// Expects the app's SmartObjects to be deployed already, because each step loads them from
        /// the server by Guid or system name.
        /// </summary>
        internal static void Inject(AppCreator appCreator)
        {

            // The two environment field values are read before formatting, because
            // FormatAppSettings takes them as inputs.
            string useHTTPS_Value = appCreator.GetEnvironmentField(Constants.smartFormsRuntimeSSLTypeId).Value;
            string workspaceUrl_Value = appCreator.GetEnvironmentField(Constants.workspaceUrlTypeId).Value;

            // Replace Tokens with Values
            appCreator.IApp.FormatAppSettings(appCreator, useHTTPS_Value, workspaceUrl_Value);

            // Formatting runs first so that the Value stored for each setting is the formatted
            // one.
            InjectAppSettings(appCreator);
            InjectDefaultValues(appCreator);

            // Uses local time in the current culture's default format. The one string is reused so
            // that all registration records carry the same CreatedOn and ModifiedOn.
            string now = DateTime.Now.ToString();
            string fqn = appCreator.IApp.AppOwnerFQN;
            string displayName = appCreator.IApp.AppOwnerDisplayName;

            RegisterApp(appCreator, now, fqn, displayName);
            RegisterWorkspace(appCreator);
            RegisterAdmin(appCreator, now, fqn, displayName);

        }

        /// <summary>
        /// Writes one Create call per IntermediateAppSetting. The row id is the setting's own Guid,
        /// and each row is linked to its group through AppSettingGroupID.
        /// </summary>
        private static void InjectAppSettings(AppCreator appCreator)
        {
            IntermediateSmartObject iSmartObject = appCreator.IApp.GetSmartObjectByObjectName("AppSetting");

            // A single SmartObject instance is reused for every setting. This is safe only because
            // each pass assigns the same full set of properties, overwriting the previous values.
            SmartObject smartObject = ConnectionSettings.SmartObjectClientServer.GetSmartObject(iSmartObject.Guid);
            foreach (IntermediateAppSetting ias in appCreator.IApp.AppSettings)
            {
                smartObject.MethodToExecute = "Create";
                smartObject.Properties[iSmartObject.IDColumn].Value = ias.Guid.ToString();
                smartObject.Properties["Title"].Value = ias.Title;
                smartObject.Properties["Value"].Value = ias.Value;
                smartObject.Properties["Description"].Value = ias.Detail;
                smartObject.Properties["IsDeleted"].Value = "false";
                smartObject.Properties["SortBy"].Value = ias.SortBy.ToString();
                smartObject.Properties["AppSettingGroupID"].Value = ias.AppSettingGroup.Guid.ToString();

                ConnectionSettings.SmartObjectClientServer.ExecuteScalar(smartObject);
            }
        }

        /// <summary>
        /// Components of type AppFramework are skipped, because their framework objects are written
        /// by the Register methods instead.
        /// </summary>
        private static void InjectDefaultValues(AppCreator appCreator)
        {
            // Components
            foreach (IntermediateAppComponent iac in appCreator.IApp.AppComponents.Where(iac => iac.AppComponentType != AppComponentType.AppFramework))
            {
                // SmartObjects
                foreach (IntermediateSmartObject iSmartObject in iac.IntermediateSmartObjects)
                {
                    InjectSmartObjectDefaultValues(appCreator, iSmartObject);
                }
            }
        }

        /// <summary>
        /// Adds the app owner as an administrator, using the owner's FQN as UniqueName and the
        /// owner as creator and modifier.
        /// </summary>
        private static void RegisterAdmin(AppCreator appCreator, string now, string fqn, string displayName)
        {
            IntermediateSmartObject iSmartObject = appCreator.IApp.GetSmartObjectByObjectName("Administrator");

            using (SmartObject smartObject = ConnectionSettings.SmartObjectClientServer.GetSmartObject(iSmartObject.Guid))
            {
                smartObject.MethodToExecute = "Create";
                smartObject.Properties["UniqueName"].Value = fqn;
                smartObject.Properties["DisplayName"].Value = displayName;
                smartObject.Properties["Description"].Value = "Administrator Added After Installation";
                smartObject.Properties["IsDeleted"].Value = "false";
                smartObject.Properties["CreatedByDisplayName"].Value = displayName;
                smartObject.Properties["CreatedByUniqueName"].Value = fqn;
                smartObject.Properties["CreatedOn"].Value = now;
                smartObject.Properties["ModifiedByDisplayName"].Value = displayName;
                smartObject.Properties["ModifiedByUniqueName"].Value = fqn;
                smartObject.Properties["ModifiedOn"].Value = now;
                ConnectionSettings.SmartObjectClientServer.ExecuteScalar(smartObject);
            }
        }

        /// <summary>
        /// Creates one RegisteredApplication row from the first default-value set only. It then
        /// creates one RegisteredApplicationForm row for every default-value set of that object.
        /// </summary>
        private static void RegisterApp(AppCreator appCreator, string now, string fqn, string displayName)
        {
            IntermediateSmartObject iSmartObject;
            // The create method name comes from the object's CRUDL method map, not a literal
            // "Create" as in the other steps.
            iSmartObject = (IntermediateSmartObject)appCreator.IApp.GetFrameworkObject(FrameworkType.RegisteredApplication);
            using (SmartObject smartObject = ConnectionSettings.SmartObjectClientServer.GetSmartObject(iSmartObject.SystemName))
            {
                smartObject.MethodToExecute = iSmartObject.Methods[CRUDL.Create];
                // Indexing [0] throws if the object has no default-value sets.
                foreach (XmlValue xv in iSmartObject.DefaultValues[0])
                {
                    smartObject.Properties[xv.name].Value = xv.text;
                }
                smartObject.Properties["CreatedOn"].Value = now;
                smartObject.Properties["CreatedByUniqueName"].Value = fqn;
                smartObject.Properties["CreatedByDisplayName"].Value = displayName;
                smartObject.Properties["ModifiedOn"].Value = now;
                smartObject.Properties["ModifiedByUniqueName"].Value = fqn;
                smartObject.Properties["ModifiedByDisplayName"].Value = displayName;
                ConnectionSettings.SmartObjectClientServer.ExecuteScalar(smartObject);
            }
            iSmartObject = (IntermediateSmartObject)appCreator.IApp.GetFrameworkObject(FrameworkType.RegisteredApplicationForm);
            using (SmartObject smartObject = ConnectionSettings.SmartObjectClientServer.GetSmartObject(iSmartObject.SystemName))
            {
                foreach (List<XmlValue> iDefaultValues in iSmartObject.DefaultValues)
                {
                    smartObject.MethodToExecute = iSmartObject.Methods[CRUDL.Create];
                    // The instance is shared across rows, so values are cleared first. Otherwise a
                    // property set by one row but absent from the next would carry over into it.
                    smartObject.ClearPropertyValues();
                    foreach (XmlValue xv in iDefaultValues)
                    {
                        smartObject.Properties[xv.name].Value = xv.text;
                    }
                    smartObject.Properties["CreatedOn"].Value = now;
                    smartObject.Properties["CreatedByUniqueName"].Value = fqn;
                    smartObject.Properties["CreatedByDisplayName"].Value = displayName;
                    smartObject.Properties["ModifiedOn"].Value = now;
                    smartObject.Properties["ModifiedByUniqueName"].Value = fqn;
                    smartObject.Properties["ModifiedByDisplayName"].Value = displayName;
                    ConnectionSettings.SmartObjectClientServer.ExecuteScalar(smartObject);
                }
            }
        }

        /// <summary>
        /// Uses default-value sets by position. Set 0 is the lookup key for ExistsInHeader, set 1
        /// the input for SetVisible, and set 2 the values for Create. Sets 1 and 2 are needed only
        /// when the link is missing.
        /// </summary>
        private static void RegisterWorkspace(AppCreator appCreator)
        {
            IntermediateSmartObject iSmartObject = (IntermediateSmartObject)appCreator.IApp.GetFrameworkObject(FrameworkType.WorkspaceNavigationLink);
            using (SmartObject smartObject = ConnectionSettings.SmartObjectClientServer.GetSmartObject(iSmartObject.SystemName))
            {
                smartObject.MethodToExecute = "ExistsInHeader";
                foreach (XmlValue xv in iSmartObject.DefaultValues[0])
                {
                    smartObject.Properties[xv.name].Value = xv.text;
                }

                ConnectionSettings.SmartObjectClientServer.ExecuteScalar(smartObject);
                // LinkExists is compared case-insensitively. Any value other than "false" counts
                // as existing and skips both writes, so rerunning does not duplicate the link.
                if (smartObject.Properties["LinkExists"].Value.ToLower() == "false")
                {
                    // Clearing before each call keeps the lookup values of one step out of the
                    // next call.
                    smartObject.ClearPropertyValues();
                    smartObject.MethodToExecute = "SetVisible";
                    foreach (XmlValue xv in iSmartObject.DefaultValues[1])
                    {
                        smartObject.Properties[xv.name].Value = xv.text;
                    }

                    ConnectionSettings.SmartObjectClientServer.ExecuteScalar(smartObject);

                    smartObject.ClearPropertyValues();
                    smartObject.MethodToExecute = iSmartObject.Methods[CRUDL.Create];
                    foreach (XmlValue xv in iSmartObject.DefaultValues[2])
                    {
                        smartObject.Properties[xv.name].Value = xv.text;
                    }
                    ConnectionSettings.SmartObjectClientServer.ExecuteScalar(smartObject);
                }
            }
        }

        /// <summary>
        /// Creates one row per default-value set. For example, an object with three sets logs once
        /// and then runs three Create calls.
        /// </summary>
        private static void InjectSmartObjectDefaultValues(AppCreator appCreator, IntermediateSmartObject iSmartObject)
        {
            appCreator.DebugOutput.WriteStringToDebugLog(ArtifactType.Artefact_SMO, $"SmartObject: {iSmartObject.SystemName}, DefaultValues.Count: {iSmartObject.DefaultValues.Count}, SmartObjectClientServer: {ConnectionSettings.SmartObjectClientServer}", DebugOutput.GetCurrentMethod(), "InjectSmartObjectDefaultValues()", DebugOutput.GetLineNumber());
            foreach (List<XmlValue> iDefaultValues in iSmartObject.DefaultValues)
            {
                // A fresh SmartObject is fetched for each row, so no property clearing is needed.
                SmartObject smartObject = ConnectionSettings.SmartObjectClientServer.GetSmartObject(iSmartObject.Guid);
                smartObject.MethodToExecute = "Create";
                appCreator.DebugOutput.WriteStringToDebugLog(ArtifactType.Artefact_SMO, smartObject.ToXml(), DebugOutput.GetCurrentMethod(), iSmartObject.SystemName, DebugOutput.GetLineNumber());
                foreach (XmlValue xv in iDefaultValues)
                {
                    try
                    {
                        smartObject.Properties[xv.name].Value = xv.text;
                    }
                    catch (KeyNotFoundException)
                    {
                        // Rethrows with the object's friendly name and the property name so that a
                        // mismatched default-value name can be traced.
                        throw new KeyNotFoundException("Missing SmartObject property \"" + iSmartObject.FriendlyName + ": " + xv.name + "\" accessed while seeding default values.");
                    }
                }
                // The IsDeleted default is applied only to objects that have that property and
                // only when the seeded row left it empty. A value supplied in the default data is
                // kept.
                if (smartObject.Properties.Cast<SmartProperty>().Any(p => p.Name == "IsDeleted"))
                {
                    // As some data may already contain it, only add if state is null/empty
                    if (string.IsNullOrEmpty(smartObject.Properties.Cast<SmartProperty>().FirstOrDefault(p => p.Name == "IsDeleted").Value))
                    {
                        try
                        {
                            // Uses "No" here, while InjectAppSettings and RegisterAdmin write
                            // "false" for their IsDeleted.
                            smartObject.Properties["IsDeleted"].Value = "No";
                        }
                        catch (KeyNotFoundException)
                        {
                            throw new KeyNotFoundException("Missing SmartObject property \"" + iSmartObject.FriendlyName + ": isDeleted\" accessed while seeding default values.");
                        }
                    }
                }
                ConnectionSettings.SmartObjectClientServer.ExecuteScalar(smartObject);
            }
        }
    }
}
