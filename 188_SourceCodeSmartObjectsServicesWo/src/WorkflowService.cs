/*
 * Exposes workflow server processes and their client events as SmartObject service objects and
 * runs their methods. DescribeSchema checks the three settings that GetConfigSection registers,
 * then either discovers every process definition or refreshes the objects that already exist.
 * DescribeProcess, GetProcessObject and GetWorklistItemObject build the objects, folders and
 * methods from small factory helpers. Execute rereads the settings and dispatches each object by
 * its Type service property to StartProcess, LoadWorklistItem, ListWorklistItems,
 * ActionWorklistItem or the comment and attachment handlers, leaving a DataTable in
 * ServicePackage.ResultTable. Property metadata written at describe time tells the execute methods
 * where each input value belongs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Xml.Schema;
using System.Xml.Serialization;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects.Extend;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Data.SmartObjectsClient;
using SourceCode.Data;
using SourceCode.Workflow.Client;

namespace SourceCode.SmartObjects.Services.Workflow
{
    #region WorkflowService

    /// <summary>
    /// Hosted service assembly. The SmartObject runtime calls GetConfigSection, DescribeSchema and
    /// Execute on it, and the host calls Init and Unload through IHostableType. DescribeSchema and
    /// Execute each fill the connection fields from ServiceConfiguration before using them, so
    /// neither depends on the other having run on the same instance.
    /// </summary>
    public class WorkflowService : ServiceAssemblyBase, IHostableType
    {
        /// <summary>
        /// Static, so every instance of this class shares it. Init sets it and Unload clears it.
        /// GetViewFlowValue dereferences it, so it must be set before any ViewFlow value is built.
        /// </summary>
        internal static IServerMarshaling ServerMarshalling;
        /// <summary>
        /// Connection settings for the workflow server. Only ConnectionString is set, from the
        /// 'Workflow Server' configuration value. The same object is passed to the Process,
        /// WorklistItem, comment and attachment helpers this class creates.
        /// </summary>
        private ConnectionSetup _connSetup = new ConnectionSetup();
        /// <summary>
        /// Data-access settings for the log database. HelperFunctions.CreateDacSettings builds them
        /// from the 'Workflow LogDB Connection String' value, and they are handed to the process
        /// and worklist helpers.
        /// </summary>
        private SourceCode.Data.DacSettings _workflowLogDBDacSettings;
        /// <summary>
        /// Data-access settings built from 'Workflow DB Connection String'. They are passed only to
        /// the Processes and Process helpers, not to the worklist helpers.
        /// </summary>
        private SourceCode.Data.DacSettings _workflowDBDacSettings;
        // Definistion for identity service
        private IIdentityService _identityService;
        /// <summary>
        /// Service authentication user name. It is passed to the process and worklist helpers, and
        /// in Execute it is resolved through the identity service for comments and attachments. It
        /// stays empty until DescribeSchema or Execute assigns it.
        /// </summary>
        private string _impersonateUser = "";

        #region WorkflowService

        /// <summary>
        /// Does no setup; all configuration is read when DescribeSchema or Execute runs.
        /// </summary>
        public WorkflowService() { }

        #endregion

        #region Extend

        /// <summary>
        /// Left empty. The extended-object metadata is assembled inside DescribeSchema instead, and
        /// only when no service objects exist yet.
        /// </summary>
        public override void Extend() { }

        #endregion

        #region DescribeSchema

        /// <summary>
        /// Builds or refreshes the service schema. Any failed check or exception gives an
        /// empty-string return, IsSuccessful false and an error message. Null is returned once the
        /// schema has been written to Service. Each configuration value is checked for null before
        /// ToString is called on it.
        /// </summary>
        public override string DescribeSchema()
        {

            // Name and metadata come from resource strings and are set first, so they stay in
            // place even when a later check returns early.
            Service.Name = Resources.svcName;
            Service.MetaData.DisplayName = Resources.svcDisplayName;
            Service.MetaData.Description = Resources.svcDescription;

            #region Service Configuration Validation

            // sfs collects every folder built during discovery or refresh. It is assigned to
            // Service only after all processes are described.
            ServiceConfiguration sc = Service.ServiceConfiguration;
            ServiceFolders sfs = new ServiceFolders();

            // Checks run in a fixed order: server value present, non-empty, parseable, then
            // reachable. The first failure stops the method, so the fields set by later checks
            // stay unassigned.
            if (sc["Workflow Server"] == null)
            {
                ServicePackage.IsSuccessful = false;
                ServicePackage.ServiceMessages.Add(new ServiceMessage("Workflow server name must be set.", MessageSeverity.Error));
                return "";
            }
            else
            {
                if (String.IsNullOrEmpty(sc["Workflow Server"].ToString()))
                {
                    ServicePackage.IsSuccessful = false;
                    ServicePackage.ServiceMessages.Add(new ServiceMessage("Workflow server Connection string must be set.", MessageSeverity.Error));
                    return "";
                }
                else
                {
                    try
                    {
                        // The builder exists only so that a malformed string throws here. The
                        // parser's message is then reported through exInvalidConnectionString. The
                        // builder itself is not kept.
                        SCConnectionStringBuilder connBuilder = new SCConnectionStringBuilder(sc["Workflow Server"].ToString());
                    }
                    catch (Exception ex)
                    {
                        ServicePackage.IsSuccessful = false;
                        ServicePackage.ServiceMessages.Add(
                            new ServiceMessage(String.Format(Resources.exInvalidConnectionString, ex.Message)));
                        return "";
                    }

                    // Live connection test: a successful Open shows the server can be reached. The
                    // finally block closes and disposes the connection whether Open succeeded or
                    // threw.
                    SourceCode.Workflow.Client.Connection con = new SourceCode.Workflow.Client.Connection();
                    try
                    {
                        SourceCode.Workflow.Client.ConnectionSetup csWorkflow = new ConnectionSetup();
                        csWorkflow.ConnectionString = sc["Workflow Server"].ToString();
                        // csWorkflow is used only for this test. _connSetup receives the same
                        // string further down, once the test has passed.
                        con.Open(csWorkflow);
                    }
                    catch (Exception)
                    {
                        ServicePackage.IsSuccessful = false;
                        ServicePackage.ServiceMessages.Add(
                            new ServiceMessage(String.Format(Resources.exNoConnection, sc["Workflow Server"].ToString()),
                                               MessageSeverity.Error));
                        return "";
                    }

                    finally
                    {
                        con.Close();
                        con.Dispose();
                        con = null;
                    }

                    // Stored only after both parsing and the connection test succeed. The
                    // Processes and Process objects created below read it.
                    _connSetup.ConnectionString = sc["Workflow Server"].ToString();
                }
            }

            // Both database strings are required. A missing key and an empty value fail the same
            // way, with the same message.
            if (sc["Workflow LogDB Connection String"] == null)
            {
                ServicePackage.IsSuccessful = false;
                ServicePackage.ServiceMessages.Add(new ServiceMessage("Workflow log database connection must be set.", MessageSeverity.Error));
                return "";
            }
            else
            {
                if (string.IsNullOrEmpty(sc["Workflow LogDB Connection String"].ToString()))
                {
                    ServicePackage.IsSuccessful = false;
                    ServicePackage.ServiceMessages.Add(new ServiceMessage("Workflow log database connection must be set.", MessageSeverity.Error));
                    return "";
                }
                // Kept in a field because the discovery helpers below need the same settings.
                // Execute rebuilds it from configuration before use.
                _workflowLogDBDacSettings = HelperFunctions.CreateDacSettings(sc["Workflow LogDB Connection String"].ToString());
            }

            if (sc["Workflow DB Connection String"] == null)
            {
                ServicePackage.IsSuccessful = false;
                ServicePackage.ServiceMessages.Add(new ServiceMessage("Workflow database connection must be set.", MessageSeverity.Error));
                return "";
            }
            else
            {
                if (string.IsNullOrEmpty(sc["Workflow DB Connection String"].ToString()))
                {
                    ServicePackage.IsSuccessful = false;
                    ServicePackage.ServiceMessages.Add(new ServiceMessage("Workflow database connection must be set.", MessageSeverity.Error));
                    return "";
                }
                _workflowDBDacSettings = HelperFunctions.CreateDacSettings(sc["Workflow DB Connection String"].ToString());
            }

            // Read from the service authentication user name. This is the identity the process and
            // worklist helpers receive from here on.
            _impersonateUser = Service.ServiceConfiguration.ServiceAuthentication.UserName;

            #endregion

            try
            {
                // An empty ServiceObjects collection means a first describe: every process
                // definition is discovered and the extend metadata is built. Otherwise only the
                // objects already present are refreshed, each looked up by its stored
                // ProcessFullName.
                if (Service.ServiceObjects.Count == 0)
                {

                    #region Get Processes from Workflow Engine

                    // Lists the process definitions on the server. Each one goes to
                    // DescribeProcess with no existing object, so DescribeProcess creates the
                    // process object and one object per client event.
                    Processes procs = new Processes(_workflowLogDBDacSettings, _connSetup, _workflowDBDacSettings, _impersonateUser);

                    foreach (Process proc in procs.GetProcessDefinitions())
                    {
                        // DescribeProcess returns the service instance it receives, so this
                        // assignment leaves Service as the same instance.
                        Service = DescribeProcess(proc, Service, sfs, null);
                    }

                    #endregion

                    #region Extended Objects

                    // The extend metadata describes two base objects, 'process' and 'client'.
                    // Their properties are all read-only, and their methods mirror the ones
                    // generated per process and per client event.
                    ServiceExtend extend = new ServiceExtend();

                    #region Extended Processes

                    ExtendObjects extendObjects = new ExtendObjects();

                    // The property list comes from GetProperties('process'), the same list
                    // GetProcessObject adds to every process object, so the extend object and the
                    // generated objects share property names.
                    ExtendObject procInst = new ExtendObject("process");
                    procInst.Type = "process";
                    ExtendProperties extendProps = new ExtendProperties();
                    WorkflowProperties procInstProps = GetProperties("process");
                    foreach (WorkflowProperty prop in procInstProps)
                    {
                        Property soProp = GetProperty(prop.DisplayName, prop.Name, "", prop.Type, prop.SOType, "Workflow");
                        ExtendProperty extendProp = new ExtendProperty(soProp.Name, soProp.SoType, soProp.MetaData);
                        extendProp.ExtendType = ExtendType.ReadOnly; // Set to read-only since we do not support SAVE on this object.
                        procInst.ExtendProperties.Add(extendProp);
                    }

                    // Mirrors the StartProcess method built in GetProcessObject: Folio and
                    // Priority in; ProcessInstanceID, Folio and Priority out. The per-process data
                    // and XML fields are not included.
                    ExtendMethod extendStart = new ExtendMethod("StartProcess", true);
                    extendStart.Type = MethodType.Create;
                    extendStart.MetaData.DisplayName = "Start Process";
                    extendStart.ExtendInputProperties.Add("Folio");
                    extendStart.ExtendInputProperties.Add("Priority");
                    extendStart.ExtendInputProperties.ExtendTypes.Add(ExtendType.ReadOnly); // Set to read-only since these properties will be use to start the process and not available on return.
                    extendStart.ExtendReturnProperties.Add("ProcessInstanceID");
                    extendStart.ExtendReturnProperties.Add("Folio");
                    extendStart.ExtendReturnProperties.Add("Priority");
                    extendStart.ExtendReturnProperties.ExtendTypes.Add(ExtendType.ReadOnly); // Set to read-only since these properties will be use to start the process and not available on return.
                    procInst.ExtendMethods.Add(extendStart);

                    extendObjects.Add(procInst);

                    #endregion

                    #region Extended Worklist Items

                    // The worklist-item extend object uses the 'event' property list, the same
                    // list GetWorklistItemObject adds to each client-event object.
                    ExtendObject wlItem = new ExtendObject("client");
                    wlItem.Type = "client";
                    extendProps = new ExtendProperties();
                    WorkflowProperties wlProps = GetProperties("event");
                    foreach (WorkflowProperty prop in wlProps)
                    {
                        Property soProp = GetProperty(prop.DisplayName, prop.Name, "", prop.Type, prop.SOType, "Workflow");
                        ExtendProperty extendProp = new ExtendProperty(soProp.Name, soProp.SoType, soProp.MetaData);
                        extendProp.ExtendType = ExtendType.ReadOnly; // Set to read-only since we do not support SAVE on this object.
                        wlItem.ExtendProperties.Add(extendProp);
                    }

                    // Returns every event property. SerialNumber is both its only input and its
                    // only required property, matching the generated LoadWorklistItem method.
                    ExtendMethod extendWLLoad = new ExtendMethod("LoadWorklistItem", true);
                    extendWLLoad.Type = MethodType.Read;
                    extendWLLoad.MetaData.DisplayName = "Load Worklist Item";
                    extendWLLoad.ExtendInputProperties.Add("SerialNumber");
                    foreach (WorkflowProperty prop in wlProps)
                    {
                        extendWLLoad.ExtendReturnProperties.Add(prop.Name);
                    }
                    extendWLLoad.ExtendReturnProperties.ExtendTypes.Add(ExtendType.ReadOnly); // Set to read-only since these properties will be use to start the process and not available on return.

                    // SerialNumber is required so a load cannot be called without it.
                    // LoadWorklistItem also throws when the value is null.
                    extendWLLoad.ExtendValidation.ExtendRequiredProperties.Add("SerialNumber");

                    wlItem.ExtendMethods.Add(extendWLLoad);

                    // 'ListWorkListItems', with a capital L in 'List', is the exact string
                    // Execute's switch matches and the system name GetWorklistItemObject
                    // generates. All three must stay spelled alike.
                    ExtendMethod extendWLList = new ExtendMethod("ListWorkListItems", true);
                    extendWLList.Type = MethodType.List;
                    extendWLList.MetaData.DisplayName = "List Worklist Items";
                    foreach (WorkflowProperty prop in wlProps)
                    {
                        extendWLList.ExtendReturnProperties.Add(prop.Name);
                    }
                    extendWLList.ExtendReturnProperties.ExtendTypes.Add(ExtendType.ReadOnly); // Set to read-only since these properties will be use to start the process and not available on return.
                    wlItem.ExtendMethods.Add(extendWLList);

                    // Execute-type extend method keyed on SerialNumber, which is its input, its
                    // return and its required property. This is the same shape as the action and
                    // FinishWorklistItem methods built for each client event.
                    ExtendMethod extendFinishWLItem = new ExtendMethod("", false);
                    extendFinishWLItem.Type = MethodType.Execute;
                    extendFinishWLItem.ExtendInputProperties.Add("SerialNumber");
                    extendFinishWLItem.ExtendInputProperties.ExtendTypes.Add(ExtendType.ReadOnly);
                    extendFinishWLItem.ExtendReturnProperties.Add("SerialNumber");
                    extendFinishWLItem.ExtendReturnProperties.ExtendTypes.Add(ExtendType.ReadOnly);
                    extendFinishWLItem.ExtendValidation.ExtendRequiredProperties.Add("SerialNumber");
                    wlItem.ExtendMethods.Add(extendFinishWLItem);

                    extendObjects.Add(wlItem);

                    #endregion

                    // Assigned only on the first-describe path. A refresh leaves any existing
                    // ServiceExtend as it is.
                    extend.ExtendObjects = extendObjects;

                    Service.ServiceExtend = extend;

                    #endregion

                }
                else
                {
                    // Refresh path: a new Process is loaded by the object's stored
                    // ProcessFullName. A ProcSetID of 0 or less is taken as not found, and that
                    // object is left untouched.
                    foreach (ServiceObject so in Service.ServiceObjects)
                    {
                        Process proc = new Process(_connSetup, _workflowLogDBDacSettings, _workflowDBDacSettings, _impersonateUser);
                        proc.GetProcess(so.MetaData.ServiceProperties["ProcessFullName"].ToString());
                        if (proc.ProcSetID > 0)
                        {
                            // Passing the existing object makes DescribeProcess update only the
                            // object that matches it and return at that match.
                            Service = DescribeProcess(proc, Service, sfs, so);
                        }
                    }
                }

                // Set service folders after they have been populated.
                Service.ServiceFolders = sfs;

                #region Comments

                // Comment and attachment objects are described after the process folders are in
                // place. They receive the same folder collection.
                WorkflowComments.DescribeSchema(Service, sfs);

                #endregion

                #region Attachments

                WorkflowAttachments.DescribeSchema(Service, sfs);

                #endregion


            }
            catch (Exception ex)
            {
                // Any exception during discovery, including one from the comment or attachment
                // describers, becomes a single error message and an empty-string return.
                this.ServicePackage.IsSuccessful = false;
                this.ServicePackage.ServiceMessages.Add(new ServiceMessage("Workflow SO Service: " + ex.Message, MessageSeverity.Error));
                return "";
            }


            // Null signals success here; every failure path above returns an empty string instead.
            return null;
        }

        #endregion

        #region GetConfigSection

        /// <summary>
        /// Registers the three configuration keys that DescribeSchema and Execute read by exact
        /// name. Renaming one here without renaming it in those readers makes them see null.
        /// </summary>
        public override string GetConfigSection()
        {
            // Create content for the Configuration Section!

            Service.ServiceConfiguration.Add("Workflow Server", true, "", true);
            Service.ServiceConfiguration.Add("Workflow LogDB Connection String", true, "", true);
            Service.ServiceConfiguration.Add("Workflow DB Connection String", true, "", true);

            return base.GetConfigSection();
        }

        #endregion

        #region Execute

        /// <summary>
        /// Runs the requested methods. Configuration is reread on every call, so the fields do not
        /// depend on DescribeSchema having run on this instance. Each object is dispatched on its
        /// lower-cased Type service property; a Type matching no case leaves dt as it was.
        /// </summary>
        public override void Execute()
        {
            // Declared outside the loop, so each object's table replaces the previous one.
            // ResultTable and IsSuccessful are written after every object.
            DataTable dt = null;

            ServiceConfiguration sc = Service.ServiceConfiguration;
            // Unlike DescribeSchema, no null checks happen here. A missing key makes ToString
            // throw before any object is processed.
            _connSetup.ConnectionString = sc["Workflow Server"].ToString();
            _workflowLogDBDacSettings = HelperFunctions.CreateDacSettings(sc["Workflow LogDB Connection String"].ToString());
            _workflowDBDacSettings = HelperFunctions.CreateDacSettings(sc["Workflow DB Connection String"].ToString());
            _impersonateUser = Service.ServiceConfiguration.ServiceAuthentication.UserName;

            foreach (ServiceObject so in Service.ServiceObjects)
            {
                // The Type values come from the metadata that GetProcessObject and
                // GetWorklistItemObject write ('Process' and 'ClientEvent'). Lower-casing them
                // lets the cases be written in lower case.
                switch (so.MetaData.ServiceProperties["Type"].ToString().ToLower())
                {
                    #region Processes

                    case "process":
                        {
                            foreach (Method method in so.Methods)
                            {
                                // Only StartProcess is supported on process objects. Any other
                                // method name throws, which ends Execute before ResultTable is set
                                // for this object.
                                switch (method.Name)
                                {
                                    case "StartProcess":
                                        dt = StartProcess(so);
                                        break;
                                    default:
                                        // Throw Exception
                                        throw new Exception("Method '" + method.Name +
                                                            "' not implemented for service object type Process.");
                                }
                            }
                        }
                        break;
                    #endregion

                    #region Client Events

                    case "clientevent":
                        // Load and List are matched by method name. Every other method name is
                        // treated as a workflow action on the worklist item.
                        foreach (Method method in so.Methods)
                        {
                            switch (method.Name)
                            {
                                case "LoadWorklistItem":
                                    dt = LoadWorklistItem(so);
                                    break;
                                case "ListWorkListItems":
                                    dt = ListWorklistItems(so);
                                    try
                                    {
                                        // Filters by the first method's SqlFilter. If filtering
                                        // throws, the exception is swallowed and dt keeps the
                                        // unfiltered list.
                                        dt = ApplyFilter(dt, so.Methods[0].SqlFilter);
                                    }
                                    catch { }
                                    break;
                                default:
                                    // Passes the display name, not the system name, as the action
                                    // to perform. GetWorklistItemObject sets that display name to
                                    // the workflow action's DisplayName, while the system name was
                                    // passed through FormatObjectName.
                                    dt = ActionWorklistItem(so, method.MetaData.DisplayName);
                                    break;
                            }
                        }
                        break;
                    #endregion

                    #region Comments

                    case "workflowcomment":
                        foreach (Method method in so.Methods)
                        {
                            // Base-class query state is reset before each comment call, so the
                            // handler starts with IsSqlExecute false and SqlQueryExecute null.
                            IsSqlExecute = false;
                            SqlQueryExecute = null;
                            WorkflowComments comments = new WorkflowComments(_connSetup);
                            // The impersonated user name is resolved to an identity through the
                            // service that Init obtained. If Init has not run, _identityService is
                            // null and this call throws.
                            comments.Execute(this, _identityService.GetIdentityFromName(new FQName(_impersonateUser), IdentityType.User, null), method.Name);
                            try
                            {
                                // The handler's table is read back from ServicePackage.ResultTable
                                // and filtered. A filter failure is swallowed, and the unfiltered
                                // table is kept.
                                dt = ServicePackage.ResultTable;
                                dt = ApplyFilter(dt, so.Methods[0].SqlFilter);
                            }
                            catch { }
                        }
                        break;
                    #endregion

                    #region Attachments

                    case "workflowattachment":
                        foreach (Method method in so.Methods)
                        {
                            // Only SqlQueryExecute is reset before each attachment call.
                            // IsSqlExecute keeps whatever value it had.
                            SqlQueryExecute = null;
                            WorkflowAttachments attachments = new WorkflowAttachments(_connSetup);
                            attachments.Execute(this, _identityService.GetIdentityFromName(new FQName(_impersonateUser), IdentityType.User, null), method.Name);
                            try
                            {
                                dt = ServicePackage.ResultTable;
                                dt = ApplyFilter(dt, so.Methods[0].SqlFilter);
                            }
                            catch { }
                        }
                        break;
                    #endregion

                }

                // Written per object, so with several objects the package ends up holding the last
                // object's table.
                ServicePackage.ResultTable = dt;
                ServicePackage.IsSuccessful = true;
            }
        }

        #endregion

        #region GetProcessObject

        /// <summary>
        /// Fills an existing or new process object. It adds the service properties that Execute and
        /// the refresh path read back, the standard process properties, one property per process
        /// data field and XML field, and a single StartProcess method. The same object is returned.
        /// </summary>
        private ServiceObject GetProcessObject(ServiceObject soProcInst, Process p)
        {

            #region So MetaData
            soProcInst.MetaData.DisplayName = p.Name;
            soProcInst.MetaData.Description = "";
            // Execute switches on 'Type', and the refresh path reads 'ProcessFullName'. These keys
            // must keep these exact names.
            soProcInst.MetaData.ServiceProperties.Add("Type", "Process");
            soProcInst.MetaData.ServiceProperties.Add("ProcessFullName", p.FullName);
            soProcInst.MetaData.ServiceProperties.Add("Version", p.Version);
            soProcInst.MetaData.ServiceProperties.Add("ProcessID", p.ProcessID);
            #endregion

            #region Properties

            // Created only when missing, so an existing property collection receives the new
            // properties.
            if (soProcInst.Properties == null)
            {
                soProcInst.Properties = new SourceCode.SmartObjects.Services.ServiceSDK.Objects.Properties();
            }

            // The standard process properties are tagged 'Workflow'. StartProcess therefore skips
            // them when it collects data fields to send.
            WorkflowProperties procInstProps = GetProperties("process");
            foreach (WorkflowProperty prop in procInstProps)
            {
                soProcInst.Properties.Add(GetProperty(prop.DisplayName, prop.Name, "", prop.Type, prop.SOType, "Workflow"));
            }


            // Add Data fields as properties
            foreach (DataField field in p.ProcessDataFields)
            {
                // Each data field gets the system name FormatObjectName(name) + '_ProcDataField'
                // and keeps its raw name as WorkflowName. The workflow type number picks both the
                // .NET type name and the SoType. For example, a field 'Amount' of type 3 becomes a
                // System.Decimal property with SoType.Decimal, tagged ProcInstData.
                soProcInst.Properties.Add(GetProperty(field.Name + " Process Data Field", HelperFunctions.FormatObjectName(field.Name) + "_ProcDataField", field.Name, GetDataTypeName(Convert.ToInt32(field.Type)), GetSODataTypeName(Convert.ToInt32(field.Type)), "ProcInstData"));
            }

            foreach (XMLField field in p.ProcessXMLFields)
            {
                // XML fields carry their schema into an XmlProperty and are tagged ProcInstXML.
                // StartProcess uses that tag to collect their XPaths.
                soProcInst.Properties.Add(GetXMLProperty(field.Name + " Process XML Field", HelperFunctions.FormatObjectName(field.Name) + "_ProcXMLField", field.Name, field.Schema, "ProcInstXML"));
            }

            #endregion

            #region Methods

            if (soProcInst.Methods == null)
            {
                soProcInst.Methods = new Methods();
            }

            // Inputs and returns list the same field property names, built with the same suffixes
            // as the properties above. A differing suffix would point the method at a property
            // that does not exist on the object.
            InputProperties inputProps = new InputProperties();
            inputProps.Add("Folio");
            inputProps.Add("Priority");
            foreach (DataField field in p.ProcessDataFields)
            {
                inputProps.Add(HelperFunctions.FormatObjectName(field.Name) + "_ProcDataField");
            }
            foreach (XMLField field in p.ProcessXMLFields)
            {
                inputProps.Add(HelperFunctions.FormatObjectName(field.Name) + "_ProcXMLField");
            }

            ReturnProperties returnProps = new ReturnProperties();
            returnProps.Add("ProcessInstanceID");
            returnProps.Add("Folio");
            returnProps.Add("Priority");
            foreach (DataField field in p.ProcessDataFields)
            {
                returnProps.Add(HelperFunctions.FormatObjectName(field.Name) + "_ProcDataField");
            }
            foreach (XMLField field in p.ProcessXMLFields)
            {
                returnProps.Add(HelperFunctions.FormatObjectName(field.Name) + "_ProcXMLField");
            }

            // Null required properties leave Validation unset in GetMethod, so StartProcess has no
            // required inputs.
            soProcInst.Methods.Add(GetMethod("Start Process", "StartProcess", MethodType.Create, null, inputProps, returnProps));

            #endregion

            return soProcInst;
        }

        #endregion

        #region GetWorklistItemObject

        /// <summary>
        /// Fills a client-event object from one worklist item template. It writes the identity
        /// metadata that ListWorklistItems reads, the event properties and four groups of field
        /// properties. It then adds a Load method, a List method, and either one Execute method per
        /// workflow action or a single FinishWorklistItem method.
        /// </summary>
        private ServiceObject GetWorklistItemObject(ServiceObject soClientEvent, Process p, WorklistItem wi)
        {

            #region So MetaData

            // Joins the activity display name and the event name with a space. For example,
            // 'Approve' and 'Review' give 'Approve Review'.
            soClientEvent.MetaData.DisplayName = string.Format("{0} {1}", wi.ActivityDisplayName, wi.EventName);
            soClientEvent.MetaData.Description = "";
            soClientEvent.MetaData.ServiceProperties.Add("Type", "ClientEvent");
            soClientEvent.MetaData.ServiceProperties.Add("ProcessFullName", p.FullName);
            soClientEvent.MetaData.ServiceProperties.Add("Version", p.Version);
            soClientEvent.MetaData.ServiceProperties.Add("ProcessID", p.ProcessID);
            soClientEvent.MetaData.ServiceProperties.Add("EventID", wi.EventID);
            soClientEvent.MetaData.ServiceProperties.Add("ActivityID", wi.ActivityID);
            soClientEvent.MetaData.ServiceProperties.Add("ActivityName", wi.ActivityName);
            soClientEvent.MetaData.ServiceProperties.Add("EventName", wi.EventName);
            soClientEvent.MetaData.ServiceProperties.Add("ActivityDisplayName", wi.ActivityDisplayName);
            
            #endregion

            #region Properties

            if (soClientEvent.Properties == null)
            {
                soClientEvent.Properties = new SourceCode.SmartObjects.Services.ServiceSDK.Objects.Properties();
            }

            // Event properties are tagged 'Workflow', so ActionWorklistItem's routing passes them
            // by and never sends them to the server.
            WorkflowProperties wlProps = GetProperties("event");
            foreach (WorkflowProperty prop in wlProps)
            {
                soClientEvent.Properties.Add(GetProperty(prop.DisplayName, prop.Name, "", prop.Type, prop.SOType, "Workflow"));
            }

            // Add Process Data fields as properties
            foreach (DataField field in wi.ProcessDataFields)
            {
                soClientEvent.Properties.Add(GetProperty(field.Name + " Process Data Field", HelperFunctions.FormatObjectName(field.Name) + "_ProcDataField", field.Name, GetDataTypeName(Convert.ToInt32(field.Type)), GetSODataTypeName(Convert.ToInt32(field.Type)), "ProcInstData"));
            }

            // Add Activity Data fields as properties
            foreach (DataField field in wi.ActivityDataFields)
            {
                // Activity data fields use the suffix '_ActDataField' and the tag ActInstDestData.
                // ActionWorklistItem routes that tag to the item's ActivityDataFields.
                soClientEvent.Properties.Add(GetProperty(field.Name + " Activity Data Field", HelperFunctions.FormatObjectName(field.Name) + "_ActDataField", field.Name, GetDataTypeName(Convert.ToInt32(field.Type)), GetSODataTypeName(Convert.ToInt32(field.Type)), "ActInstDestData"));
            }

            // Add Process XML Fields as properties
            foreach (XMLField field in wi.ProcessXMLFields)
            {
                soClientEvent.Properties.Add(GetXMLProperty(field.Name + " Process XML Field", HelperFunctions.FormatObjectName(field.Name) + "_ProcXMLField", field.Name, field.Schema, "ProcInstXML"));
            }

            // Add Activity XML Fields as properties
            foreach (XMLField field in wi.ActivityXMLFields)
            {
                soClientEvent.Properties.Add(GetXMLProperty(field.Name + " Activity XML Field", HelperFunctions.FormatObjectName(field.Name) + "_ActXMLField", field.Name, field.Schema, "ActInstDestXML"));
            }

            #endregion

            #region Methods

            if (soClientEvent.Methods == null)
            {
                soClientEvent.Methods = new Methods();
            }

            InputProperties inputProps = new InputProperties();
            // SerialNumber identifies the item. It is the load method's only input and its only
            // required property.
            inputProps.Add("SerialNumber");

            RequiredProperties requiredProps = new RequiredProperties();
            requiredProps.Add("SerialNumber");

            // Starts from GetReturnProps('LoadWorklistItem'), the fixed list that also decides
            // LoadWorklistItem's columns, then appends the field property names.
            ReturnProperties returnProps = GetReturnProps("LoadWorklistItem");
            foreach (DataField field in wi.ProcessDataFields)
            {
                returnProps.Add(HelperFunctions.FormatObjectName(field.Name) + "_ProcDataField");
            }
            foreach (DataField field in wi.ActivityDataFields)
            {
                returnProps.Add(HelperFunctions.FormatObjectName(field.Name) + "_ActDataField");
            }
            foreach (XMLField field in wi.ProcessXMLFields)
            {
                returnProps.Add(HelperFunctions.FormatObjectName(field.Name) + "_ProcXMLField");
            }
            foreach (XMLField field in wi.ActivityXMLFields)
            {
                returnProps.Add(HelperFunctions.FormatObjectName(field.Name) + "_ActXMLField");
            }

            soClientEvent.Methods.Add(GetMethod("Load Worklist Item", "LoadWorklistItem", MethodType.Read, requiredProps, inputProps, returnProps));

            // Starts from the 'ListWorklistItems' list, which has no Actions entry. The process
            // XML returns here come from p.ProcessXMLFields.
            returnProps = GetReturnProps("ListWorklistItems");
            foreach (DataField field in wi.ProcessDataFields)
            {
                returnProps.Add(HelperFunctions.FormatObjectName(field.Name) + "_ProcDataField");
            }
            foreach (DataField field in wi.ActivityDataFields)
            {
                returnProps.Add(HelperFunctions.FormatObjectName(field.Name) + "_ActDataField");
            }
            foreach (XMLField field in p.ProcessXMLFields)
            {
                returnProps.Add(HelperFunctions.FormatObjectName(field.Name) + "_ProcXMLField");
            }

            // No inputs and no required properties. Execute narrows the list afterwards with
            // ApplyFilter and the first method's SqlFilter.
            soClientEvent.Methods.Add(GetMethod("List Worklist Items", "ListWorkListItems", MethodType.List, null, null, returnProps));

            // Each workflow action becomes its own Execute method. Its system name is
            // FormatObjectName(action.Name) and its display name is action.DisplayName, which
            // Execute passes to WorklistItem.Action. With no actions, one FinishWorklistItem
            // method is generated instead.
            if (wi.Actions != null && wi.Actions.Count > 0)
            {
                foreach (Action action in wi.Actions)
                {
                    // New collections are created for each action, because GetMethod stores the
                    // collection references it receives rather than copies.
                    inputProps = new InputProperties();
                    inputProps.Add("SerialNumber");
                    foreach (DataField field in wi.ProcessDataFields)
                    {
                        inputProps.Add(HelperFunctions.FormatObjectName(field.Name) + "_ProcDataField");
                    }
                    foreach (DataField field in wi.ActivityDataFields)
                    {
                        inputProps.Add(HelperFunctions.FormatObjectName(field.Name) + "_ActDataField");
                    }
                    foreach (XMLField field in p.ProcessXMLFields)
                    {
                        inputProps.Add(HelperFunctions.FormatObjectName(field.Name) + "_ProcXMLField");
                    }
                    foreach (XMLField field in wi.ActivityXMLFields)
                    {
                        inputProps.Add(HelperFunctions.FormatObjectName(field.Name) + "_ActXMLField");
                    }

                    // Returns mirror the inputs: SerialNumber first, then the same field names in
                    // the same order.
                    returnProps = new ReturnProperties();
                    returnProps.Add("SerialNumber");
                    foreach (DataField field in wi.ProcessDataFields)
                    {
                        returnProps.Add(HelperFunctions.FormatObjectName(field.Name) + "_ProcDataField");
                    }
                    foreach (DataField field in wi.ActivityDataFields)
                    {
                        returnProps.Add(HelperFunctions.FormatObjectName(field.Name) + "_ActDataField");
                    }
                    foreach (XMLField field in p.ProcessXMLFields)
                    {
                        returnProps.Add(HelperFunctions.FormatObjectName(field.Name) + "_ProcXMLField");
                    }
                    foreach (XMLField field in wi.ActivityXMLFields)
                    {
                        returnProps.Add(HelperFunctions.FormatObjectName(field.Name) + "_ActXMLField");
                    }

                    requiredProps = new RequiredProperties();
                    requiredProps.Add("SerialNumber");

                    soClientEvent.Methods.Add(GetMethod(action.DisplayName, HelperFunctions.FormatObjectName(action.Name), MethodType.Execute, requiredProps, inputProps, returnProps));
                }
            }
            else
            {
                // The finish method takes and returns SerialNumber plus the process and activity
                // data fields. XML fields are not included on this path.
                inputProps = new InputProperties();
                inputProps.Add("SerialNumber");
                foreach (DataField field in wi.ProcessDataFields)
                {
                    inputProps.Add(HelperFunctions.FormatObjectName(field.Name) + "_ProcDataField");
                }
                foreach (DataField field in wi.ActivityDataFields)
                {
                    inputProps.Add(HelperFunctions.FormatObjectName(field.Name) + "_ActDataField");
                }

                returnProps = new ReturnProperties();
                returnProps.Add("SerialNumber");
                foreach (DataField field in wi.ProcessDataFields)
                {
                    returnProps.Add(HelperFunctions.FormatObjectName(field.Name) + "_ProcDataField");
                }
                foreach (DataField field in wi.ActivityDataFields)
                {
                    returnProps.Add(HelperFunctions.FormatObjectName(field.Name) + "_ActDataField");
                }

                requiredProps = new RequiredProperties();
                requiredProps.Add("SerialNumber");

                soClientEvent.Methods.Add(GetMethod("Finish Worklist Item", "FinishWorklistItem", MethodType.Execute, requiredProps, inputProps, returnProps));

            }

            #endregion            

            return soClientEvent;
        }

        #endregion

        #region DescribeProcess

        /// <summary>
        /// Places a process's objects in folders and creates or updates them. With serviceObj null,
        /// it creates the process object and one object per client event. With serviceObj set, it
        /// updates only the object whose name and type match, and returns at that match. A
        /// non-matching object is left unchanged.
        /// </summary>
        private ServiceInstance DescribeProcess(Process p, ServiceInstance service, ServiceFolders serviceFolders, ServiceObject serviceObj)
        {
            // The process folder is reused when one with the same name already exists, so repeated
            // calls for the same process share it.
            ServiceFolder processFolder = GetFolder(p.FullName, HelperFunctions.FormatObjectName(p.FullName));
            if (!serviceFolders.Contains(processFolder.Name))
            {
                serviceFolders.Create(processFolder);
            }
            else
            {
                processFolder = serviceFolders[processFolder.Name];
            }

            string serviceObjName = HelperFunctions.FormatObjectName(p.FullName);
            // Names are compared case-insensitively against FormatObjectName(p.FullName). The type
            // check keeps a client-event object whose name happens to match from being treated as
            // the process object.
            if (serviceObj == null
                ||
                (string.Equals(serviceObjName, serviceObj.Name, StringComparison.InvariantCultureIgnoreCase)
                &&
                serviceObj.Type.ToLower() == "process"))
            {

                #region Process Instance

                ServiceFolder procInstFolder = GetFolder("Process", "Process");
                if (!processFolder.ServiceFolders.Contains(procInstFolder.Name))
                {
                    processFolder.ServiceFolders.Create(procInstFolder);
                }
                else
                {
                    procInstFolder = processFolder.ServiceFolders[procInstFolder.Name];
                }

                if (serviceObj != null)
                {
                    // Refresh: the existing object is refilled and its Version and Active are
                    // updated. It is not created again in ServiceObjects; it is only added to the
                    // folder if it is absent there.
                    serviceObj = GetProcessObject(serviceObj, p);
                    serviceObj.Version = p.Version.ToString();
                    serviceObj.Active = p.Active;
                    if (!procInstFolder.Contains(serviceObj.Name))
                    {
                        procInstFolder.Add(serviceObj);
                    }
                    
                    return service;
                }
                else
                {

                    // Object Type 'process' is what the refresh branch compares. It is separate
                    // from the 'Type' service property that GetProcessObject sets.
                    ServiceObject soProcInst = new ServiceObject(serviceObjName);
                    soProcInst.Type = "process";
                    soProcInst = GetProcessObject(soProcInst, p);

                    soProcInst.Version = p.Version.ToString();
                    soProcInst.Active = p.Active;

                    service.ServiceObjects.Create(soProcInst);

                    if (!procInstFolder.Contains(soProcInst.Name))
                    {
                        procInstFolder.Add(soProcInst);
                    }

                }

                #endregion

            }

            #region Client Event

            // Reached only when serviceObj is null or did not match the process object, because
            // the match above returns early.
            WorklistItems events = p.GetClientEvents();
            ServiceFolder eventFolder = GetFolder("Client Events", "ClientEvents");
            
            foreach (WorklistItem client in events)
            {
                // The object name is FormatObjectName applied to FullName_ActivityName_EventName.
                // For example, FullName 'P', activity 'Approve' and event 'Review' give
                // FormatObjectName('P_Approve_Review').
                serviceObjName = HelperFunctions.FormatObjectName(string.Format("{0}_{1}_{2}", p.FullName, client.ActivityName, client.EventName));
                if (serviceObj == null
                    ||
                    (string.Equals(serviceObjName, serviceObj.Name, StringComparison.InvariantCultureIgnoreCase)
                    &&
                    serviceObj.Type.ToLower() == "client"))
                {
                    // The 'ClientEvents' folder is created under the process folder on first use
                    // and reused afterwards.
                    if (events.Count > 0)
                    {
                        if (!processFolder.ServiceFolders.Contains(eventFolder))
                        {
                            processFolder.ServiceFolders.Create(eventFolder);
                        }
                        else
                        {
                            eventFolder = processFolder.ServiceFolders[eventFolder.Name];
                        }
                    }

                    if (serviceObj != null)
                    {
                        // Refresh of a client-event object: as with the process object, it is
                        // updated in place and the method returns.
                        serviceObj = GetWorklistItemObject(serviceObj, p, client);
                        serviceObj.Version = p.Version.ToString();
                        serviceObj.Active = p.Active;
                        if (!eventFolder.Contains(serviceObj.Name))
                        {
                            eventFolder.Add(serviceObj);
                        }
                        return service;
                    }
                    else
                    {
                        // Version and Active are set before GetWorklistItemObject here, and after
                        // GetProcessObject in the process branch. Neither fill method touches
                        // those two values, so the order gives the same result.
                        ServiceObject soClientEvent = new ServiceObject(serviceObjName);
                        soClientEvent.Type = "client";
                        soClientEvent.Version = p.Version.ToString();
                        soClientEvent.Active = p.Active;
                        soClientEvent = GetWorklistItemObject(soClientEvent, p, client);
                        service.ServiceObjects.Create(soClientEvent);

                        if (!eventFolder.Contains(soClientEvent.Name))
                        {
                            eventFolder.Add(soClientEvent);
                        }
                    }
                }
            }

            #endregion

           
            // Finaly Return!
            return service;
        }

        #endregion

        #region GetProperties

        /// <summary>
        /// Fixed property list for each object kind: 'process' has 11 entries and 'event' has 17.
        /// Any other kind gives an empty list. Each entry holds a display name, a system name, a
        /// .NET type name and an SoType.
        /// </summary>
        private WorkflowProperties GetProperties(string objectType)
        {
            WorkflowProperties props = new WorkflowProperties();

            switch (objectType)
            {
                case "process":
                    props.Add(new WorkflowProperty("Name", "Name", "System.String", SoType.Text));
                    props.Add(new WorkflowProperty("Expected Duration", "ExpectedDuration", "System.Int32", SoType.Number));
                    props.Add(new WorkflowProperty("Folio", "Folio", "System.String", SoType.Text));
                    props.Add(new WorkflowProperty("Full Name", "FullName", "System.String", SoType.Text));
                    props.Add(new WorkflowProperty("Process Instance ID", "ProcessInstanceID", "System.Int32", SoType.Number));
                    props.Add(new WorkflowProperty("Priority", "Priority", "System.Int32", SoType.Number));
                    props.Add(new WorkflowProperty("Originator", "Originator", "System.String", SoType.Text));
                    props.Add(new WorkflowProperty("Status", "Status", "System.String", SoType.Text));
                    props.Add(new WorkflowProperty("Start Date", "StartDate", "System.DateTime", SoType.DateTime));
                    props.Add(new WorkflowProperty("Finish Date", "FinishDate", "System.DateTime", SoType.DateTime));
                    props.Add(new WorkflowProperty("View Flow", "ViewFlow", "System.String", SoType.Text));
                    break;
                case "event":
                    props.Add(new WorkflowProperty("Worklist Item ID", "WorklistItemID", "System.Int32", SoType.Number));
                    props.Add(new WorkflowProperty("Process Instance ID", "ProcessInstanceID", "System.Int32", SoType.Number));
                    props.Add(new WorkflowProperty("Activity Instance Destination ID", "ActivityInstanceDestinationID", "System.Int32", SoType.Number));
                    props.Add(new WorkflowProperty("Event Instance ID", "EventInstanceID", "System.Int32", SoType.Number));
                    props.Add(new WorkflowProperty("Event Name", "EventName", "System.String", SoType.Text));
                    props.Add(new WorkflowProperty("Activity Name", "ActivityName", "System.String", SoType.Text));
                    props.Add(new WorkflowProperty("Activity Display Name", "ActivityDisplayName", "System.String", SoType.Text));
                    props.Add(new WorkflowProperty("Worklist Item URL", "WorklistItemURL", "System.String", SoType.Text));
                    props.Add(new WorkflowProperty("Serial Number", "SerialNumber", "System.String", SoType.Text));
                    props.Add(new WorkflowProperty("Process Folio", "ProcessFolio", "System.String", SoType.Text));
                    props.Add(new WorkflowProperty("Start Date", "StartDate", "System.DateTime", SoType.DateTime));
                    props.Add(new WorkflowProperty("Status", "Status", "System.String", SoType.Text));
                    props.Add(new WorkflowProperty("Event Description", "EventDescription", "System.String", SoType.Text));
                    props.Add(new WorkflowProperty("Expected Duration", "ExpectedDuration", "System.Int32", SoType.Number));
                    props.Add(new WorkflowProperty("Priority", "Priority", "System.Int32", SoType.Number));
                    // Memo type, because LoadWorklistItem fills Actions with an XML list of action
                    // names.
                    props.Add(new WorkflowProperty("Actions", "Actions", "System.String", SoType.Memo));
                    props.Add(new WorkflowProperty("View Flow", "ViewFlow", "System.String", SoType.Text));
                    break;
            }

            return props;

        }

        #endregion

        #region GetProperty - Overload

        /// <summary>
        /// Builds a scalar property whose metadata records WorkflowFieldType, the source tag, and
        /// WorkflowName, the raw workflow field name (empty for the fixed properties). StartProcess
        /// and ActionWorklistItem read both keys on every property, so every property needs them.
        /// </summary>
        private Property GetProperty(string displayName, string systemName, string workflowName, string type, SoType soType, string source)
        {
            MetaData md = new MetaData();
            md.ServiceProperties.Add("WorkflowFieldType", source);
            md.ServiceProperties.Add("WorkflowName", workflowName);
            md.DisplayName = displayName;

            Property p = new Property(systemName, type, soType, md);
            p.ExtendType = "default";
            return p;
        }

        #endregion

        #region GetXMLProperty - Overload

        /// <summary>
        /// Same metadata as GetProperty, but it creates an XmlProperty that carries the field's
        /// schema. The execute methods cast properties with an XML tag back to XmlProperty to read
        /// their XPaths.
        /// </summary>
        private Property GetXMLProperty(string displayName, string systemName, string workflowName, XmlSchema schema, string source)
        {
            MetaData md = new MetaData();
            md.ServiceProperties.Add("WorkflowFieldType", source);
            md.ServiceProperties.Add("WorkflowName", workflowName);
            md.DisplayName = displayName;

            Property p = new XmlProperty(systemName, md, schema);
            p.ExtendType = "default";
            return p;
        }

        #endregion

        #region GetFolder - Overload

        /// <summary>
        /// Folder with only a system name and a display name. Callers find and compare folders by
        /// that system name.
        /// </summary>
        private ServiceFolder GetFolder(string displayName, string systemName)
        {
            MetaData md = new MetaData();
            md.DisplayName = displayName;
            ServiceFolder sf = new ServiceFolder(systemName, md);
            return sf;
        }

        #endregion

        #region GetMethod - Overload

        /// <summary>
        /// Null collections are skipped, leaving the Method's own defaults. A non-null collection
        /// is assigned by reference.
        /// </summary>
        private Method GetMethod(string displayName, string systemName, MethodType type, RequiredProperties reqProps, InputProperties InputProperties, ReturnProperties ReturnProperties)
        {
            Method m = new Method();
            m.Name = systemName;
            m.MetaData.DisplayName = displayName;
            m.Type = type;
            if (reqProps != null)
            {
                m.Validation = new Validation(reqProps);
            }
            if (InputProperties != null)
            {
                m.InputProperties = InputProperties;
            }
            if (ReturnProperties != null)
            {
                m.ReturnProperties = ReturnProperties;
            }

            return m;
        }

        #endregion

        #region GetDataTypeName

        /// <summary>
        /// Maps workflow type numbers 1 to 7 to .NET type names. Any other number, including 0,
        /// becomes System.String. GetWorkflowDataType is its inverse, and GetSODataTypeName gives
        /// the matching SoType.
        /// </summary>
        private string GetDataTypeName(int workflowDataType)
        {
            switch (workflowDataType)
            {
                case 1: return "System.Boolean";
                case 2: return "System.DateTime";
                case 3: return "System.Decimal";
                case 4: return "System.Double";
                case 5: return "System.Int32";
                case 6: return "System.Int64";
                case 7: return "System.String";
                default: return "System.String";
            }

        }
        #endregion

        #region GetWorkflowDataType

        /// <summary>
        /// Turns a property's .NET type name back into the workflow number; an unknown name maps to
        /// 7, the string type. Round trip example: 6 gives 'System.Int64', which gives 6 again.
        /// </summary>
        private byte GetWorkflowDataType(string type)
        {
            switch (type)
            {
                case "System.Boolean":
                    return 1;
                case "System.DateTime":
                    return 2;
                case "System.Decimal":
                    return 3;
                case "System.Double":
                    return 4;
                case "System.Int32":
                    return 5;
                case "System.Int64":
                    return 6;
                case "System.String":
                    return 7;
                default:
                    return 7;
            }
        }

        #endregion

        #region GetSODataTypeName

        /// <summary>
        /// Coarser than GetDataTypeName: 3 and 4 both become Decimal, and 5 and 6 both become
        /// Number. The SoType alone therefore cannot tell Double from Decimal or Int32 from Int64.
        /// </summary>
        private SoType GetSODataTypeName(int workflowDataType)
        {
            switch (workflowDataType)
            {
                case 1: return SoType.YesNo;
                case 2: return SoType.DateTime;
                case 3: return SoType.Decimal;
                case 4: return SoType.Decimal;
                case 5: return SoType.Number;
                case 6: return SoType.Number;
                case 7: return SoType.Text;
                default: return SoType.Text;
            }

        }
        #endregion

        #region StartProcess

        /// <summary>
        /// Starts a process instance from the object's property values and returns a one-row table.
        /// When the returned ProcessInstanceID is 0 or less, the table has columns but no rows. It
        /// also writes ProcessInstanceID, Folio and Priority back onto the object's properties.
        /// </summary>
        private DataTable StartProcess(ServiceObject so)
        {
            // The table is named after the service object, as is every result table built in this
            // class.
            DataTable dt = new DataTable(so.Name);

            ServiceConfiguration sc = this.Service.ServiceConfiguration;
            DataFields dfs = new DataFields();
            XMLFields xmlFields = new XMLFields();

            foreach (Property prop in so.Properties)
            {
                // Only properties tagged ProcInstData become data fields. The fixed 'Workflow'
                // properties and the XML properties are skipped by this test.
                if (prop.MetaData.ServiceProperties["WorkflowFieldType"].ToString().ToLower() == "procinstdata")
                {
                    DataField field = new DataField();
                    field.WorkflowName = prop.MetaData.ServiceProperties["WorkflowName"].ToString();
                    field.Name = prop.Name;
                    field.Type = GetWorkflowDataType(prop.Type.ToString());

                    // Check to see if null, this could be since a property is set to non-required.
                    if (prop.Value != null)
                    {
                        //Fix to prevent 0 and 1 to be passed to the Workflow Server, as it does not support it.
                        if (prop.Type == "System.Boolean")
                        {
                            // Boolean values are normalised to 'True' or 'False': '1' gives 'True'
                            // and 'FALSE' gives 'False', while 'yes' throws. A null value skips
                            // the field entirely, so it is not sent.
                            switch (prop.Value.ToString().ToLower())
                            {
                                case "0": field.Value = "False"; break;
                                case "1": field.Value = "True"; break;
                                case "false": field.Value = "False"; break;
                                case "true": field.Value = "True"; break;
                                default: throw new Exception("A valid entry for the property " + field.Name + "must be provided.");
                            }
                            dfs.Add(field);
                        }
                        else
                        {
                            field.Value = prop.Value.ToString();
                            dfs.Add(field);
                        }
                    }
                }

                if (prop.MetaData.ServiceProperties["WorkflowFieldType"].ToString().ToLower() == "procinstxml")
                {
                    XMLField field = new XMLField();
                    // The cast relies on GetXMLProperty having created every ProcInstXML property
                    // as an XmlProperty. Only the XPaths are sent, with no separate value.
                    XmlProperty xmlProp = (XmlProperty)prop;
                    field.WorkflowName = xmlProp.MetaData.ServiceProperties["WorkflowName"].ToString();
                    field.Name = xmlProp.Name;
                    field.XPaths = xmlProp.XPaths;
                    xmlFields.Add(field);
                }
            }

            string folio = "";
            // Folio and Priority are optional: a missing or null value gives an empty string and 0
            // respectively.
            if (so.Properties.Contains("Folio"))
            {
                if (so.Properties["Folio"].Value != null)
                {
                    folio = so.Properties["Folio"].Value.ToString();
                }
            }

            int priority = 0;
            if (so.Properties.Contains("Priority"))
            {
                if (so.Properties["Priority"].Value != null)
                {
                    // int.Parse throws on a non-numeric priority such as 'high'.
                    priority = int.Parse(so.Properties["Priority"].Value.ToString());
                }
            }

            // Priority values above 2 are rejected. Going by the message, 0 means high and 2 means
            // low.
            if (priority > 2)
            {
                throw new Exception("Please provide a valid priority between 0 and 2. 0 = High. 2 = Low.");
            }


            int procVersion = 0;
            if (so.MetaData.ServiceProperties.Contains("Version"))
            {
                // Version comes from the 'Version' service property written at describe time;
                // without it, 0 is passed.
                procVersion = int.Parse(so.MetaData.ServiceProperties["Version"].ToString());
            }
            else
            {
                procVersion = 0;
            }

            string procFullName = "";
            if (so.MetaData.ServiceProperties.Contains("ProcessFullName"))
            {
                procFullName = so.MetaData.ServiceProperties["ProcessFullName"].ToString();
            }

            // Every input is set on a new Process before StartProcess runs. StartProcess returns
            // the started instance, which feeds the result below.
            Process proc = new Process(_connSetup, _workflowLogDBDacSettings, _workflowDBDacSettings, _impersonateUser);
            proc.FullName = procFullName;
            proc.Version = procVersion;
            proc.Priority = priority;
            proc.Folio = folio;
            proc.ProcessDataFields = dfs;
            proc.ProcessXMLFields = xmlFields;
            ProcessInstance procInst = proc.StartProcess();

            // A column is added only for those of the three properties that the object defines.
            // The row below fills only columns that exist.
            if (so.Properties.Contains("ProcessInstanceID"))
            {
                so.Properties["ProcessInstanceID"].Value = procInst.ProcessInstanceID;
                dt.Columns.Add(new DataColumn("ProcessInstanceID", typeof(int)));
            }
            if (so.Properties.Contains("Folio"))
            {
                so.Properties["Folio"].Value = procInst.Folio;
                dt.Columns.Add(new DataColumn("Folio", typeof(string)));
            }
            if (so.Properties.Contains("Priority"))
            {
                so.Properties["Priority"].Value = procInst.Priority;
                dt.Columns.Add(new DataColumn("Priority", typeof(int)));
            }

            // Data-field columns use the raw field names returned by the instance, not the
            // suffixed property names used for inputs.
            foreach (DataField field in procInst.DataFields)
            {
                string type = GetDataTypeName(Convert.ToInt32(field.Type));
                // Column types come from GetDataTypeName, and Type.GetType resolves these System
                // type names. For example, type 5 gives an Int32 column.
                dt.Columns.Add(new DataColumn(field.Name, Type.GetType(type)));
            }

            foreach (XMLField xfield in procInst.XMLFields)
            {
                dt.Columns.Add(new DataColumn(xfield.Name, typeof(string)));
            }

            // An id of 0 or less adds no row, so callers receive an empty table rather than an
            // exception.
            if (procInst.ProcessInstanceID > 0)
            {
                DataRow row = dt.NewRow();

                if (row.Table.Columns.Contains("ProcessInstanceID"))
                {
                    row["ProcessInstanceID"] = procInst.ProcessInstanceID;
                }
                if (row.Table.Columns.Contains("Folio"))
                {
                    row["Folio"] = procInst.Folio;
                }
                if (row.Table.Columns.Contains("Priority"))
                {
                    row["Priority"] = procInst.Priority;
                }

                foreach (DataField field in procInst.DataFields)
                {
                    row[field.Name] = field.Value;
                }

                foreach (XMLField xfield in procInst.XMLFields)
                {
                    row[xfield.Name] = xfield.Value;
                }

                dt.Rows.Add(row);
            }

            return dt;

        }

        #endregion

        #region LoadProcessInstance

        /// <summary>
        /// Loads one process instance by ProcessInstanceID and returns one row. The row holds the
        /// fixed process columns that the first method also returns, plus one column per data
        /// field. A non-numeric ProcessInstanceID makes Int32.Parse throw.
        /// </summary>
        private DataTable LoadProcessInstance(ServiceObject so)
        {
            DataTable dtProcInst = new DataTable(so.Name);

            ProcessInstance procInst = new ProcessInstance(Service.ServiceConfiguration["Workflow LogDB Connection String"].ToString());
            procInst.ProcessInstanceID = Int32.Parse(so.Properties["ProcessInstanceID"].Value.ToString());
            procInst.Load();
            // ViewFlow is built by GetViewFlowValue rather than loaded, so it needs the
            // ServerMarshalling set by Init.
            procInst.ViewFlow = GetViewFlowValue(procInst.ProcessInstanceID);

            DataFields dfs = procInst.DataFields;
            ReturnProperties procInstProps = GetReturnProps("LoadProcInst");

            // Fixed columns are limited to names that appear both in the 'LoadProcInst' list and
            // in the first method's return properties.
            foreach (string procProp in procInstProps)
            {
                //Only add columns set in procinst return properties from SmartObject Method, by settings metadata.
                if (so.Methods[0].ReturnProperties.Contains(procProp))
                {
                    DataColumn column = new DataColumn(procProp);
                    dtProcInst.Columns.Add(column);
                }
            }

            foreach (DataField dataField in dfs)
            {
                DataColumn column = new DataColumn(HelperFunctions.FormatObjectName(dataField.Name));
                dtProcInst.Columns.Add(column);
            }

            if (procInst != null)
            {
                DataRow row = dtProcInst.NewRow();

                //Dynamically update the row, to load only columns that exists as DataTable columns.
                foreach (string procProp in procInstProps)
                {
                    if (so.Methods[0].ReturnProperties.Contains(procProp))
                    {
                        // Values are read by reflection, matching each return property name to a
                        // public property of the same name on ProcessInstance. A name with no such
                        // property leaves its cell DBNull.
                        System.Reflection.PropertyInfo pi = procInst.GetType().GetProperty(procProp);
                        if (pi != null)
                        {
                            row[procProp] = pi.GetValue(procInst, null);
                        }
                    }
                }

                foreach (DataField dataField in dfs)
                {
                    row[HelperFunctions.FormatObjectName(dataField.Name)] = dataField.Value;
                }

                dtProcInst.Rows.Add(row);
            }
            return dtProcInst;
        }

        #endregion

        #region LoadWorklistItem

        /// <summary>
        /// Loads one worklist item by SerialNumber into a one-row table. It holds the fixed columns
        /// filtered by the first method's returns, then one column per process or activity data
        /// field and XML field, named with FormatObjectName of each field name.
        /// </summary>
        private DataTable LoadWorklistItem(ServiceObject so)
        {
            DataTable dtWorkItem = new DataTable(so.Name);
            ServiceConfiguration sc = this.Service.ServiceConfiguration;

            WorklistItem wlItem = null;

            wlItem = new WorklistItem(_connSetup, _workflowLogDBDacSettings, _impersonateUser);
            // A null SerialNumber throws here. An empty string passes this check and goes on to
            // Load.
            if (so.Properties["SerialNumber"].Value == null)
            {
                throw new Exception("Could not load worklist item, SerialNumber property not set.");
            }
            wlItem.SerialNumber = so.Properties["SerialNumber"].Value.ToString();
            wlItem.Load();
            // ViewFlow is built from the ProcessInstanceID that Load fills, so Load must run
            // first.
            wlItem.ViewFlow = GetViewFlowValue(wlItem.ProcessInstanceID);
            // Field collections are taken after Load, so they hold the loaded values.
            DataFields pdfs = wlItem.ProcessDataFields;
            DataFields adfs = wlItem.ActivityDataFields;
            XMLFields pxfs = wlItem.ProcessXMLFields;
            XMLFields axfs = wlItem.ActivityXMLFields;
            ReturnProperties wlProps = GetReturnProps("LoadWorklistItem");

            foreach (string wlProp in wlProps)
            {
                //Only add columns set in procinst return properties from SmartObject Method, by settings metadata.
                if (so.Methods[0].ReturnProperties.Contains(wlProp))
                {
                    DataColumn column = new DataColumn(wlProp);
                    dtWorkItem.Columns.Add(column);
                }
            }

            // Field columns are added without a name check. Two fields whose formatted names
            // coincide make Columns.Add throw.
            foreach (DataField dataField in pdfs)
            {
                DataColumn column = new DataColumn(HelperFunctions.FormatObjectName(dataField.Name));
                dtWorkItem.Columns.Add(column);
            }

            foreach (DataField dataField in adfs)
            {
                DataColumn column = new DataColumn(HelperFunctions.FormatObjectName(dataField.Name));
                dtWorkItem.Columns.Add(column);
            }

            foreach (XMLField xmlField in pxfs)
            {
                DataColumn column = new DataColumn(HelperFunctions.FormatObjectName(xmlField.Name));
                dtWorkItem.Columns.Add(column);
            }

            foreach (XMLField xmlField in axfs)
            {
                DataColumn column = new DataColumn(HelperFunctions.FormatObjectName(xmlField.Name));
                dtWorkItem.Columns.Add(column);
            }

            if (wlItem != null)
            {
                DataRow row = dtWorkItem.NewRow();

                foreach (string wlProp in wlProps)
                {
                    if (wlProp == "Actions")
                    {
                        // Actions is not read by reflection; it is built as XML from the action
                        // names. For example, actions Approve and Reject give
                        // '<root><action>Approve</action><action>Reject</action></root>'.
                        StringBuilder xmlActions = new StringBuilder("<root>");

                        foreach (Action action in wlItem.Actions)
                        {
                            xmlActions.Append("<action>" + action.Name + "</action>");
                        }

                        xmlActions.Append("</root>");
                        row["Actions"] = xmlActions;

                    }
                    else if (so.Methods[0].ReturnProperties.Contains(wlProp))
                    {
                        System.Reflection.PropertyInfo pi = wlItem.GetType().GetProperty(wlProp);
                        if (pi != null)
                        {
                            row[wlProp] = pi.GetValue(wlItem, null);
                        }
                    }
                }

                foreach (DataField dataField in pdfs)
                {
                    row[HelperFunctions.FormatObjectName(dataField.Name)] = dataField.Value;
                }

                foreach (DataField dataField in adfs)
                {
                    row[HelperFunctions.FormatObjectName(dataField.Name)] = dataField.Value;
                }

                foreach (XMLField xmlField in pxfs)
                {
                    row[HelperFunctions.FormatObjectName(xmlField.Name)] = xmlField.Value;
                }

                foreach (XMLField xmlField in axfs)
                {
                    row[HelperFunctions.FormatObjectName(xmlField.Name)] = xmlField.Value;
                }

                dtWorkItem.Rows.Add(row);
            }
            return dtWorkItem;
        }

        #endregion

        #region ListWorklistItems

        /// <summary>
        /// Lists every worklist item for the object's process, activity and event, which
        /// GetWorklistItemObject stored as service properties. Columns are the typed fixed columns
        /// filtered by the first method's returns, plus the union of all items' field columns. Each
        /// item gives one row.
        /// </summary>
        private DataTable ListWorklistItems(ServiceObject so)
        {

            DataTable dtWorkItem = new DataTable(so.Name);
            ServiceConfiguration sc = this.Service.ServiceConfiguration;

            WorklistItems wlItems = null;

            wlItems = new WorklistItems(_connSetup, _workflowLogDBDacSettings, _impersonateUser);
            // All three service properties must be present; GetWorklistItemObject writes them on
            // each client-event object.
            wlItems.GetWorklistItems(so.MetaData.ServiceProperties["ProcessFullName"].ToString(), so.MetaData.ServiceProperties["ActivityName"].ToString(), so.MetaData.ServiceProperties["EventName"].ToString());
            ReturnProperties wlProps = GetReturnProps("ListWorklistItems");

            List<Property> dataTableProps = GetDataTableReturnProps("ListWorklistItems");

            foreach (Property dataTableProp in dataTableProps)
            {
                //Only add columns set in procinst return properties from SmartObject Method, by settings metadata.
                if (so.Methods[0].ReturnProperties.Contains(dataTableProp.Name))
                {
                    // Type.GetType on the names from GetDataTableReturnProps gives typed columns
                    // here, for example StartDate as DateTime. LoadWorklistItem's fixed columns
                    // are untyped.
                    DataColumn column = new DataColumn(dataTableProp.Name, Type.GetType(dataTableProp.Type));
                    dtWorkItem.Columns.Add(column);
                }
            }

            if (wlItems != null)
            {
                // All items are scanned for columns before any row is built, so every row can hold
                // the union of field columns.
                foreach (WorklistItem wlItem in wlItems)
                {
                    foreach (DataField dataField in wlItem.ProcessDataFields)
                    {
                        //Prevent adding duplicated columns if more than one item is in the collection.
                        //ex: two users are assigned to the same activity, since every worklist item is created for each user.
                        if (!dtWorkItem.Columns.Contains(HelperFunctions.FormatObjectName(dataField.Name)))
                        {
                            DataColumn column = new DataColumn(HelperFunctions.FormatObjectName(dataField.Name));
                            dtWorkItem.Columns.Add(column);
                        }
                    }

                    foreach (DataField dataField in wlItem.ActivityDataFields)
                    {
                        //Prevent adding duplicated columns if more than one item is in the collection.
                        //ex: two users are assigned to the same activity, since every worklist item is created for each user.
                        if (!dtWorkItem.Columns.Contains(HelperFunctions.FormatObjectName(dataField.Name)))
                        {
                            DataColumn column = new DataColumn(HelperFunctions.FormatObjectName(dataField.Name));
                            dtWorkItem.Columns.Add(column);
                        }
                    }

                    foreach (XMLField xmlField in wlItem.ProcessXMLFields)
                    {
                        //Prevent adding duplicated columns if more than one item is in the collection.
                        //ex: two users are assigned to the same activity, since every worklist item is created for each user.
                        if (!dtWorkItem.Columns.Contains(HelperFunctions.FormatObjectName(xmlField.Name)))
                        {
                            DataColumn column = new DataColumn(HelperFunctions.FormatObjectName(xmlField.Name));
                            dtWorkItem.Columns.Add(column);
                        }
                    }


                    foreach (XMLField xmlField in wlItem.ActivityXMLFields)
                    {
                        //Prevent adding duplicated columns if more than one item is in the collection.
                        //ex: two users are assigned to the same activity, since every worklist item is created for each user.
                        if (!dtWorkItem.Columns.Contains(HelperFunctions.FormatObjectName(xmlField.Name)))
                        {
                            DataColumn column = new DataColumn(HelperFunctions.FormatObjectName(xmlField.Name));
                            dtWorkItem.Columns.Add(column);
                        }
                    }
                }
            }


            if (wlItems != null)
            {
                foreach (WorklistItem wlItem in wlItems)
                {
                    // One row per item. A field that this item lacks leaves its cell DBNull,
                    // because the field loops fill only columns that exist.
                    DataRow row = dtWorkItem.NewRow();

                    //Dynamically update the row, to load only columns that exists as DataTable columns.
                    foreach (string wlProp in wlProps)
                    {
                        // A cell is written only when the name is in the method's returns and
                        // WorklistItem has a public property of that name.
                        if (so.Methods[0].ReturnProperties.Contains(wlProp))
                        {
                            System.Reflection.PropertyInfo pi = wlItem.GetType().GetProperty(wlProp);
                            if (pi != null)
                            {
                                if (!string.Equals(wlProp, "ViewFlow", StringComparison.OrdinalIgnoreCase))
                                {
                                    row[wlProp] = pi.GetValue(wlItem, null);
                                }
                                else
                                {
                                    // ViewFlow is not read from the item but built from the
                                    // item's own ProcessInstanceID.
                                    row[wlProp] = GetViewFlowValue(wlItem.ProcessInstanceID);
                                }
                            }
                        }
                    }

                    foreach (DataField dataField in wlItem.ProcessDataFields)
                    {
                        if (dtWorkItem.Columns.Contains(HelperFunctions.FormatObjectName(dataField.Name)))
                        {
                            row[HelperFunctions.FormatObjectName(dataField.Name)] = dataField.Value;
                        }
                    }

                    foreach (DataField dataField in wlItem.ActivityDataFields)
                    {
                        if (dtWorkItem.Columns.Contains(HelperFunctions.FormatObjectName(dataField.Name)))
                        {
                            row[HelperFunctions.FormatObjectName(dataField.Name)] = dataField.Value;
                        }
                    }

                    foreach (XMLField xmlField in wlItem.ProcessXMLFields)
                    {
                        if (dtWorkItem.Columns.Contains(HelperFunctions.FormatObjectName(xmlField.Name)))
                        {
                            row[HelperFunctions.FormatObjectName(xmlField.Name)] = xmlField.Value;
                        }
                    }

                    foreach (XMLField xmlField in wlItem.ActivityXMLFields)
                    {
                        if (dtWorkItem.Columns.Contains(HelperFunctions.FormatObjectName(xmlField.Name)))
                        {
                            row[HelperFunctions.FormatObjectName(xmlField.Name)] = xmlField.Value;
                        }
                    }

                    dtWorkItem.Rows.Add(row);
                }
            }


            return dtWorkItem;
        }

        #endregion

        #region ActionWorklistItem

        /// <summary>
        /// Performs one workflow action on the item named by SerialNumber, sending the object's
        /// data and XML property values. It returns one row with SerialNumber and the item's field
        /// values after the action.
        /// </summary>
        private DataTable ActionWorklistItem(ServiceObject so, string methodName)
        {
            DataTable dtWorkItem = new DataTable(so.Name);

            ServiceConfiguration sc = this.Service.ServiceConfiguration;
            WorklistItem wlItem = null;

            wlItem = new WorklistItem(_connSetup, _workflowLogDBDacSettings, _impersonateUser);
            // A null SerialNumber and an empty one throw the same message before anything is sent.
            if (so.Properties["SerialNumber"].Value == null)
            {
                throw new Exception("SerialNumber property not set.");
            }
            else
            {
                if (so.Properties["SerialNumber"].Value.ToString() == string.Empty)
                {
                    throw new Exception("SerialNumber property not set.");
                }
            }
            
            wlItem.SerialNumber = so.Properties["SerialNumber"].Value.ToString();

            foreach (Property prop in so.Properties)
            {
                // Routes each property by its WorkflowFieldType tag. ProcInstData and
                // ActInstDestData become data fields on the process or activity collection, and
                // ProcInstXML and ActInstDestXML become XML fields. The fixed 'Workflow'
                // properties fall to default and are not sent.
                switch (prop.MetaData.ServiceProperties["WorkflowFieldType"].ToString().ToLower())
                {
                    case "procinstdata":
                        // Name is the property's suffixed system name, for example ending in
                        // '_ProcDataField'. WorkflowName, set below, carries the raw workflow
                        // field name.
                        DataField field = new DataField();
                        field.Name = prop.Name;
                        field.Type = GetWorkflowDataType(prop.Type.ToString());

                        // Check to see if null, this could be since a property is set to non-required.
                        if (prop.Value != null)
                        {
                            //Fix to prevent 0 and 1 to be passed to the Workflow Server, as it does not support it.
                            if (prop.Type == "System.Boolean")
                            {
                                switch (prop.Value.ToString().ToLower())
                                {
                                    case "0": field.Value = "False"; break;
                                    case "1": field.Value = "True"; break;
                                    case "false": field.Value = "False"; break;
                                    case "true": field.Value = "True"; break;
                                    default: throw new Exception("A valid entry for the property " + field.Name + "must be provided.");
                                }
                            }
                            else
                            {
                                field.Value = prop.Value.ToString();
                            }
                        }
                        else
                        {
                            // Unlike StartProcess, a null value is still sent here, as an empty
                            // string.
                            field.Value = "";
                        }
                        field.WorkflowName = prop.MetaData.ServiceProperties["WorkflowName"].ToString();
                        wlItem.ProcessDataFields.Add(field);
                        break;
                    case "actinstdestdata":
                        DataField field2 = new DataField();
                        field2.Name = prop.Name;
                        field2.Type = GetWorkflowDataType(prop.Type.ToString());

                        // Check to see if null, this could be since a property is set to non-required.
                        if (prop.Value != null)
                        {
                            //Fix to prevent 0 and 1 to be passed to the Workflow Server, as it does not support it.
                            if (prop.Type == "System.Boolean")
                            {
                                switch (prop.Value.ToString().ToLower())
                                {
                                    case "0": field2.Value = "False"; break;
                                    case "1": field2.Value = "True"; break;
                                    case "false": field2.Value = "False"; break;
                                    case "true": field2.Value = "True"; break;
                                    default: throw new Exception("A valid entry for the property " + field2.Name + "must be provided.");
                                }
                            }
                            else
                            {
                                field2.Value = prop.Value.ToString();
                            }
                        }
                        else
                        {
                            field2.Value = "";
                        }
                        field2.WorkflowName = prop.MetaData.ServiceProperties["WorkflowName"].ToString();
                        wlItem.ActivityDataFields.Add(field2);
                        break;
                    case "procinstxml":
                        XMLField xmlField = new XMLField();
                        XmlProperty xmlProp = (XmlProperty)prop;
                        xmlField.WorkflowName = xmlProp.MetaData.ServiceProperties["WorkflowName"].ToString();
                        xmlField.Name = xmlProp.Name;
                        xmlField.XPaths = xmlProp.XPaths;
                        wlItem.ProcessXMLFields.Add(xmlField);
                        break;
                    case "actinstdestxml":
                        XMLField xmlField2 = new XMLField();
                        XmlProperty xmlProp2 = (XmlProperty)prop;
                        xmlField2.WorkflowName = xmlProp2.MetaData.ServiceProperties["WorkflowName"].ToString();
                        xmlField2.Name = xmlProp2.Name;
                        xmlField2.XPaths = xmlProp2.XPaths;
                        wlItem.ActivityXMLFields.Add(xmlField2);
                        break;
                    default:
                        break;
                }
            }

            // methodName is the display name passed from Execute. For a generated action method,
            // that is the workflow action's DisplayName.
            wlItem.Action(methodName);

            // The collections are read again after Action, so the returned row reflects what the
            // WorklistItem holds once the action has run.
            DataFields dfs = wlItem.ProcessDataFields;
            DataFields adfs = wlItem.ActivityDataFields;
            XMLFields pxfs = wlItem.ProcessXMLFields;
            XMLFields axfs = wlItem.ActivityXMLFields;

            // SerialNumber is the only fixed column. Its value is read by reflection from the
            // WorklistItem's SerialNumber property.
            ReturnProperties wlProps = new ReturnProperties();
            wlProps.Add("SerialNumber");

            foreach (string wlProp in wlProps)
            {
                DataColumn column = new DataColumn(wlProp);
                dtWorkItem.Columns.Add(column);
            }

            foreach (DataField dataField in dfs)
            {
                DataColumn column = new DataColumn(HelperFunctions.FormatObjectName(dataField.Name));
                dtWorkItem.Columns.Add(column);
            }

            foreach (DataField dataField in adfs)
            {
                DataColumn column = new DataColumn(HelperFunctions.FormatObjectName(dataField.Name));
                dtWorkItem.Columns.Add(column);
            }

            foreach (XMLField xmlField in pxfs)
            {
                DataColumn column = new DataColumn(HelperFunctions.FormatObjectName(xmlField.Name));
                dtWorkItem.Columns.Add(column);
            }

            foreach (XMLField xmlField in axfs)
            {
                DataColumn column = new DataColumn(HelperFunctions.FormatObjectName(xmlField.Name));
                dtWorkItem.Columns.Add(column);
            }

            if (wlItem != null)
            {
                DataRow row = dtWorkItem.NewRow();

                foreach (string wlProp in wlProps)
                {
                    System.Reflection.PropertyInfo pi = wlItem.GetType().GetProperty(wlProp);
                    if (pi != null)
                    {
                        row[wlProp] = pi.GetValue(wlItem, null);
                    }
                }

                foreach (DataField dataField in dfs)
                {
                    row[HelperFunctions.FormatObjectName(dataField.Name)] = dataField.Value;
                }

                foreach (DataField dataField in adfs)
                {
                    row[HelperFunctions.FormatObjectName(dataField.Name)] = dataField.Value;
                }

                foreach (XMLField xmlField in pxfs)
                {
                    row[HelperFunctions.FormatObjectName(xmlField.Name)] = xmlField.Value;
                }

                foreach (XMLField xmlField in axfs)
                {
                    row[HelperFunctions.FormatObjectName(xmlField.Name)] = xmlField.Value;
                }

                dtWorkItem.Rows.Add(row);
            }
            return dtWorkItem;
        }

        #endregion

        #region GetEmbeddedResource

        /// <summary>
        /// Reads a manifest resource of the executing assembly into a string. The stream is closed
        /// in finally whether or not reading succeeds.
        /// </summary>
        private string GetEmbeddedResource(string FileName)
        {
            System.IO.Stream s = null;
            string xml = "";

            try
            {
                s = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(FileName);
                System.IO.StreamReader r = new System.IO.StreamReader(s);
                xml = r.ReadToEnd();
            }
            finally
            {
                s.Close();
                s = null;
            }

            return xml;
        }

        #endregion

        #region GetReturnProps

        /// <summary>
        /// Fixed return-property names for each method key: 'LoadProcInst', 'ListProcInstances',
        /// 'LoadWorklistItem' and 'ListWorklistItems'; any other key gives an empty list. These
        /// lists decide which columns the load and list methods may emit and which returns
        /// GetWorklistItemObject starts from.
        /// </summary>
        private ReturnProperties GetReturnProps(string methodName)
        {
            ReturnProperties rps = new ReturnProperties();

            switch (methodName)
            {
                case "LoadProcInst":
                    // This first entry is added as a Property object; every other entry is added
                    // by name.
                    rps.Add(new Property("Name", "System.String", SoType.Text, new MetaData("Name", "Name")));
                    rps.Add("ProcessInstanceID");
                    rps.Add("ExpectedDuration");
                    rps.Add("Folio");
                    rps.Add("FullName");
                    rps.Add("Priority");
                    rps.Add("Originator");
                    rps.Add("Status");
                    rps.Add("StartDate");
                    rps.Add("FinishDate");
                    rps.Add("ViewFlow");
                    break;
                case "ListProcInstances":
                    rps.Add("Name");
                    rps.Add("ProcessInstanceID");
                    rps.Add("ExpectedDuration");
                    rps.Add("Folio");
                    rps.Add("FullName");
                    rps.Add("Priority");
                    rps.Add("Originator");
                    rps.Add("Status");
                    rps.Add("StartDate");
                    rps.Add("FinishDate");
                    rps.Add("ViewFlow");
                    break;
                case "LoadWorklistItem":
                    rps.Add("WorklistItemID");
                    rps.Add("ProcessInstanceID");
                    rps.Add("ActivityInstanceDestinationID");
                    rps.Add("EventInstanceID");
                    rps.Add("EventName");
                    rps.Add("ActivityName");
                    rps.Add("WorklistItemURL");
                    rps.Add("SerialNumber");
                    rps.Add("ProcessFolio");
                    rps.Add("StartDate");
                    rps.Add("Status");
                    rps.Add("EventDescription");
                    rps.Add("ExpectedDuration");
                    rps.Add("Priority");
                    rps.Add("Actions");
                    rps.Add("ViewFlow");
                    rps.Add("ActivityDisplayName");
                    break;
                // Same as the 'LoadWorklistItem' list, without the Actions entry.
                case "ListWorklistItems":
                    rps.Add("WorklistItemID");
                    rps.Add("ProcessInstanceID");
                    rps.Add("ActivityInstanceDestinationID");
                    rps.Add("EventInstanceID");
                    rps.Add("EventName");
                    rps.Add("ActivityName");
                    rps.Add("WorklistItemURL");
                    rps.Add("SerialNumber");
                    rps.Add("ProcessFolio");
                    rps.Add("StartDate");
                    rps.Add("Status");
                    rps.Add("EventDescription");
                    rps.Add("ExpectedDuration");
                    rps.Add("Priority");
                    rps.Add("ViewFlow");
                    rps.Add("ActivityDisplayName");
                    break;
            }


            return rps;
        }

        #endregion

        #region GetDataTableReturnProps

        /// <summary>
        /// Typed versions of the 'ListWorklistItems' names, which ListWorklistItems uses to give
        /// its columns .NET types. Any other method name returns an empty list. Each Property
        /// carries a name, a type name, an SoType and metadata.
        /// </summary>
        private List<Property> GetDataTableReturnProps(string methodName)
        {
            List<Property> props = new List<Property>();

            if (methodName == "ListWorklistItems")
            {
                props.Add(new Property("WorklistItemID", "System.Int32", SoType.Number, new MetaData("WorklistItemID", "WorklistItem ID")));
                props.Add(new Property("ProcessInstanceID", "System.Int32", SoType.Number, new MetaData("ProcessInstanceID", "ProcessInstance ID")));
                props.Add(new Property("ActivityInstanceDestinationID", "System.Int32", SoType.Number, new MetaData("ActivityInstanceDestination ID", "ActivityInstanceDestinationID")));
                props.Add(new Property("EventInstanceID", "System.Int32", SoType.Number, new MetaData("EventInstanceID", "EventInstance ID")));
                props.Add(new Property("EventName", "System.String", SoType.Text, new MetaData("EventName", "Event Name")));
                props.Add(new Property("ActivityName", "System.String", SoType.Text, new MetaData("ActivityName", "Activity Name")));
                props.Add(new Property("WorklistItemURL", "System.String", SoType.Text, new MetaData("WorklistItemURL", "WorklistItem URL")));
                props.Add(new Property("SerialNumber", "System.String", SoType.Text, new MetaData("SerialNumber", "Serial Number")));
                props.Add(new Property("ProcessFolio", "System.String", SoType.Text, new MetaData("ProcessFolio", "Process Folio")));
                props.Add(new Property("StartDate", "System.DateTime", SoType.DateTime, new MetaData("StartDate", "Start Date")));
                props.Add(new Property("Status", "System.String", SoType.Text, new MetaData("Status", "Status")));
                props.Add(new Property("EventDescription", "System.String", SoType.Text, new MetaData("EventDescription", "Event Description")));
                props.Add(new Property("ExpectedDuration", "System.Int32", SoType.Number, new MetaData("ExpectedDuration", "Expected Duration")));
                props.Add(new Property("Priority", "System.Int32", SoType.Number, new MetaData("Priority", "Priority")));
                props.Add(new Property("ViewFlow", "System.String", SoType.Text, new MetaData("View Flow", "View Flow URL")));
                props.Add(new Property("ActivityDisplayName", "System.String", SoType.Text, new MetaData("ActivityDisplayName", "Activity Display Name")));
            }

            return props;
        }

        #endregion

        #region BuildWorkflowConnectionString

        private string BuildWorkflowConnectionString(string username, string password)
        {
            #region Process Authentication Info

            string domain = "";
            if (username.Split("\\".ToCharArray()).Length > 1)
            {
                domain = username.Split("\\".ToCharArray())[0];
                username = username.Split("\\".ToCharArray())[1];
            }

            return "[;];SecurityPackage=NTLM, Kerberos;User=" + username + ";Password=" + password + ";Domain=" + domain + ";";
            #endregion

        }

        #endregion

        #region ApplyFilter

        /// <summary>
        /// Returns a new table holding only the rows that DataTable.Select keeps for the filter's
        /// string form, with the same column names and types. A null filter returns the input
        /// unchanged. A filter string that Select cannot parse throws, and Execute swallows that
        /// exception.
        /// </summary>
        private DataTable ApplyFilter(DataTable dt, SqlFilter sqlfilter)
        {
            if (sqlfilter != null)
            {
                string filterexp = sqlfilter.ToString();
                DataRow[] rows = dt.Select(filterexp);

                DataTable temp = new DataTable(dt.TableName);
                foreach (DataColumn column in dt.Columns)
                {
                    temp.Columns.Add(new DataColumn(column.ColumnName, column.DataType));
                }

                //Import Rows into new DataTable.
                temp.BeginLoadData();
                if (rows != null)
                {
                    foreach (DataRow row in rows)
                    {
                        temp.ImportRow(row);
                    }
                }
                // BeginLoadData and EndLoadData suspend notifications and constraint checks during
                // the import. AcceptChanges then marks the imported rows as unchanged.
                temp.EndLoadData();
                temp.AcceptChanges(); 
                return temp;
            }

            return dt;
        }

        #endregion

        #region IHostableType Members

        /// <summary>
        /// The host calls this before use. It stores the server marshalling in the static field and
        /// fetches the identity service that Execute's comment and attachment paths need.
        /// </summary>
        public void Init(IServiceMarshalling ServiceMarshalling, IServerMarshaling ServerMarshaling)
        {
            ServerMarshalling = ServerMarshaling;
            // Get the Identity Service
            _identityService = (IIdentityService)ServiceMarshalling.GetHostedService(typeof(IIdentityService));
        }

        /// <summary>
        /// Clears only the static marshalling; _identityService keeps its value.
        /// </summary>
        public void Unload()
        {
            ServerMarshalling = null;
        }

        #endregion

        #region GetViewFlowValue

        /// <summary>
        /// Builds the ViewFlow page address for a process instance. The base address comes from a
        /// server-side call through ServerMarshalling in the default server session. One trailing
        /// slash is trimmed, then the fixed page path and the id are appended. For example, base
        /// 'abc/' and id 42 give 'abc/ViewFlow/ViewFlow.aspx?ProcessID=42'.
        /// </summary>
        private string GetViewFlowValue(int procInstId)
        {
            string className = "SourceCode.EnvironmentSettings.Runtime.EnvironmentSettingsHostableServer";
            string method = "GetDefaultEnvironmentFieldData";
            object[] parameters = new object[1] { "4CF1378B-533D-488F-B9F2-D72EA578EEA9" };
            string baseUri = string.Empty;

            // The call's result is cast to string. A null result would make the EndsWith call
            // below throw.
            baseUri = (string)(object)ServerMarshalling.SessionMarshal(className, method, parameters, ServerMarshalling.GetSecurityManagerContext().GetDefaultServerSession());
            if (baseUri.EndsWith("/"))
            {
                baseUri = baseUri.Remove(baseUri.Length - 1);
            }

            return baseUri + "/ViewFlow/ViewFlow.aspx?ProcessID=" + procInstId;
        }

        #endregion
    }

    #endregion
}
