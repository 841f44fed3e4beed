using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace SourceCode.SharePoint
{
    /// <summary>
    /// When the feature is activated, schedules the deployment of the core K2 global resources to the web application.
    /// </summary>
    public class FeatureReceiver : SPFeatureReceiver
    {
        /// <summary>
        /// Activates the feature and schedules the deployment of the core global resources.
        /// </summary>
        /// <param name="properties"></param>
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            // The job name includes the web application ID, so each web application has its own
            // job, and activating the feature again replaces the pending one.
            using (Utilities.Logger logger = new Utilities.Logger())
            {
                K2SPContext context = new K2SPContext();
                string message = "";

                try
                {
                    System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
                    message = "FeatureActivated" + Environment.NewLine;

                    // The context is reassigned here. The finally block disposes whatever instance
                    // ends up in this variable.
                    context = context.GetContextFromFeature(properties.Feature);
                    message += "Context successfully initialized" + Environment.NewLine;
                    //Add the Deploy Core Global Resources Timer job.
                    DeployGlobalResources.DeployResourceFiles("Deploy Core Global Resources_" + context.Site.WebApplication.Id.ToString(), context.Site.WebApplication, logger, false, new string[] { "layouts.sitemap.k2pages.xml" }, new string[] { "k2wss.resx", "k2wss.en-US.resx" }, ExecutionType.Add, Utilities.LogSourceTypes.K2SharePoint, DateTime.Now);
                    message += "Deploy Core Global Resources Timer Job added." + Environment.NewLine;

                    logger.LogDebug(Utilities.LogSourceTypes.K2SharePoint, "SourceCode.SharePoint.dll", "SourceCode.SharePoint.FeatureReceiver", "FeatureActivated", assembly, "Feature activated without errors.", "", "");
                }
                catch (Exception ex)
                {
                    logger.LogError(Utilities.LogSourceTypes.K2SharePoint, "SourceCode.SharePoint.dll", "SourceCode.SharePoint.FeatureReceiver", "FeatureActivated", ex);
                }
                finally
                {
                    if (context != null)
                        context.Dispose();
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
    }
}
