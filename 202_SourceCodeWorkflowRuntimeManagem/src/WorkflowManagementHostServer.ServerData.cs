/*
 * Provides admin operations on server-wide data: settings, domains, code items, action rights and
 * exports. Most methods follow the same steps. They check admin rights, create a
 * WorkflowManagementDataLayer with _connectionString and _workflowTimeout, run one stored
 * procedure, and map the reader rows into management objects. When _useIntegrated is set, each
 * database call runs between RevertToSelf and ImpersonateLoggedInUser, so the query uses the
 * process identity and the caller's identity comes back in a finally block. Server data is merged
 * from the configuration file beside the executing assembly and from name/value rows in the
 * database, and saving writes back to both. Errors are logged through logMessage and then
 * rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.XPath;

using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Workflow.Management;

namespace SourceCode.Workflow.Runtime.Management
{
    public partial class WorkflowManagementHostServer
        : IHostableServer
    {
        #region Public Methods

        #region UpdateServerSettings

        /// <summary>
        /// Passes the caller's settings XML unchanged to the same save procedure that
        /// SaveServerData feeds with buildXML output, so the Root/ServerSetting shape buildXML
        /// produces is one this procedure receives. Returns whatever ExecuteSQLCommand reports.
        /// </summary>
        public bool UpdateServerSettings(string xmlDoc)
        {
            using (WorkflowManagementDataLayer dataLayer = new WorkflowManagementDataLayer())
            {
                // Each new data layer gets the host's timeout value right after it is created;
                // every method here does this before running any command.
                dataLayer._workflowTimeout = _workflowTimeout;

                try
                {
                    // The rights check comes before the connection string is set, so a caller
                    // without admin rights fails before any database work.
                    ValidateAdminRights();

                    dataLayer.ConnectionString = _connectionString;
                    dataLayer.Parameters.Add("@XMLDoc", xmlDoc);

                    bool hasResults = false;

                    // RevertToSelf switches to the process identity so the procedure runs under
                    // it. The caller's identity is restored right after the call, even if the
                    // call throws.
                    if (_useIntegrated)
                    {
                        //Need to revert to the process identity so that we can impersonate the 
                        //underlying current thread identity.
                        RevertToSelf();

                        try
                        {
                            hasResults = dataLayer.ExecuteSQLCommand("[Server].[mServerSettingsSave]", dataLayer.Parameters, true);
                        }
                        finally
                        {
                            // This runs in finally, so a procedure that throws still leaves the
                            // thread impersonating the caller again before the outer catch logs
                            // the error.
                            ImpersonateLoggedInUser();
                        }
                    }
                    else
                    {
                        hasResults = dataLayer.ExecuteSQLCommand("[Server].[mServerSettingsSave]", dataLayer.Parameters, true);
                    }

                    return hasResults;
                }
                catch (Exception ex)
                {
                    // The log label names this method, and the exception message is passed as the
                    // single argument.
                    logMessage(GetType().ToString(), "UpdateServerSettings [string[] names]", 15101, new string[] { ex.Message });
                    throw ex;
                }
            }
        }

        #endregion

        #region GetDomains

        /// <summary>
        /// Lists domains by reading two columns by position: column 0 becomes Name and column 1
        /// becomes Path. An empty result gives an empty Domains collection.
        /// </summary>
        public Domains GetDomains()
        {
            using (WorkflowManagementDataLayer dataLayer = new WorkflowManagementDataLayer())
            {
                dataLayer._workflowTimeout = _workflowTimeout;

                SqlDataReader rs = null;

                try
                {
                    // This method checks export rights, not the plain admin rights the other
                    // methods check, and passes its own name to the check.
                    ValidateAdminExportRights("GetDomains");

                    Domains domains = new Domains();
                    dataLayer.ConnectionString = _connectionString;

                    if (_useIntegrated)
                    {
                        //Need to revert to the process identity so that we can impersonate the 
                        //underlying current thread identity.
                        RevertToSelf();
                        try
                        {
                            // mGetDomains takes no parameters, so a fresh empty
                            // ManagementParameters is passed instead of dataLayer.Parameters.
                            rs = dataLayer.ExecuteSQLCommand("[Server].[mGetDomains]", new ManagementParameters());
                        }
                        finally
                        {
                            ImpersonateLoggedInUser();
                        }
                    }
                    else
                    {
                        rs = dataLayer.ExecuteSQLCommand("[Server].[mGetDomains]", new ManagementParameters());
                    }

                    while (rs.Read())
                    {
                        SourceCode.Workflow.Management.Domain domain = new SourceCode.Workflow.Management.Domain();
                        domain.Name = rs[0].ToString();
                        domain.Path = rs[1].ToString();

                        domains.Add(domain);
                    }

                    return domains;

                }
                catch (Exception ex)
                {
                    logMessage(GetType().ToString(), "GetDomains [string[] names]", 15101, new string[] { ex.Message });
                    throw ex;
                }
                finally
                {
                    // The reader is released on every path, including when Read throws partway
                    // through the rows.
                    if (rs != null) rs.Dispose();
                    if (dataLayer != null)
                        dataLayer.Dispose();
                }
            }
        }

        #endregion

        #region Activity

        /// <summary>
        /// Forwards to the three-argument GotoActivity with an empty string as the second argument.
        /// Returns true whenever that call returns without throwing.
        /// </summary>
        public bool GotoActivity(int procInstID, string activityName)
        {
            GotoActivity(procInstID, "", activityName);
            return true;
        }

        #endregion

        #region Code

        /// <summary>
        /// Fills one CodeItem from mCodeGet. Each row overwrites every field, so with several rows
        /// the last one wins; with no rows the caller gets a CodeItem that holds only its defaults.
        /// </summary>
        public CodeItem GetCodeItem(int codeID)
        {
            using (WorkflowManagementDataLayer dataLayer = new WorkflowManagementDataLayer())
            {
                dataLayer._workflowTimeout = _workflowTimeout;

                SqlDataReader rs = null;

                try
                {
                    ValidateAdminRights();

                    CodeItem codeItem = new CodeItem();

                    // The int ID is bound to @CodeID. The Guid overload below binds its value to
                    // the same parameter name.
                    dataLayer.Parameters.Add("@CodeID", codeID);
                    dataLayer.ConnectionString = _connectionString;

                    if (_useIntegrated)
                    {
                        //Need to revert to the process identity so that we can impersonate the 
                        //underlying current thread identity.
                        RevertToSelf();
                        try
                        {
                            rs = dataLayer.ExecuteSQLCommand("[Server].[mCodeGet]", dataLayer.Parameters);
                        }
                        finally
                        {
                            ImpersonateLoggedInUser();
                        }
                    }
                    else
                    {
                        rs = dataLayer.ExecuteSQLCommand("[Server].[mCodeGet]", dataLayer.Parameters);
                    }

                    while (rs.Read())
                    {
                        codeItem.CodeName = rs["CodeName"].ToString();
                        codeItem.CodeText = rs["Code"].ToString();
                        // Convert.ToInt32 throws on a DBNull value, so CodeType, ID and ProcID
                        // must be non-null in every returned row.
                        codeItem.CodeType = Convert.ToInt32(rs["CodeType"]);
                        codeItem.ID = Convert.ToInt32(rs["ID"]);
                        codeItem.ProcID = Convert.ToInt32(rs["ProcID"]);
                    }

                    return codeItem;
                }
                catch (Exception ex)
                {
                    logMessage(GetType().ToString(), "GetCodeItem [string[] names]", 15101, new string[] { ex.Message });
                    throw ex;
                }
                finally
                {
                    if (rs != null) rs.Dispose();
                    if (dataLayer != null) dataLayer.Dispose();
                }
            }
        }

        public CodeItem GetCodeItem(Guid codeID)
        {
            using (WorkflowManagementDataLayer dataLayer = new WorkflowManagementDataLayer())
            {
                dataLayer._workflowTimeout = _workflowTimeout;

                SqlDataReader rs = null;

                try
                {
                    ValidateAdminRights();

                    CodeItem codeItem = new CodeItem();

                    dataLayer.Parameters.Add("@CodeID", codeID);
                    dataLayer.ConnectionString = _connectionString;

                    if (_useIntegrated)
                    {
                        //Need to revert to the process identity so that we can impersonate the 
                        //underlying current thread identity.
                        RevertToSelf();
                        try
                        {
                            rs = dataLayer.ExecuteSQLCommand("[Server].[mCodeGet]", dataLayer.Parameters);
                        }
                        finally
                        {
                            ImpersonateLoggedInUser();
                        }
                    }
                    else
                    {
                        rs = dataLayer.ExecuteSQLCommand("[Server].[mCodeGet]", dataLayer.Parameters);
                    }

                    while (rs.Read())
                    {
                        codeItem.CodeName = rs["CodeName"].ToString();
                        codeItem.CodeText = rs["Code"].ToString();
                        codeItem.CodeType = Convert.ToInt32(rs["CodeType"]);
                        codeItem.ID = Convert.ToInt32(rs["ID"]);
                        codeItem.ProcID = Convert.ToInt32(rs["ProcID"]);
                    }

                    return codeItem;
                }
                catch (Exception ex)
                {
                    logMessage(GetType().ToString(), "GetCodeItem [string[] names]", 15101, new string[] { ex.Message });
                    throw ex;
                }
                finally
                {
                    if (rs != null) rs.Dispose();
                    if (dataLayer != null) dataLayer.Dispose();
                }
            }
        }

        #endregion

        #region Export

        /// <summary>
        /// Packs the export's reference files into an ArchiveX and sends it, together with the
        /// export XML, through the singleton marshaller under the session's primary credentials.
        /// Returns true once the marshal call returns.
        /// </summary>
        public bool Export(Export export)
        {
            string returnPackage = string.Empty;
            try
            {
                // The archive is kept in the arx field, and each call replaces it with a new one.
                arx = new ArchiveX();
                // Write order: a version value, the connection IP address, then for each reference
                // its file name, modified date and bytes.
                arx.AddVersion((sbyte)40);
                arx.AddString(ConnectionIPAddress);

                foreach (Reference reference in export._references)
                {
                    byte[] fileContent = reference.FileBytes;
                    string fileName = reference.FileName;
                    // Remove(0, LastIndexOf) keeps the last backslash, and the Replace below
                    // strips it. For example, C:\lib\a.dll becomes \a.dll and then a.dll, so only
                    // the bare file name goes into the archive.
                    if (fileName.Contains("\\")) fileName = fileName.Remove(0, fileName.LastIndexOf("\\"));
                    DateTime fileModified = reference.ModifiedDate;
                    arx.AddString(fileName.Replace("\\", ""));
                    arx.AddDateTime(fileModified);
                    arx.AddByteArray(fileContent);
                }

                // Update and Reset run after every entry is added and before the archive is placed
                // in the parameter array.
                arx.Update();
                arx.Reset();
                object[] param = new object[3];
                // The parameter order is fixed: the caller's fully qualified name, the export XML,
                // then the archive.
                param[0] = _securityManager.GetSessionPrimaryCredentials(_sessionID).FullyQualifiedName.FQN; ;
                param[1] = export.Xml;
                param[2] = arx;

                _serverMarshaller.SingletonMarshal("K2Server", "Export", param, _sessionID);
                return true;
            }
            catch (Exception ex)
            {
                logMessage(GetType().ToString(), "Export [string[] names]", 15128, new string[] { ex.Message });
                // Only the message is carried into the new exception, so callers see a plain
                // Exception and not the original exception type.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Writes the bytes to folderName + fileName joined with no separator, so folderName must
        /// end with one, e.g. C:\out\ plus a.dll. The StreamWriter is opened in overwrite mode, so
        /// an existing file is replaced. The bytes go straight to the base stream, so no text
        /// encoding is applied.
        /// </summary>
        private bool CreateFile(byte[] fileBytes, string fileName, string folderName)
        {
            try
            {
                using (StreamWriter sw = new StreamWriter(folderName + fileName))
                {
                    sw.BaseStream.Write(fileBytes, 0, fileBytes.Length);
                    sw.Flush();
                    sw.Close();
                }

                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion

        #region Server Data

        /// <summary>
        /// Builds a Server from two sources. The configuration file gives the port, both connection
        /// strings, framework, trace, thread pool, worklist, platform and data sources. The
        /// database gives the name/value settings and the license key. The machine name becomes the
        /// server name.
        /// </summary>
        public Server GetServerData()
        {
            // Runs before any identity switch, so the check sees the caller's identity.
            ValidateAdminRights();
            try
            {
                // In integrated mode the whole method runs under the process identity from this
                // point. That includes reading the configuration file. The finally block restores
                // the caller's identity on every exit; the database block also restores it around
                // each command.
                if (_useIntegrated)
                {
                    RevertToSelf();
                }

                Server server = new Server();

                // The same joined path is read here and rewritten by SaveServerData and
                // SaveNodeValues.
                string configPath = Path.Combine(_configMgr.AssemblyExecutionPath, K2ConfigFile);

                //Get the Server Configuration File
                FileStream fs = new FileStream(configPath, FileMode.Open, FileAccess.Read);
                // The stream and reader stay open through the database reads and are closed in the
                // inner finally block.
                XmlReader xreader = XmlReader.Create(fs);
                XPathDocument xpathDoc = new XPathDocument(xreader);

                // If several Port elements match, each one overwrites server.Port, so the last one
                // wins.
                foreach (XPathNavigator nav in xpathDoc.CreateNavigator().Select("Setup/K2Server/Communications/Communication/Port"))
                {
                    server.Port = nav.GetAttribute("Value", "");
                }

                // The body needs each named child element to exist. SelectSingleNode returns null
                // for a missing one, and the GetAttribute call after it then throws.
                foreach (XPathNavigator nav in xpathDoc.CreateNavigator().Select("Setup/K2Server"))
                {
                    // SqlConnectionStringBuilder splits the attribute into its parts. Parts that
                    // are absent come back as empty strings or false, so a Windows-auth string
                    // yields an empty DBUser and DBPassword.
                    SqlConnectionStringBuilder scsb = new SqlConnectionStringBuilder(nav.SelectSingleNode("Database").GetAttribute("ConnectionString", ""));
                    server.DBUser = scsb.UserID;
                    server.DBPassword = scsb.Password;
                    server.DBServer = scsb.DataSource;
                    server.DBUseWinAuth = scsb.IntegratedSecurity;
                    server.DBName = scsb.InitialCatalog;

                    scsb = null;

                    scsb = new SqlConnectionStringBuilder(nav.SelectSingleNode("LogDatabase").GetAttribute("ConnectionString", ""));

                    server.LogDBUser = scsb.UserID;
                    server.LogDBPassword = scsb.Password;
                    server.LogDBServer = scsb.DataSource;
                    server.LogDBUseWinAuth = scsb.IntegratedSecurity;
                    server.LogDBName = scsb.InitialCatalog;

                    server.FrameworkVersion = nav.SelectSingleNode("Framework").GetAttribute("Version", "");
                    // bool.Parse accepts only True or False, ignoring case, which is the text
                    // SaveServerData writes for this attribute.
                    server.Trace = bool.Parse(nav.SelectSingleNode("Trace").GetAttribute("Enable", ""));
                    server.TraceFile = nav.SelectSingleNode("Trace").GetAttribute("FileName", "");
                    // ThreadPool's Name attribute names another child element of the server node,
                    // and that element holds the count and priority. For example, Name="Pool1"
                    // makes the next two lines read Pool1/Threads and Pool1/Priority.
                    string threadPoolName = nav.SelectSingleNode("ThreadPool").GetAttribute("Name", "");
                    server.ThreadPoolingCount = int.Parse(nav.SelectSingleNode(threadPoolName + "/Threads").GetAttribute("Count", ""));
                    server.ThreadPoolingPriority = nav.SelectSingleNode(threadPoolName + "/Priority").GetAttribute("Value", "");
                    server.WorklistRemove = int.Parse(nav.SelectSingleNode("WorklistRemove").GetAttribute("Seconds", ""));

                    server.DefaultPlatform = nav.SelectSingleNode("DefaultPlatform").GetAttribute("Platform", "");

                    // This select starts again from the document root, not from nav. Each
                    // DataSources element adds only its first DataSource child.
                    XPathNodeIterator dataSourceNodes = xpathDoc.CreateNavigator().Select("Setup/K2Server/DataSources");
                    ServerDataSources dataSources = new ServerDataSources();

                    foreach (XPathNavigator dataSourceNav in dataSourceNodes)
                    {
                        ServerDataSource dataSource = new ServerDataSource();
                        dataSource.Path = dataSourceNav.SelectSingleNode("DataSource").GetAttribute("Path", "");
                        dataSource.NetBiosName = dataSourceNav.SelectSingleNode("DataSource").GetAttribute("NetBiosName", "");
                        dataSources.Add(dataSource);
                    }
                    server.DataSources = dataSources;
                }

                using (WorkflowManagementDataLayer dataLayer = new WorkflowManagementDataLayer())
                {
                    dataLayer._workflowTimeout = _workflowTimeout;

                    SqlDataReader rs = null;
                    try
                    {
                        dataLayer.ConnectionString = _connectionString;

                        if (_useIntegrated)
                        {
                            RevertToSelf();
                            try
                            {
                                rs = dataLayer.ExecuteSQLCommand("[Server].[mServerSettingsGet]", dataLayer.Parameters);
                            }
                            finally
                            {
                                ImpersonateLoggedInUser();
                            }
                        }
                        else
                        {
                            rs = dataLayer.ExecuteSQLCommand("[Server].[mServerSettingsGet]", dataLayer.Parameters);
                        }

                        // Rows are name/value pairs. Names not listed in the switch are ignored,
                        // and a repeated name overwrites the earlier value. The listed names match
                        // the ones buildXML writes.
                        while (rs.Read())
                        {
                            switch (rs["Name"].ToString())
                            {
                                case "UMName":
                                    server.UMName = rs["Value"].ToString();
                                    break;

                                case "UMType":
                                    server.UMType = rs["Value"].ToString();
                                    break;

                                case "UMData":
                                    server.UMData = rs["Value"].ToString();
                                    break;

                                case "UMAssembly":
                                    server.UMAssembly = rs["Value"].ToString();
                                    break;

                                case "Anonymous":
                                    // The stored text True or False, as buildXML writes it, is
                                    // parsed by Convert.ToBoolean. Other text throws and ends the
                                    // whole method.
                                    server.AllowAnonymous = Convert.ToBoolean(rs["Value"]);
                                    break;
                                case "IPCRetryCount":
                                    server.IPCRetryCount = Convert.ToInt32(rs["Value"]);
                                    break;
                                case "IPCRetryInterval":
                                    server.IPCRetryInterval = Convert.ToInt32(rs["Value"]);
                                    break;
                                case "ManagedUsers":
                                    server.ManagedUsersEnableForWorklist = Convert.ToBoolean(rs["Value"]);
                                    break;

                                case "DynamicQueues":
                                    server.DynamicQueues = Convert.ToBoolean(rs["Value"]);
                                    break;
                                default: break;
                            }
                        }

                        // Cleared so that only @Name goes to the second procedure.
                        dataLayer.Parameters.Clear();
                        dataLayer.Parameters.Add("@Name", Environment.MachineName);

                        // The first reader is released before rs is reused for the second command.
                        if (rs != null) rs.Dispose();

                        if (_useIntegrated)
                        {
                            RevertToSelf();
                            try
                            {
                                rs = dataLayer.ExecuteSQLCommand("[Server].[kServer]", dataLayer.Parameters);
                            }
                            finally
                            {
                                ImpersonateLoggedInUser();
                            }
                        }
                        else
                        {
                            rs = dataLayer.ExecuteSQLCommand("[Server].[kServer]", dataLayer.Parameters);
                        }

                        // Only the first row is read, because the loop exits after it.
                        while (rs.Read())
                        {
                            server.LicenseKey = rs["LicenseKey"].ToString();

                            break; //We should always only have one record returned
                        }

                        server.Name = Environment.MachineName;
                    }
                    catch (Exception ex)
                    {
                        logMessage(GetType().ToString(), "GetCodeItem [string[] names]", 15101, new string[] { ex.Message });
                        throw ex;
                    }
                    finally
                    {
                        // The configuration stream and reader opened earlier are closed here, so a
                        // failing database call still releases them.
                        xreader.Close();
                        fs.Close();
                        fs.Dispose();
                        xpathDoc = null;
                        if (rs != null) rs.Dispose();
                        if (dataLayer != null) dataLayer.Dispose();
                    }
                }

                return server;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // In integrated mode this restores the caller's identity on every exit from the
                // method, including a parse failure before the database block.
                if (_useIntegrated)
                {
                    ImpersonateLoggedInUser();
                }
            }
        }

        /// <summary>
        /// Saves in three steps. The settings XML goes to the database, the managed-users flag goes
        /// to the running server through the marshaller, then the configuration file is updated
        /// node by node. If a later step fails, the earlier steps stay applied.
        /// </summary>
        public bool SaveServerData(Server server)
        {
            ValidateAdminRights();

            // This constructor overload takes the connection string directly, instead of the
            // property assignment the other methods use.
            using (WorkflowManagementDataLayer dataLayer = new WorkflowManagementDataLayer(_connectionString))
            {
                dataLayer._workflowTimeout = _workflowTimeout;

                try
                {
                    if (_useIntegrated)
                    {
                        RevertToSelf();
                    }

                    // buildXML turns the Server into the name/value XML that GetServerData's
                    // settings switch reads back.
                    dataLayer.Parameters.Add("@XMLDoc", buildXML(server));

                    if (_useIntegrated)
                    {
                        RevertToSelf();
                        try
                        {
                            dataLayer.ExecuteNonQuery("[Server].[mServerSettingsSave]", dataLayer.Parameters);
                        }
                        finally
                        {
                            ImpersonateLoggedInUser();
                        }
                    }
                    else
                    {
                        dataLayer.ExecuteNonQuery("[Server].[mServerSettingsSave]", dataLayer.Parameters);
                    }

                    // Only ManagedUsersEnableForWorklist is pushed to the running server; the
                    // other settings are only stored.
                    object[] param = new object[1];
                    bool managedUsers = server.ManagedUsersEnableForWorklist;
                    param[0] = managedUsers;
                    // This switch does not depend on _useIntegrated, so the marshal call runs
                    // under the process identity in both modes, and ImpersonateLoggedInUser
                    // follows it in both modes.
                    RevertToSelf();
                    try
                    {
                        _serverMarshaller.SingletonMarshal("K2Server", "ManagedUsersForWorklist", param, _sessionID);
                    }
                    finally
                    {
                        ImpersonateLoggedInUser();
                    }

                    //Load Server Config XML
                    XmlDocument xdoc = new XmlDocument();
                    // XmlDocument loads the whole file so SaveNodeValues can edit attributes in
                    // memory before saving.
                    xdoc.Load(Path.Combine(_configMgr.AssemblyExecutionPath, K2ConfigFile));

                    //Update Values
                    SaveNodeValues(ref xdoc, "Communications/Communication/Port", new string[] { "Value" }, new object[] { server.Port });

                    SqlConnectionStringBuilder scsb = new SqlConnectionStringBuilder();

                    scsb.DataSource = server.DBServer;
                    scsb.InitialCatalog = server.DBName;

                    // With Windows authentication, the user and password are left out of the
                    // string, so a later GetServerData reads them back as empty.
                    if (!server.DBUseWinAuth)
                    {
                        scsb.UserID = server.DBUser;
                        scsb.Password = server.DBPassword;
                    }
                    else
                    {
                        scsb.IntegratedSecurity = server.DBUseWinAuth;
                    }

                    // SaveNodeValues matches the node name at any depth, here Database and below
                    // LogDatabase.
                    SaveNodeValues(ref xdoc, "Database", new string[] { "ConnectionString" }, new object[] { scsb.ConnectionString });

                    scsb = new SqlConnectionStringBuilder();
                    scsb.DataSource = server.LogDBServer;
                    scsb.InitialCatalog = server.LogDBName;

                    if (!server.LogDBUseWinAuth)
                    {
                        scsb.UserID = server.LogDBUser;
                        scsb.Password = server.LogDBPassword;
                    }
                    else
                    {
                        scsb.IntegratedSecurity = server.LogDBUseWinAuth;
                    }

                    SaveNodeValues(ref xdoc, "LogDatabase", new string[] { "ConnectionString" }, new object[] { scsb.ConnectionString });

                    // Reads the pool element name the same way GetServerData does. The indexer
                    // throws if the ThreadPool element or its Name attribute is missing.
                    string threadPoolName = xdoc.SelectSingleNode("Setup/K2Server/ThreadPool").Attributes["Name"].Value.ToString();
                    // A count of zero or less leaves the stored count unchanged; an empty priority
                    // below is skipped the same way.
                    if (server.ThreadPoolingCount > 0)
                    {

                        SaveNodeValues(ref xdoc, threadPoolName + "/Threads", new string[] { "Count" }, new object[] { server.ThreadPoolingCount });
                    }

                    if (!string.IsNullOrEmpty(server.ThreadPoolingPriority))
                    {
                        SaveNodeValues(ref xdoc, threadPoolName + "/Priority", new string[] { "Value" }, new object[] { server.ThreadPoolingPriority });
                    }

                    SaveNodeValues(ref xdoc, "Framework", new string[] { "Version" }, new object[] { server.FrameworkVersion });

                    // Trace is a bool, so ToString writes True or False, which GetServerData's
                    // bool.Parse accepts.
                    SaveNodeValues(ref xdoc, "Trace", new string[] { "Enable", "FileName" }, new object[] { server.Trace, server.TraceFile });

                    SaveNodeValues(ref xdoc, "WorklistRemove", new string[] { "Seconds" }, new object[] { server.WorklistRemove });

                    SaveNodeValues(ref xdoc, "DefaultPlatform", new string[] { "Platform" }, new object[] { server.DefaultPlatform });

                    // GetServerData does not read these IPCThreadPooling values back.
                    SaveNodeValues(ref xdoc, "IPCThreadPooling", new string[] { "Count", "Priority" }, new object[] { server.IPCThreadPoolingCount, server.IPCThreadPoolingPriority });

                    // SaveNodeValues has already saved after each update, and this final save
                    // writes the same document again.
                    xdoc.Save(Path.Combine(_configMgr.AssemblyExecutionPath, K2ConfigFile));
                    xdoc = null;

                    return true;
                }
                catch (Exception ex)
                {
                    logMessage(GetType().ToString(), "SaveServerData [string[] names]", 15101, new string[] { ex.Message });
                    throw ex;
                }
                finally
                {
                    // In integrated mode the caller's identity is restored on every exit,
                    // including a failed config load.
                    if (_useIntegrated)
                    {
                        ImpersonateLoggedInUser();
                    }
                }
            }
        }

        /// <summary>
        /// Saves the value for the xml node specified
        /// </summary>
        /// <param name="xdoc"></param>
        /// <param name="node"></param>
        /// <param name="attributes"></param>
        /// <param name="value"></param>
        private void SaveNodeValues(ref XmlDocument xdoc, string node, string[] attributes, object[] value)
        {
            // The // prefix selects the first matching element at any depth, so a node name must
            // be unique in the document to reach the intended element.
            XmlNode selectedNode = xdoc.SelectSingleNode("//" + node);

            // attributes and value are paired by index, so value needs at least as many entries as
            // attributes. A missing node or attribute is skipped without error, and attributes are
            // never created.
            for (int i = 0; i < attributes.Length; i++)
            {
                if (selectedNode != null && selectedNode.Attributes[attributes[i]] != null)
                {
                    selectedNode.Attributes[attributes[i]].Value = value[i].ToString();
                }
            }
            string path = Path.Combine(_configMgr.AssemblyExecutionPath, K2ConfigFile);

            // Saves the whole document to the configuration path on every call, not only once at
            // the end.
            xdoc.Save(path);
        }

        /// <summary>
        /// Builds the settings document for mServerSettingsSave: a Root element with one
        /// ServerSetting per setting, each with Name and Value attributes. Values are concatenated
        /// into the attribute text as they are. For example, AllowAnonymous true gives
        /// &lt;ServerSetting Name="Anonymous" Value="True"/&gt;.
        /// </summary>
        protected internal string buildXML(Server server)
        {
            StringBuilder xmlDoc = new StringBuilder();
            xmlDoc.Append("<Root>");
            xmlDoc.Append("<ServerSetting Name=\"Anonymous\" Value=\"" + server.AllowAnonymous.ToString() + "\"/>");
            xmlDoc.Append("<ServerSetting Name=\"UMName\" Value=\"" + server.UMName + "\"/>");
            xmlDoc.Append("<ServerSetting Name=\"UMAssembly\" Value=\"" + server.UMAssembly + "\"/>");
            xmlDoc.Append("<ServerSetting Name=\"UMType\" Value=\"" + server.UMType + "\"/>");
            xmlDoc.Append("<ServerSetting Name=\"UMData\" Value=\"" + server.UMData + "\"/>");
            xmlDoc.Append("<ServerSetting Name=\"IPCRetryCount\" Value=\"" + server.IPCRetryCount + "\"/>");
            xmlDoc.Append("<ServerSetting Name=\"IPCRetryInterval\" Value=\"" + server.IPCRetryInterval + "\"/>");
            xmlDoc.Append("<ServerSetting Name=\"ManagedUsers\" Value=\"" + server.ManagedUsersEnableForWorklist.ToString() + "\"/>");
            xmlDoc.Append("<ServerSetting Name=\"DynamicQueues\" Value=\"" + server.DynamicQueues.ToString() + "\"/>");
            xmlDoc.Append("</Root>");
            return xmlDoc.ToString();
        }

        private void SaveDBValues(string table, string column, string value)
        {


        }

        #endregion Server Data

        #region ActionRights

        /// <summary>
        /// Lists the action rights of one event from kActionsRightsGetAll.
        /// WorkflowManagementUtils.PopulateActionRight maps each row, and no rows give an empty
        /// collection.
        /// </summary>
        public ActionRights GetActionRights(int eventID)
        {
            using (WorkflowManagementDataLayer dataLayer = new WorkflowManagementDataLayer())
            {
                dataLayer._workflowTimeout = _workflowTimeout;

                SqlDataReader rs = null;

                try
                {
                    ValidateAdminRights();
                    ActionRights actionRights = new ActionRights();

                    dataLayer.ConnectionString = _connectionString;
                    dataLayer.Parameters.Add("@EventID", eventID);

                    if (_useIntegrated)
                    {
                        //Need to revert to the process identity so that we can impersonate the 
                        //underlying current thread identity.
                        RevertToSelf();
                        try
                        {
                            rs = dataLayer.ExecuteSQLCommand("[Server].[kActionsRightsGetAll]", dataLayer.Parameters);
                        }
                        finally
                        {
                            ImpersonateLoggedInUser();
                        }
                    }
                    else
                    {
                        rs = dataLayer.ExecuteSQLCommand("[Server].[kActionsRightsGetAll]", dataLayer.Parameters);
                    }

                    while (rs.Read())
                    {
                        SourceCode.Workflow.Management.ActionRight actionRight = WorkflowManagementUtils.PopulateActionRight(rs);
                        actionRights.Add(actionRight);
                    }

                    return actionRights;
                }
                catch (Exception ex)
                {
                    logMessage(GetType().ToString(), "GetActionRightsAll [string[] names]", 15101, new string[] { ex.Message });
                    throw ex;
                }
                finally
                {
                    if (rs != null) rs.Dispose();
                    if (dataLayer != null) dataLayer.Dispose();
                }
            }
        }

        /// <summary>
        /// Same mapping as the single-argument overload, filtered by action name and served by
        /// mActionsRightsGetAll.
        /// </summary>
        public ActionRights GetActionRights(int eventID, string actionName)
        {
            using (WorkflowManagementDataLayer dataLayer = new WorkflowManagementDataLayer())
            {
                dataLayer._workflowTimeout = _workflowTimeout;

                SqlDataReader rs = null;

                try
                {
                    ValidateAdminRights();
                    ActionRights actionRights = new ActionRights();

                    dataLayer.ConnectionString = _connectionString;
                    dataLayer.Parameters.Add("@EventID", eventID);
                    dataLayer.Parameters.Add("@ActionName", actionName);

                    if (_useIntegrated)
                    {
                        //Need to revert to the process identity so that we can impersonate the 
                        //underlying current thread identity.
                        RevertToSelf();
                        try
                        {
                            rs = dataLayer.ExecuteSQLCommand("[Server].[mActionsRightsGetAll]", dataLayer.Parameters);
                        }
                        finally
                        {
                            ImpersonateLoggedInUser();
                        }
                    }
                    else
                    {
                        rs = dataLayer.ExecuteSQLCommand("[Server].[mActionsRightsGetAll]", dataLayer.Parameters);
                    }

                    while (rs.Read())
                    {
                        SourceCode.Workflow.Management.ActionRight actionRight = WorkflowManagementUtils.PopulateActionRight(rs);
                        actionRights.Add(actionRight);
                    }

                    return actionRights;
                }
                catch (Exception ex)
                {
                    logMessage(GetType().ToString(), "GetActionRightsAll [string[] names]", 15101, new string[] { ex.Message });
                    throw ex;
                }
                finally
                {
                    if (rs != null) rs.Dispose();
                    if (dataLayer != null) dataLayer.Dispose();
                }
            }
        }

        /// <summary>
        /// Filtered by actioner name and type through kActionsRightsGet. The row mapping is shared
        /// with the other overloads.
        /// </summary>
        public ActionRights GetActionRights(int eventID, string actionerName, int actionerType)
        {
            using (WorkflowManagementDataLayer dataLayer = new WorkflowManagementDataLayer())
            {
                dataLayer._workflowTimeout = _workflowTimeout;

                SqlDataReader rs = null;

                try
                {
                    ValidateAdminRights();
                    ActionRights actionRights = new ActionRights();

                    dataLayer.ConnectionString = _connectionString;
                    dataLayer.Parameters.Add("@EventID", eventID);
                    dataLayer.Parameters.Add("@ActionerName", actionerName);
                    dataLayer.Parameters.Add("@ActionerType", actionerType);

                    if (_useIntegrated)
                    {
                        //Need to revert to the process identity so that we can impersonate the 
                        //underlying current thread identity.
                        RevertToSelf();
                        try
                        {
                            rs = dataLayer.ExecuteSQLCommand("[Server].[kActionsRightsGet]", dataLayer.Parameters);
                        }
                        finally
                        {
                            ImpersonateLoggedInUser();
                        }
                    }
                    else
                    {
                        rs = dataLayer.ExecuteSQLCommand("[Server].[kActionsRightsGet]", dataLayer.Parameters);
                    }

                    while (rs.Read())
                    {
                        SourceCode.Workflow.Management.ActionRight actionRight = WorkflowManagementUtils.PopulateActionRight(rs);
                        actionRights.Add(actionRight);
                    }

                    return actionRights;
                }
                catch (Exception ex)
                {
                    logMessage(GetType().ToString(), "GetActionRightsAll [string[] names]", 15101, new string[] { ex.Message });
                    throw ex;
                }
                finally
                {
                    if (rs != null) rs.Dispose();
                    if (dataLayer != null) dataLayer.Dispose();
                }
            }
        }

        public ActionRights GetActionRightsAllAllowed()
        {
            using (WorkflowManagementDataLayer dataLayer = new WorkflowManagementDataLayer())
            {
                dataLayer._workflowTimeout = _workflowTimeout;

                SqlDataReader rs = null;

                try
                {
                    ValidateAdminRights();
                    ActionRights actionRights = new ActionRights();

                    dataLayer.ConnectionString = _connectionString;
                    dataLayer.Parameters.Add("@ActivityID", 0);

                    if (_useIntegrated)
                    {
                        //Need to revert to the process identity so that we can impersonate the 
                        //underlying current thread identity.
                        RevertToSelf();
                        try
                        {
                            rs = dataLayer.ExecuteSQLCommand("[Server].[kActionRightsAllowed]", dataLayer.Parameters);
                        }
                        finally
                        {
                            ImpersonateLoggedInUser();
                        }
                    }
                    else
                    {
                        rs = dataLayer.ExecuteSQLCommand("[Server].[kActionRightsAllowed]", dataLayer.Parameters);
                    }

                    while (rs.Read())
                    {
                        SourceCode.Workflow.Management.ActionRight actionRight = WorkflowManagementUtils.PopulateActionRight(rs);
                        actionRights.Add(actionRight);
                    }

                    return actionRights;
                }
                catch (Exception ex)
                {
                    logMessage(GetType().ToString(), "GetActionInstanceAllAllowed [string[] names]", 15101, new string[] { ex.Message });
                    throw ex;
                }
                finally
                {
                    if (rs != null) rs.Dispose();
                    if (dataLayer != null) dataLayer.Dispose();
                }
            }
        }

        public ActionRights GetActionRightsAllDenied()
        {
            using (WorkflowManagementDataLayer dataLayer = new WorkflowManagementDataLayer())
            {
                dataLayer._workflowTimeout = _workflowTimeout;

                SqlDataReader rs = null;

                try
                {
                    ValidateAdminRights();
                    ActionRights actionRights = new ActionRights();

                    dataLayer.ConnectionString = _connectionString;
                    dataLayer.Parameters.Add("@ActivityID", 0);

                    if (_useIntegrated)
                    {
                        //Need to revert to the process identity so that we can impersonate the 
                        //underlying current thread identity.
                        RevertToSelf();
                        try
                        {
                            rs = dataLayer.ExecuteSQLCommand("[Server].[kActionRightsDenied]", dataLayer.Parameters);
                        }
                        finally
                        {
                            ImpersonateLoggedInUser();
                        }
                    }
                    else
                    {
                        rs = dataLayer.ExecuteSQLCommand("[Server].[kActionRightsDenied]", dataLayer.Parameters);
                    }

                    while (rs.Read())
                    {
                        SourceCode.Workflow.Management.ActionRight actionRight = WorkflowManagementUtils.PopulateActionRight(rs);
                        actionRights.Add(actionRight);
                    }

                    return actionRights;
                }
                catch (Exception ex)
                {
                    logMessage(GetType().ToString(), "GetActionInstanceAllDenied [string[] names]", 15101, new string[] { ex.Message });
                    throw ex;
                }
                finally
                {
                    if (rs != null) rs.Dispose();
                    if (dataLayer != null) dataLayer.Dispose();
                }
            }
        }

        /// <summary>
        /// Stores each right with its own procedure call on one shared data layer, whose parameters
        /// are cleared for each item. Returns the result of the last call made, or false for an
        /// empty collection.
        /// </summary>
        public bool SaveActionRights(ActionRights actionRights)
        {
            try
            {
                ValidateAdminRights();

                using (WorkflowManagementDataLayer dataLayer = new WorkflowManagementDataLayer())
                {
                    dataLayer._workflowTimeout = _workflowTimeout;

                    dataLayer.ConnectionString = _connectionString;

                    bool hasResults = false;

                    foreach (SourceCode.Workflow.Management.ActionRight actionRight in actionRights)
                    {
                        dataLayer.Parameters.Clear();
                        dataLayer.Parameters.Add("@ProcSetID", actionRight.ProcSetID);
                        dataLayer.Parameters.Add("@ActivityName", actionRight.ActivityName);
                        dataLayer.Parameters.Add("@EventName", actionRight.EventName);
                        dataLayer.Parameters.Add("@ActionerName", actionRight.Actioner.Name);
                        dataLayer.Parameters.Add("@ActionerType", actionRight.Actioner.ActionerType);

                        // The flags are tested in the order View, Execute, Denied, and the first
                        // one set chooses the @Execute/@Denied pair. A view right is sent as
                        // Execute false and Denied false. For example, View and Denied both true
                        // is stored as a view right.
                        if (actionRight.View)
                        {
                            dataLayer.Parameters.Add("@Execute", false);
                            dataLayer.Parameters.Add("@Denied", false);
                            dataLayer.Parameters.Add("@ActionName", actionRight.Name);
                        }
                        else if (actionRight.Execute)
                        {
                            dataLayer.Parameters.Add("@Execute", true);
                            dataLayer.Parameters.Add("@Denied", false);
                            dataLayer.Parameters.Add("@ActionName", actionRight.Name);
                        }
                        else if (actionRight.Denied)
                        {
                            dataLayer.Parameters.Add("@Execute", false);
                            dataLayer.Parameters.Add("@Denied", true);
                            dataLayer.Parameters.Add("@ActionName", actionRight.Name);
                        }
                        else if (!actionRight.Denied && !actionRight.Execute && !actionRight.View)
                        {
                            dataLayer.Parameters.Add("@ActionName", actionRight.Name);

                            // WindowsIdentity.Impersonate(IntPtr.Zero) switches to the process
                            // identity, and the using block restores the caller on exit. In
                            // non-integrated mode the resource is null, which using allows, and
                            // the identity does not change.
                            using (_useIntegrated ? WindowsIdentity.Impersonate(IntPtr.Zero) : null)
                            {
                                hasResults = dataLayer.ExecuteSQLCommand("[Server].[mActionsRightsDelete]", dataLayer.Parameters, true);
                            }
                        }

                        if (actionRight.Denied || actionRight.Execute || actionRight.View)
                        {
                            using (_useIntegrated ? WindowsIdentity.Impersonate(IntPtr.Zero) : null)
                            {
                                hasResults = dataLayer.ExecuteSQLCommand("[Server].[kActionRightsSave]", dataLayer.Parameters, true);
                            }
                        }
                    }

                    return hasResults;
                }
            }
            catch (Exception ex)
            {
                logMessage(GetType().ToString(), "SaveActionRights [ActionRights actionRights]", 15101, new string[] { ex.Message });
                // A bare throw keeps the original stack trace, unlike the throw ex used elsewhere
                // in this file.
                throw;
            }
        }

        #endregion

        #endregion

        #region "Obsolete..."

        #region Unused

        /// <summary>
        /// Asks mHasActionsRights whether the actioner holds rights on an event for one process
        /// instance, passing the session owner's FQN as the process set admin user. Returns true
        /// only for a positive count.
        /// </summary>
        private bool HasActionRights(string actionerName, int procInstID, string actName, int eventID)
        {
            using (WorkflowManagementDataLayer dataLayer = new WorkflowManagementDataLayer())
            {
                dataLayer._workflowTimeout = _workflowTimeout;
                dataLayer.ConnectionString = _connectionString;
                dataLayer.Parameters.Add("@EventID", eventID);
                dataLayer.Parameters.Add("@ProcInstID", procInstID);
                dataLayer.Parameters.Add("@User", actionerName);
                dataLayer.Parameters.Add("@ActName", actName);
                dataLayer.Parameters.Add("@ProcSetAdminUser", _sessionManager.CurrentSessionOwner.FQN);

                int results = 0;

                using (_useIntegrated ? WindowsIdentity.Impersonate(IntPtr.Zero) : null)
                {
                    object scalarResults = dataLayer.ExecuteScalar("[Server].[mHasActionsRights]", dataLayer.Parameters);

                    // Empty scalar text leaves results at 0. Otherwise the value is unboxed as
                    // int, which throws unless the procedure returns an int.
                    if (!string.IsNullOrEmpty(scalarResults.ToString()))
                    {
                        results = (int)scalarResults;
                    }
                }

                if (results > 0)
                {
                    return true;
                }
            }

            return false;
        }

        #endregion

        #endregion
    }
}
