/*
 * Helpers for a service host that turn exceptions into service messages, fill SQL parameters,
 * resolve a user's identity containers for report queries, and build the folder tree and "Rpt_"
 * service objects that describe a process, its activities and its events. Init must run first,
 * because it supplies the identity service that GetContainers calls without a null check.
 * BuildCommonParameters reads filter values from the first service object, asks
 * GetIdentityContainersAsCsv for the executing user's containers, and writes both into the
 * parameter list shared through SqlQueryExecute. DescribeProcess uses GetProcessObject,
 * GetActivityObject and GetEventObject either to build all report objects for a process or to
 * refresh one given object.
 */
using System;
using System.Collections.Generic;
using System.Data;   
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using SourceCode.Data;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Configuration;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    public sealed partial class WorkflowReportingService : ServiceAssemblyBase, IHostableType
    {
        private bool _useSqlExecution = true;
        private string sqlReturnString = string.Empty;
        private string _sessionCookie = string.Empty;

        #region Fields
        /// <summary>
        /// Cached log-database settings, created on the first read of WorkflowServerLogDacSettings
        /// and reused for the life of this instance.
        /// </summary>
        DacSettings _workflowServerLogDacSettings;
        DacSettings _workflowServerDacSettings;
        bool _differentSqlServer;

        ISecurityManager _securityManager = null;
        IServerMarshaling _serverContext = null;
        IServiceMarshalling _serviceContext = null;
        /// <summary>
        /// Identity lookup service obtained in Init. GetContainers uses it without a null check, so
        /// container lookups made before Init will fail.
        /// </summary>
        IIdentityService _identityService = null;
        #endregion Fields

        /// <summary>
        /// Reads the debugging flag from the service configuration. A missing value, a non-string
        /// value (the as cast yields null) or text that does not parse as a boolean all fall back
        /// to false, so verbose error text appears only when the setting is explicitly true.
        /// </summary>
        internal bool GetDebuggingEnabledSettingValue()
        {
            bool debuggingEnabled;
            if (Boolean.TryParse(Service.ServiceConfiguration[Resources.DebuggingEnabled] as string, out debuggingEnabled))
                return debuggingEnabled;
            else
                return false;
        }

        /// <summary>
        /// Builds the text reported for a failure. Null input gives null. Otherwise it returns the
        /// message alone, or, when debugging is enabled, the full exception text followed by each
        /// inner exception.
        /// </summary>
        internal string GenerateExceptionMessage(Exception exception)
        {
            if (exception == null)
                return null;

            // Calls made through reflection wrap the real error, so the inner exception is
            // reported instead of the generic wrapper.
            if (exception is System.Reflection.TargetInvocationException && exception.InnerException != null)
                exception = exception.InnerException;

            StringBuilder exceptionMessage = new StringBuilder();
            if (!GetDebuggingEnabledSettingValue())
                exceptionMessage.Append(exception.Message);
            else
            {
                exceptionMessage.Append(exception.ToString());
                Exception innerException = exception.InnerException;
                // Inner exceptions are numbered from 0, starting with the first one below the top
                // exception. For example, a chain A -> B -> C appends "0 InnerException: B" and
                // then "1 InnerException: C" after A's text, each ending in a line break.
                int index = 0;
                while (innerException != null)
                {
                    exceptionMessage.AppendLine(String.Format("{0} InnerException: {1}", index, innerException.ToString()));
                    innerException = innerException.InnerException;
                    index++;
                }
            }
            return exceptionMessage.ToString();
        }

        /// <summary>
        /// Reports a failure so that the error message comes first. Existing messages are copied
        /// out, the list is cleared, the error is added, the earlier messages are re-added in their
        /// original order, and the package is marked unsuccessful.
        /// </summary>
        internal void ErrorHandling(Exception exception)
        {
            string exceptionMessage = GenerateExceptionMessage(exception);
            // The copy must be taken before Clear, otherwise the earlier messages would be lost.
            List<ServiceMessage> smoPackages = new List<ServiceMessage>(ServicePackage.ServiceMessages);
            ServicePackage.ServiceMessages.Clear();
            ServicePackage.ServiceMessages.Add(exceptionMessage, MessageSeverity.Error);
            foreach (ServiceMessage sm in smoPackages)
            {
                ServicePackage.ServiceMessages.Add(sm);
            }
            ServicePackage.IsSuccessful = false;
        }

        /// <summary>
        /// Fills the shared SqlQueryExecute parameter list with the filters for report queries. It
        /// returns the key parameters through out arguments, together with bracketed database names
        /// for building cross-database SQL. Any failure inside, including a missing identity
        /// connection string, is replaced by an exception carrying Resources.exNonNativeSupported,
        /// so the original cause is not passed on.
        /// </summary>
        internal void BuildCommonParameters(out System.Data.SqlClient.SqlParameter userCsv, out System.Data.SqlClient.SqlParameter fullName,
            out System.Data.SqlClient.SqlParameter status, out System.Data.SqlClient.SqlParameter rangeStartDate,
            out System.Data.SqlClient.SqlParameter rangeEndDate, out System.Data.SqlClient.SqlParameter versionNumber,
            out string serverLogDb, out string identityDb)
        {
            try
            {
                // Parameters are added to the list shared through SqlQueryExecute, so they join
                // whatever that list already holds for the query being built.
                List<System.Data.SqlClient.SqlParameter> parameters = SqlQueryExecute.Parameters;

                // Get Default Instance of ServiceObject
                ServiceObject serviceObject = Service.ServiceObjects[0];

                string currentUsername;
                string containersCsv = GetIdentityContainersAsCsv(out currentUsername);
                // @ExecutingUser is the configured service authentication user, the same name the
                // container lookup just used.
                parameters.AddWithNullValue("@ExecutingUser", SqlDbType.NVarChar).Value = currentUsername;

                // @ContainerList keeps the value AddWithNullValue gave it unless the user belongs
                // to at least one container. A non-empty value is a semicolon-separated list of
                // FQNs.
                var containerParam = parameters.AddWithNullValue("@ContainerList", SqlDbType.NVarChar);
                if (!string.IsNullOrWhiteSpace(containersCsv))
                {
                    containerParam.Value = containersCsv;
                }

                // Each string filter follows the same pattern. The parameter is added first and
                // given a value only when the service object's property is not blank, so blank or
                // whitespace input leaves the parameter as AddWithNullValue created it.
                fullName = parameters.AddWithNullValue("@ProcessSetFullName", SqlDbType.NVarChar);
                string processSetFullName = serviceObject.GetString("ProcessSetFullName", false);
                if (!string.IsNullOrWhiteSpace(processSetFullName))
                {
                    fullName.Value = processSetFullName;
                }
                status = parameters.AddWithNullValue("@Status", SqlDbType.NVarChar);
                string st = serviceObject.GetString("Status", false);
                if (!string.IsNullOrWhiteSpace(st))
                {
                    status.Value = st;
                }

                // The UserCsv property is passed through as-is; no splitting or validation happens
                // here.
                userCsv = parameters.AddWithNullValue("@UserList", SqlDbType.NVarChar);
                string userListCsv = serviceObject.GetString("UserCsv", false);
                if (!string.IsNullOrWhiteSpace(userListCsv))
                {
                    userCsv.Value = userListCsv;
                }
                // The date range defaults to the widest span a SQL Server datetime allows, so an
                // unset start or end does not filter. For example, with only RangeStartDate set,
                // the query runs from that date up to 9999-12-31.
                rangeStartDate = parameters.AddWithNullValue("@StartDateBegin", SqlDbType.DateTime);
                rangeStartDate.Value = new DateTime(1753, 1, 1); //Minimum valid value for datetime in SQL Server
                DateTime? rs = serviceObject.GetDateTime("RangeStartDate");
                if (rs.HasValue)
                {
                    rangeStartDate.Value = rs.Value;
                }

                rangeEndDate = parameters.AddWithNullValue("@StartDateEnd", SqlDbType.DateTime);
                rangeEndDate.Value = new DateTime(9999, 12, 31); //Maximum valid value for datetime in SQL Server
                DateTime? re = serviceObject.GetDateTime("RangeEndDate");
                if (re.HasValue)
                {
                    rangeEndDate.Value = re.Value;
                }

                versionNumber = parameters.AddWithNullValue("@ProcessVersion", SqlDbType.NVarChar);
                string ver = serviceObject.GetString("ProcessVersion", false);
                if (!string.IsNullOrWhiteSpace(ver))
                {
                    versionNumber.Value = ver;
                }

                serverLogDb = null;
                // The log database name is server-qualified only when it lives on another SQL
                // Server. For example, server SQL2 and catalog LogDb give "[SQL2].[LogDb]";
                // otherwise the result is just "[LogDb]".
                if (SqlQueryExecute.DifferentSQLServer)
                {
                    serverLogDb = string.Format("[{0}].[{1}]", SqlQueryExecute.ServerName, SqlQueryExecute.InitialCatalog);
                }
                else
                {
                    serverLogDb = string.Format("[{0}]", SqlQueryExecute.InitialCatalog);
                }

                identityDb = null;
                // The identity database name comes from the "Identity DB Connection String"
                // setting. Only its initial catalog ends up in identityDb.
                var idb = new System.Data.SqlClient.SqlConnectionStringBuilder(Service.ServiceConfiguration["Identity DB Connection String"].ToString());
                SqlExecute sqlExecute = new SqlExecute();
                sqlExecute.ServerName = idb.DataSource;
                sqlExecute.InitialCatalog = idb.InitialCatalog;
                sqlExecute.Provider = "SQLOLEDB";

                // User ID and password are copied only for SQL authentication; with integrated
                // security the SSPI marker is set instead.
                if (idb.IntegratedSecurity == false)
                {
                    sqlExecute.UserID = idb.UserID;
                    sqlExecute.Password = idb.Password;
                }
                else
                {
                    sqlExecute.IntegratedSecurity = "SSPI";
                }

                identityDb = string.Format("[{0}]", sqlExecute.InitialCatalog);
            }
            catch
            {
                throw new Exception(Resources.exNonNativeSupported);
            }
        }

        /// <summary>
        /// Returns the container FQNs of the configured service user. It returns null rather than
        /// an empty sequence when there are none or the user cannot be resolved, so callers must
        /// check for null.
        /// </summary>
        internal IEnumerable<string> GetIdentityContainers(out string username)
        {
            username = Service.ServiceConfiguration.ServiceAuthentication.UserName;
            var names = GetContainers(username, includeUsers: false);
            if (names == null || names.Count == 0)
            {
                return null;
            }

            return names;
        }

        internal string GetIdentityContainersAsCsv(out string username)
        {
            username = Service.ServiceConfiguration.ServiceAuthentication.UserName;
            List<string> containers = GetContainers(username, includeUsers: false);
            if (containers == null || containers.Count == 0)
            {
                return null;
            }
            return string.Join(";", containers);
        }

        /// <summary>
        /// For each given user FQN, collects that user's own FQN and its containers, then removes
        /// duplicates across all users. For example, two users in the same group give both user
        /// FQNs and the group once. A null input gives an empty list, and unknown users contribute
        /// nothing.
        /// </summary>
        internal IEnumerable<string> GetIdentityContainersForUserFqns(IEnumerable<string> userFqns)
        {
            if (userFqns == null)
                return new List<string>();

            return userFqns.SelectMany((usr) => { return GetContainers(usr, includeUsers: true); }).Distinct();
        }

        /// <summary>
        /// Resolves a user by FQN and returns the FQNs of its recursive and colleague containers,
        /// optionally preceded by the user's own FQN. A blank name or an unresolved user yields an
        /// empty list, never null.
        /// </summary>
        List<string> GetContainers(string username, bool includeUsers)
        {
            var names = new List<string>();
            if (string.IsNullOrWhiteSpace(username))
                return names;

            var u = _identityService.GetIdentityFromName(
                new FQName(username),
                IdentityType.User,
                null);
            if (u == null)
                return names;
            if (includeUsers)
            {
                // With includeUsers set, the user's own FQN is placed first, ahead of its
                // containers.
                names.Add(u.FullyQualifiedName.FQN);
            }
                

            var containers = _identityService.GetIdentityContainers(
                u,
                IdentitySearchOptions.GetRecursiveContainers | IdentitySearchOptions.IncludeColleagueContainers);

            if (containers == null)
                return names;

            // Blank container names are dropped and duplicates are removed before adding, so each
            // container FQN appears at most once among the containers.
            names.AddRange(containers.Select((n) => { return n.FullyQualifiedName.FQN; }).Where((n) => { return !string.IsNullOrWhiteSpace(n); }).Distinct());
            return names;
        }

        #region Operation Helpers
        /// <summary>
        /// Builds log-database settings from the "Workflow LogDB Connection String" setting on
        /// first access. Later reads return the same object, so configuration changes made after
        /// that are not picked up by this instance.
        /// </summary>
        internal DacSettings WorkflowServerLogDacSettings
        {
            get
            {
                if (_workflowServerLogDacSettings == null)
                {
                    _workflowServerLogDacSettings = new DacSettings() {ConnectionString = this.Service.ServiceConfiguration["Workflow LogDB Connection String"].ToString()};
                }
                return _workflowServerLogDacSettings;
            }
        }


        #endregion Operation Helpers

        #region Public Methods
        /// <summary>
        /// Stores the host contexts and resolves the security manager and identity service. This
        /// must run before any method that looks up identities through GetContainers.
        /// </summary>
        public void Init(IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshaling)
        {
            // Setup Context Objects
            _serviceContext = serviceMarshalling;
            _serverContext = serverMarshaling;

            // Services
            _securityManager = serverMarshaling.GetSecurityManagerContext();
            // The identity service is fetched from the hosted services by type, so the host must
            // expose IIdentityService.
            _identityService = (IIdentityService)_serviceContext.GetHostedService(typeof(IIdentityService));
        }


        /// <summary>
        /// Unloads this instance of the hostable object.
        /// </summary>
        public void Unload()
        {
            // Dropping these references releases the host contexts; code that relies on them must
            // not run again until Init is called.
            _securityManager = null;
            _serviceContext = null;
            _serverContext = null;
        }

         
        /// <summary>
        /// Looks up a user's recursive and colleague containers by numeric ID. A blank FQN, an
        /// absent identity service, an unresolved user or an ID of 0 or less all yield an empty
        /// array instead of null.
        /// </summary>
        private ICollection<ICachedIdentity> GetIdentityContainers(string fqn)
        {
            int id = 0;
            if (!string.IsNullOrEmpty(fqn) && _identityService != null)
            {
                var user = _identityService.GetIdentityFromName(new FQName(fqn), IdentityType.User, null);
                if (user != null)
                    id = user.ID;
            }

            if (id > 0)
            {
                return _identityService.GetIdentityContainers(id, IdentitySearchOptions.GetRecursiveContainers | IdentitySearchOptions.IncludeColleagueContainers);
            }
            else
            {
                return new ICachedIdentity[0];
            }
        }

        /// <summary>
        /// Builds a comma-separated list that always starts with "Everyone". For example,
        /// containers G1 and G2 give "Everyone,G1,G2", and an empty collection gives just
        /// "Everyone".
        /// </summary>
        private string GetIdentityContainersAsString(ICollection<ICachedIdentity> containers)
        {
            StringBuilder s= new StringBuilder("Everyone");

            foreach (ICachedIdentity identity in containers)
            {
                if (s.Length == 0)
                {
                    s.Append(identity.FullyQualifiedName.FQN);
                }
                else
                {
                    s.Append(",");
                    s.Append(identity.FullyQualifiedName.FQN);
                }
            }

            return s.ToString();
        }


        #endregion Public Methods



        #region Private Methods

        /// <summary>
        /// Extend does nothing for this service.
        /// </summary>
        public override void Extend() { } 
        #endregion Private Methods

        /// <summary>
        /// Fills a process report object with display metadata, service properties that identify
        /// the process, and the standard "processInstance" properties. It adds one property per
        /// data field (group "ProcInstData") and per XML field (group "ProcInstXML"), plus one List
        /// method. Properties and Methods are created only if missing, so an existing object is
        /// added to rather than replaced.
        /// </summary>
        private ServiceObject GetProcessObject(ServiceObject soProcInst, Process p)
        {
            soProcInst.MetaData.DisplayName = p.ProcessFullName;
            soProcInst.MetaData.Description = "";
            soProcInst.MetaData.ServiceProperties.Add("ProcessFullName", p.ProcessFullName.ToString());
            soProcInst.MetaData.ServiceProperties.Add("ProcessSetID", p.ProcessSetID.ToString());
            soProcInst.MetaData.ServiceProperties.Add("ProcessID", p.ProcessID.ToString());

            if (soProcInst.Properties == null)
            {
                soProcInst.Properties = new Properties();
            }
            foreach (WorkflowProperty prop in GetProperties("processInstance"))
            {
                soProcInst.Properties.Create(GetProperty(prop.DisplayName, prop.Name, "", prop.Type, prop.SOType, "Workflow"));
            }
            if (p.ProcessDataFields != null)
            {
                foreach (DataField datafield in p.ProcessDataFields)
                {
                    // The field's type number is mapped twice, once to a data type name and once
                    // to a service object type name, both from the same integer.
                    soProcInst.Properties.Create(GetProperty(datafield.DisplayName, datafield.Name, datafield.DisplayName, HelperFunctions.GetDataTypeName(Convert.ToInt32(datafield.Type)), GetSODataTypeName(Convert.ToInt32(datafield.Type)), "ProcInstData"));
                }
            }
            if (p.ProcessXMLFields != null)
            {
                foreach (XMLField xmlfield in p.ProcessXMLFields)
                {
                    soProcInst.Properties.Create(GetXMLProperty(xmlfield.DisplayName, xmlfield.Name, xmlfield.DisplayName, xmlfield.Schema, "ProcInstXML"));
                }
            }
            if (soProcInst.Methods == null)
            {
                soProcInst.Methods = new Methods();
            }
            ReturnProperties returnProperties = new ReturnProperties();
            // These are the standard return columns for the list method. Field names are appended
            // below so that per-process data appears in the results.
            returnProperties = GetReturnProps("ListProcessInstances");
            if (p.ProcessDataFields != null)
            {
                foreach (DataField datafield in p.ProcessDataFields)
                {
                    returnProperties.Add(datafield.Name);
                }
            }
            if (p.ProcessXMLFields != null)
            {
                foreach (XMLField xmlfield in p.ProcessXMLFields)
                {
                    // XML field names are passed through FormatObjectName here, while the activity
                    // and event objects add them unformatted.
                    returnProperties.Add(HelperFunctions.FormatObjectName(xmlfield.Name));
                }
            }

            soProcInst.Methods.Create(GetMethod("List Process Instances", "ListProcessInstances", MethodType.List, null, null, returnProperties));

            return soProcInst;
        }

        /// <summary>
        /// Builds an activity report object the same way as GetProcessObject. It adds activity
        /// identifiers to the service properties, uses the "activityInstance" standard properties
        /// and creates a ListActivityInstances method.
        /// </summary>
        private ServiceObject GetActivityObject(ServiceObject soAct, Process p, Activity act)
        {
            soAct.MetaData.DisplayName = act.ActivityDisplayName;
            soAct.MetaData.Description = "";
            soAct.MetaData.ServiceProperties.Add("ProcessFullName", p.ProcessFullName.ToString());
            soAct.MetaData.ServiceProperties.Add("ProcessSetID", p.ProcessSetID.ToString());
            soAct.MetaData.ServiceProperties.Add("ActivityName", act.WorkflowName);
            soAct.MetaData.ServiceProperties.Add("ProcessID", p.ProcessID.ToString());
            soAct.MetaData.ServiceProperties.Add("ActivityID", act.ActivityID.ToString());
            soAct.MetaData.ServiceProperties.Add("ActivityDisplayName", act.ActivityDisplayName);
            if (soAct.Properties == null)
            {
                soAct.Properties = new Properties();
            }
            foreach (WorkflowProperty prop in GetProperties("activityInstance"))
            {
                soAct.Properties.Create(GetProperty(prop.DisplayName, prop.Name, string.Empty, prop.Type, prop.SOType, "Workflow"));
            }
            if (p.ProcessDataFields != null)
            {
                foreach (DataField datafield in p.ProcessDataFields)
                {
                    soAct.Properties.Create(GetProperty(datafield.DisplayName, datafield.Name, datafield.DisplayName, HelperFunctions.GetDataTypeName(Convert.ToInt32(datafield.Type)), GetSODataTypeName(Convert.ToInt32(datafield.Type)), "ProcInstData"));
                }
            }
            if (p.ProcessXMLFields != null)
            {
                foreach (XMLField xmlfield in p.ProcessXMLFields)
                {
                    soAct.Properties.Create(GetXMLProperty(xmlfield.DisplayName, xmlfield.Name, xmlfield.DisplayName, xmlfield.Schema, "ProcInstXML"));
                }
            }
            if (soAct.Methods == null)
            {
                soAct.Methods = new Methods();
            }
            ReturnProperties returnProperties = new ReturnProperties();
            returnProperties = GetReturnProps("ListActivityInstances");
            if (p.ProcessDataFields != null)
            {
                foreach (DataField datafield in p.ProcessDataFields)
                {
                    returnProperties.Add(datafield.Name);
                }
            }
            if (p.ProcessXMLFields != null)
            {
                foreach (XMLField xmlfield in p.ProcessXMLFields)
                {
                    returnProperties.Add(xmlfield.Name);
                }
            }
            soAct.Methods.Create(GetMethod("List Activity Instances", "ListActivityInstances", MethodType.List, null, null, returnProperties));

            return soAct;
        }

        /// <summary>
        /// Builds an event report object like GetActivityObject. It adds the event name to the
        /// service properties, uses the "eventInstance" standard properties and creates a
        /// ListEventInstances method; the display name is the event's workflow name.
        /// </summary>
        private ServiceObject GetEventObject(ServiceObject soEventInst, Process p, Activity act, Event evnt)
        {
            soEventInst.MetaData.DisplayName = evnt.WorkflowName;
            soEventInst.MetaData.Description = "";
            soEventInst.MetaData.ServiceProperties.Add("ProcessFullName", p.ProcessFullName.ToString());
            soEventInst.MetaData.ServiceProperties.Add("ProcessSetID", p.ProcessSetID.ToString());
            soEventInst.MetaData.ServiceProperties.Add("ActivityName", act.WorkflowName);
            soEventInst.MetaData.ServiceProperties.Add("ActivityDisplayName", act.ActivityDisplayName);
            soEventInst.MetaData.ServiceProperties.Add("EventName", evnt.WorkflowName);
            soEventInst.MetaData.ServiceProperties.Add("ProcessID", p.ProcessID.ToString());
            soEventInst.MetaData.ServiceProperties.Add("ActivityID", act.ActivityID.ToString());
            if (soEventInst.Properties == null)
            {
                soEventInst.Properties = new Properties();
            }
            foreach (WorkflowProperty prop in GetProperties("eventInstance"))
            {
                soEventInst.Properties.Create(GetProperty(prop.DisplayName, prop.Name, "", prop.Type, prop.SOType, "Workflow"));
            }
            if (p.ProcessDataFields != null)
            {
                foreach (DataField datafield in p.ProcessDataFields)
                {
                    soEventInst.Properties.Create(GetProperty(datafield.DisplayName, datafield.Name, datafield.DisplayName, HelperFunctions.GetDataTypeName(Convert.ToInt32(datafield.Type)), GetSODataTypeName(Convert.ToInt32(datafield.Type)), "ProcInstData"));
                }
            }
            if (p.ProcessXMLFields != null)
            {
                foreach (XMLField xmlfield in p.ProcessXMLFields)
                {
                    soEventInst.Properties.Create(GetXMLProperty(xmlfield.DisplayName, xmlfield.Name, xmlfield.DisplayName, xmlfield.Schema, "ProcInstXML"));
                }
            }
            if (soEventInst.Methods == null)
            {
                soEventInst.Methods = new Methods();
            }
            ReturnProperties returnProperties = new ReturnProperties();
            returnProperties = GetReturnProps("ListEventInstances");
            if (p.ProcessDataFields != null)
            {
                foreach (DataField datafield in p.ProcessDataFields)
                {
                    returnProperties.Add(datafield.Name);
                }
            }
            if (p.ProcessXMLFields != null)
            {
                foreach (XMLField xmlfield in p.ProcessXMLFields)
                {
                    returnProperties.Add(xmlfield.Name);
                }
            }
            soEventInst.Methods.Create(GetMethod("List Event Instances", "ListEventInstances", MethodType.List, null, null, returnProperties));

            return soEventInst;
        }

        /// <summary>
        /// Places report service objects for one process into a folder tree: a folder per p.Folder,
        /// a process folder beneath it, an activity folder per activity, and an Events folder under
        /// each activity. With serviceObj null, all process, activity and event objects are created
        /// and added to the service. With serviceObj given, only the object whose name and type
        /// match is refreshed, and the method returns at that point.
        /// </summary>
        private ServiceInstance DescribeProcess(Process p, ServiceInstance service, ServiceFolders serviceFolders, ServiceObject serviceObj)
        {
            ServiceFolder folder;
            // Folders are looked up by their formatted system name, so processes that share a
            // folder reuse one entry.
            if (serviceFolders.Contains(HelperFunctions.FormatObjectName(p.Folder)))
            {
                folder = serviceFolders[HelperFunctions.FormatObjectName(p.Folder)];
            }
            else
            {
                folder = GetFolder(p.Folder, HelperFunctions.FormatObjectName(p.Folder));
                serviceFolders.Create(folder);
            }
            ServiceFolder processFolder = GetFolder(p.ProcessName, HelperFunctions.FormatObjectName(p.ProcessName));
            // When the process folder already exists, the registered instance is used. Objects are
            // then added to the folder held by the tree rather than to the new copy from
            // GetFolder.
            if (!folder.ServiceFolders.Contains(processFolder))
            {
                folder.ServiceFolders.Create(processFolder);
            }
            else
            {
                processFolder = folder.ServiceFolders[processFolder.Name];
            }
            // The process object is named "Rpt_" plus the formatted full process name. Matching a
            // given serviceObj ignores case and also requires Type "process", so an activity or
            // event with a similar name does not match here.
            string serviceObjectName = "Rpt_" + HelperFunctions.FormatObjectName(p.ProcessFullName);
            if (serviceObj == null || (String.Equals(serviceObjectName, serviceObj.Name, StringComparison.InvariantCultureIgnoreCase) && serviceObj.Type == "process"))
            {
                // Refresh path: the given object gets the current version and active flag, and its
                // process definition is rebuilt. The method then returns without touching
                // activities or events.
                if (serviceObj != null)
                {
                    serviceObj.Version = p.Version.ToString();
                    serviceObj.Active = p.Active;
                    serviceObj = GetProcessObject(serviceObj, p);
                    if (!processFolder.Contains(serviceObj))
                    {
                        processFolder.Add(serviceObj);
                    }
                    return service;
                }
                else
                {
                    ServiceObject soProcInst = new ServiceObject(serviceObjectName);
                    soProcInst.Type = "process";
                    soProcInst.Version = p.Version.ToString();
                    soProcInst.Active = p.Active;

                    soProcInst = GetProcessObject(soProcInst, p);
                    // Any failure while adding the new process object is swallowed, so activities
                    // and events are still described; the activity and event additions below have
                    // no such guard.
                    try
                    {
                        service.ServiceObjects.Create(soProcInst);
                        if (!processFolder.Contains(soProcInst))
                        {
                            processFolder.Add(soProcInst);
                        }
                    }
                    catch { }
                }
            }
            // Activity objects are named "Rpt_" plus the raw activity name. For example, activity
            // "Approve" gives object "Rpt_Approve" in folder "Approve_Activity", with an events
            // folder "Approve_Events".
            foreach (Activity act in p.Activities)
            {
                ServiceFolder actFolder = GetFolder(act.ActivityDisplayName, act.Name + "_Activity");
                serviceObjectName = "Rpt_" + act.Name;
                // When serviceObj is given but is not a matching activity, nothing is added here
                // and the loop goes on to check this activity's events.
                if (serviceObj == null || (String.Equals(serviceObjectName, serviceObj.Name, StringComparison.InvariantCultureIgnoreCase) && serviceObj.Type == "activity"))
                {
                    if (serviceObj != null)
                    {
                        serviceObj.Active = p.Active;
                        serviceObj.Version = p.Version.ToString();

                        if (!processFolder.ServiceFolders.Contains(actFolder))
                        {
                            processFolder.ServiceFolders.Create(actFolder);
                        }
                        else
                        {
                            actFolder = processFolder.ServiceFolders[actFolder.Name];
                        }

                        serviceObj = GetActivityObject(serviceObj, p, act);
                        if (!actFolder.Contains(serviceObj))
                        {
                            actFolder.Add(serviceObj);
                        }

                        return service;
                    }
                    else
                    {
                        if (!processFolder.ServiceFolders.Contains(actFolder))
                        {
                            processFolder.ServiceFolders.Create(actFolder);
                        }
                        else
                        {
                            actFolder = processFolder.ServiceFolders[actFolder.Name];
                        }
                        ServiceObject soAct = new ServiceObject(serviceObjectName);
                        soAct.Active = p.Active;
                        soAct.Version = p.Version.ToString();
                        soAct.Type = "activity";
                        soAct = GetActivityObject(soAct, p, act);
                        service.ServiceObjects.Create(soAct);
                        if (!actFolder.Contains(soAct))
                        {
                            actFolder.Add(soAct);
                        }
                    }
                }
                // A fresh Events folder description is made for each activity; the Contains checks
                // below swap it for the registered folder if the activity already has one.
                ServiceFolder eveFolder = GetFolder("Events", act.Name + "_Events");
                foreach (Event eve in act.Events)
                {
                    serviceObjectName = "Rpt_" + eve.Name;
                    if (serviceObj == null || (String.Equals(serviceObjectName, serviceObj.Name, StringComparison.InvariantCultureIgnoreCase) && serviceObj.Type == "event"))
                    {
                        if (serviceObj != null)
                        {
                            serviceObj.Active = p.Active;
                            serviceObj.Version = p.Version.ToString();
                            // An event refresh never enters the activity branch because its Type
                            // differs, so the activity folder is ensured here before the events
                            // folder is attached to it.
                            if (!processFolder.ServiceFolders.Contains(actFolder))
                            {
                                processFolder.ServiceFolders.Create(actFolder);
                            }
                            else
                            {
                                actFolder = processFolder.ServiceFolders[actFolder.Name];
                            }
                            if (!actFolder.ServiceFolders.Contains(eveFolder))
                            {
                                actFolder.ServiceFolders.Create(eveFolder);
                            }
                            else
                            {
                                eveFolder = actFolder.ServiceFolders[eveFolder.Name];
                            }
                            serviceObj = GetEventObject(serviceObj, p, act, eve);
                            if (!eveFolder.Contains(serviceObj))
                            {
                                eveFolder.Add(serviceObj);
                            }
                            return service;
                        }
                        else
                        {
                            if (!actFolder.ServiceFolders.Contains(eveFolder))
                            {
                                actFolder.ServiceFolders.Create(eveFolder);
                            }
                            else
                            {
                                eveFolder = actFolder.ServiceFolders[eveFolder.Name];
                            }
                            ServiceObject soEvent = new ServiceObject(serviceObjectName);
                            soEvent.Active = p.Active;
                            soEvent.Version = p.Version.ToString();
                            soEvent.Type = "event";
                            soEvent = GetEventObject(soEvent, p, act, eve);
                            service.ServiceObjects.Create(soEvent);
                            if (!eveFolder.Contains(soEvent))
                            {
                                eveFolder.Add(soEvent);
                            }
                        }
                    }
                }
            }
            // Reached when serviceObj is null, or when a given serviceObj matched no process,
            // activity or event. In that second case, only the top and process folders may have
            // been added.
            return service;
        }

        /// <summary>
        /// Ensures the top folder and process folder for a statistics entry exist, using the same
        /// lookup-or-create steps as DescribeProcess, and returns the same service instance.
        /// </summary>
        private ServiceInstance DescribeProcessStatistics(ProcessStatistic ps, ServiceInstance service, ServiceFolders serviceFolders, ServiceObject serviceObj)
        {
            ServiceFolder folder;
            if (serviceFolders.Contains(HelperFunctions.FormatObjectName(ps.Folder)))
            {
                folder = serviceFolders[HelperFunctions.FormatObjectName(ps.Folder)];
            }
            else
            {
                folder = GetFolder(ps.Folder, HelperFunctions.FormatObjectName(ps.Folder));
                serviceFolders.Create(folder);
            }
            ServiceFolder processFolder = GetFolder(ps.ProcessName, HelperFunctions.FormatObjectName(ps.ProcessName));
            if (!folder.ServiceFolders.Contains(processFolder))
            {
                folder.ServiceFolders.Create(processFolder);
            }
            else
            {
                processFolder = folder.ServiceFolders[processFolder.Name];
            }

            return service;
        }
    }    
}
