/*
 * Creates, updates and deploys SharePoint feature definitions for workflow and event-receiver
 * features. It fills feature.xml and a workflow or receiver manifest from resource templates,
 * writes them into a features folder on this server, and pushes copies to the other farm servers
 * over HTTP or HTTPS. It then registers the definition with the farm and, on some paths, activates
 * it on the site collection. Public entry points first look for an existing definition by its
 * folder name. They do the real work directly for farm administrators and under
 * RunWithElevatedPrivileges for everyone else, copying ref arguments through locals so the
 * anonymous methods can use them. Start-form settings are normalized by ASPXFeatureData before the
 * workflow XML is built, and updates reread the installed Workflow element, regenerate it and save
 * workflow.xml again.
 */
using Microsoft.InfoPath.SiteSettings;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Workflow;
using SourceCode.Framework;
using SourceCode.SharePoint;
using SourceCode.SharePoint.Administration;
using SourceCode.SharePoint.Common;
using SourceCode.SharePoint.WebServices.K2SPFunctions.Resources;
using SourceCode.SharePoint.WebServices.K2SPObjects;
using System;
using System.Globalization;
using System.Net;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Xml;
using System.IO;
using System.Collections.ObjectModel;
using System.Net.Sockets;
using System.Web.Configuration;
using System.Threading;
using System.Text.RegularExpressions;
using System.Resources;
using System.Reflection;
using SourceCode.SharePoint.WebServices.K2SPFunctions.Resources;
using SourceCode.SharePoint.WebServices.K2SPFunctions;

namespace SourceCode.SharePoint.WebServices.K2SPFunctions
{
    /// <summary>
    /// K2 Features Functions set used to pass in values
    /// from the K2 WebServices to retrieve data from the 
    /// SharePoint Features API
    /// </summary>
    public class K2SPFeaturesFunctions
    {

        /// <summary>
        /// Titles are read with the calling thread's UI culture, so every title lookup in this
        /// class follows the language of the current request rather than a fixed culture.
        /// </summary>
        public static System.Globalization.CultureInfo CultInfo
        {
            get { return Thread.CurrentThread.CurrentUICulture; }
        }

        #region Does Feature Exist

        #region Does Feature Exist On Site - SPFunction
        /// <summary>
        /// Gets the feature of the site and checks if the feature exists on the given site
        /// </summary>
        /// <param name="spFeatures">Site Features</param>
        /// <param name="FeatureTitle">Title of the feature</param>
        /// <returns>If the feature exists on the site returns the Guid of the feature</returns>
        /// <remarks>Uses the  SPSecurity.RunWithElevatedPrivileges to run the code under elevated privileges</remarks>

        public static Guid DoesFeatureExistOnSite(SPFeatureCollection spFeatures, string FeatureTitle)
        {
            // Stays Guid.Empty when no activated feature matches; the delegate below captures this
            // local, so the assignment made inside it is visible when the method returns.
            Guid returnGuid = System.Guid.Empty;
            // The scan runs as the application pool account, so reading each definition's title
            // does not depend on the caller's own permissions.
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                foreach (SPFeature spFeature in spFeatures)
                {
                    // Features whose definition cannot be resolved are skipped because their title
                    // cannot be read.
                    if (spFeature != null && spFeature.Definition != null)
                    {
                        // Case-insensitive match on the localized title, so "My Workflow" matches
                        // a definition titled "MY WORKFLOW"; the result is the farm definition's
                        // GUID, not the activation itself.
                        if (GetFeatureTitle(spFeature.Definition).Equals(FeatureTitle, StringComparison.InvariantCultureIgnoreCase))
                        {
                            returnGuid = spFeature.DefinitionId;
                            break;
                        }
                    }
                }
            });

            return returnGuid;
        }

        /// <summary>
        /// Returns the title in CultInfo, or an empty string when the definition is null or
        /// GetTitle throws, so title comparisons in this class never raise from this lookup.
        /// </summary>
        private static string GetFeatureTitle(SPFeatureDefinition spFeature)
        {
            string returnValue = string.Empty;
            if (spFeature != null)
            {
                try
                {
                    returnValue = spFeature.GetTitle(CultInfo);
                }
                catch (Exception)
                {
                }
            }
            return returnValue;
        }
        #endregion

        #region Does Feature Exist On Farm - SPFunction

        /// <summary>
        /// Checks Is the Feature already Defined in the Collection 
        /// </summary>
        /// <param name="spFeatureDefintions">List of feature definitons</param>
        /// <param name="featureName">Feature name to check</param>
        /// <returns>If exists returns a Guid if not, Guid.Empty</returns>
        /// <remarks>spFeatureDefintions are the definitions from the Farm collection in SharePoint</remarks>
        public static Guid DoesFeatureExistOnFarm(SPFeatureDefinitionCollection spFeatureDefintions, string featureName)
        {
            // Stays Guid.Empty when the collection is empty or nothing matches.
            Guid returnGuid = System.Guid.Empty;
            foreach (SPFeatureDefinition spFeatureDefintion in spFeatureDefintions)
            {
                if (spFeatureDefintion != null)
                {
                    // Compares the internal Name, not the title, and the comparison is
                    // case-sensitive; the first match wins.
                    if (spFeatureDefintion.Name != null && spFeatureDefintion.Name.Equals(featureName, StringComparison.InvariantCulture))
                    {
                        returnGuid = spFeatureDefintion.Id;
                        break;
                    }
                }

            }

            return returnGuid;
        }

        /// <summary>
        /// Checks if the feature already exists on the farm
        /// </summary>
        /// <param name="spWeb">Site that the feature will be added to</param>
        /// <param name="featureName">Feature Name to check</param>
        /// <returns>If Exists returns the Guid for the feature / Guid.Empty</returns>
        public static Guid DoesFeatureExistOnFarm(SPWeb spWeb, string featureName)
        {
            // Unlike the name-based overload, this one matches on the folder a definition is
            // installed in, using the same name-to-folder rule the install path uses, so it finds
            // definitions written by this class. The spWeb argument is not read.
            Guid returnGuid = System.Guid.Empty;
            SPFeatureDefinitionCollection spFeatureDefintions = SPFarm.Local.FeatureDefinitions;
            // "My Flow" becomes "MYFLOW" here, the folder name AddEventsFeature and
            // AddWorkflowFeatureToFarm write to.
            string relativeFolder = GetFeatureRelativeFolder(featureName);

            foreach (SPFeatureDefinition spFeatureDefintion in spFeatureDefintions)
            {
                if (spFeatureDefintion != null)
                {
                    if (spFeatureDefintion.RootDirectory != null)
                    {
                        // Takes the text from the last backslash onward: a RootDirectory ending in
                        // "\FEATURES\MYFLOW" yields "\MYFLOW", which equals "\" + "MYFLOW". The
                        // comparison is case-sensitive, so it relies on GetFeatureRelativeFolder
                        // uppercasing names.
                        if (spFeatureDefintion.RootDirectory.Substring(spFeatureDefintion.RootDirectory.LastIndexOf('\\')).Equals("\\" + relativeFolder, StringComparison.InvariantCulture))
                        {
                            returnGuid = spFeatureDefintion.Id;
                            break;
                        }
                    }
                }
            }

            return returnGuid;
        }

        /// <summary>
        /// Checks if a feature with the given display name is in the feature collection
        /// </summary>
        /// <param name="SPFeatureCollection">Features of the site</param>
        /// <param name="DisplayName">Display name of the feature to check</param>
        /// <returns>If found returns true / false</returns>
        public static bool FeatureExistsOnSite(SPFeatureCollection SPFeatureCollection, string DisplayName)
        {
            // Any failure during the scan, such as a null argument or a definition with a null
            // DisplayName, is reported as false instead of being thrown.
            try
            {
                if (SPFeatureCollection != null)
                {
                    foreach (SPFeature item in SPFeatureCollection)
                    {
                        if (item.Definition != null)
                        {
                            // Both sides are lowercased with the current culture, so this is a
                            // case-insensitive match on DisplayName, not on the localized title
                            // used by DoesFeatureExistOnSite.
                            if (item.Definition.DisplayName.ToLower().Equals(DisplayName.ToLower()))
                                return true;
                        }

                    }
                }

                return false;
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #endregion

        #region Add Features

        /// <summary>
        /// Add K2 based Events Feature
        /// </summary>
        /// <param name="spObject">Standard SharePoint Web Object</param>
        /// <param name="featureName">Name of the new Feature</param>
        /// <param name="description">Description of the new Feature</param>
        /// <param name="types">Event Receiver Types</param>
        /// <returns>New Feature Id (Guid)</returns>
        public Guid AddEventsFeature(SPObject spObject, string featureName, string description, K2SPEventReceiverType[] types)
        {
            // When a definition already occupies the folder for featureName, its Id is returned
            // unchanged and nothing is written, registered or activated.
            Guid returnGuid = System.Guid.Empty;
            // Stays empty, so the farm deployment below passes no SmartObject connection string
            // for receiver features.
            string SmartObjectServerConnectionString = string.Empty;
            returnGuid = DoesFeatureExistOnFarm(spObject.SPWeb, featureName);
            if (returnGuid == System.Guid.Empty)
            {
                // A fresh GUID becomes both the Id written into feature.xml and the id used to
                // register and activate the definition, keeping the file and the farm entry in
                // step.
                returnGuid = System.Guid.NewGuid();

                // Fills the Id and Title attributes of the events feature template with the new
                // GUID and featureName.
                string featureXml = UpdateFeatureXML(Resource.eventsFeature, returnGuid.ToString(), featureName, "");
                // Every requested event type gets an empty receiver name and sequence number 1;
                // the list template attributes keep their template values because listTemplateId
                // is empty.
                string eventsXml = UpdateEventsXML(spObject, "", "", "", types, 1, "", "");

                // The full path on this server is the parent folder of the web's first activated
                // feature plus the uppercased relative folder.
                string sp13FeaturesFolder = GetFeaturesFolderPath(spObject.SPWeb, featureName);

                // Writes feature.xml and receiver.xml locally, then pushes them to the other farm
                // servers; deployment errors are only logged, so registration below still runs.
                InstallFeatureDefinitonFilesOnFarmServers(spObject, sp13FeaturesFolder, featureXml, eventsXml, "receiver", SmartObjectServerConnectionString);

                // The manifest path is relative to the farm features root, for example
                // "MYEVENTS\feature.xml", and must name the same folder the files were just
                // written to.
                AddFeatureToFarm(spObject, returnGuid, GetFeatureRelativeFolder(featureName) + "\\feature.xml", featureName, true);
                // Activation at site collection scope needs the definition registered on the line
                // above first.
                AddFeatureToSiteCollection(spObject, returnGuid, true);
            }

            return returnGuid;
        }

        /// <summary>
        /// Add Feature to Farm Definitions
        /// </summary>
        /// <param name="spObject">Standard SharePoint Web Object</param>
        /// <param name="featureId">Feature Id</param>
        /// <param name="relativePathToFeatureManifest">Relative path to the Feature Manifest</param>
        /// <param name="featureName">Name of the Feature</param>
        /// <param name="force">Force the addition of the Features</param>
        /// <returns>Feature Id</returns>
        public static Guid AddFeature(SPObject spObject, Guid featureId, string relativePathToFeatureManifest, string featureName, bool force)
        {
            try
            {
                Shared.WriteInfo("K2SPFeatures:AddFeature", "AddFeature Started");

                // The site's feature collection is read before anything is added, so a failure
                // resolving SPSite stops the method before the farm is changed.
                SPFeatureDefinitionCollection farmFeatureDefinitions = SPFarm.Local.FeatureDefinitions;
                SPFeatureCollection siteFeatures = spObject.SPSite.Features;

                Shared.WriteInfo("K2SPFeatures:AddFeature", "siteFeatures Complete");

                // The definition is registered and the farm saved before activation, because
                // siteFeatures.Add can only resolve featureId once the farm knows the definition.
                farmFeatureDefinitions.Add(relativePathToFeatureManifest, featureId, force);

                Shared.WriteInfo("K2SPFeatures:AddFeature", "farmFeatureDefinitions Add Complete");

                SPFarm.Local.Update();
                siteFeatures.Add(featureId, force);

                Shared.WriteInfo("K2SPFeatures:AddFeature", "siteFeatures Add Complete");

                return featureId;
            }
            catch (Exception ex)
            {
                // Only the message is logged; the bare throw keeps the original exception and
                // stack trace for the caller.
                Shared.WriteError("K2SPFeatures:AddFeature", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Creates the files of a SharePoint Workflow Feature and installs them on the farm servers
        /// </summary>
        /// <param name="spObject">Reference to WebServices SPObject (namespace = SourceCode.SharePoint)</param>
        /// <returns>The workflow manifest with the feature id, feature xml and workflow xml</returns>
        public static K2SPWorkflowManifest AddWorkflowFeature(SPObject spObject, bool isDefaultForms, string featureName, string description, K2SPStartForms startForms, ref List<K2SPTaskForm> taskForms, List<K2SPModificationForm> modForms, string SmartObjectServerConnectionString)
        {
            Shared.WriteInfo("K2SPFeatures:AddWorkflowFeature", "Start add workflow feature");
            // C# anonymous methods cannot use ref parameters, so the list is copied to a local the
            // delegate can capture, and the result is copied back to taskForms after the work
            // finishes.
            List<K2SPTaskForm> localTaskforms = taskForms;
            SourceCode.SharePoint.Administration.Farm _K2FarmObject = new SourceCode.SharePoint.Administration.Farm();
             Guid _featureReturnGuid = System.Guid.Empty;
            K2SPWorkflowManifest workflowManifest = new K2SPWorkflowManifest(); 
            // LogUserContext reads HttpContext.Current and SPContext.Current, so this method must
            // run inside a SharePoint web request.
            LogUserContext();
            // Farm administrators run the work under their own identity; every other caller runs
            // it as the application pool account.
            if (SPFarm.Local.CurrentUserIsAdministrator())
            {
                workflowManifest = AddWorkflowFeatureWithContext(spObject, isDefaultForms, featureName, description, startForms, ref localTaskforms, modForms, SmartObjectServerConnectionString);
            }
            else
            {
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    // Logged again so the log shows the identity actually in effect inside the
                    // elevated block.
                    LogUserContext();
                    workflowManifest = AddWorkflowFeatureWithContext(spObject, isDefaultForms, featureName, description, startForms, ref localTaskforms, modForms, SmartObjectServerConnectionString);
                });
            }

            // Carries back the task content type ID that UpdateXmlForASPNET may have resolved for
            // the first task form.
            taskForms = localTaskforms;
            // The feature is only written to disk here, not registered or activated;
            // AddWorkflowFeatureToFarm can take this manifest to register the same GUID and XML.
            return workflowManifest;

        }
        private static K2SPWorkflowManifest AddWorkflowFeatureWithContext(SPObject spObject, bool isDefaultForms, string featureName, string description, K2SPStartForms startForms, ref List<K2SPTaskForm> taskForms, List<K2SPModificationForm> modForms, string SmartObjectServerConnectionString)
        {

            Guid _featureReturnGuid = System.Guid.Empty;
            K2SPWorkflowManifest workflowManifest = new K2SPWorkflowManifest();
            try
            {
                // Trimming afterwards does not change this lookup, because
                // GetFeatureRelativeFolder strips every space anyway.
                _featureReturnGuid = DoesFeatureExistOnFarm(spObject.SPWeb, featureName);
                featureName = featureName.Trim();
                if (_featureReturnGuid != System.Guid.Empty)
                {
                    // Unlike AddEventsFeature, an existing definition is an error here; the catch
                    // below logs it and rethrows.
                    throw new Exception("Feature already exists");
                }
                else
                {
                    string featureXml = "";
                    string workflowXml = "";
                    string sp13FeaturesFolder = "";

                    Shared.WriteInfo("K2SPFeatures:AddWorkflowFeature", "AddWorkflowFeature Started");

                    // The feature's own GUID; the Workflow element gets a separate GUID from
                    // K2SPWorkflowData on the next lines.
                    _featureReturnGuid = System.Guid.NewGuid();

                    // Must run before UpdateWorkflowXml, because it fills or replaces the ASPX
                    // page fields on startForms that the workflow XML is built from, and it may
                    // write default form files on this server.
                    ASPXFeatureData(featureName, ref startForms, taskForms);

                    Shared.WriteInfo("K2SPFeatures:AddWorkflowFeature", "ASPXFeatureData Complete");

                    K2SPWorkflowData workflowData = new K2SPWorkflowData(Guid.NewGuid(), featureName, description);

                    // Fills the Id, Title and Description attributes of the workflow feature
                    // template.
                    featureXml = UpdateFeatureXML(Resource.workflowFeature, _featureReturnGuid.ToString(), featureName, description);

                    Shared.WriteInfo("K2SPFeatures:AddWorkflowFeature", "ASPXFeatureData Complete");

                    //update xml's
                    workflowXml = UpdateWorkflowXml(spObject, isDefaultForms, workflowData, startForms, ref taskForms, modForms);

                    Shared.WriteInfo("K2SPFeatures:AddWorkflowFeature", "UpdateWorkflowXml Complete");

                    // Derived from the trimmed name, so it names the same folder that
                    // DoesFeatureExistOnFarm checked above.
                    sp13FeaturesFolder = GetFeaturesFolderPath(spObject.SPWeb, featureName);

                    Shared.WriteInfo("K2SPFeatures:AddWorkflowFeature", "GetFeaturesFolderPath Complete");

                    // "workflow" names the manifest file workflow.xml in the feature folder on
                    // every server.
                    InstallFeatureDefinitonFilesOnFarmServers(spObject, sp13FeaturesFolder, featureXml, workflowXml, "workflow", SmartObjectServerConnectionString);

                    Shared.WriteInfo("K2SPFeatures:AddWorkflowFeature", "InstallFeatureDefinitonFilesOnFarmServers Complete");

                    Shared.WriteInfo("K2SPFeatures:AddWorkflowFeature", "AddFeature Complete");
                    /*
                     * Return The Workflow Manifest within and object to pass the values back to the client 
                     */
                    workflowManifest.FeatureID = _featureReturnGuid;
                    // The manifest carries exactly the XML written to disk, so a later
                    // AddWorkflowFeatureToFarm call reuses it instead of generating different
                    // content.
                    workflowManifest.FeatureXml = featureXml;
                    workflowManifest.WorkflowXml = workflowXml;
                }

            }
            catch (Exception ex)
            {
                Shared.WriteError("K2SPFeatures:UpdateFeature", ex.Message);
                throw;
            }
            return workflowManifest;
        }

        /// <summary>
        /// Add the Feature to the Farm Definitions of SharePoint
        /// </summary>
        /// <param name="spObject">Standard SharePoint Web Object</param>
        /// <param name="featureId">Feature Id</param>
        /// <param name="relativePathToFeatureManifest">Relative Path to the Feature Manifest</param>
        /// <param name="featureName">Name of the Feature</param>
        /// <param name="force">Force the addition of the Feature</param>
        /// <returns>Feature Id</returns>        
        internal static Guid AddFeatureToFarm(SPObject spObject, Guid featureId, string relativePathToFeatureManifest, string featureName, bool force)
        {
            try
            {
                // The relative manifest path is resolved against the farm features folder; the
                // farm object is saved afterwards so the new definition persists.
                SPFarm.Local.FeatureDefinitions.Add(relativePathToFeatureManifest, featureId, force);
                SPFarm.Local.Update();

                // Returns the id it was given, so callers can chain the registration with later
                // steps.
                return featureId;
            }
            catch (Exception ex)
            {
                Shared.WriteError("K2SPFeatures:AddFeatureToFarm", ex.Message);
                throw;
            }
        }
        /// <summary>
        /// Add a Feature to the Feature collection of a Site Collection
        /// </summary>
        /// <param name="spObject">Standard SharePoint Web Object</param>
        /// <param name="featureId">Feature Id</param>
        /// <param name="force">Force the addition of the Feature</param>
        /// <returns>Feature Id</returns>        
        public static Guid AddFeatureToSiteCollection(SPObject spObject, Guid featureId, bool force)
        {
            try
            {
                // The definition must already be registered on the farm, otherwise the add throws
                // and the catch below logs and rethrows.
                spObject.SPSite.Features.Add(featureId, force);
                return featureId;
            }
            catch (Exception ex)
            {
                Shared.WriteError("K2SPFeatures:AddFeatureToSiteCollection", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Creates the files of a SharePoint Workflow Feature, installs them and adds the feature to the farm definitions
        /// </summary>
        /// <param name="spObject">Reference to WebServices SPObject (namespace = SourceCode.SharePoint)</param>
        /// <param name="workflowManifest">Previously created feature id, feature xml and workflow xml, used when set</param>
        /// <returns>Feature Id</returns>
        public static Guid AddWorkflowFeatureToFarm(SPObject spObject, bool isDefaultForms, string featureName, string description, K2SPStartForms startForms, List<K2SPTaskForm> taskForms, List<K2SPModificationForm> modForms, string SmartObjectServerConnectionString, K2SPWorkflowManifest workflowManifest)
        {


            Guid _featureReturnGuid = System.Guid.Empty;
            try
            {
                // Trimmed before any use, so every later step sees the same name.
                featureName = featureName.Trim();
                // Makes sure the DefaultK2ProxyAssemblyDetails setting exists before workflow XML
                // is built, so AddK2ProxyAssemblyDetailsToWorkflowXml finds a stored value.
                EnsureDefaultK2ProxyAssemblyDetails(spObject);
                // When a definition already occupies the folder, nothing below runs and its
                // existing Id is returned.
                _featureReturnGuid = DoesFeatureExistOnFarm(spObject.SPWeb, featureName);
                string featureXml = "";
                string workflowXml = "";
                string sp13FeaturesFolder = "";


                //if true create feature
                if (_featureReturnGuid == System.Guid.Empty)
                {
                    // Reuses the GUID from an earlier AddWorkflowFeature call when the manifest
                    // carries one, so feature.xml and the farm entry agree; otherwise a new GUID
                    // is generated.
                    if (workflowManifest.FeatureID != System.Guid.Empty)
                    {
                        _featureReturnGuid = workflowManifest.FeatureID;
                    }
                    else
                    {
                        _featureReturnGuid = System.Guid.NewGuid();
                    }

                    // Runs even when the XML comes from the manifest, because it also writes any
                    // missing default form files on this server.
                    ASPXFeatureData(featureName, ref startForms, taskForms);

                    K2SPWorkflowData workflowData = new K2SPWorkflowData(Guid.NewGuid(), featureName, description);

                    // Prebuilt XML is used as-is; only an empty string makes the method generate
                    // new XML from the resource template.
                    if (workflowManifest.FeatureXml != string.Empty)
                    {
                        featureXml = workflowManifest.FeatureXml;
                    }
                    else
                    {
                        featureXml = UpdateFeatureXML(Resource.workflowFeature, _featureReturnGuid.ToString(), featureName, description);
                    }
                    if (workflowManifest.WorkflowXml != string.Empty)
                    {
                        workflowXml = workflowManifest.WorkflowXml;
                    }
                    else
                    {
                        workflowXml = UpdateWorkflowXml(spObject, isDefaultForms, workflowData, startForms, ref taskForms, modForms);
                    }
                    // Folder for the files; it has to match the relative path registered below.
                    sp13FeaturesFolder = GetFeaturesFolderPath(spObject.SPWeb, featureName);

                    //install feature on installed servers

                    InstallFeatureDefinitonFilesOnFarmServers(spObject, sp13FeaturesFolder, featureXml, workflowXml, "workflow", SmartObjectServerConnectionString);

                    // Registration happens only after the files exist on disk; the relative path
                    // is "<FOLDER>\feature.xml". Activation is left to a separate call, as the
                    // comment below states.
                    _featureReturnGuid = AddFeatureToFarm(spObject, _featureReturnGuid, GetFeatureRelativeFolder(featureName) + "\\feature.xml", featureName, true);


                    //Do not add feautre to collection here the other web service method needs to be called in order to update the NI


                }

            }
            catch (Exception ex)
            {
                Shared.WriteError("K2SPFeatures:AddFeature", ex.Message);
                throw;
            }

            // Either the existing definition's Id or the id just registered.
            return _featureReturnGuid;
        }

        #endregion
        #region Update Features

        /// <summary>
        /// This is a complicated method that is used by the K2 Web services to update the K2 workflow feature.
        /// It is too complicated to explain in documentation and this method should only used for self-updating Features.
        /// If you need to do any updates / adding to the Feature use the other overloaded methods for clarity.
        /// </summary>
        /// <returns>The updated feature definition</returns>
        public static SPFeatureDefinition UpdateWorkflowFeature(SPObject spObject, bool isDefaultForms, Guid FeatureId, K2SPStartForms StartForms, List<K2SPTaskForm> TaskForms, List<K2SPModificationForm> ModForms, string featureName, string description, string SmartObjectServerConnectionString)
        {
            Shared.WriteInfo("K2SPFeatures:UpdateWorkflowFeature", "Start update workflow feature");

            SourceCode.SharePoint.Administration.Farm _K2FarmObject = new SourceCode.SharePoint.Administration.Farm();
            Guid _featureReturnGuid = System.Guid.Empty;
            SPFeatureDefinition featureDef = null;
            // Needs an HTTP and SharePoint request context, as in AddWorkflowFeature.
            LogUserContext();
            // Same identity choice as AddWorkflowFeature: administrators directly, everyone else
            // through RunWithElevatedPrivileges.
            if (SPFarm.Local.CurrentUserIsAdministrator())
            {
                featureDef = UpdateWorkflowFeatureWithContext(spObject, isDefaultForms, FeatureId, StartForms, TaskForms, ModForms, featureName, description, SmartObjectServerConnectionString);
            }
            else
            {
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    LogUserContext();
                    featureDef = UpdateWorkflowFeatureWithContext(spObject, isDefaultForms, FeatureId, StartForms, TaskForms, ModForms, featureName, description, SmartObjectServerConnectionString);
                });
            }

            // The definition read from the farm by FeatureId inside the worker; exceptions from
            // the worker propagate to the caller.
            return featureDef;
        }//method


        private static SPFeatureDefinition UpdateWorkflowFeatureWithContext(SPObject spObject, bool isDefaultForms, Guid FeatureId, K2SPStartForms StartForms, List<K2SPTaskForm> TaskForms, List<K2SPModificationForm> ModForms, string featureName, string description, string SmartObjectServerConnectionString)
        {

            try
            {
                string sp13FeaturesFolder = "";
                // Built from the featureName argument, while workflow.xml below is saved into the
                // definition's RootDirectory; the two name the same folder only when featureName
                // maps to the installed folder.
                sp13FeaturesFolder = GetFeaturesFolderPath(spObject.SPWeb, featureName);

                string featureXml = "";
                // Regenerates feature.xml from the template but keeps FeatureId, so the redeployed
                // file still matches the registered definition.
                featureXml = UpdateFeatureXML(Resource.workflowFeature, FeatureId.ToString(), featureName, description);

                // Indexer lookup by id; the definition must already be installed on the farm.
                SPFeatureDefinition featureDef = SPFarm.Local.FeatureDefinitions[FeatureId];
                string featureTitle = featureDef.DisplayName;
                SPFeatureCollection featuresCollection = spObject.SPWeb.Features;

                // Uses the installed definition's Name, not featureName, as the title passed on to
                // page generation.
                ASPXFeatureData(featureDef.Name, ref StartForms, TaskForms);

                // Pulls the current Workflow element from the installed definition; if none is
                // found the result is empty and UpdateWorkflowXml throws.
                string workflowXml = GetWorkflowXmlFromDefinition(featureDef.GetElementDefinitions(CultInfo));

                //update xml's
                string sp13WorkflowXml = UpdateWorkflowXml(spObject, isDefaultForms, workflowXml, featureDef.GetTitle(CultInfo), StartForms, TaskForms, ModForms);
                Shared.WriteInfo("K2SPFeatures:AddWorkflowFeature", "UpdateWorkflowXml Complete");

                XmlDocument wfXml = new XmlDocument();
                // Element definitions hold just the Workflow element, so it is wrapped in an
                // Elements root in the SharePoint namespace to form a complete manifest file.
                wfXml.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?><Elements xmlns=\"http://schemas.microsoft.com/sharepoint/\">" + sp13WorkflowXml + "</Elements>");
                // Overwrites workflow.xml in the installed definition's folder on this server.
                wfXml.Save(featureDef.RootDirectory + "\\workflow.xml");

                Shared.WriteInfo("K2SPFeatures:AddWorkflowFeature", "GetFeaturesFolderPath Complete");
                // Pushes feature.xml and the wrapped manifest to sp13FeaturesFolder locally and on
                // the other servers; this overload does not reprovision the feature.
                InstallFeatureDefinitonFilesOnFarmServers(spObject, sp13FeaturesFolder, featureXml, wfXml.InnerXml, "workflow", SmartObjectServerConnectionString);

                Shared.WriteInfo("K2SPFeatures:UpdateFeature", "Start Update Feature");

                return featureDef;
            }
            catch (Exception ex)
            {
                Shared.WriteError("K2SPFeatures:UpdateFeature", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Overloaded method of above
        /// 
        /// To clarify - this is method used by the K2 Web services to update the K2 workflow feature.
        /// This method should only used for self-updating Features.
        /// This overloaded method does NOT return the FeatureDefinition. If you need the feature definition, use the 
        /// SPFeatureDefinition returning method.
        /// </summary>
        public static void UpdateWorkflowFeature(SPObject spObject, bool isDefaultForms, Guid FeatureId, K2SPStartForms StartForms, List<K2SPTaskForm> TaskForms, List<K2SPModificationForm> ModForms)
        {

            SourceCode.SharePoint.Administration.Farm _K2FarmObject = new SourceCode.SharePoint.Administration.Farm();
            Guid _featureReturnGuid = System.Guid.Empty;
            // No LogUserContext call here, so this overload does not itself read the request
            // context.
            if (SPFarm.Local.CurrentUserIsAdministrator())
            {
                // FeatureId and StartForms are by-value parameters of the outer method, so the ref
                // arguments only change these local copies.
                UpdateWorkflowFeatureWithContext(spObject, isDefaultForms, ref FeatureId, ref StartForms, TaskForms, ModForms);
            }
            else
            {
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    UpdateWorkflowFeatureWithContext(spObject, isDefaultForms, ref FeatureId, ref StartForms, TaskForms, ModForms);
                });
            }
        }//method
        private static void UpdateWorkflowFeatureWithContext(SPObject spObject, bool isDefaultForms, ref Guid FeatureId, ref K2SPStartForms StartForms, List<K2SPTaskForm> TaskForms, List<K2SPModificationForm> ModForms)
        {
            try
            {

                Shared.WriteInfo("K2SPFeatures:UpdateFeature", "Start Update Feature");

                // The definition must already be installed on the farm for this indexer lookup to
                // succeed.
                SPFeatureDefinition featureDef = SPFarm.Local.FeatureDefinitions[FeatureId];

                SPFeatureCollection featuresCollection = spObject.SPWeb.Features;

                // Normalizes the start forms under the installed definition's Name before they are
                // written into the XML.
                ASPXFeatureData(featureDef.Name, ref StartForms, TaskForms);

                // Empty when the definition has no Workflow element, which makes the next call
                // throw.
                String OldWorkflowXml = GetWorkflowXmlFromDefinition(featureDef.GetElementDefinitions(CultInfo));


                // Regenerates the Workflow element from the installed XML; Name and Id are kept
                // because this overload of UpdateWorkflowXml does not touch them.
                String newWorkflowXml = UpdateWorkflowXml(spObject, isDefaultForms, OldWorkflowXml, featureDef.GetTitle(CultInfo), StartForms, TaskForms, ModForms);

                XmlDocument wfXml = new XmlDocument();
                // Wrapped in an Elements root because the element definition holds just the
                // Workflow element.
                wfXml.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?><Elements xmlns=\"http://schemas.microsoft.com/sharepoint/\">" + newWorkflowXml + "</Elements>");
                wfXml.Save(featureDef.RootDirectory + "\\workflow.xml");
                // Unlike the other overload, files are not pushed to other servers; instead the
                // definition is uncached, unprovisioned and activated again if it is missing.
                UpdateFeatureOnSiteCollection(spObject, featureDef.Id, featureDef.Name, true);
            }
            catch (Exception ex)
            {
                Shared.WriteError("K2SPFeatures:UpdateFeature", ex.Message);
                throw;
            }
        }//method


        public static void UpdateFeatureOnFarm(SPObject spObject, Guid featureId, string featureName, bool force)
        {
            // Folder name only; "\feature.xml" is appended in the Add call below.
            string relativePathToFeatureManifest = GetFeatureRelativeFolder(featureName);
            Shared.WriteInfo("K2SPFeatures:  UpdateFeature ", "Update Provision");

            try
            {

                // Re-adds the definition with force set to true whatever the force argument is,
                // then updates and provisions it before saving the farm.
                SPFeatureDefinition featureDefinitionOnFarm = SPFarm.Local.FeatureDefinitions.Add((relativePathToFeatureManifest + "\\feature.xml"), featureId, true);
                featureDefinitionOnFarm.Update(true);
                featureDefinitionOnFarm.Provision();
                SPFarm.Local.Update();

            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so the caller gets no exception from this
                // method.
                Shared.WriteError("K2SPFeatures:Update and Provision", ex.Message);
            }
        }

        public static void UpdateFeatureOnSiteCollection(SPObject spObject, Guid featureId, string featureName, bool force)
        {
            Shared.WriteInfo("K2SPFeatures:UpdateFeature", "Start Update Feature");

            string relativePathToFeatureManifest = GetFeatureRelativeFolder(featureName);

            try
            {
                // Reads the definition through the site collection's activated feature, so
                // featureId must be active on SPSite.
                SPFeatureDefinition featureDefinitionOnSite = spObject.SPSite.Features[featureId].Definition;

                try
                {
                    // Uncache runs before Unprovision; failures in this block are only logged, so
                    // the re-activation check below still runs.
                    featureDefinitionOnSite.Uncache();
                    featureDefinitionOnSite.Unprovision();

                    spObject.SPWeb.Update();
                }
                catch (Exception ex)
                {
                    Shared.WriteError("K2SPFeatures:remove feature definition", ex.Message);
                }

                //add the feature to the site collection again if it is no longer there
                Shared.WriteInfo("K2SPFeatures: UpdateFeature", "FeatureExistsOnSite");
                try
                {
                    // Checks by display name rather than by id, using the definition read before
                    // unprovisioning.
                    if (!FeatureExistsOnSite(spObject.SPSite.Features, featureDefinitionOnSite.DisplayName))
                    {
                        Shared.WriteInfo("K2SPFeatures: UpdateFeature", "Feature does not exist on site.");
                        //activate the feature on the site collection
                        SPFeature updatedFeature = spObject.SPSite.Features.Add(featureId, force);
                    }
                }
                catch (Exception ex)
                {
                    // A failed re-activation is logged as a warning, not thrown.
                    Shared.WriteWarning("K2SPFeatures:Add the feature definition after check FeatureExistsOnSite", ex.Message);
                }


            }
            catch (Exception ex)
            {
                // Only a failure before the inner blocks, such as reading the definition, reaches
                // here and is rethrown.
                Shared.WriteError("K2SPFeatures:UpdateFeature", ex.Message);
                throw;
            }

        }//method

        #endregion
        public static string GetFeaturesPath(SPWeb spWeb)
        {
            // Stays empty when the web has no activated feature with a resolvable definition;
            // GetFeaturesFolderPath then returns just "\FOLDER".
            string sFeaturePath = "";
            //loop through all features document lib folder not route folder
            foreach (SPFeature feature in spWeb.Features)
            {
                if (feature.Definition != null)
                {
                    // Splits the first definition's install folder into its path segments.
                    string[] featureFolder = feature.Definition.RootDirectory.Split('\\');
                    // Removes the last segment to get the parent folder: "X\FEATURES\ABC" gives
                    // "X\FEATURES". Replace removes every "\ABC" in the path, not only the
                    // trailing one.
                    sFeaturePath = feature.Definition.RootDirectory.Replace("\\" + featureFolder.GetValue(featureFolder.Length - 1), "");
                    break;
                }
            }
            return sFeaturePath;
        }

        /// <summary>
        /// Writes the HTTP user and the SharePoint user to the log; both current contexts must
        /// exist.
        /// </summary>
        private static void LogUserContext()
        {
            //Log the context for debugging purposes
            Shared.WriteInfo("K2SPFeatures: User HttpContext = ", System.Web.HttpContext.Current.User.Identity.Name.ToString());
            Shared.WriteInfo("K2SPFeatures: User SPContext = ", SPContext.Current.Web.CurrentUser.Name.ToString());
        }

        private static void EnsureDefaultK2ProxyAssemblyDetails(SPObject spObject)
        {

            // Settings are read and written in the scope of the given site and web.
            InternalSettings settings = new InternalSettings(new K2SPContext() { Site = spObject.SPSite, Web = spObject.SPWeb });
            settings.Initialize();
            // Adds the default value only when the setting is missing, so a value an administrator
            // stored is never replaced.
            if (!settings.ItemExists("Workflow Integration", "DefaultK2ProxyAssemblyDetails"))
            {
                settings.AddSetting("Workflow Integration", "DefaultK2ProxyAssemblyDetails", Resources.K2SPFeaturesFunctions.labelDefaultK2ProxyAssemblyDetails);
            }
        }

        /// <summary>
        /// Get a SPFeatureDefinition by the Title (FriendlyName) of the Feature
        /// </summary>
        /// <param name="spFeatureDefintions">Collection of SPFeatureDefinitions</param>
        /// <param name="FeatureTitle">Title (FriendlyName) of the Feature</param>
        /// <returns>SPFeatureDefinition if found, null if not found</returns>
        static SPFeatureDefinition GetFeatureDefinition(SPFeatureDefinitionCollection spFeatureDefintions, string FeatureTitle)
        {
            // Null when no title matches; the loop has no break, so with duplicate titles the last
            // match wins, and the == comparison is exact and case-sensitive.
            SPFeatureDefinition spFeatureDefintionsReturn = null;

            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                foreach (SPFeatureDefinition spFeatureDefintion in spFeatureDefintions)
                {
                    if (GetFeatureTitle(spFeatureDefintion) == FeatureTitle)
                    {
                        spFeatureDefintionsReturn = spFeatureDefintion;
                    }
                }
            });

            return spFeatureDefintionsReturn;
        }

        static bool CreateDirectory(string folder)
        {
            try
            {
                // True only when this call created the folder; an existing folder or any failure
                // gives false.
                bool returnBool = false;
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    if (!Directory.Exists(folder))
                    {
                        Directory.CreateDirectory(folder);
                        returnBool = Directory.Exists(folder);
                    }
                });

                return returnBool;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool RunASPNETDefaultFormCheck()
        {
            try
            {
                bool returnBool = false;
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    // Page files go directly under the K2BelbeRaPages folder of the layouts
                    // directory; user-control files go under its Controls subfolder.
                    string content = Shared.LayoutDirectory();
                    string path = content + "\\K2BelbeRaPages\\Controls";
                    string rootPath = content + "\\K2BelbeRaPages";
                    string filePath = "";

                    string DefaultAssociationPageSimple = Resource.K2DefaultAssociationPageSimple14;
                    string DefaultAssociationPageAdvanced = Resource.K2DefaultAssociationPageAdvanced14;
                    string DefaultInstantiationPageSimple = Resource.K2DefaultInstantiationPageSimple14;
                    string DefaultInstantiationPageAdvanced = Resource.K2DefaultInstantiationPageAdvanced14;
                    string DefaultTaskPageSimple = Resource.K2DefaultTaskPageSimple14;
                    string DefaultTaskPageAdvanced = Resource.K2DefaultTaskPageAdvanced14;

                    // Existing files are never overwritten; only missing ones are written from
                    // resources.
                    filePath = rootPath + "\\K2DefaultAssociationPageSimple.aspx";
                    if (!File.Exists(filePath))
                    {
                        if (!Shared.WriteStringToFile(DefaultAssociationPageSimple, filePath))
                        {
                            returnBool = false;
                            // This return leaves only the anonymous method; returnBool stays false
                            // and the outer method returns it, and the remaining files are not
                            // checked.
                            return;
                        }
                    }
                    filePath = rootPath + "\\K2DefaultAssociationPageAdvanced.aspx";
                    if (!File.Exists(filePath))
                    {
                        if (!Shared.WriteStringToFile(DefaultAssociationPageAdvanced, filePath))
                        {
                            returnBool = false;
                            return;
                        }
                    }
                    filePath = rootPath + "\\K2DefaultInstantiationPageSimple.aspx";
                    if (!File.Exists(filePath))
                    {
                        if (!Shared.WriteStringToFile(DefaultInstantiationPageSimple, filePath))
                        {
                            returnBool = false;
                            return;
                        }
                    }
                    filePath = rootPath + "\\K2DefaultInstantiationPageAdvanced.aspx";
                    if (!File.Exists(filePath))
                    {
                        if (!Shared.WriteStringToFile(DefaultInstantiationPageAdvanced, filePath))
                        {
                            returnBool = false;
                            return;
                        }
                    }
                    filePath = rootPath + "\\K2DefaultTaskPageSimple.aspx";
                    if (!File.Exists(filePath))
                    {
                        if (!Shared.WriteStringToFile(DefaultTaskPageSimple, filePath))
                        {
                            returnBool = false;
                            return;
                        }
                    }
                    filePath = rootPath + "\\K2DefaultTaskPageAdvanced.aspx";
                    if (!File.Exists(filePath))
                    {
                        if (!Shared.WriteStringToFile(DefaultTaskPageAdvanced, filePath))
                        {
                            returnBool = false;
                            return;
                        }
                    }

                    // The six control files follow the same write-if-missing,
                    // stop-on-first-failure rule as the pages above.
                    string DefaultAssociationPageSimpleCtrl = Resource.K2DefaultAssociationControlSimple;
                    string DefaultAssociationPageAdvancedCtrl = Resource.K2DefaultAssociationControlAdvanced;
                    string DefaultInstantiationPageSimpleCtrl = Resource.K2DefaultInstantiationControlSimple;
                    string DefaultInstantiationPageAdvancedCtrl = Resource.K2DefaultInstantiationControlAdvanced;
                    string DefaultTaskPageSimpleCtrl = Resource.K2DefaultTaskControlSimple;
                    string DefaultTaskPageAdvancedCtrl = Resource.K2DefaultTaskControlAdvanced;
                    filePath = path + "\\K2DefaultAssociationControlSimple.ascx";
                    if (!File.Exists(filePath))
                    {
                        if (!Shared.WriteStringToFile(DefaultAssociationPageSimpleCtrl, filePath))
                        {
                            returnBool = false;
                            return;
                        }
                    }
                    filePath = path + "\\K2DefaultAssociationControlAdvanced.ascx";
                    if (!File.Exists(filePath))
                    {
                        if (!Shared.WriteStringToFile(DefaultAssociationPageAdvancedCtrl, filePath))
                        {
                            returnBool = false;
                            return;
                        }
                    }
                    filePath = path + "\\K2DefaultInstantiationControlSimple.ascx";
                    if (!File.Exists(filePath))
                    {
                        if (!Shared.WriteStringToFile(DefaultInstantiationPageSimpleCtrl, filePath))
                        {
                            returnBool = false;
                            return;
                        }
                    }
                    filePath = path + "\\K2DefaultInstantiationControlAdvanced.ascx";
                    if (!File.Exists(filePath))
                    {
                        if (!Shared.WriteStringToFile(DefaultInstantiationPageAdvancedCtrl, filePath))
                        {
                            returnBool = false;
                            return;
                        }
                    }
                    filePath = path + "\\K2DefaultTaskControlSimple.ascx";
                    if (!File.Exists(filePath))
                    {
                        if (!Shared.WriteStringToFile(DefaultTaskPageSimpleCtrl, filePath))
                        {
                            returnBool = false;
                            return;
                        }
                    }
                    filePath = path + "\\K2DefaultTaskControlAdvanced.ascx";
                    if (!File.Exists(filePath))
                    {
                        if (!Shared.WriteStringToFile(DefaultTaskPageAdvancedCtrl, filePath))
                        {
                            returnBool = false;
                            return;
                        }
                    }


                    // Reached only when all twelve files already existed or were written.
                    returnBool = true;
                });

                return returnBool;
            }
            catch (Exception)
            {
                // Exceptions, for example from resolving the layouts directory, become false.
                return false;
            }
        }

        static void ASPXFeatureData(string FeatureTitle, ref K2SPStartForms startForms, List<K2SPTaskForm> taskForms)
        {
            try
            {
                // The result is not checked, so start-form processing goes on even if some default
                // files could not be written.
                RunASPNETDefaultFormCheck();
                // Only ASP.NET forms are changed; other form types pass through untouched.
                if (startForms.FormsType == SPFormTypes.AspNetForms)
                {
                    // Any non-zero default page selects the stock association and instantiation
                    // pages from resources.
                    if (!startForms.AssociationFormDefaultPage.Equals(0))
                    {
                        startForms.AssociationFormASPXPage = Resource.K2SPAssociation;
                        startForms.InstantiationFormASPXPage = Resource.K2SPInstantiation;
                    }
                    else
                    {
                        // Both page types None with both ASPX pages set keeps the caller's custom
                        // pages. If either page is empty, control falls through and the ASCX check
                        // below fails, so the stock pages are used.
                        if (startForms.AssociationFormPageType == PageTypes.None && startForms.InstantiationFormPageType == PageTypes.None)
                        {
                            if (startForms.AssociationFormASPXPage != string.Empty && startForms.InstantiationFormASPXPage != string.Empty)
                            {
                                return;
                            }
                        }
                        else
                        {
                            // Stock pages are set first, so the ASCX branch below replaces them
                            // only when both control names are present.
                            startForms.AssociationFormASPXPage = Resource.K2SPAssociation;
                            startForms.InstantiationFormASPXPage = Resource.K2SPInstantiation;
                        }
                        // Both must be ASCX; with a mix of page types the stock pages are used.
                        if (startForms.AssociationFormPageType == PageTypes.ASCX && startForms.InstantiationFormPageType == PageTypes.ASCX)
                        {
                            if (startForms.AssociationFormASCXPage != string.Empty && startForms.InstantiationFormASCXPage != string.Empty)
                            {
                                // Generates a wrapper page for each control and stores its layouts
                                // URL, for example
                                // "_layouts/K2BelbeRaPages/WorkflowIntegration_Instantiation_MyControl_01.Aspx".
                                startForms.InstantiationFormASPXPage = GenerateWorkflowInstantiationPage(startForms.InstantiationFormASCXPage, FeatureTitle);
                                startForms.AssociationFormASPXPage = GenerateWorkflowAssociationPage(startForms.AssociationFormASCXPage, FeatureTitle);
                            }
                        }
                        else
                        {
                            startForms.AssociationFormASPXPage = Resource.K2SPAssociation;
                            startForms.InstantiationFormASPXPage = Resource.K2SPInstantiation;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged and rethrown, so the add and update callers stop before any
                // XML is written.
                Shared.WriteError("K2SPFeatures:ASPXFeatureData", "Error occurred: " + ex.Message);
                throw;
            }
        }

        private static string GetFeaturesFolderPath(SPWeb currentWeb, string featureName)
        {
            string _path = "";
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                // Parent folder of the web's features, read as the application pool account.
                _path = GetFeaturesPath(currentWeb);

                // For a parent "X\FEATURES" and name "My Flow" this gives "X\FEATURES\MYFLOW".
                _path = _path + "\\" + GetFeatureRelativeFolder(featureName);
            });

            return _path;
        }

        private static XmlNamespaceManager GetNSManager(XmlDocument xDoc, string prefix)
        {
            // XPath cannot match elements in a default namespace without a prefix, so the given
            // prefix is bound to the root element's namespace and used in every query.
            XmlNamespaceManager nsMngr = new XmlNamespaceManager(xDoc.NameTable);
            nsMngr.AddNamespace(prefix, xDoc.DocumentElement.NamespaceURI);
            return nsMngr;
        }

        /// <summary>
        /// Updates the feature xml, which is what the Feature is created from in the farm.
        /// </summary>
        /// <returns>The updated feature xml</returns>
        private static string UpdateFeatureXML(string featureXML, string Id, string Title, string Description)
        {
            XmlDocument xDoc = new XmlDocument();
            xDoc.LoadXml(featureXML);

            XmlNamespaceManager NSMngr = GetNSManager(xDoc, "sp");
            // The template must already carry Id, Title and Description attributes on its Feature
            // element, otherwise Attributes[...] is null and this throws.
            xDoc.SelectSingleNode("//sp:Feature", NSMngr).Attributes["Id"].InnerText = Id;
            xDoc.SelectSingleNode("//sp:Feature", NSMngr).Attributes["Title"].InnerText = Title;
            xDoc.SelectSingleNode("//sp:Feature", NSMngr).Attributes["Description"].InnerText = Description;

            return xDoc.OuterXml;
        }

        /// <summary>
        /// This provides the xml for the Assocation, Instantiation and Task forms.
        /// </summary>
        /// <returns>The workflow xml</returns>
        private static string UpdateWorkflowXml(SPObject spObject, bool IsDefault, K2SPWorkflowData workflowData, K2SPStartForms StartForms, ref List<K2SPTaskForm> TaskForms, List<K2SPModificationForm> ModForms)
        {
            // The ref list is copied to a local so the elevated delegate can capture it, and
            // copied back after the delegate returns.
            List<K2SPTaskForm> localTaskForms = TaskForms;
            string resultXml = "";

            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                try
                {
                    // Chooses the ASP.NET or InfoPath workflow template and substitutes the proxy
                    // assembly details before parsing.
                    XmlDocument xDoc = GetWorkflowXmlForType(spObject, StartForms.FormsType);
                    XmlNamespaceManager NSMngr = GetNSManager(xDoc, "sp");

                    // Name, Description and the Workflow element's own GUID are written on every
                    // new feature.
                    xDoc.SelectSingleNode("//sp:Workflow", NSMngr).Attributes["Name"].InnerText = workflowData.WorkflowName;
                    xDoc.SelectSingleNode("//sp:Workflow", NSMngr).Attributes["Description"].InnerText = workflowData.WorkflowDescription;
                    xDoc.SelectSingleNode("//sp:Workflow", NSMngr).Attributes["Id"].InnerText = workflowData.WorkflowId.ToString();

                    // ASP.NET forms set page URLs and the task content type; other types set
                    // InfoPath form URNs and the AssociationData section.
                    if (StartForms.FormsType == SPFormTypes.AspNetForms)
                    {
                        UpdateXmlForASPNET(spObject, StartForms, ref localTaskForms, xDoc, NSMngr);
                    }
                    else
                    {
                        // Receives workflowData and StartForms by ref but only reads them.
                        UpdateXmlForIP(IsDefault, ref workflowData, ref StartForms, xDoc, NSMngr);
                    }

                    // Task form entries are added only when at least one task form is supplied.
                    if (localTaskForms != null && localTaskForms.Count > 0)
                        UpdateTaskForms(IsDefault, localTaskForms, ref xDoc, NSMngr);

                    resultXml = xDoc.OuterXml;

                }
                catch (Exception ex)
                {
                    // Any failure is rethrown as a plain Exception whose message carries only the
                    // inner message.
                    throw new Exception("Error occurred while updating the workflow xml at" + System.Environment.NewLine + System.Environment.NewLine + ex.Message);
                }
            });

            // Hands the possibly updated first task form back to the caller.
            TaskForms = localTaskForms;
            return resultXml;
        }

        /// <summary>
        /// This version is used by the feature.
        /// </summary>
        /// <returns>The workflow xml</returns>
        private static string UpdateWorkflowXml(SPObject spObject, bool isDefaultForms, string workflowXml, string wfName, K2SPStartForms StartForms, List<K2SPTaskForm> TaskForms, List<K2SPModificationForm> ModForms)
        {
            string resultXml = "";

            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                try
                {
                    // An empty string, for example from GetWorkflowXmlFromDefinition finding no
                    // Workflow element, is rejected before parsing and ends up wrapped by the
                    // catch below.
                    if (workflowXml == string.Empty)
                        throw new NullReferenceException("workflowXml");

                    XmlDocument xDoc = new XmlDocument();
                    xDoc.LoadXml(workflowXml);
                    XmlNamespaceManager NSMngr = GetNSManager(xDoc, "sp");

                    // ASP.NET forms update the page URLs and task content type in the existing
                    // XML.
                    if (StartForms.FormsType == SPFormTypes.AspNetForms)
                    {
                        UpdateXmlForASPNET(spObject, StartForms, ref TaskForms, xDoc, NSMngr);
                    }
                    else if (StartForms.AssociationFormDefaultPage == 0)
                    {
                        // For other form types this overload always writes one of the stock form
                        // URNs, chosen only by AssociationFormDefaultPage: 0 picks the basic pair,
                        // any other value the standard pair.
                        xDoc.SelectSingleNode("//sp:MetaData/sp:Association_FormURN", NSMngr).InnerText = "urn:schemas-microsoft-com:office:infopath:DefaultBasicAssociationForm:-myXSD-2006-09-15T13-26-54";
                        xDoc.SelectSingleNode("//sp:MetaData/sp:Instantiation_FormURN", NSMngr).InnerText = "urn:schemas-microsoft-com:office:infopath:DefaultBasicInstantiationForm:-myXSD-2006-09-15T13-26-54";
                    }
                    else
                    {
                        xDoc.SelectSingleNode("//sp:MetaData/sp:Association_FormURN", NSMngr).InnerText = "urn:schemas-microsoft-com:office:infopath:DefaultStandardAssociationForm:-myXSD-2006-09-15T13-26-54";
                        xDoc.SelectSingleNode("//sp:MetaData/sp:Instantiation_FormURN", NSMngr).InnerText = "urn:schemas-microsoft-com:office:infopath:DefaultStandardInstantiationForm:-myXSD-2006-09-15T13-26-54";
                    }

                    // Task entries are added or overwritten in the MetaData element.
                    if (TaskForms != null && TaskForms.Count > 0)
                        UpdateTaskForms(isDefaultForms, TaskForms, ref xDoc, NSMngr);

                    resultXml = xDoc.OuterXml;

                }
                catch (Exception ex)
                {
                    // Same wrapping as the other overload: callers see a plain Exception carrying
                    // the inner message.
                    throw new Exception("Error occurred while updating the workflow xml at" + System.Environment.NewLine + System.Environment.NewLine + ex.Message);
                }
            });
            return resultXml;
        }

        private static void UpdateXmlForIP(bool IsDefault, ref K2SPWorkflowData workflowData, ref K2SPStartForms StartForms, XmlDocument xDoc, XmlNamespaceManager xNSMngr)
        {

            // Null when the template has no AssociationData section; both branches below tolerate
            // that through their empty catch blocks.
            XmlNode associationData = xDoc.SelectSingleNode("//sp:AssociationData", xNSMngr);

            // Default forms get stock URNs and keep the AssociationData section; custom forms get
            // the caller's URNs and lose that section.
            if (IsDefault)
            {
                // 0 selects the basic association and instantiation forms; any other value the
                // standard ones.
                if (StartForms.AssociationFormDefaultPage == 0)
                {
                    //load K2 BasicAssociationForm and instantiation form associations
                    xDoc.SelectSingleNode("//sp:MetaData/sp:Association_FormURN", xNSMngr).InnerText = "urn:schemas-microsoft-com:office:infopath:DefaultBasicAssociationForm:-myXSD-2006-09-15T13-26-54";
                    xDoc.SelectSingleNode("//sp:MetaData/sp:Instantiation_FormURN", xNSMngr).InnerText = "urn:schemas-microsoft-com:office:infopath:DefaultBasicInstantiationForm:-myXSD-2006-09-15T13-26-54";
                }
                else
                {
                    //load K2 StandardAssociationForm standard instantiation form associations
                    xDoc.SelectSingleNode("//sp:MetaData/sp:Association_FormURN", xNSMngr).InnerText = "urn:schemas-microsoft-com:office:infopath:DefaultStandardAssociationForm:-myXSD-2006-09-15T13-26-54";
                    xDoc.SelectSingleNode("//sp:MetaData/sp:Instantiation_FormURN", xNSMngr).InnerText = "urn:schemas-microsoft-com:office:infopath:DefaultStandardInstantiationForm:-myXSD-2006-09-15T13-26-54";
                }
                //set the process name in the AssociationData section used by the default forms.
                //the AssociationData section may not be present, this is default SharePoint behaviours
                try
                {
                    // Writes the workflow name into the section's ProcessName element.
                    associationData.InnerXml = UpdateAssociationData(associationData.InnerXml, workflowData.WorkflowName);
                }
                catch
                {
                    //just let it execute, as it could have already been removed by the K2 Workflow API(s)
                }
            }
            else
            {
                //load processes MS InfoPath registered NULL URI SharePoint forms
                xDoc.SelectSingleNode("//sp:MetaData/sp:Association_FormURN", xNSMngr).InnerText = StartForms.AssociationFormURN;
                // Custom InfoPath forms take their URNs straight from StartForms.
                xDoc.SelectSingleNode("//sp:MetaData/sp:Instantiation_FormURN", xNSMngr).InnerText = StartForms.InstantiationFormURN;
                //remove AssociationData section because this is used by the default generate usecase forms.
                //the AssociationData section may not be present, this is default SharePoint behaviours
                try
                {
                    // Removing a null or already removed node throws and is ignored by the empty
                    // catch.
                    xDoc.SelectSingleNode("//sp:Workflow", xNSMngr).RemoveChild(associationData);
                }
                catch
                {
                    //just let it execute, as it could have already been removed by the K2 Workflow API(s)
                }
            }
        }

        private static void UpdateXmlForASPNET(SPObject spObject, K2SPStartForms StartForms, ref List<K2SPTaskForm> TaskForms, XmlDocument xDoc, XmlNamespaceManager xNSMngr)
        {
            //load ASPX page for association and instantiation
            if (StartForms.AssociationFormURN == string.Empty)
                xDoc.SelectSingleNode("//sp:Workflow", xNSMngr).Attributes["AssociationUrl"].InnerText = StartForms.AssociationFormASPXPage;
            else
                xDoc.SelectSingleNode("//sp:Workflow", xNSMngr).Attributes["AssociationUrl"].InnerText = StartForms.AssociationFormURN;

            // A URN, when given, takes precedence over the generated or stock ASPX page, the same
            // rule as for the association URL above.
            if (StartForms.InstantiationFormURN == string.Empty)
                xDoc.SelectSingleNode("//sp:Workflow", xNSMngr).Attributes["InstantiationUrl"].InnerText = StartForms.InstantiationFormASPXPage;
            else
                xDoc.SelectSingleNode("//sp:Workflow", xNSMngr).Attributes["InstantiationUrl"].InnerText = StartForms.InstantiationFormURN;

            string contentTypeID = "";
            // The resource content type is the fallback for every path that does not resolve an
            // ID.
            contentTypeID = Resource.K2TaskContentType;
            try
            {
                if (TaskForms != null && TaskForms.Count > 0)
                {
                    // An explicit content type ID on the first task form wins; only the first form
                    // is read.
                    if (TaskForms[0].TaskContentTypeID != null && !TaskForms[0].TaskContentTypeID.Equals(""))
                        contentTypeID = TaskForms[0].TaskContentTypeID;

                    // Without an explicit ID, TaskFormDefaultPage decides: 0 creates or updates a
                    // task content type named after the form, 1 and 2 use the resource type, and
                    // any other value keeps the resource fallback.
                    if (TaskForms[0].TaskContentTypeID == null || TaskForms[0].TaskContentTypeID == String.Empty)
                    {
                        //we have to figure it out....

                        if (TaskForms[0].TaskFormDefaultPage.Equals(0))
                        {
                            contentTypeID = K2SPContentTypesFunctions.AddOrUpdateWorkflowTaskContentType(spObject, TaskForms[0].TaskFormName, "K2.net Workflow Tasks");
                        }
                        else if (TaskForms[0].TaskFormDefaultPage.Equals(1))
                        {
                            contentTypeID = Resource.K2TaskContentType;
                        }
                        else if (TaskForms[0].TaskFormDefaultPage.Equals(2))
                        {
                            contentTypeID = Resource.K2TaskContentType;
                        }
                    }

                    // The form is copied, changed and stored back so the new ID reaches the list
                    // even if the element type is a value type; the caller gets it through the ref
                    // list.
                    K2SPTaskForm firstTaskForm = TaskForms[0];
                    firstTaskForm.TaskContentTypeID = contentTypeID;
                    TaskForms[0] = firstTaskForm;
                }
            }
            catch
            {
                // Any failure while resolving the ID falls back to the resource content type.
                contentTypeID = Resource.K2TaskContentType;
            }
            // An empty ID, for example from the content type call, also falls back to the resource
            // type.
            if (contentTypeID.Length == 0)
            {
                contentTypeID = Resource.K2TaskContentType;
            }
            // The Workflow element's TaskListContentTypeId attribute must exist in the template.
            xDoc.SelectSingleNode("//sp:Workflow", xNSMngr).Attributes["TaskListContentTypeId"].InnerText = contentTypeID;
        }

        private static string UpdateEventsXML(SPObject spObject, string name, string listTemplateId, string listTemplateOwner, K2SPEventReceiverType[] types, int sequenceNr, string data, string filter)
        {
            try
            {
                // Counts the event types processed; the first type always fills the template's
                // first receiver node.
                int typeNr = 1;

                XmlDocument xDoc = new XmlDocument();
                xDoc.LoadXml(Resource.receivers);
                XmlNamespaceManager NSMngr = GetNSManager(xDoc, "sp");
                XmlNode receivers = xDoc.SelectSingleNode("//sp:Receivers", NSMngr);

                // The list template attributes are written only when a template id is given;
                // otherwise the template values stand.
                if (listTemplateId != string.Empty)
                {
                    receivers.Attributes["ListTemplateId"].InnerText = listTemplateId;
                    receivers.Attributes["ListTemplateOwner"].InnerText = listTemplateOwner;
                }

                foreach (K2SPEventReceiverType type in types)
                {
                    // Queried again on every pass, so the count includes receivers appended on
                    // earlier passes.
                    XmlNodeList nodeList = xDoc.SelectNodes("//sp:receiver", NSMngr);
                    XmlNode receiver = nodeList.Item(0);

                    // A later type is cloned into a new receiver only when the document already
                    // holds more than one receiver node; otherwise the first node is written
                    // again.
                    if (nodeList.Count > 1 && typeNr > 1)
                    {
                        XmlNode newReceiver = receiver.CloneNode(true);
                        newReceiver.SelectSingleNode("sp:Name", NSMngr).InnerText = name;
                        // The enum name is written, for example "ItemAdded" for a value of that
                        // name.
                        newReceiver.SelectSingleNode("sp:Type", NSMngr).InnerText = type.ToString();
                        newReceiver.SelectSingleNode("sp:SequenceNumber", NSMngr).InnerText = sequenceNr.ToString();

                        receivers.AppendChild(newReceiver);
                    }
                    else
                    {
                        receiver.SelectSingleNode("sp:Name", NSMngr).InnerText = name;
                        receiver.SelectSingleNode("sp:Type", NSMngr).InnerText = type.ToString();
                        receiver.SelectSingleNode("sp:SequenceNumber", NSMngr).InnerText = sequenceNr.ToString();
                    }

                    // Counts up from 1 so only the first pass skips cloning.
                    typeNr++;

                }

                return xDoc.OuterXml;
            }
            catch (Exception ex)
            {
                throw new Exception("Error occurred while updating the workflow xml at" + System.Environment.NewLine + System.Environment.NewLine + ex.Message);
            }
        }

        private static string UpdateEventsXML(string eventsXML, string wfName, string name, K2SPEventReceiverType type, int sequenceNr, string data, string filter)
        {
            try
            {
                if (eventsXML == string.Empty)
                    throw new NullReferenceException("eventsXML");

                XmlDocument xDoc = new XmlDocument();
                xDoc.LoadXml(eventsXML);
                XmlNamespaceManager NSMngr = GetNSManager(xDoc, "sp");

                return xDoc.OuterXml;
            }
            catch (Exception ex)
            {
                throw new Exception("Error occurred while updating the workflow xml at" + System.Environment.NewLine + System.Environment.NewLine + ex.Message);
            }
        }

        private static void UpdateTaskForms(bool isDefault, List<K2SPTaskForm> TaskForms, ref XmlDocument xDoc, XmlNamespaceManager xNSMngr)
        {
            try
            {
                // New task entries are appended to MetaData, which the workflow template must
                // contain.
                XmlNode metaD = xDoc.SelectSingleNode("//sp:MetaData", xNSMngr);
                // Default value for ASP.NET task entries that carry no URN of their own.
                string contentTypeID = Resource.K2TaskContentType;
                string formURN = "";

                foreach (K2SPTaskForm form in TaskForms)
                {
                    //handle ASPX first
                    if (form.FormType == SPFormTypes.AspNetForms)
                    {
                        // The element name is built from the task type, for example a TaskType of
                        // 0 gives "Task0_ContentType".
                        XmlNode cT = xDoc.SelectSingleNode("//sp:Task" + form.TaskType + "_ContentType", xNSMngr);

                        if (form.TaskFormURN != string.Empty)
                        {
                            formURN = form.TaskFormURN;
                        }
                        else
                        {
                            formURN = contentTypeID;
                        }

                        // Missing entries are created in the document's namespace and appended to
                        // MetaData; existing ones are overwritten.
                        if (cT == null)
                        {
                            XmlNode newTaskContentType = xDoc.CreateNode(XmlNodeType.Element, "Task" + form.TaskType + "_ContentType", xDoc.DocumentElement.NamespaceURI);
                            newTaskContentType.InnerText = formURN;

                            metaD.AppendChild(newTaskContentType);
                        }
                        else
                        {
                            cT.InnerText = formURN;
                        }
                    }
                    else
                    {
                        // InfoPath task forms use the matching "Task<type>_FormURN" element
                        // instead.
                        XmlNode fURN = xDoc.SelectSingleNode("//sp:Task" + form.TaskType + "_FormURN", xNSMngr);

                        string formURNString = form.TaskFormURN;

                        // Default forms ignore the form's own URN: 0 picks the basic task form,
                        // any other value the standard one.
                        if (isDefault)
                        {
                            if (form.TaskFormDefaultPage == 0)
                            {
                                //load K2 BasicTaskForm
                                formURNString = "urn:schemas-microsoft-com:office:infopath:DefaultBasicTaskForm:-myXSD-2007-03-26T16-55-28";
                            }
                            else
                            {
                                //load K2 StandardTaskForm
                                formURNString = "urn:schemas-microsoft-com:office:infopath:DefaultStandardTaskForm:-myXSD-2007-03-26T16-55-28";
                            }
                        }


                        // A missing URN element is created and appended; an existing one is
                        // overwritten in place.
                        if (fURN == null)
                        {
                            XmlNode newTaskFormURN = xDoc.CreateNode(XmlNodeType.Element, "Task" + form.TaskType + "_FormURN", "");
                            newTaskFormURN.InnerText = formURNString;

                            metaD.AppendChild(newTaskFormURN);
                        }
                        else
                        {
                            fURN.InnerText = formURNString;
                        }

                    }

                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so the workflow XML is still returned with
                // whatever task entries were written before the failure.
                Shared.WriteError("K2SPWorkflowFunctions::UpdateTaskForms", "Error occurred: " + ex.Message);
            }
        }

        private static string UpdateAssociationData(string associationXml, string wfName)
        {
            XmlDocument xDoc = new XmlDocument();
            xDoc.LoadXml(associationXml);
            // The "my" prefix is bound to the association fragment's own root namespace so
            // ProcessName can be selected.
            XmlNamespaceManager NSMngr = GetNSManager(xDoc, "my");

            xDoc.SelectSingleNode("//my:ProcessName", NSMngr).InnerText = wfName;


            return xDoc.OuterXml;
        }

        private static XmlDocument GetWorkflowXmlForType(SPObject spObject, SPFormTypes type)
        {
            XmlDocument xDoc = new XmlDocument();
            // The InfoPath template is the default; only ASP.NET forms switch to the ASPX
            // template.
            string wfXml = Resource.ip_workflow;
            if (type == SPFormTypes.AspNetForms)
            {
                wfXml = Resource.aspx_workflow;
            }

            wfXml = AddK2ProxyAssemblyDetailsToWorkflowXml(spObject, wfXml);

            xDoc.LoadXml(wfXml);

            return xDoc;
        }

        private static string AddK2ProxyAssemblyDetailsToWorkflowXml(SPObject spObject, string WorkflowXml)
        {
            InternalSettings settings = new InternalSettings(new K2SPContext() { Site = spObject.SPSite, Web = spObject.SPWeb });
            settings.Initialize();
            // The resource label is used unless the site settings hold a stored value.
            string k2ProxyAssemblyDetails = Resources.K2SPFeaturesFunctions.labelDefaultK2ProxyAssemblyDetails;
            if (settings.ItemExists("Workflow Integration", "DefaultK2ProxyAssemblyDetails"))
            {
                k2ProxyAssemblyDetails = settings.GetSetting("DefaultK2ProxyAssemblyDetails").Value;
            }

            // Every occurrence of the literal text K2ProxyAssemblyDetails in the template is
            // replaced before the XML is parsed.
            return Regex.Replace(WorkflowXml, "K2ProxyAssemblyDetails", k2ProxyAssemblyDetails);
        }

        private static string GetWorkflowXmlFromDefinition(SPElementDefinitionCollection defCol)
        {
            XmlDocument xDoc = new XmlDocument();

            string workflow = "";

            foreach (SPElementDefinition elemDef in defCol)
            {
                // Each element is reparsed only to read its root name; the first root named
                // Workflow is returned, and an empty string when none is found.
                xDoc.LoadXml(elemDef.XmlDefinition.OuterXml);
                if (xDoc.DocumentElement.Name == "Workflow")
                {
                    workflow = elemDef.XmlDefinition.OuterXml;
                    break;
                }
            }

            return workflow;
        }

        private static string GetEmbeddedResourceStream(string resourceName)
        {
            string result;

            // GetManifestResourceStream returns null for an unknown name, which makes the
            // StreamReader constructor throw.
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                using (StreamReader sr = new StreamReader(stream))
                {
                    result = sr.ReadToEnd();
                }
            }

            return result;
        }

        internal static string GenerateWorkflowInstantiationPage(string InstantiationControlName, string FeatureTitle)
        {
            string _newPageName = InstantiationControlName;
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                // The control name is cut at its first dot: "MyControl.ascx" becomes "MyControl".
                if (InstantiationControlName.Contains("."))
                {
                    InstantiationControlName = InstantiationControlName.Split('.')[0];
                }

                try
                {
                    string newRandomName = Guid.NewGuid().ToString();

                    if (newRandomName.Contains("-"))
                    {
                        newRandomName = newRandomName.Split('-')[0];
                    }
                    newRandomName = "01";
                    _newPageName = "WorkflowIntegration_Instantiation_" + InstantiationControlName + "_" + newRandomName + ".Aspx";
                    // The control name is put into the page template in place of
                    // #CONTROLFILENAME#.
                    string newPage = Resource.instantiationASPX14.Replace("#CONTROLFILENAME#", InstantiationControlName);
                    string layoutsPath = Shared.LayoutDirectory() + "\\K2BelbeRaPages\\";
                    Shared.WriteStringToFile(newPage, (layoutsPath + _newPageName));
                }
                catch (Exception e)
                {
                    Shared.WriteWarning("GenerateWorkflowInstantiationPage", "GenerateWorkflowInstantiationPage: " + e.ToString());
                }
            });
            // Returns a layouts-relative URL, the form ASPXFeatureData stores in
            // InstantiationFormASPXPage.
            return "_layouts/K2BelbeRaPages/" + _newPageName;
        }

        internal static string GenerateWorkflowAssociationPage(string AssociationControlName, string FeatureTitle)
        {
            string _newPageName = "";
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                if (AssociationControlName.Contains("."))
                {
                    AssociationControlName = AssociationControlName.Split('.')[0];
                }

                try
                {
                    string newRandomName = Guid.NewGuid().ToString();

                    if (newRandomName.Contains("-"))
                    {
                        newRandomName = newRandomName.Split('-')[0];
                    }
                    newRandomName = "01";
                    _newPageName = "WorkflowIntegration_Association_" + AssociationControlName + "_" + newRandomName + ".Aspx";
                    // Same template substitution as the instantiation page, using the association
                    // template.
                    string newPage = Resource.associationASPX14.Replace("#CONTROLFILENAME#", AssociationControlName);
                    string layoutsPath = Shared.LayoutDirectory() + "\\K2BelbeRaPages\\";
                    Shared.WriteStringToFile(newPage, (layoutsPath + _newPageName));
                }
                catch (Exception e)
                {
                    Shared.WriteWarning("GenerateWorkflowAssociationPage", "GenerateWorkflowAssociationPage: " + e.ToString());
                }
            });
            // Returns the layouts-relative URL stored in AssociationFormASPXPage.
            return "_layouts/K2BelbeRaPages/" + _newPageName;
        }
        internal static string GenerateWorkflowTaskPage(string TaskInitialName)
        {
            string _newPageName = "";
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                if (TaskInitialName.Contains("."))
                {
                    TaskInitialName = TaskInitialName.Split('.')[0];
                }

                try
                {
                    string newRandomName = Guid.NewGuid().ToString();

                    if (newRandomName.Contains("-"))
                    {
                        newRandomName = newRandomName.Split('-')[0];
                    }
                    newRandomName = "01";
                    _newPageName = "WorkflowIntegration_Task_" + TaskInitialName + "_" + newRandomName + ".Aspx";
                    // Same template substitution, using the task form template.
                    string newPage = Resource.taskformASPX14.Replace("#CONTROLFILENAME#", TaskInitialName);
                    string layoutsPath = Shared.LayoutDirectory() + "\\K2BelbeRaPages\\";
                    Shared.WriteStringToFile(newPage, (layoutsPath + _newPageName));
                }
                catch (Exception e)
                {
                    Shared.WriteWarning("GenerateWorkflowTaskPage", "GenerateWorkflowTaskPage: " + e.ToString());
                }
            });
            // Unlike the two methods above, this returns the bare file name without the layouts
            // folder.
            return _newPageName;
        }
        internal static string GetFeatureRelativeFolder(string featureName)
        {
            string returnValue = "";
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                // Removes spaces, backslashes and slashes, turns colons into underscores and
                // uppercases: "My Flow: v2" becomes "MYFLOW_V2".
                returnValue = featureName.Replace(" ", "").Replace("\\", "").Replace("/", "").Replace(":", "_").ToUpper();
            });

            // A name made only of dots, such as "...", is rejected, since it would resolve to the
            // features folder itself or its parent.
            if (returnValue.Length > 0 && returnValue.Trim('.').Length == 0)
            {
                throw new ArgumentException("Invalid feature name.", "featureName");
            }

            return returnValue;
        }

        /// <summary>
        /// This method is used by the K2 Web services to write the Feature definiton files
        /// to the feature folder on this server.
        /// </summary>
        /// <param name="featureFolder">Folder of the feature</param>
        /// <param name="featureXml">Content of feature.xml</param>
        /// <param name="manifestXml">Content of the manifest file</param>
        /// <param name="manifestName">File name of the manifest without extension</param>
        /// <returns>true if the files were written / false</returns>
        public static bool InstallFeatureDefinitonFilesOnFarmServer(SPObject spObject, string featureFolder, string featureXml, string manifestXml, string manifestName)
        {
            try
            {
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    // CreateDirectory does nothing when the folders exist, so repeat installs are
                    // allowed.
                    Directory.CreateDirectory(featureFolder);
                    Directory.CreateDirectory(featureFolder + "\\FORMS");

                    // feature.xml is overwritten if present.
                    StreamWriter sw = new StreamWriter(featureFolder + "\\feature.xml");
                    sw.Write(featureXml);
                    sw.Close();

                    // The manifest file is named after manifestName, for example "workflow.xml" or
                    // "receiver.xml".
                    StreamWriter sw1 = new StreamWriter(featureFolder + "\\" + manifestName + ".xml");
                    sw1.Write(manifestXml);
                    sw1.Close();
                });
                // Any IO or permission error inside the delegate propagates here and becomes false
                // with a warning.
                return true;
            }
            catch (Exception ex)
            {
                Shared.WriteWarning("K2SPFeatures:InstallFeatureDefinitonFilesOnFarmServer", "Warning : " + ex.Message);
                return false;
            }
        }

        private static void InstallFeatureDefinitonFilesOnFarmServers(SPObject spObject, string featureFolder, string featureXml, string workflowXml, string type, string SmartObjectServerConnectionString)
        {
            try
            {
                Shared.WriteInfo("K2SPFeatures:Farm Deployment:", "Starting Farm Deployment");

                // This server always gets the files first, whatever happens with remote
                // deployment.
                EnsureLocalServerVersion(spObject, featureFolder, featureXml, workflowXml, type);

                // Requests handled by the central administration web application stop after the
                // local copy.
                if (spObject.SPSite.WebApplication.IsAdministrationWebApplication)
                    return;

                List<HostPort> hostPortAddresses = new List<HostPort>();
                // Host and port pairs come first from the IIS bindings of every zone, then from
                // the alternate access URLs, so binding entries are tried first.
                List<HostPort> deploymentUrlsFromSPZones = GetHostPortFromSPZones(spObject, hostPortAddresses);
                hostPortAddresses.AddRange(deploymentUrlsFromSPZones);
                List<HostPort> deploymentUrlsFromAlternateUrls = GetHostPortFromAlternateUrl(spObject, hostPortAddresses);
                hostPortAddresses.AddRange(deploymentUrlsFromAlternateUrls);
                // Each server other than this machine is tried; the address is compared with the
                // machine name ignoring case.
                foreach (SPServer spServer in SPFarm.Local.Farm.Servers)
                {
                    if (spServer.Role != SPServerRole.Invalid && !spServer.Address.ToLower().Equals(System.Environment.MachineName.ToLower()))
                    {
                        Shared.WriteInfo("K2SPFeatures:Farm Deployment:", "Start Farm Deployment: " + spServer.Address);
                        foreach (HostPort hostPort in hostPortAddresses)
                        {
                            // Tries each host and port pair until one deployment succeeds for this
                            // server.
                            if (FilesHaveDeployed(hostPort.host, hostPort.port, spServer.Address, featureFolder, featureXml, workflowXml, type, SmartObjectServerConnectionString))
                                break;
                            // Logged after each failed pair, so one server can log this several
                            // times before a later pair succeeds.
                            Shared.WriteInfo("K2SPFeatures:Farm Deployment:", "Could not deploy required feature files to: " + spServer.Address);
                        }
                        Shared.WriteInfo("K2SPFeatures:Farm Deployment:", "Complete Farm Deployment");
                    }
                }
            }
            catch (Exception ex)
            {
                // Deployment failures are logged as warnings and never thrown, so callers continue
                // with registration.
                Shared.WriteWarning("K2SPFeatures:Farm Deployment:", "Warning : " + ex.Message);
            }
        }

        private static List<HostPort> GetHostPortFromAlternateUrl(SPObject spObject, List<HostPort> hostPort)
        {
            Shared.WriteInfo("K2SPFeatures:Farm Deployment:", "Starting SP AlternateUrl Retrieval.");
            List<HostPort> deploymentUrlFromAlternateUrl = new List<HostPort>();
            foreach (SPAlternateUrl spAltUrl in spObject.SPSite.WebApplication.AlternateUrls)
            {
                Shared.WriteInfo("K2SPFeatures:Farm Deployment:", "Checking SP AlternateUrl = " + spAltUrl.Uri.ToString());
                // HostPort is a struct, since its fields are assigned without construction, so
                // Contains below compares host and port values.
                HostPort alt;
                alt.host = spAltUrl.Uri.Host;
                alt.port = spAltUrl.Uri.Port.ToString();
                // Duplicate host and port pairs are skipped, for example two alternate URLs on the
                // same host and port.
                if (!deploymentUrlFromAlternateUrl.Contains(alt))
                    deploymentUrlFromAlternateUrl.Add(alt);
            }
            Shared.WriteInfo("K2SPFeatures:Farm Deployment:", "Complete SP AlternateUrl Retrieval.");
            return deploymentUrlFromAlternateUrl;
        }

        private static List<HostPort> GetHostPortFromSPZones(SPObject spObject, List<HostPort> hostPort)
        {
            Shared.WriteInfo("K2SPFeatures:Farm Deployment:", "Starting SP Zones Url Retrieval.");
            List<HostPort> deploymentUrlsFromSPZones = new List<HostPort>();
            // Every SPUrlZone name is tried; a failure in one zone is logged and the next zone is
            // still processed.
            foreach (string zoneName in Enum.GetNames(typeof(SPUrlZone)))
            {
                try
                {
                    SPUrlZone spZone = (SPUrlZone)Enum.Parse(typeof(SPUrlZone), zoneName);

                    // Stays -1 when the web application has no IIS settings for the zone, so the
                    // loop below runs zero times.
                    int bindingsCount = -1;
                    if (spObject.SPSite.WebApplication.IisSettings.ContainsKey(spZone))
                        bindingsCount = spObject.SPSite.WebApplication.IisSettings[spZone].ServerBindings.Count;

                    for (int i = 0; i <= bindingsCount - 1; i++)
                    {
                        string sPort = string.Empty;
                        string sHostHeader = string.Empty;
                        try
                        {
                            SPServerBinding _serverBind = spObject.SPSite.WebApplication.IisSettings[spZone].ServerBindings[i];
                            sPort = _serverBind.Port.ToString();
                            if (_serverBind.HostHeader != null)
                                sHostHeader = _serverBind.HostHeader.ToString();
                        }
                        catch (Exception bindX)
                        {
                            Shared.WriteWarning("K2SPFeatures:Farm Deployment:", "Warning : " + bindX.Message);
                        }

                        // A binding with a port but no host header still yields a pair with an
                        // empty host, for example ("", "80").
                        if (!string.IsNullOrEmpty(sHostHeader) || !string.IsNullOrEmpty(sPort))
                        {
                            HostPort spZ;
                            spZ.host = sHostHeader;
                            spZ.port = sPort;
                            if (!deploymentUrlsFromSPZones.Contains(spZ))
                                deploymentUrlsFromSPZones.Add(spZ);
                        }
                    }
                }
                catch (Exception spZoneX)
                {
                    Shared.WriteWarning("K2SPFeatures:Farm Deployment:", "Warning: " + spZoneX.Message);
                }
            }

            Shared.WriteInfo("K2SPFeatures:Farm Deployment:", "Complete SP Zones Url Retrieval.");
            return deploymentUrlsFromSPZones;
        }

        private static bool FilesHaveDeployed(string header, string port, string serverAddress, string featureFolder, string featureXml, string workflowXml, string type, string smoServerConnString)
        {
            bool filesDeployed = false;
            try
            {
                string sHttpBaseUrl = string.Empty;
                string sHttpsBaseUrl = string.Empty;
                string sUrl = string.Empty;
                if (!string.IsNullOrEmpty(port))
                {
                    sHttpBaseUrl = "http://{0}:" + port;
                    sHttpsBaseUrl = "https://{0}:" + port;
                }
                else
                {
                    sHttpBaseUrl = "http://{0}";
                    sHttpsBaseUrl = "https://{0}";
                }

                // The server address is resolved to IP addresses; only IPv4 addresses are tried
                // below.
                IPAddress[] _allIpAddress = System.Net.Dns.GetHostAddresses(serverAddress);
                foreach (IPAddress ipAddress in _allIpAddress)
                {
                    if (ipAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        SourceCode.SharePoint.Administration.K2FeatureManagement k2Feature = new SourceCode.SharePoint.Administration.K2FeatureManagement(new SourceCode.SharePoint.Administration.K2SPContext());
                        sUrl = sHttpBaseUrl.Replace("{0}", ipAddress.ToString());
                        Shared.WriteInfo("K2SPFeatures:Farm Deployment:", "Farm Deployment Attempt: " + sUrl);
                        // Tries plain HTTP first with an empty host header.
                        filesDeployed = k2Feature.InstallFeatureDefinitonFilesOnServer(sUrl, string.Empty, featureFolder, featureXml, workflowXml, type, smoServerConnString);
                        if (!filesDeployed)
                        {
                            // Falls back to HTTPS on the same address and port, this time passing
                            // the binding's host header.
                            sUrl = sHttpsBaseUrl.Replace("{0}", ipAddress.ToString());
                            Shared.WriteInfo("K2SPFeatures:Farm Deployment:", "Deployment Attempt: " + sUrl);
                            filesDeployed = k2Feature.InstallFeatureDefinitonFilesOnServer(sUrl, header, featureFolder, featureXml, workflowXml, type, smoServerConnString);
                        }
                        // Stops at the first address that accepts the files.
                        if (filesDeployed)
                        {
                            Shared.WriteInfo("K2SPFeatures:Farm Deployment:", "Deployment Successfull: " + sUrl);
                            break;
                        }
                    }
                }
            }
            catch (Exception depEx)
            {
                Shared.WriteWarning("K2SPFeatures:Farm Deployment:", "Warning : " + depEx.Message);
            }

            // False when no address accepted the files or an exception occurred, so the caller
            // moves on to its next host and port pair.
            return filesDeployed;
        }

        private static void EnsureLocalServerVersion(SPObject spObject, string featureFolder, string featureXml, string manifestXml, string manifestName)
        {
            Shared.WriteInfo("K2SPFeatures:Farm Deployment:", "Start to Ensure Local Server Version At: " + featureFolder);
            // Writes the files to this server; the result of the write is not checked.
            InstallFeatureDefinitonFilesOnFarmServer(spObject, featureFolder, featureXml, manifestXml, manifestName);
        }

        private static List<string> GetIPList(string sComputername)
        {
            List<string> IPList = new List<string>();
            // Returns the text form of every address the name resolves to, IPv4 and IPv6 alike.
            IPAddress[] addressList = Dns.GetHostAddresses(sComputername);

            for (int i = 0; i < addressList.Length; i++)
            {
                IPList.Add(addressList[i].ToString());
            }
            return IPList;
        }
    }
}
