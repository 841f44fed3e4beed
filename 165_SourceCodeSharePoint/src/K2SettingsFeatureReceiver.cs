/*
 * On activation, resolves the feature's site and web, allows unsafe updates on that web, and sets
 * up the settings lists through InitializeLists. InitializeLists always initializes the internal
 * settings lists. Only when the feature's site equals the admin site does it load and serialize
 * the current connection settings and add them under General/ConnectionSettings, if that item does
 * not exist yet. Errors are logged rather than thrown, so they do not fail activation. The other
 * receiver events do nothing.
 */
using System;
using System.Xml.Serialization;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using SourceCode.SharePoint.Settings;
using System.Web.Configuration;
using System.Runtime.Serialization.Formatters.Binary;
using SourceCode.SharePoint.Utilities;
using System.Reflection;

namespace SourceCode.SharePoint
{
    public class K2SettingsFeatureReceiver : SPFeatureReceiver
    {
        /// <summary>
        /// Initializes the K2 SharePoint lists with the K2 configuration settings.
        /// </summary>
        /// <param name="properties"></param>
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            K2SPContext context = new K2SPContext();
            using (Logger logger = new Logger())
            {
                try
                {
                    // Replaces the empty context created above with one for the feature's site and
                    // web.
                    context = context.GetContextFromFeature(properties.Feature);
                    // Lets list writes in this call proceed without a form digest; it is switched
                    // back off in finally.
                    context.Web.AllowUnsafeUpdates = true;
                    logger.LogInformation(LogSourceTypes.K2SharePointSettings, Assembly.GetExecutingAssembly().FullName, "K2SettingsFeatureReceiver.cs", "FeatureActivated", "Executing method...." + Environment.NewLine + Environment.NewLine + "Site: " + context.Site.Url + Environment.NewLine + "Web: " + context.Web, "", "");

                    InitializeLists(context, logger);
                }
                catch (Exception ex)
                {
                    logger.LogError(LogSourceTypes.K2SharePointProcessPortal, "FeatureReceiver: Error occurred that was not caught in any method, details:" + Environment.NewLine + Environment.NewLine + ex.Message);
                }
                finally
                {
                    // Unsafe updates are reset only when a web was obtained.
                    if (context.Web != null)
                    {
                        context.Web.AllowUnsafeUpdates = false;
                        logger.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Deactivates the feature.
        /// </summary>
        /// <param name="properties"></param>
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
        }

        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {            
        }

        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
        }

        /// <summary>
        /// Initializes the lists with the K2 configuration data.
        /// </summary>
        private static void InitializeLists(K2SPContext context, Logger logger)
        {
            InternalSettings inS = new InternalSettings(context);
            try
            {
                #region Initialize Internal Settings List
                inS.Initialize();//Add all required lists if not already there
                #endregion Initialize Internal Settings List

                #region Initialize K2 Connection Settings
                K2SPContext admin = new K2SPContext();
                admin.InitializeAdminContext();
                // Only the site that matches the admin context receives the serialized connection
                // settings.
                if (admin.AdminSite != null && admin.AdminSite.Equals(admin.Site))
                {
                    ConnectionSettings connectionSettings = new ConnectionSettings();
                    connectionSettings.LoadCurrentSettings();
                    string xmlSettings = connectionSettings.Serialize();

                    #region Initialize Settings
                    InternalSettings internalSettings = new InternalSettings(context);
                    internalSettings.Initialize();//Add all required lists if not already there

                    //Insert connection settings
                    if (!internalSettings.ItemExists("General", "ConnectionSettings"))
                        internalSettings.AddSetting("General", "ConnectionSettings", xmlSettings);
                    #endregion Initialize Internal Settings List
                }
                #endregion Initialize K2 Connection Settings
            }
            catch (Exception oEx)
            {
                // Wraps the failure so the log keeps both the message and the original exception
                // as the inner exception.
                logger.LogError(LogSourceTypes.K2SharePoint, Assembly.GetExecutingAssembly().FullName, "FeatureReceiver", "InitializeLists", new Exception("An error occurred trying to create the internal settings list.", oEx));
            }

            // Written after success and after a logged failure alike.
            logger.LogInformation(LogSourceTypes.K2SharePoint, "Finished executing InitializeLists...");
        }
    }
}
