/*
 * Adds a link to the administration page to the admin web's menus when the feature is activated,
 * and removes it when the feature is deactivated. Activation also stores general settings,
 * schedules two resource deployment jobs and copies the feature image into place. Installing and
 * uninstalling the feature copy or delete that image. Menu entries are matched by the localized
 * title in resources.labelSharePointMenuItem, ignoring case, so adding and removing find the same
 * node. Errors are logged and not rethrown.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Navigation;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using System.IO;
using SourceCode.SharePoint.Diagnostics;
using SourceCode.SharePoint.UI;
using SourceCode.SharePoint.Utilities;

namespace SourceCode.SharePoint.Administration
{
    public class FeatureReceiver : Microsoft.SharePoint.SPFeatureReceiver
    {
        /// <summary>
        /// All steps share one try block, so if one throws, the later steps are skipped and the
        /// error is only logged.
        /// </summary>
        public override void FeatureActivated(Microsoft.SharePoint.SPFeatureReceiverProperties properties)
        {
            TraceLogger.WriteLine("FeatureActivated", "Administration");
            using (Logger logger = new Logger())
            {
                // InitializeAdminContext must run before AdminWeb or Site is read, which is why it
                // is the first step inside the try.
                K2SPContext context = new K2SPContext();

                try  
                {
                    TraceLogger.WriteLine("Initialize context", "Administration");
                    context.InitializeAdminContext();
                    // The entry is added to both menus unless one with the same title is already
                    // there.
                    AddSPNavigationNode(context.AdminWeb.Navigation.TopNavigationBar.Parent);
                    // Only the first quick launch heading is searched, and the entry is added
                    // under that heading.
                    AddSPNavigationNode(context.AdminWeb.Navigation.QuickLaunch[0]);

                    TraceLogger.WriteLine("Add connection settings", "Administration");
                    Common.AddGeneralSettings(context, logger, LogSourceTypes.K2SharePointAdministration);

                    // Deploy global resources
                    TraceLogger.WriteLine("Add timer job to deploy admin resources", "Administration");
                    // Both job names end with the web application Id, giving each web application
                    // its own pair of jobs. This job passes true with the admin sitemap and
                    // resource files; the next passes false with the layouts files.
                    DeployGlobalResources.DeployResourceFiles("Deploy Admin Global Resources_" + context.Site.WebApplication.Id.ToString(), context.Site.WebApplication, logger, true, new string[] { "admin.sitemap.k2adminpages.xml" }, new string[] { "k2spadmin.resx", "k2spadmin.en-US.resx" }, ExecutionType.Add, LogSourceTypes.K2SharePointAdministration, DateTime.Now);

                    TraceLogger.WriteLine("Add timer job to deploy standard resources", "Administration");
                    // This job is scheduled one minute after the current time, so it is due about
                    // one minute after the admin job.
                    DeployGlobalResources.DeployResourceFiles("Deploy Admin (Layouts) Global Resources_" + context.Site.WebApplication.Id.ToString(), context.Site.WebApplication, logger, false, new string[] { "layouts.sitemap.k2pages.xml" }, new string[] { "k2wss.resx", "k2wss.en-US.resx" }, ExecutionType.Add, LogSourceTypes.K2SharePointAdministration, DateTime.Now.AddMinutes(1));

                    TraceLogger.WriteLine("Feature activated without errors", "Administration");

                    // Passing false copies the image, the same path FeatureInstalled takes.
                    AddRemoveAdminSiteFeatureImages(properties, false);

                }
                catch (Exception e)
                {
                    // This error is logged under the K2SharePoint source, not the administration
                    // source that the other calls use.
                    logger.LogError(LogSourceTypes.K2SharePoint, "SourceCode.SharePoint.dll", "SourceCode.SharePoint.FeatureReceiver", "FeatureActivated", e);
                }
                finally
                {
                    if (context != null)
                        context.Dispose();
                }
            }
        }

        public override void FeatureDeactivating(Microsoft.SharePoint.SPFeatureReceiverProperties properties)
        {
            // The context is created before the using block and disposed in the finally block,
            // whether or not removal fails.
            K2SPContext context = new K2SPContext();
            using (Logger logger = new Logger())
            {
                try
                {
                    context.InitializeAdminContext();
                    // Removes the entry from the same two menus that activation added it to.
                    RemoveNodeIfExists(context.AdminWeb.Navigation.TopNavigationBar.Parent);
                    RemoveNodeIfExists(context.AdminWeb.Navigation.QuickLaunch[0]);
                }
                catch (Exception e)
                {
                    // Only the exception message is logged, and deactivation ends without
                    // rethrowing.
                    logger.LogError(LogSourceTypes.K2SharePointAdministration, "Error occurred deactivating the feature: " + e.Message);
                }
                finally
                {
                    if(context != null)
                        context.Dispose();
                }
            }
        }

        public override void FeatureInstalled(Microsoft.SharePoint.SPFeatureReceiverProperties properties)
        {
            AddRemoveAdminSiteFeatureImages(properties, false);
        }

        public override void FeatureUninstalling(Microsoft.SharePoint.SPFeatureReceiverProperties properties)
        {
            AddRemoveAdminSiteFeatureImages(properties, true);
        }

        /// <summary>
        /// When remove is true, the image under the current TEMPLATE folder is deleted. When it is
        /// false, the image is copied from the matching version-14 path.
        /// </summary>
        private void AddRemoveAdminSiteFeatureImages(Microsoft.SharePoint.SPFeatureReceiverProperties properties, bool remove)
        {
            // Only handle the feature image on SharePoint 2013 or later
            if (SPFarm.Local.BuildVersion.Major > 14)
            {
                if (remove)
                {
                    string suffixPath = @"\IMAGES\K2\K2Feature.png";
                    string imagePath = SPUtility.GetGenericSetupPath("TEMPLATE") + suffixPath;
                    if (File.Exists(imagePath))
                    {
                        // Clearing the attributes first lets File.Delete succeed on a read-only
                        // file.
                        File.SetAttributes(imagePath, FileAttributes.Normal);
                        File.Delete(imagePath);
                    }
                }
                else
                {
                    string suffixPath = @"\IMAGES\K2\K2Feature.png";
                    // The source path is built by replacing every "15" in the setup path with
                    // "14". For example, a path ending in \15\TEMPLATE becomes one ending in
                    // \14\TEMPLATE.
                    string sp2010ImagePath = SPUtility.GetGenericSetupPath("TEMPLATE").Replace("15", "14") + suffixPath;
                    string sp2013ImagePath = SPUtility.GetGenericSetupPath("TEMPLATE") + suffixPath;
                    // The image is copied only when the source exists and the target does not,
                    // because File.Copy without overwrite throws if the target is already there.
                    if (File.Exists(sp2010ImagePath) && !File.Exists(sp2013ImagePath))
                    {
                        File.SetAttributes(sp2010ImagePath, FileAttributes.Normal);
                        File.Copy(sp2010ImagePath, sp2013ImagePath);
                    }
                }
            }
        }
            
        /// <summary>
        /// Both parameters are ignored. AddQuickLaunchNode reads SPContext.Current instead of the
        /// admin context.
        /// </summary>
        private void AddNavigationNode(K2SPContext context, Logger logger)
        {
            AddQuickLaunchNode();
        }

        private static void AddQuickLaunchNode()
        {
            // This needs a current SharePoint request context, and the node is added as a child of
            // the quick launch's parent.
            SPNavigationNode nodeParent = SPContext.Current.Web.Navigation.QuickLaunch.Parent;

			bool exists = false;
			foreach (SPNavigationNode item in nodeParent.Children)
			{
				// This is an exact, case-sensitive match against a fixed title, unlike the
				// localized, case-insensitive match in AddSPNavigationNode.
				if (item.Title.Equals("K2 for SharePoint"))
					exists = true;
			}

			if(!exists)
			{
				// The third argument marks the URL as external, so SharePoint does not check it as
				// a page inside the web.
				SPNavigationNode node = new SPNavigationNode( "K2 for SharePoint", "/_admin/K2/administration.aspx", true);
				nodeParent.Children.AddAsLast(node);
			}
        }

        /// <summary>
        /// The loop stops at the first child whose title matches, and the item is added as the last
        /// child only when none matched.
        /// </summary>
        private void AddSPNavigationNode(SPNavigationNode menuNode)
        {
            bool exists = false;
            foreach (SPNavigationNode node in menuNode.Children)
            {
                if (node.Title.Equals(resources.labelSharePointMenuItem, StringComparison.InvariantCultureIgnoreCase))
                {
                    exists = true;
                    break;
                }
            }

            if (exists == false)
                Customization.AddMenuItemAsLast(menuNode, resources.labelSharePointMenuItem, "/_admin/K2/Administration.aspx", true);
        }

        private void RemoveNodeIfExists(SPNavigationNode parentNode)
        {
            foreach (SPNavigationNode node in parentNode.Children)
            {
                if (node.Title.Equals(resources.labelSharePointMenuItem, StringComparison.InvariantCultureIgnoreCase))
                {
                    // The loop breaks right after the delete, so it does not keep enumerating the
                    // changed collection, and at most one entry is removed per call.
                    parentNode.Children.Delete(node);
                    parentNode.Update();
                    break;
                }
            }

        }

        /// <summary>
        /// Looks up the list by name through the indexer and returns false when any exception is
        /// thrown, including when no list has that name.
        /// </summary>
        private bool Exists(SPWeb web, string listname)
        {
            SPList spList = null;
            try
            {
                spList = web.Lists[listname];
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                spList = null;
            }
        }
    }
}
