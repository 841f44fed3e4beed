using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Security;
using System.Security.AccessControl;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using SourceCode.ServerManagement;
using SourceCode.SharePoint.Administration;
using SourceCode.SharePoint.BCSService.Server;
using SourceCode.SharePoint.Settings;
using SourceCode.SharePoint.Utilities;
using SourceCode.Utilities;
using SourceCode.Web;

namespace SourceCode.SharePoint.Configuration
{
    public class ConfigManagement
    {
        /// <summary>
        /// Gets the Sharepoint deployment application pool.
        /// </summary>
        /// <param name="destinationSiteUrl">The destination site url.</param>
        /// <returns></returns>
        public string GetDeploymentAppPool(string destinationSiteUrl)
        {
            // The site is opened first only to get a system token. A second SPSite is then opened
            // with that token, so the web application's properties are read as the system account
            // rather than the calling user.
            SPUserToken token = null;

            using (SPSite site = new SPSite(destinationSiteUrl))
            {
                token = K2SPContext.GetSystemToken(site);
            }

            // If no system token can be had, no properties are read and the method returns an
            // empty string. The caller cannot tell "no token" apart from "property not set".
            if (token != null)
            {
                using (SPSite appSite = new SPSite(destinationSiteUrl, token))
                {
                    SPWebApplication webApp = appSite.WebApplication;

                    if (webApp.Properties.ContainsKey("K2ProcessDesignerAppPool"))
                    {
                        return webApp.Properties["K2ProcessDesignerAppPool"].ToString();
                    }
                }
            }

            // An empty string means either that the property is absent or that no token was
            // obtained.
            return string.Empty;
        }

        /// <summary>
        /// Gets the deployment app pool identity.
        /// </summary>
        /// <param name="destinationSiteUrl">The destination site URL.</param>
        /// <returns></returns>
        public string GetDeploymentAppPoolIdentity(string destinationSiteUrl)
        {
            SPUserToken token = null;

            using (SPSite site = new SPSite(destinationSiteUrl))
            {
                token = K2SPContext.GetSystemToken(site);
            }

            if (token != null)
            {
                using (SPSite appSite = new SPSite(destinationSiteUrl, token))
                {
                    SPWebApplication webApp = appSite.WebApplication;

                    if (webApp.Properties.ContainsKey("K2ProcessDesignerAppPoolIdentity"))
                    {
                        return webApp.Properties["K2ProcessDesignerAppPoolIdentity"].ToString();
                    }
                }
            }

            // An empty string means either that the identity property is absent or that no token
            // was obtained.
            return string.Empty;
        }

        /// <summary>
        /// Configures the deployment site settings with an App Pool.
        /// </summary>
        /// /// <param name="destinationSiteUrl">The destination site url.</param>
        /// <param name="applicationPoolName">Name of the application pool added.</param>
        public void AddorUpdateDeploymentApplicationPool(string destinationSiteUrl, string applicationPoolName)
        {
            SPUserToken token = null;

            using (SPSite site = new SPSite(destinationSiteUrl))
            {
                token = K2SPContext.GetSystemToken(site);
            }

            // Without a system token, nothing is written and no error is raised, so the pool name
            // is silently not stored.
            if (token != null)
            {
                using (SPSite appSite = new SPSite(destinationSiteUrl, token))
                {
                    SPWebApplication webApp = appSite.WebApplication;

                    if (webApp.Properties.ContainsKey("K2ProcessDesignerAppPool"))
                    {
                        webApp.Properties["K2ProcessDesignerAppPool"] = applicationPoolName;
                    }
                    else
                    {
                        webApp.Properties.Add("K2ProcessDesignerAppPool", applicationPoolName);
                    }

                    // The property bag change exists only in memory until Update persists it to
                    // the farm configuration.
                    webApp.Update();
                }
            }
        }

        /// <summary>
        /// Configures the deployment site settings with an App Pool managed identity.
        /// </summary>
        /// /// <param name="destinationSiteUrl">The destination site url.</param>
        /// <param name="applicationPoolIdentity">The application pool managed identity.</param>
        public void AddorUpdateDeploymentApplicationPoolIdentity(string destinationSiteUrl, string applicationPoolIdentity)
        {
            SPUserToken token = null;

            using (SPSite site = new SPSite(destinationSiteUrl))
            {
                token = K2SPContext.GetSystemToken(site);
            }

            // Without a system token, nothing is written and no error is raised.
            if (token != null)
            {
                using (SPSite appSite = new SPSite(destinationSiteUrl, token))
                {
                    SPWebApplication webApp = appSite.WebApplication;

                    if (webApp.Properties.ContainsKey("K2ProcessDesignerAppPoolIdentity"))
                    {
                        webApp.Properties["K2ProcessDesignerAppPoolIdentity"] = applicationPoolIdentity;
                    }
                    else
                    {
                        webApp.Properties.Add("K2ProcessDesignerAppPoolIdentity", applicationPoolIdentity);
                    }

                    // The property bag change is in memory only until Update persists it.
                    webApp.Update();
                }
            }
        }

        /// <summary>
        /// Adds the core settings to site.
        /// </summary>
        /// <param name="siteUrl">The Destination Site Url</param>
        public void AddCoreSettingsToSite(string siteUrl)
        {
            // A null or empty URL is rejected before any settings objects are built.
            if (string.IsNullOrEmpty(siteUrl))
            {
                throw new System.Exception("The targetSiteUrl string cannot be blank.");
            }

            InternalSettings internalSettings = new InternalSettings(siteUrl);
            var generalSettings = new GeneralSettingsV2();
            var connSettings = new ConnectionSettings(siteUrl);

            // Every setting is required. The first one missing throws, and nothing is saved,
            // because SaveCurrentSettings is only reached after all the checks pass.
            try
            {
                // Installed Product
                if (generalSettings.ItemExists("General", "InstalledProduct"))
                {
                    connSettings.InstalledProduct = generalSettings.GetSetting("General", "InstalledProduct").Value;
                }
                else
                {
                    throw new Exception("Required item: General - InstalledProduct setting not found.");
                }

                // Host Server
                if (generalSettings.ItemExists("General", "WorkflowManagementServer"))
                {
                    connSettings.HostServer = generalSettings.GetSetting("General", "WorkflowManagementServer").Value;
                    // The same value is stored under two properties, HostServer and
                    // WorkflowManagementServer, so readers of either name see the same server.
                    connSettings.WorkflowManagementServer = generalSettings.GetSetting("General", "WorkflowManagementServer").Value;
                }
                else
                {
                    throw new Exception("Required item: General - WorkflowManagementServer setting not found.");
                }

                if (generalSettings.ItemExists("General", "WorkflowManagementServerPort"))
                {
                    // UInt32.Parse throws FormatException on non-numeric text and
                    // OverflowException above 4294967295 or below zero. When it throws, nothing is
                    // saved.
                    connSettings.HostServerPort = UInt32.Parse(generalSettings.GetSetting("General", "WorkflowManagementServerPort").Value);
                    connSettings.WorkflowManagementServerPort = UInt32.Parse(generalSettings.GetSetting("General", "WorkflowManagementServerPort").Value);
                }
                else
                {
                    throw new Exception("Required item: General - WorkflowManagementServerPort setting not found.");
                }

                // K2 Service
                if (generalSettings.ItemExists("General", "WorkflowServer"))
                {
                    connSettings.WorkflowServer = generalSettings.GetSetting("General", "WorkflowServer").Value;
                }
                else
                {
                    throw new Exception("Required item: General - WorkflowServer setting not found.");
                }

                // K2 Service Port
                if (generalSettings.ItemExists("General", "WorkflowServerPort"))
                {
                    connSettings.WorkflowServerPort = UInt32.Parse(generalSettings.GetSetting("General", "WorkflowServerPort").Value);
                }
                else
                {
                    throw new Exception("Required item: General - WorkflowServerPort setting not found.");
                }

                // K2 Webservice URL
                if (generalSettings.ItemExists("General", "RuntimeServicesURL"))
                {
                    connSettings.RuntimeServicesURL = generalSettings.GetSetting("General", "RuntimeServicesURL").Value;
                }
                else
                {
                    throw new Exception("Required item: General - RuntimeServicesURL setting not found.");
                }

                // Report Server Url
                if (generalSettings.ItemExists("General", "ReportServerUrl"))
                {
                    connSettings.ReportServiceURL = generalSettings.GetSetting("General", "ReportServerUrl").Value;
                }
                else
                {
                    throw new Exception("Required item: General - ReportServerUrl setting not found.");
                }

                connSettings.SaveCurrentSettings();
            }
            finally
            {
                // This runs on both success and failure, so the InternalSettings handle is
                // released even when a required item is missing.
                internalSettings.Dispose();
                generalSettings = null;
                connSettings = null;
            }
        }

        /// <summary>
        /// Adds the proc designer settings.
        /// </summary>
        /// <param name="siteUrl">The Destination Site Url.</param>
        public void AddProcDesignerSettings(string siteUrl)
        {
            // A null or empty URL is rejected before any settings objects are built.
            if (string.IsNullOrEmpty(siteUrl))
            {
                throw new System.Exception("The targetSiteUrl string cannot be blank.");
            }

            InternalSettings internalSettings = new InternalSettings(siteUrl);
            var generalSettings = new GeneralSettingsV2();
            var connSettings = new ConnectionSettings(siteUrl);

            // The three keys are copied from the general settings into the site's internal
            // settings one at a time. If a later key is missing, the earlier ones have already
            // been written.
            try
            {
                // Connection String
                if (generalSettings.ItemExists("Process Designer", "ConnectionString"))
                {
                    // Update is used when the key exists and Add when it does not, so running this
                    // again does not create a duplicate entry.
                    if (internalSettings.ItemExists("Process Designer", "ConnectionString"))
                    {
                        internalSettings.UpdateSetting("Process Designer", "ConnectionString", generalSettings.GetSetting("Process Designer", "ConnectionString").Value);
                    }
                    else
                    {
                        internalSettings.AddSetting("Process Designer", "ConnectionString", generalSettings.GetSetting("Process Designer", "ConnectionString").Value);
                    }
                }
                else
                {
                    throw new Exception("Required item: Process Designer - ConnectionString setting not found.");
                }

                // Configuration Manager Data
                if (generalSettings.ItemExists("Process Designer", "ConfigurationManagerData"))
                {
                    if (internalSettings.ItemExists("Process Designer", "ConfigurationManagerData"))
                    {
                        internalSettings.UpdateSetting("Process Designer", "ConfigurationManagerData", generalSettings.GetSetting("Process Designer", "ConfigurationManagerData").Value);
                    }
                    else
                    {
                        internalSettings.AddSetting("Process Designer", "ConfigurationManagerData", generalSettings.GetSetting("Process Designer", "ConfigurationManagerData").Value);
                    }
                }
                else
                {
                    throw new Exception(resources.RequiredItemProcessDesignerConfigurationDataException);
                }

                // The DeploymentApplicationPool value is copied as-is from the general settings to
                // the site.
                if (generalSettings.ItemExists("Process Designer", "DeploymentApplicationPool"))
                {
                    if (internalSettings.ItemExists("Process Designer", "DeploymentApplicationPool"))
                    {
                        internalSettings.UpdateSetting("Process Designer", "DeploymentApplicationPool", generalSettings.GetSetting("Process Designer", "DeploymentApplicationPool").Value);
                    }
                    else
                    {
                        internalSettings.AddSetting("Process Designer", "DeploymentApplicationPool", generalSettings.GetSetting("Process Designer", "DeploymentApplicationPool").Value);
                    }
                }
                else
                {
                    throw new Exception("Required item: Process Designer - SecurityGroup setting not found.");
                }

            }
            finally
            {
                internalSettings.Dispose();
                generalSettings = null;
            }
        }

        /// <summary>
        /// Adds the proc designer settings.
        /// </summary>
        /// <param name="siteUrl">The Destination Site Url.</param>
        /// <param name="appPoolName">The app pool name.</param>
        public void AddProcDesignerSettings(string siteUrl, string appPoolName)
        {
            if (string.IsNullOrEmpty(siteUrl))
            {
                throw new System.Exception("The targetSiteUrl string cannot be blank.");
            }

            InternalSettings internalSettings = new InternalSettings(siteUrl);
            var generalSettings = new GeneralSettingsV2();
            var connSettings = new ConnectionSettings(siteUrl);

            // Here the ConnectionString and ConfigurationManagerData keys are still required, as
            // in the other overload.
            try
            {
                // Connection String
                if (generalSettings.ItemExists("Process Designer", "ConnectionString"))
                {
                    if (internalSettings.ItemExists("Process Designer", "ConnectionString"))
                    {
                        internalSettings.UpdateSetting("Process Designer", "ConnectionString", generalSettings.GetSetting("Process Designer", "ConnectionString").Value);
                    }
                    else
                    {
                        internalSettings.AddSetting("Process Designer", "ConnectionString", generalSettings.GetSetting("Process Designer", "ConnectionString").Value);
                    }
                }
                else
                {
                    throw new Exception("Required item: Process Designer - ConnectionString setting not found.");
                }

                // Configuration Manager Data
                if (generalSettings.ItemExists("Process Designer", "ConfigurationManagerData"))
                {
                    if (internalSettings.ItemExists("Process Designer", "ConfigurationManagerData"))
                    {
                        internalSettings.UpdateSetting("Process Designer", "ConfigurationManagerData", generalSettings.GetSetting("Process Designer", "ConfigurationManagerData").Value);
                    }
                    else
                    {
                        internalSettings.AddSetting("Process Designer", "ConfigurationManagerData", generalSettings.GetSetting("Process Designer", "ConfigurationManagerData").Value);
                    }
                }
                else
                {
                    throw new Exception(resources.RequiredItemProcessDesignerConfigurationDataException);
                }

                // The pool name written here comes from the appPoolName argument. If the general
                // settings lack the DeploymentApplicationPool key, nothing is written for it and
                // no error is raised.
                if (generalSettings.ItemExists("Process Designer", "DeploymentApplicationPool"))
                {
                    if (internalSettings.ItemExists("Process Designer", "DeploymentApplicationPool"))
                    {
                        internalSettings.UpdateSetting("Process Designer", "DeploymentApplicationPool", appPoolName);
                    }
                    else
                    {
                        internalSettings.AddSetting("Process Designer", "DeploymentApplicationPool", appPoolName);
                    }
                }

            }
            finally
            {
                internalSettings.Dispose();
                generalSettings = null;
            }
        }

        /// <summary>
        /// Configures the deployment account access for the App Pool on the Target Site.
        /// </summary>
        /// <param name="destinationSiteUrl">The destination site URL.</param>
        /// <param name="applicationPoolName">Name of the application pool.</param>
        /// <param name="appPoolUsername">The app pool username.</param>
        /// <param name="appPoolPassword">The app pool password.</param>
        public void ConfigureDeploymentAccountAccess(string destinationSiteUrl, string applicationPoolName, string appPoolUsername, SecureString appPoolPassword)
        {
            // These stay null if loading fails below. The later steps that read HostServer or
            // ConnectionString from them then throw, and those throws are caught and recorded as
            // that step's error.
            ConnectionSettings KSPObj = null;
            ProcessDesignerSettings PDObj = null;
            string errorString = string.Empty;

            // Just load connection settings from [destinationSiteUrl]
            try
            {
                KSPObj = new ConnectionSettings(destinationSiteUrl);
                KSPObj.LoadCurrentSettings();
            }
            catch (Exception exc)
            {
                errorString = "Error occurred trying to load ConnectionSettings object.\r\n\r\nException: " + exc.Message;
            }

            // Load the settings of the web application associated with [destinationSiteUrl]
            try
            {
                PDObj = new ProcessDesignerSettings();
                PDObj.LoadSettings(destinationSiteUrl);
            }
            catch (Exception exc)
            {
                errorString = "Error occurred trying to load ProcessDesignerSettings object.\r\n\r\nException: " + exc.Message;
            }

            // Add the settings to the web application associated with [destinationSiteUrl]
            try
            {
                // This step runs before the pool and virtual folders are created. It stores the
                // pool name in the web application properties, the general settings and the
                // process designer settings.
                AddOrUpdateProcessDesignerSettings(destinationSiteUrl, applicationPoolName);
            }
            catch (Exception exc)
            {
                errorString = "Error occurred trying to Add or Update Process Designer Settings.\r\n\r\nException: " + exc.Message;
            }

            // Create the App Pool
            try
            {
                // The pool must exist before the virtual folders are pointed at it in the next
                // step.
                CreateOrUpdateSPApplicationPool(applicationPoolName, appPoolUsername, appPoolPassword);
            }
            catch (Exception exc)
            {
                errorString = "Error occurred trying to Create or Update Deployment Application Pool.\r\n\r\nException: " + exc.Message;
            }

            // Ensure the virtual directories exist and are associated with the proper app pool
            try
            {
                CreateOrUpdateVirtualFoldersAndSetAppPool(destinationSiteUrl, applicationPoolName);
            }
            catch (Exception exc)
            {
                errorString = "Error occurred trying to Create or Update Process Designer Virtual Folder Settings\r\n\r\nException: " + exc.Message;
            }

            // Give the Application Pool User required permissions in SharePoint [destinationSiteUrl]
            try
            {
                GiveRequiredSPPermissions(destinationSiteUrl, appPoolUsername);
            }
            catch (Exception exc)
            {
                errorString = "Error occurred trying to set required Sharepoint permissions for the Deployment Application Pool.\r\n\r\nException: " + exc.Message;
            }


            // Give the Application Pool User required permissions in K2
            try
            {
                GiveRequiredK2Permissions(appPoolUsername, KSPObj.HostServer, KSPObj.HostServerPort);
            }
            catch (Exception exc)
            {
                errorString = "Error occurred trying to set required K2 permissions for the Deployment Application Pool\r\n\r\nException: " + exc.Message;
            }

            // Give the Application Pool User required permissions in the website databases
            try
            {
                GiveRequiredDBAccess(destinationSiteUrl, PDObj.ConnectionString, appPoolUsername);
            }
            catch (Exception exc)
            {
                errorString = "Error occurred trying to set required DB permissions for the Deployment Application Pool\r\n\r\nException: " + exc.Message;
            }

            // Add the settings to the web application associated with [destinationSiteUrl]
            try
            {
                // This runs last so the site-level settings pick up the DeploymentApplicationPool
                // value that the earlier step wrote to the general settings. That value is needed
                // because the overload only writes the pool name when the general settings already
                // hold that key.
                AddProcDesignerSettings(destinationSiteUrl, applicationPoolName);
            }
            catch (Exception exc)
            {
                errorString = "Error occurred trying to Add or Update Process Designer Settings to destination site.\r\n\r\nException: " + exc.Message;
            }

            // Each failed step above overwrites errorString instead of adding to it, and the
            // method keeps going after a failure. Only the message from the last step that failed
            // reaches the caller, and every step is still tried even when an earlier one has
            // failed.
            if (errorString != string.Empty)
            {
               throw new Exception(errorString);
            }
        }

        /// <summary>
        /// Configures the deployment account access for the App Pool on the Target Site.
        /// </summary>
        /// <param name="destinationSiteUrl">The destination site URL.</param>
        /// <param name="applicationPoolName">Name of the application pool.</param>
        /// <param name="appPoolUsername">The app pool username.</param>
        /// <param name="appPoolPassword">The app pool password.</param>
        public void ConfigureDeploymentAccountAccessForInstaller(string destinationSiteUrl, string applicationPoolName, string appPoolUsername, SecureString appPoolPassword)
        {
            // Add the settings to the web application associated with [destinationSiteUrl]
            try
            {
                AddOrUpdateProcessDesignerSettings(destinationSiteUrl, applicationPoolName);
            }
            catch (Exception exc)
            {
                throw new Exception("Error occurred trying to Add or Update Process Designer Settings.", exc);
            }

            // Create the App Pool
            try
            {
                CreateOrUpdateSPApplicationPool(applicationPoolName, appPoolUsername, appPoolPassword);
            }
            catch (Exception exc)
            {
                throw new Exception("Error occurred trying to Create or Update Deployment Application Pool.", exc);
            }

            // Ensure the virtual directories exist and are associated with the proper app pool
            try
            {
                CreateOrUpdateVirtualFoldersAndSetAppPool(destinationSiteUrl, applicationPoolName);
            }
            catch (Exception exc)
            {
                throw new Exception("Error occurred trying to Create or Update Process Designer Virtual Folder Settings", exc);
            }

            // Give the Application Pool User required permissions in SharePoint [destinationSiteUrl]
            try
            {
                GiveRequiredSPPermissions(destinationSiteUrl, appPoolUsername);
            }
            catch (Exception exc)
            {
                throw new Exception("Error occurred trying to set required Sharepoint permissions for the Deployment Application Pool.", exc);
            }

            //Give the Application Pool User required DB permissions in SharePoint [destinationSiteUrl]
            try
            {
                // The database grants run as the SharePoint process identity.
                // GiveRequiredSPDBAccess also elevates internally itself.
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    GiveRequiredSPDBAccess(destinationSiteUrl, appPoolUsername);
                });
            }
            catch (Exception exc)
            {
                throw new Exception("Error occurred trying to set required DB permissions for the Deployment Application Pool", exc);
            }

            // Add the settings to the web application associated with [destinationSiteUrl]
            try
            {
                AddProcDesignerSettings(destinationSiteUrl, applicationPoolName);
            }
            catch (Exception exc)
            {
                throw new Exception("Error occurred trying to Add or Update Process Designer Settings to destination site.", exc);
            }
        }

        /// <summary>
        /// Gets the managed pipe line mode.
        /// </summary>
        /// <param name="applicationPoolName">Name of the application pool.</param>
        /// <returns></returns>
        public string GetManagedPipeLineMode(string applicationPoolName)
        {
            return IisService.GetManagedPipeLineMode(applicationPoolName);
        }

        /// <summary>
        /// Sets the managed pipe line mode.
        /// </summary>
        /// <param name="applicationPoolName">Name of the application pool.</param>
        /// <param name="mode">The mode.</param>
        /// <returns></returns>
        public bool SetManagedPipeLineMode(string applicationPoolName, string mode)
        {
            return IisService.SetManagedPipeLineMode(applicationPoolName, mode);
        }

        /// <summary>
        /// Ensures that the Virtual Folders exist and are pointed to the correct Application Pool.
        /// </summary>
        /// <param name="destinationSiteUrl">The destination site URL.</param>
        /// <param name="applicationPoolName">Name of the application pool.</param>
        public void CreateOrUpdateVirtualFoldersAndSetAppPool(string destinationSiteUrl, string applicationPoolName)
        {
            // The loop runs once for every zone of the web application and, inside that, once for
            // every farm server. The IIS calls only use the zone's site instance id, so the same
            // folders and MIME type are set up again on each server pass.
            using (var telemetryLogger = new Logger())
            {
                using (var site = new SPSite(destinationSiteUrl))
                {
                    // Example: if the hive root is X, this gives X\Template\Layouts. Both virtual
                    // folders map beneath it, to X\Template\Layouts\WebDesigner and to
                    // X\Template\Layouts\WebDesigner\EventWeb.
                    var physicalPath = SPUtility.GetGenericSetupPath("Template\\Layouts");

                    foreach (var urlKeyPair in site.WebApplication.IisSettings.Keys)
                    {
                        // PreferredInstanceId is the IIS site id for this zone. It identifies
                        // which IIS site the folders are created under.
                        var iId = site.WebApplication.IisSettings[urlKeyPair].PreferredInstanceId;

                        foreach (var server in SPFarm.Local.Servers)
                        {
                            // A failure here is logged as a warning and the loop goes on with the
                            // next server or zone. The caller never sees the exception.
                            try
                            {
                                // WebDesigner must exist before EventWeb, because EventWeb is
                                // created as its child under the "/WebDesigner" parent path.
                                if (IisService.DoesVirtualFolderExist(iId, "WebDesigner"))
                                {
                                    IisService.UpdateVirtualFolder(iId, "WebDesigner", applicationPoolName, physicalPath + @"\WebDesigner");
                                }
                                else
                                {
                                    // On creation, the physical path is the Layouts folder and the
                                    // parent path is empty, so WebDesigner sits at the site root.
                                    // An existing WebDesigner folder is instead repointed to
                                    // Layouts\WebDesigner.
                                    IisService.CreateVirtualFolder(iId, physicalPath, "", "WebDesigner", applicationPoolName);
                                }

                                if (IisService.DoesVirtualFolderExist(iId, "WebDesigner/EventWeb"))
                                {
                                    IisService.UpdateVirtualFolder(iId, "WebDesigner/EventWeb", applicationPoolName, physicalPath + @"\WebDesigner\EventWeb");
                                }
                                else
                                {
                                    IisService.CreateVirtualFolder(iId, physicalPath + @"\WebDesigner", "/WebDesigner", "EventWeb", applicationPoolName);
                                }
                            }
                            catch (Exception exception)
                            {
                                telemetryLogger.LogWarning(LogSourceTypes.K2SharePointAdministration, exception.Message);
                            }

                            try
                            {
                                // The .xap extension is registered as a Silverlight package MIME
                                // type. A failure is logged as an error but does not stop the
                                // loop.
                                IisSettings.SetMimeType(".xap", "application/x-silverlight-2");
                            }
                            catch (Exception exception)
                            {
                                telemetryLogger.LogError(LogSourceTypes.K2SharePointAdministration, exception.Message);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds or updates the process designer settings.
        /// </summary>
        /// <param name="destinationSiteUrl">The destination site URL.</param>
        /// <param name="applicationPoolName">Name of the application pool.</param>
        public void AddOrUpdateProcessDesignerSettings(string destinationSiteUrl, string applicationPoolName)
        {
            // write deployment app pool name to deployment site settings
            AddorUpdateDeploymentApplicationPool(destinationSiteUrl, applicationPoolName);

            // The general settings are updated before pdSettings is filled in. That way the
            // farm-wide DeploymentApplicationPool value always matches the pool name passed in
            // here.
            var generalSettings = new GeneralSettingsV2();
            var pdSettings = new ProcessDesignerSettings();

            // write deployment app pool name to the general settings
            if (generalSettings.ItemExists("Process Designer", "DeploymentApplicationPool"))
            {
                generalSettings.UpdateSetting("Process Designer", "DeploymentApplicationPool", applicationPoolName);
            }
            else
            {
                generalSettings.AddSetting("Process Designer", "DeploymentApplicationPool", applicationPoolName);
            }

            if (generalSettings.ItemExists("Process Designer", "ConnectionString"))
            {
                pdSettings.ConnectionString = generalSettings.GetSetting("Process Designer", "ConnectionString").Value;
            }

            if (generalSettings.ItemExists("Process Designer", "ConfigurationManagerData"))
            {
                pdSettings.ConfigurationManagerData = generalSettings.GetSetting("Process Designer", "ConfigurationManagerData").Value;
            }

            // The pool name and target URL always come from the arguments, never from the stored
            // settings.
            pdSettings.DeploymentApplicationPool = applicationPoolName;
            pdSettings.TargetWebApplicationUrl = destinationSiteUrl;

            pdSettings.SaveCurrentSettings(destinationSiteUrl);
        }

        /// <summary>
        /// Creates the or update sp application pool.
        /// </summary>
        /// <param name="applicationPoolName">The Application Pool</param>
        /// <param name="appPoolUsername">The Application Pool Security Account</param>
        /// <param name="appPoolPassword">The Password</param>
        public void CreateOrUpdateSPApplicationPool(string applicationPoolName, string appPoolUsername, SecureString appPoolPassword)
        {
            // Configure the new Application Pool
            var appPoolConfig = new SPApplicationPoolConfig();

            // Create SharePoint Application Pool.
            appPoolConfig.CreateSPApplicationPool(applicationPoolName, appPoolUsername, appPoolPassword, true);
        }

        /// <summary>
        /// Creates the or update sp application pool.
        /// </summary>
        /// <param name="pool">The Application Pool</param>
        public void CreateOrUpdateSPApplicationPool(SPApplicationPool pool)
        {
            var appPoolConfig = new SPApplicationPoolConfig();

            // Create SharePoint Application Pool.
            appPoolConfig.CreateSPApplicationPool(pool, true);
        }

        /// <summary>
        /// Gets all SSP databases in the current farm
        /// </summary>
        /// <returns>SPDatabase[] - The SSP databases in the current farm</returns>
        public SPDatabase[] GetSSPDatabases()
        {
            // The list starts with room for two entries, but it grows if the farm holds more
            // matching databases.
            var SSPDBs = new List<SPDatabase>(2);

            foreach (SPDatabase db in SPWebService.AdministrationService.DefaultDatabaseInstance.Databases)
            {
                // Add SSP and Search DBs
                if (db.TypeName.Equals("Shared Service Provider Database", StringComparison.InvariantCultureIgnoreCase))
                {
                    SSPDBs.Add(db);
                }
                else if (db.TypeName.Equals("SearchSharedDatabase", StringComparison.InvariantCultureIgnoreCase))
                {
                    SSPDBs.Add(db);
                }
            }

            return SSPDBs.ToArray();
        }

        /// <summary>
        /// Gives the required adminsitration permissions.
        /// </summary>
        /// <param name="destinationSiteUrl">The destination site URL.</param>
        /// <param name="appPoolUsername">The app pool username.</param>
        public void GiveRequiredSPPermissions(string destinationSiteUrl, string appPoolUsername)
        {
            // Give the Application Pool User required permissions in SharePoint Farm
            using (var SPFarm = new SourceCode.SharePoint.Administration.Farm())
            {
                // The pool account is added to the farm administrators group first, and then to
                // the site administrators group of the destination site.
                SPFarm.AddUserToFarmAdministratorsGroup(appPoolUsername);
            }

            // Give the Application Pool User required permissions in the SharePoint Site
            using (var SPSecurity = new Security(destinationSiteUrl))
            {
                SPSecurity.AddUserToSiteAdministratorsGroup(appPoolUsername,"", "", "");
            }
        }

        /// <summary>
        /// Gives the required k2 permissions.
        /// </summary>
        /// <param name="appPoolUsername">The app pool username.</param>
        /// <param name="hostServerName">Name of the host server.</param>
        /// <param name="hostServerPort">The host server port.</param>
        private void GiveRequiredK2Permissions(string appPoolUsername, string hostServerName, UInt32 hostServerPort)
        {

            // Give the Application Pool User required permissions in K2
            using (var ServerRightsManagement = new ServerRightsManagement(hostServerName, hostServerPort))
            {
                // The account is registered on the workflow server at the given host and port. The
                // three flags are all passed as true.
                ServerRightsManagement.AddK2User(appPoolUsername, true, true, true);
            }
        }

        /// <summary>
        /// Gives the required DB access.
        /// </summary>
        /// <param name="destinationSiteUrl">The destination site URL.</param>
        /// <param name="webDesignerDBConnString">The web designer DB conn string.</param>
        /// <param name="appPoolUsername">The app pool username.</param>
        public void GiveRequiredDBAccess(string destinationSiteUrl, string webDesignerDBConnString, string appPoolUsername)
        {
            // The SharePoint databases are handled first. If that step throws, the web designer
            // database grant is never tried.
            GiveRequiredSPDBAccess(destinationSiteUrl, appPoolUsername);
            GiveRequiredWebDesignerDBAccess(webDesignerDBConnString, appPoolUsername);
        }

        /// <summary>
        /// Gives the required web designer DB access.
        /// </summary>
        /// <param name="webDesignerDBConnString">The web designer database connection string.</param>
        /// <param name="appPoolUsername">The app pool username.</param>
        public void GiveRequiredWebDesignerDBAccess(string webDesignerDBConnString, string appPoolUsername)
        {
            // The connection string is parsed up front so the server name and database name are
            // still on hand for the last fallback below.
            var csb = new SqlConnectionStringBuilder(webDesignerDBConnString);
            try
            {
                // First attempt to add the account with the same connection string we have for the WebDesigner DB
                var DBConfig = new DatabaseConfig(webDesignerDBConnString);
                // Three attempts are made in turn. The first uses the caller's own identity with
                // the stored connection string. The second runs under the elevated SharePoint
                // process identity. The last uses integrated security against the same server.
                // Only a SqlException moves on to the next attempt; any other exception propagates
                // at once.
                DBConfig.EnsureAccess(appPoolUsername, "db_owner");
            }
            catch (SqlException)
            {
                // Next, attempt to elevate the SharePoint process identity and add the account
                try
                {
                    SPSecurity.RunWithElevatedPrivileges(delegate ()
                    {
                        var DBConfig = new DatabaseConfig(webDesignerDBConnString);
                        DBConfig.EnsureAccess(appPoolUsername, "db_owner");
                    });
                }
                catch (SqlException)
                {
                    // Lastly, fall back to a connection to the same server with integrated security
                    // and set the account up as a user of the WebDesigner DB.
                    var DBConfig = new DatabaseConfig("Data Source=" + csb.DataSource + ";Integrated Security=SSPI");
                    DBConfig.SetDBAccessPermission(csb.DataSource, csb.InitialCatalog, appPoolUsername, "db_owner");
                }
            }
        }

        /// <summary>
        /// Manages the wizard category restriction.
        /// </summary>
        /// <param name="restricted">if set to <c>true</c> [restricted].</param>
        /// <param name="categoryName">Name of the category.</param>
        /// <param name="sqlConnectionString">The sql connection string.</param>
        /// <returns></returns>
        public string ManageWizardCategoryRestriction(bool restricted, string categoryName, string sqlConnectionString)
        {
            try
            {
                // The save is first tried as the current user. A SqlException leads to one retry
                // as the elevated SharePoint process identity.
                try
                {
                    SaveWizardCategoryRestriction(restricted, categoryName, sqlConnectionString);
                }
                catch (SqlException)
                {
                    SPSecurity.RunWithElevatedPrivileges(delegate ()
                    {
                        SaveWizardCategoryRestriction(restricted, categoryName, sqlConnectionString);
                    });
                }
                // Success is reported as an empty string. Any failure, including a failure in the
                // elevated retry, is returned as a message instead of being thrown.
                return string.Empty;
            }
            catch (Exception exc)
            {
                return "Error occurred trying to set SharePoint wizard category restriction." +
                           Environment.NewLine + Environment.NewLine + "Exception: " + exc.Message;
            }
        }

        /// <summary>
        /// Saves the wizard category restriction.
        /// </summary>
        /// <param name="restricted">if set to <c>true</c> [restricted].</param>
        /// <param name="categoryName">Name of the category.</param>
        /// <param name="sqlConnectionString">The sql connection string.</param>
        private void SaveWizardCategoryRestriction(bool restricted, string categoryName, string sqlConnectionString)
        {
            SqlCommand sqlCmd = null;
            var db = new DBConfig();

            try
            {
                sqlCmd = new SqlCommand("[Designer].[ProcessSaveWizardCategoryRestriction]");
                sqlCmd.CommandType = CommandType.StoredProcedure;
                sqlCmd.Parameters.Clear();
                // The restricted flag is sent to the stored procedure as the integer 1 or 0 in
                // @Exclude.
                sqlCmd.Parameters.AddWithValue("@Exclude", restricted ? 1 : 0);
                sqlCmd.Parameters.AddWithValue("@CategoryName", categoryName);

                // The command has no connection attached. DBConfig.ExecuteNonQuery is given the
                // connection string to use for it.
                db.ExecuteNonQuery(sqlConnectionString, sqlCmd);
            }
            finally
            {
                // The command is disposed whether the call succeeds or throws. The null check
                // covers a failure inside the SqlCommand constructor itself.
                if (sqlCmd != null)
                {
                    sqlCmd.Dispose();
                    sqlCmd = null;
                }

                db = null;
            }
        }

        /// <summary>
        /// Gives the required SP DB access.
        /// </summary>
        /// <param name="destinationSiteUrl">The destination site URL.</param>
        /// <param name="appPoolUsername">The app pool username.</param>
        public void GiveRequiredSPDBAccess(string destinationSiteUrl, string appPoolUsername)
        {
            // Give the Application Pool User required permissions to the SharePoint Farm DB
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                // Look through the web app content DBs for the destination site to ensure that DB access is granted.
                foreach (SPDatabase db in new SPSite(destinationSiteUrl).WebApplication.ContentDatabases)
                {
                    // Every existing content database of the destination site's web application
                    // grants db_owner to the pool account.
                    if (db.Exists)
                    {
                        var dbConfig = new DatabaseConfig(db);
                        dbConfig.EnsureAccess(appPoolUsername, "db_owner");
                    }
                }

                // Look through the SSPs in the farm and ensure that the service app/SSP DBs have access granted if they are SP recognized service DBs.
                foreach (var db in GetSSPDatabases())
                {
                    if (db.Exists)
                    {
                        var dbConfig = new DatabaseConfig(db);
                        dbConfig.EnsureAccess(appPoolUsername, "db_owner");
                    }
                }
            });
        }
    }
}
