/*
 * Schedules a one-time SharePoint timer job that copies resource files into each IIS zone's
 * App_GlobalResources folder of a web application and merges sitemap nodes into that zone's admin
 * or layouts sitemap. The static DeployResourceFiles overloads delete any existing job of the same
 * name on the web application and build a new one. The array overload also parses each named
 * sitemap file into a flat list of title, url, parent url and required-parameters entries, then
 * submits the job. Persisted fields carry that list and the copy settings to the timer service.
 * When Execute runs it first asks SharePoint to apply application content, and only if that throws
 * does it copy or delete the resource files and rewrite the sitemaps itself.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using System.IO;
using System.Xml;
using System.Web.Configuration;
using SourceCode.SharePoint.Utilities;

namespace SourceCode.SharePoint
{
    /// <summary>
    /// Fields marked Persisted are saved with the job definition when Update runs and restored when
    /// the timer service loads the job, so Execute sees the values set at scheduling time; the
    /// static _xPath is not persisted.
    /// </summary>
    public class DeployGlobalResources : SPJobDefinition
    {
        [Persisted]
        string[] _siteMapFiles;

        /// <summary>
        /// File names relative to _sourcePath; each is copied into, or deleted from, every zone's
        /// App_GlobalResources folder depending on _execType.
        /// </summary>
        [Persisted]
        string[] _resourceFiles;

        [Persisted]
        ExecutionType _execType;

        /// <summary>
        /// One four-element array per sitemap node, holding title, url, parent url, and required
        /// parameters or null; filled by AddEntry and consumed in order by UpdateIisSite.
        /// </summary>
        [Persisted]
        List<string[]> _entries;

        /// <summary>
        /// Root web URL of the web application's first site collection, used by UpdateSiteMapFiles
        /// to look the web application up again at run time.
        /// </summary>
        [Persisted]
        string _siteUri;

        /// <summary>
        /// Chooses AdminResources, the ADMIN template folder and admin.sitemap when true, and
        /// Resources, LAYOUTS and layouts.sitemap when false.
        /// </summary>
        [Persisted]
        bool _useAdminPath;

        [Persisted]
        LogSourceTypes _logSource;

        [Persisted]
        string _sourcePath = String.Empty;

        /// <summary>
        /// Format string that matches any siteMapNode whose url attribute, lowercased with
        /// translate, equals the placeholder; AddNewNode passes a lowercased parent url, so a
        /// parent of '/_layouts/Settings.aspx' matches url='/_LAYOUTS/settings.aspx'. Only ASCII
        /// letters are folded.
        /// </summary>
        static string _xPath = "//siteMapNode[translate(@url, 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz') = '{0}']";

        /// <summary>
        /// Parameterless constructor that SharePoint needs to recreate the persisted job; it sets
        /// no fields.
        /// </summary>
        public DeployGlobalResources()
        {
        }

        /// <summary>
        /// Sets only the path and logging fields; _resourceFiles, _entries and _siteUri are left
        /// unset.
        /// </summary>
        public DeployGlobalResources(string jobName, SPWebApplication webApp, bool useAdminPath, LogSourceTypes logSource)
            : base(jobName, webApp, null, 0)
        {
            _useAdminPath = useAdminPath;
            _logSource = logSource;
            Title = String.Concat("Update K2 Global Resources(", jobName, ")");
            
            if (_useAdminPath)
            {
                // Resolved relative to the SharePoint installation root folder.
                _sourcePath = SPUtility.GetGenericSetupPath(@"CONFIG\AdminResources");
            }
            else
            {
                _sourcePath = SPUtility.GetGenericSetupPath(@"CONFIG\Resources");
            }
        }

        /// <summary>
        /// Same as the next constructor but without sitemap file names; _entries starts empty so
        /// AddSitemap or AddEntry can fill it before SubmitJob.
        /// </summary>
        public DeployGlobalResources(string jobName, SPWebApplication webApp, bool useAdminPath, string[] resourceFiles, ExecutionType execType, LogSourceTypes logSource)
            : base(jobName, webApp, null, 0)
        {
            _resourceFiles = resourceFiles;
            _execType = execType;
            _entries = new List<string[]>();
            // Requires the web application to have at least one site collection.
            _siteUri = webApp.Sites[0].RootWeb.Url;
            _useAdminPath = useAdminPath;
            _logSource = logSource;
            Title = String.Concat("Update K2 Global Resources(", jobName, ")");
            
            if (_useAdminPath)
            {
                _sourcePath = SPUtility.GetGenericSetupPath(@"CONFIG\AdminResources");
            }
            else
            {
                _sourcePath = SPUtility.GetGenericSetupPath(@"CONFIG\Resources");
            }
        }

        /// <summary>
        /// Used by the array scheduling overload; stores the sitemap names and starts an empty
        /// entry list for AddSitemap.
        /// </summary>
        public DeployGlobalResources(string jobName, SPWebApplication webApp, bool useAdminPath, string[] siteMapFiles, string[] resourceFiles, ExecutionType execType, LogSourceTypes logSource)
            : base(jobName, webApp, null, 0)
        {
            _resourceFiles = resourceFiles;
            _execType = execType;
            _entries = new List<string[]>();
            _siteUri = webApp.Sites[0].RootWeb.Url;
            _useAdminPath = useAdminPath;
            _siteMapFiles = siteMapFiles;
            _logSource = logSource;
            Title = String.Concat("Update K2 Global Resources(", jobName, ")");

            if (_useAdminPath)
            {
                _sourcePath = SPUtility.GetGenericSetupPath(@"CONFIG\AdminResources");
            }
            else
            {
                _sourcePath = SPUtility.GetGenericSetupPath(@"CONFIG\Resources");
            }
        }

        /// <summary>
        /// Replaces any same-named job with one that runs immediately and carries no resource files
        /// or sitemap entries; exceptions here are not caught and logger is not used.
        /// </summary>
        public static void DeployResourceFiles(string jobName, SPWebApplication spWebApp, Logger logger, bool useAdminPath, LogSourceTypes logSource)
        {
            foreach (SPJobDefinition job in spWebApp.JobDefinitions)
            {
                if (job.Name.Equals(jobName, StringComparison.InvariantCultureIgnoreCase))
                {
                    // The name match ignores case, and only jobs belonging to this web application
                    // are deleted, so same-named jobs on other web applications remain.
                    if (spWebApp.Id.Equals(job.WebApplication.Id))
                    {
                        job.Delete();
                    }
                }
            }

            DeployGlobalResources assemblyJob = new DeployGlobalResources(jobName, spWebApp, useAdminPath, logSource);
            assemblyJob.SubmitJob(DateTime.Now);
        }

        /// <summary>
        /// Wraps the single sitemap name in a one-element array and delegates.
        /// </summary>
        public static void DeployResourceFiles(string jobName, SPWebApplication spWebApp, Logger logger, bool useAdminPath, string sitemapFile, string[] resourceFiles, ExecutionType execType, LogSourceTypes logSource, DateTime schedule)
        {
            DeployResourceFiles(jobName, spWebApp, logger, useAdminPath, new string[] { sitemapFile }, resourceFiles, execType, logSource, schedule);
        }

        /// <summary>
        /// Deploys the provided resource files to the web application's App_GlobalResources.  Also updates the sitemap file with the provided sitemap files.
        /// </summary>
        /// <param name="jobName"></param>
        /// <param name="spWebApp"></param>
        /// <param name="resourceFiles"></param>
        /// <param name="execType"></param>
        /// <param name="logSource"></param>
        /// <param name="schedule"></param>
        public static void DeployResourceFiles(string jobName, SPWebApplication spWebApp, Logger logger, bool useAdminPath, string[] sitemapFiles, string[] resourceFiles, ExecutionType execType, LogSourceTypes logSource, DateTime schedule)
        {
            // Any exception, such as a missing sitemap file or invalid XML, is logged rather than
            // thrown; by then a same-named job may already be deleted and no new one saved.
            try
            {
                foreach (SPJobDefinition job in spWebApp.JobDefinitions)
                {
                    if (job.Name.Equals(jobName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (spWebApp.Id.Equals(job.WebApplication.Id))
                        {
                            job.Delete();
                        }
                    }
                }

                DeployGlobalResources assemblyJob = new DeployGlobalResources(jobName, spWebApp, useAdminPath, sitemapFiles, resourceFiles, execType, logSource);

                // Sitemaps are parsed here on the scheduling machine, and only the resulting
                // entries travel with the job.
                foreach (string sitemap in sitemapFiles)
                {
                    assemblyJob.AddSitemap(sitemap);
                }

                // Entries must be added before this call, because SubmitJob saves the persisted
                // fields.
                assemblyJob.SubmitJob(schedule);
            }
            catch (Exception ex)
            {
                logger.LogError(logSource, "SourceCode.SharePoint.dll", "SourceCode.SharePoint.Administration.FeaturesCommon", "DeployResourceFiles", ex);
            }
        }

        /// <summary>
        /// Schedules this job to run.
        /// </summary>
        public void SubmitJob(DateTime schedule)
        {
            // A one-time schedule runs the job once at the given time; Update saves the job and
            // its persisted fields.
            Schedule = new SPOneTimeSchedule(schedule);
            Update(true);
        }

        public override void Execute(Guid targetInstanceId)
        {
            using (Logger logger = new Logger())
            {
                try
                {
                    // Normal path: SharePoint pushes application content to this server's web
                    // application folders; the manual steps below run only if this throws.
                    WebApplication.WebService.ApplyApplicationContentToLocalServer();
                }
                catch (Exception ex)
                {
                    try
                    {
                        logger.LogInformation(LogSourceTypes.K2SharePoint, "Error trying to use ApplyApplicationContentToLocalServer - executing manually");
                        // Resource files are handled first, then the sitemap merge; each step
                        // catches and logs its own errors, so a failure in one does not skip the
                        // other.
                        DeployResourceFiles(logger);
                        UpdateSiteMapFiles(logger);
                    }
                    catch (Exception oEx)
                    {
                        logger.LogError(LogSourceTypes.K2SharePoint, "An error has occurred trying to apply content to the server" + Environment.NewLine + Environment.NewLine + Environment.NewLine + oEx.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the provided resource files to the web applications App_GlobalResources directory.
        /// </summary>
        private void DeployResourceFiles(Logger logger)
        {
            // A single try surrounds all zones, so the first failed copy or delete stops the
            // remaining files and zones, and the error is logged.
            try
            {
                // Parent is the web application passed to the constructor.
                SPWebApplication webApp = Parent as SPWebApplication;

                // Each IIS zone has its own folder, so files go to every zone.
                foreach (SPUrlZone zone in webApp.IisSettings.Keys)
                {
                    string resourcesDir = Path.Combine(webApp.IisSettings[zone].Path.FullName, "App_GlobalResources");

                    foreach (string resourceFile in _resourceFiles)
                    {
                        // Add overwrites existing files; any other ExecutionType deletes the named
                        // file.
                        if (_execType.Equals(ExecutionType.Add))
                        {
                            File.Copy(Path.Combine(_sourcePath, resourceFile), Path.Combine(resourcesDir, resourceFile), true);
                        }
                        else //Remove resource file
                        {
                            File.Delete(Path.Combine(resourcesDir, resourceFile));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogError(_logSource, "An error occurred trying to deploy global resource files." + Environment.NewLine + Environment.NewLine + ex.Message);
            }
        }

        /// <summary>
        /// Updates the sitemap file  with the K2 pages sitemap.
        /// </summary>
        private void UpdateSiteMapFiles(Logger logger)
        {
            try
            {
                // Looks the web application up from the stored root web URL rather than using
                // Parent.
                SPWebApplication webApp = SPWebApplication.Lookup(new Uri(_siteUri));

                foreach (SPUrlZone zone in webApp.IisSettings.Keys)
                {
                    // An exception in one zone is logged and stops the zones after it.
                    UpdateIisSite(webApp.IisSettings[zone]);
                }
            }
            catch (Exception ex)
            {
                logger.LogError(_logSource, "An error occurred trying to update the site map file." + Environment.NewLine + Environment.NewLine + ex.Message);
            }
        }

        /// <summary>
        /// For example, 'layouts.sitemap.k2pages.xml' with _useAdminPath false resolves to the
        /// setup path plus Template\LAYOUTS\layouts.sitemap.k2pages.xml; Load throws if the file is
        /// missing or not XML.
        /// </summary>
        public void AddSitemap(string fileName)
        {
            string folder = _useAdminPath ? "ADMIN" : "LAYOUTS";
            string path = SPUtility.GetGenericSetupPath(@"Template\" + folder) + @"\" + fileName;
            XmlDocument sitemap = new XmlDocument();
            sitemap.Load(path);
            AddSitemap(sitemap);
        }

        /// <summary>
        /// Adds a sitemap to the _entries list.
        /// </summary>
        public void AddSitemap(XmlDocument SiteMapEntries)
        {
            // Only direct siteMapNode children of the root element start a walk, each with parent
            // url '/'; deeper nodes are reached through recursion in AddEntry.
            foreach (XmlElement element in SiteMapEntries.DocumentElement.SelectNodes("siteMapNode"))
            {
                AddEntry(element, "/");
            }
        }

        /// <summary>
        /// Depth-first walk that records each node before its children, so a parent's entry
        /// precedes its children's entries and its node already exists when AddNewNode places them
        /// under it.
        /// </summary>
        private void AddEntry(XmlElement currentElement, string parentUrl)
        {
            string requiredParameters = currentElement.GetAttribute("requiredParameters");

            // An absent or empty attribute becomes null, so AddNewNode writes requiredParameters
            // only when it has a value.
            if (requiredParameters == "")
                requiredParameters = null;

            // An explicit parentUrl overrides the inherited parent, but children still use this
            // node's url: a node with url '/a.aspx' and parentUrl '/s.aspx' yields parent
            // '/s.aspx', and its child yields parent '/a.aspx'.
            if (!string.IsNullOrEmpty(currentElement.GetAttribute("parentUrl")))
                parentUrl = currentElement.GetAttribute("parentUrl");

            AddEntry(currentElement.GetAttribute("title"), currentElement.GetAttribute("url"), parentUrl, requiredParameters);

            foreach (XmlElement childElement in currentElement.SelectNodes("siteMapNode"))
            {
                AddEntry(childElement, currentElement.GetAttribute("url"));
            }
        }

        /// <summary>
        /// Adds a new entry to the _entries list
        /// </summary>
        /// <param name="theTitle">The display name</param>
        /// <param name="theUrl">The URL to navigate to</param>
        /// <param name="parentUrl"></param>
        public void AddEntry(string theTitle, string theUrl, string parentUrl)
        {
            AddEntry(theTitle, theUrl, parentUrl, null);
        }

        /// <summary>
        /// Adds a new entry to the _entries list
        /// </summary>
        /// <param name="theTitle">The display name</param>
        /// <param name="theUrl">The URL to navigate to</param>
        /// <param name="parentUrl"></param>
        /// <param name="requiredParameters">If launch required parameters to be shown in the SharePoint navigation tree</param>
        public void AddEntry(string theTitle, string theUrl, string parentUrl, string requiredParameters)
        {
            // Element order is title, url, parent url, required parameters, matching indexes 0 to
            // 3 read in AddNewNode.
            string[] addEntry = new string[] { theTitle, theUrl, parentUrl, requiredParameters };
            // Duplicates are kept; when merged, a later entry with the same url replaces the node
            // written by an earlier one.
            _entries.Add(addEntry);
        }

        /// <summary>
        /// Updated an IIS site with the new sitemap nodes.
        /// </summary>
        private void UpdateIisSite(SPIisSettings oSettings)
        {
            // Zones whose folder does not exist are skipped.
            if (oSettings.Path.Exists)
            {
                #region Update the layouts.sitemap

                if (_entries.Count > 0)
                {
                    //Load the SP navigation xml
                    string layoutsPath = oSettings.Path + @"\_app_bin\" + (_useAdminPath ? "admin" : "layouts") + ".sitemap";
                    XmlDocument oLayouts = new XmlDocument();
                    // The target is _app_bin\admin.sitemap or _app_bin\layouts.sitemap under the
                    // zone folder; Load throws if it is missing.
                    oLayouts.Load(layoutsPath);

                    // Entries are applied in insertion order; an entry whose parent url is not
                    // found adds nothing.
                    foreach (string[] arEntry in _entries)
                    {
                        AddNewNode(oLayouts, arEntry);
                    }

                    if (_entries.Count > 0)
                    {
                        oLayouts.Save(layoutsPath);
                    }
                }

                #endregion Update the layouts.sitemap
            }
        }

        /// <summary>
        /// Adds a node for a K2 view to the SP navigation
        /// </summary>
        private void AddNewNode(XmlDocument oDoc, string[] arEntry)
        {
            // Finds the parent by url regardless of letter case and uses the first match in
            // document order.
            XmlNode oNode = oDoc.DocumentElement.SelectSingleNode(string.Format(_xPath, arEntry[2].ToLower()));
            if (oNode is XmlElement)
            {
                XmlElement oEl = (XmlElement)oNode;
                // Any element with exactly this url, compared case-sensitively, is removed first,
                // so a rerun replaces the node instead of duplicating it; any children of the
                // removed node go with it.
                XmlNode oExists = oEl.OwnerDocument.SelectSingleNode("//*[@url='" + arEntry[1] + "']");
                if (oExists != null)
                {
                    oExists.ParentNode.RemoveChild(oExists);
                }

                XmlElement oChild = oEl.OwnerDocument.CreateElement("siteMapNode");
                oChild.SetAttribute("title", arEntry[0]);
                oChild.SetAttribute("url", arEntry[1]);

                if (arEntry[3] != null)
                    oChild.SetAttribute("requiredParameters", arEntry[3]);

                // The new node becomes the last child of the parent.
                oEl.AppendChild(oChild);
            }
        }
    }
}
