/*
 * Deploys report definitions to a reporting server through a ReportingService2010 web service
 * proxy and records each report in a SQL database. Execute copies the target parameters into
 * static properties, and the static helpers read those properties as shared state, so Execute has
 * to run before any of them. Execute first configures the proxy and the shared data source, then
 * creates the /Reporting folder, then runs DeployReport. DeployReport loads report resources from
 * an assembly and, for each report, creates its folders, uploads it, saves it through a stored
 * procedure and points it at the shared data source. Errors are logged rather than thrown, and
 * only DeployReport's outcome becomes Execute's return value.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Web.Services.Protocols;
using SourceCode.Install.Common;
using SourceCode.Install.IO;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.SSRS.ReportServer;
using SourceCode.Install.Windows;

namespace SourceCode.Install.Package.Actions.K2
{
    public class ReportingService : ActionBase
    {
        /// <summary>
        /// One proxy is shared by every instance; its Url and Credentials are set only in
        /// ConfigureDataSource, so each later call depends on that having run first.
        /// </summary>
        public static ReportingService2010 reportService = new ReportingService2010();

        public byte[] definition;
        /// <summary>
        /// Filled by the out parameter of CreateCatalogItem and overwritten for each deployed
        /// report.
        /// </summary>
        public Warning[] warnings;
        /// <summary>
        /// These properties are static, so their values are shared by all instances and persist
        /// between runs; Execute and ConfigureDataSource set them and the static helpers read them.
        /// </summary>
        public static string ReportExtension { get; set; }
        public static string ReportDataSource { get; set; }
        public static string ReportAutoAlias { get; set; }
        public static string ReportDataSourceLocation { get; set; }
        public static string ReportVdir { get; set; }
        public static string ReportPath { get; set; }
        public static string ReportParent { get; set; }
        public static string HostService { get; set; }
        public static string HostPort { get; set; }
        public static string ReportsiteUrl { get; set; }
        /// <summary>
        /// Gets or sets the installer target parameters
        /// </summary>
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
        {
            new TargetParameter ("HostService", true) { Required = true },
            new TargetParameter ("Port", true) { Required = true },
            new TargetParameter ("ReportVirtualDirectory", true) { Required = true },
            new TargetParameter ("ReportSiteUrl", true) { Required = true },
            new TargetParameter ("K2SiteUrl", true) { Required = true },
            new TargetParameter ("Extension", true) { Required = true },
            new TargetParameter ("ParentPath", true) { Required = true },
            new TargetParameter ("DataSource", true) { Required = true },
            new TargetParameter ("AutoAlias", true) { DefaultValue = true, Required = true },
            new TargetParameter ("WorkspaceConnString", true) {Required = true}
        };

        /// <summary>
        /// This method is responsible for performing the install action.
        /// </summary>
        /// <returns></returns>
        public override bool Execute(ITarget target)
        {
            HostService = target.GetValue(TargetParameters["HostService"], true);
            HostPort = target.GetValue(TargetParameters["Port"], true);
            ReportVdir = target.GetValue(TargetParameters["ReportVirtualDirectory"], true);
            ReportsiteUrl = target.GetValue(TargetParameters["ReportSiteUrl"], true);
            ReportAutoAlias = target.GetValue(TargetParameters["AutoAlias"], true);
            string k2siteUrl = target.GetValue(TargetParameters["K2SiteUrl"], true);
            ReportExtension = target.GetValue(TargetParameters["Extension"], true);
            ReportDataSource = target.GetValue(TargetParameters["DataSource"], true);
            target.GetValue(TargetParameters["ParentPath"], true);

            // With HostService "srv", Port "5555" and AutoAlias "True" this gives
            // "Server=srv;Port=5555;AutoAlias=True", which becomes the ConnectString of the shared
            // data source.
            string reportingServiceUrl = string.Format("Server={0};Port={1};AutoAlias={2}", HostService, HostPort, ReportAutoAlias);
            string wsConn = target.GetValue(TargetParameters["WorkspaceConnString"], true);

            // Must come first: it sets the proxy URL and credentials that CreateFolder and
            // DeployReport use, and it sets ReportDataSourceLocation, which SetReportReference
            // reads.
            ConfigureDataSource(reportingServiceUrl);
            // The returned success flag is not checked, so a failure here does not stop
            // deployment.
            CreateFolder("Reporting", "/");

            return DeployReport(wsConn, k2siteUrl);
        }

        public void ConfigureDataSource(string connString)
        {
            Log.WriteIndent("Start initial configuration of Reporting Service");
            // These fixed values place the shared data source at /Data Sources/<DataSource>
            // directly under the root.
            ReportParent = "/";
            ReportDataSourceLocation = "Data Sources";

            try
            {
                // Every web service call then runs as the Windows identity of the installer
                // process.
                reportService.Credentials = CredentialCache.DefaultCredentials;

                // A site URL S and a virtual directory V give S/V/ReportService2010.asmx?wsdl.
                reportService.Url = string.Format("{0}/{1}/ReportService2010.asmx?wsdl", ReportsiteUrl, ReportVdir);
                Log.Write($"Reporting Service Url: {reportService.Url}");

                ReportCreateDSDefinition(connString);
                ReportCreateDataSource(ReportCreateDSDefinition(connString), ReportDataSource);

                CreateDataSource(ReportDataSourceLocation, connString, ReportParent);
            }
            catch (Exception ex)
            {
                // Catches anything thrown here, including a ListChildren failure in
                // CreateDataSource, which sits outside that method's own try; Execute then carries
                // on with folder creation and deployment.
                Log.Write(string.Format("Could not configure Reporting Service : {0}", ex));
            }

            Log.WriteUnindent("End initial configuration of Reporting Service");
        }

        public static void CreateDataSource(string dataSourceLocation, string connectionString, string parent)
        {
            Log.Write(string.Format("Start Create Data Source: {0}", ReportDataSource));
            // Check if reporting data source already exists
           
            CatalogItem[] children = reportService.ListChildren(parent, true);
            // ListChildren is recursive from parent, and the full path is compared with exact,
            // case-sensitive string equality; a match skips folder creation, data source creation
            // and content setting alike.
            if (children.Any(c => c.Path == "/" + dataSourceLocation + "/" + ReportDataSource))
            {
                Log.Write("Data source already exists. Skipping...");
                return;
            }

            //Create reporting folder for datasource
            try
            {
                // The folder is created under parent only when no folder with that exact path is
                // found; a parent of "/" gives "/Data Sources".
                if (!children.Any(c => c.TypeName == "Folder" && c.Path == "/" + dataSourceLocation))
                {
                    reportService.CreateFolder(dataSourceLocation, string.Format("{0}", parent), null);
                    Log.Write(string.Format("Report service folder created: {0} : {1}", parent, dataSourceLocation));
                }
                //Create datasource in the Reporting folder
                reportService.CreateDataSource(ReportDataSource, "/" + dataSourceLocation, true,
                    ReportCreateDSDefinition(connectionString), null);
                Log.Write(string.Format("DataSource created: {0}", dataSourceLocation));
                // Writes the same definition again by full path, right after the data source was
                // created from it.
                reportService.SetDataSourceContents("/" + dataSourceLocation + "/" + ReportDataSource,
                    ReportCreateDSDefinition(connectionString));
                Log.Write(string.Format("Contents set {0}", dataSourceLocation));
            }

            catch (Exception ex)
            {
                // The failure is only logged, so callers cannot tell that the data source is
                // missing.
                Log.WriteError("The reporting service datasource {0} could not be created: {1}", ReportDataSource, ex);
            }
            Log.Write("End Create Data Source");
        }


        //Helper methods, do not use in Actions
        public static DataSource ReportCreateDataSource(DataSourceDefinition definition, string dataSourceName)
        {
            DataSource dataSources = new DataSource();
            dataSources.Item = definition;
            dataSources.Name = dataSourceName;
            Log.Write(string.Format("Data source: {0}", dataSourceName));
            return dataSources;
        }


        /// <summary>
        /// A new definition is built on each call and reads ReportExtension, so Execute must have
        /// set that property. It requests integrated Windows credentials.
        /// </summary>
        public static DataSourceDefinition ReportCreateDSDefinition(string connectionString)
        {
            // Create a data source definition. This is used to set the 
            // properties of the new data source that the CreateDataSource
            // method creates. 
            return new DataSourceDefinition
            {
                Extension = ReportExtension,
                ConnectString = connectionString,
                ImpersonateUser = true,
                ImpersonateUserSpecified = false,
                WindowsCredentials = true,
                Prompt = null,
                CredentialRetrieval = CredentialRetrievalEnum.Integrated
            };
        }

        /// <summary>
        /// Lists only the direct children of parent. It returns false only when the server's
        /// CreateFolder throws. An exception from ListChildren is outside the try and reaches the
        /// caller. An existing folder with the same exact name counts as success.
        /// </summary>
        public static bool CreateFolder(string foldername, string parent)
        {
            Log.Write(string.Format("Start create reportingfolder {0}", foldername));
            bool success = true;
            //reportservicemethod
            CatalogItem[] items = reportService.ListChildren(parent, false);

            try
            {
                if (!items.Where(x => x.TypeName == "Folder").Any(x => x.Name == foldername))
                {
                    reportService.CreateFolder(foldername, parent, null);
                }
            }
            catch (Exception ex)
            {
                Log.WriteError(string.Format("Could not create reporting folder {0}", ex));
                success = false;
            }
            Log.Write(string.Format("End Create reportingfolder: {0}", foldername));
            return success;
        }

        public bool DeployReport(string wsconn, string k2siteUrl)
        {
            Log.Write("Start deploy report");
            bool success = false;
            bool reportFailed = false;
            bool reportFolderCreated = false;
            // Used as the command timeout for each SaveReport stored procedure call.
            int timeOut = Settings.LongProcessTimeOutInMilliseconds;

            // Read all the report resource DLLs and load assembly for deployment
            string newReports = Path.Combine(DefaultFolderPaths.InstallDir, $@"Setup{'\\'}Configuration{'\\'}Reports{'\\'}SourceCode.Workspace.OOBReports.Resources.dll");
            try
            {
                // The assembly is loaded from its bytes, and the three helper methods are invoked
                // as static methods with a null instance. A missing type or method makes a later
                // call throw into the outer catch, which leaves success false.
                Type rdlcHelper = Assembly.Load(File.ReadAllBytes(newReports)).GetType("SourceCode.Workspace.OOBReports.Resources.RdlcHelper");
                MethodInfo getReportResourceNames = rdlcHelper.GetMethod("GetReportResourceNames");
                MethodInfo getReportPath = rdlcHelper.GetMethod("GetReportPath");
                MethodInfo getSrcRptDefStream = rdlcHelper.GetMethod("GetSSRSServerModeReportDefinitionStreamFromReportName");

                // Declared outside the loop and reassigned for every folder level of every report.
                string parentPath = string.Empty;
                // loop over each report
                foreach (string resourceName in (List<string>)getReportResourceNames.Invoke(null, new object[] { }))
                {
                    try
                    {
                    // The returned segments end with the report name. For
                    // ["Workflow","Reports","Summary"], the loop below calls
                    // CreateFolder("Workflow","/") and then CreateFolder("Reports","/Workflow"),
                    // and "Summary" is uploaded into "/Workflow/Reports". A single-segment path
                    // deploys nothing and leaves success unchanged.
                    string[] srcResourcePath = (string[])getReportPath.Invoke(null, new object[] { resourceName });
                    string destReportFolder = @"/";
                    // dest folder
                    if (srcResourcePath.Length > 1)
                    {
                        destReportFolder += string.Join("/", srcResourcePath, 0, srcResourcePath.Length - 1);
                        //create folder on report server
                        string[] paths = new string[srcResourcePath.Length - 1];
                        for (int i = 0; i < paths.Length; i++)
                        {
                            paths[i] = srcResourcePath[i];
                            if (i > 0)
                                parentPath = @"/" + string.Join("/", srcResourcePath, 0, i);
                            else
                                parentPath = @"/";
                            reportFolderCreated = CreateFolder(srcResourcePath[i], parentPath);
                        }

                        // Holds only the result of the last folder level, so a failure at an
                        // earlier level does not stop the upload.
                        if (reportFolderCreated)
                        {
                            // Deploy the RDLC report to report server
                            string destReport = srcResourcePath[srcResourcePath.Length - 1];
                            // The definition stream is built for the given site URL and is
                            // disposed after the upload.
                            using (Stream rdlcInputStream = (Stream)(getSrcRptDefStream.Invoke(null, new object[] { resourceName, k2siteUrl })))
                            {
                                // The overwrite flag is true, so an existing report with the same
                                // name is replaced.
                                reportService.CreateCatalogItem("Report", destReport, destReportFolder, true, ReadStream(rdlcInputStream), null, out warnings);
                                // The returned report id is ignored, and SaveReport logs its own
                                // errors without throwing, so a database failure does not mark the
                                // report as failed.
                                SaveReport(timeOut, destReport, destReport, destReportFolder, true, false,
                                    "Administrator", wsconn);
                                // after deploying report, check the data source reference for corresponding local report data source
                                SetReportReference(destReportFolder, destReport);
                                // Turns true once any single report is published; a failed
                                // report makes the returned result false.
                                success = true;
                            }
                        }
                    }
                    }
                    catch (Exception ex)
                    {
                        // The failure of one report is recorded and the loop moves on to the next
                        // resource.
                        Log.WriteError($"Could not deploy report {resourceName}: {ex}");
                        reportFailed = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached when the assembly or its helper methods cannot be loaded or listed.
                Log.WriteError($"Could not deploy report: {ex}");
            }

            Log.Write("End deploy report");
            // For example, three reports with one throwing return false, and zero deployed reports
            // also return false. Failures that are logged and swallowed inside SaveReport or
            // SetReportReference do not count.
            return success && !reportFailed;
        }

        /// <summary>
        /// Rewinds to the start, so the input must be seekable. It then copies the stream in 16 KB
        /// chunks into memory and returns the complete byte array.
        /// </summary>
        private byte[] ReadStream(Stream input)
        {
            input.Position = 0;
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Replaces only the first data source of the report with a reference to the shared data
        /// source and leaves any others unchanged. A report with no data sources throws an index
        /// exception, which is caught, and the method returns false.
        /// </summary>
        public bool SetReportReference(string parent, string reportName)
        {
            bool result = false;

            try
            {
                Log.Write("Start Set Report Reference");
                //Set report reference
                DataSourceReference dsreference = new DataSourceReference();
                DataSource datasource = new DataSource();

                // With the fixed location this becomes "/Data Sources/<DataSource>", the same path
                // CreateDataSource builds.
                dsreference.Reference = String.Format("/{0}/{1}", ReportDataSourceLocation, ReportDataSource);
                DataSource[] sources = reportService.GetItemDataSources(String.Format("{0}/{1}", parent, reportName));
                sources[0].Item = dsreference;
                reportService.SetItemDataSources(String.Format("{0}/{1}", parent, reportName), sources);
                result = true;
            }
            catch (Exception ex)
            {
                Log.WriteError(string.Format("Could not set report reference: {0}", ex));
            }

            Log.Write($"End Set Report Reference. Result: {result}");
            return result;
        }

        /// <summary>
        /// Calls the ReportSaveFromRSS stored procedure and returns the first column of the last
        /// row read, or 0 when there are no rows or the call fails before a row is read.
        /// </summary>
        public int SaveReport(int timeOut, string reportName, string reportDescription, string rssPath,
            bool publishReport,
            bool adHocReport, string reportOwner, string connectionString)
        {
            Log.Write("Start save report");
            int reportid = 0;

            try
            {
                SqlConnection conn = new SqlConnection(connectionString);
                SqlCommand command = new SqlCommand("ReportSaveFromRSS", conn)
                {
                    CommandType = System.Data.CommandType.StoredProcedure,
                    CommandTimeout = timeOut
                };
                

                command.Parameters.AddWithValue("@rptName", reportName);
                command.Parameters.AddWithValue("@rptDescr", reportDescription);
                // Folder "/Workflow/Reports" and name "Summary" give "/Workflow/Reports/Summary",
                // the report's path on the server.
                command.Parameters.AddWithValue("@RSSPath", rssPath + "/" + reportName);
                command.Parameters.AddWithValue("@Publish", publishReport);
                command.Parameters.AddWithValue("@AdHoc", adHocReport);
                command.Parameters.AddWithValue("@Owner", reportOwner);

                conn.Open();

                SqlDataReader rdr = command.ExecuteReader();
                while (rdr.Read())
                {
                    // Each row overwrites the id, so the last row wins. Converting through Int16
                    // means a value outside -32768..32767 throws, and the exception is logged.
                    reportid = Convert.ToInt16(rdr.GetValue(0).ToString());
                }
                conn.Close();

            }
            catch (Exception ex)
            {
                Log.Write($"Could not save report: {ex}");
            }

            Log.Write("End save report");

            return reportid;
        }
    }
}
