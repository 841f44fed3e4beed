/*
 * Builds the SmartObject service schema for workflow reporting and reports failures through
 * ServicePackage instead of throwing. DescribeSchema first checks that the log database and
 * workflow database connection strings are present and parse, and stores their DAC settings in
 * fields that later code uses to read workflow processes. On a first describe, when the Service
 * has no objects yet, it runs the ReportsV2 and other describers, builds a long series of fixed
 * reporting objects, adds objects for each workflow process, and attaches SmartForm extensions. On
 * a refresh it only re-describes existing objects tied to a process. Success returns null; each
 * failure path sets IsSuccessful to false, adds an error message and returns an empty string.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using SourceCode.Data.SmartObjectsClient;
using SourceCode.SmartObjects.Services.ServiceSDK.Helper;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects.Extend;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.WorkflowReporting.ReportsV2;
using SourceCode.Data.SmartObjectsClient.Expressions;
using SourceCode.Hosting.Server.Interfaces;
using WorkflowReporting;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.HostClientAPI.BulkLogManagement;
using SourceCode.HostClientAPI;
using SourceCode.Workflow.Client;


namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    public sealed partial class WorkflowReportingService : ServiceSDK.ServiceAssemblyBase, IHostableType
    {
        /// <summary>
        /// The string returned carries no schema text: the schema is built into Service as a side
        /// effect, and the return value is null on success or empty on failure. Validation runs
        /// first and must finish before the try block, because both the process enumeration and the
        /// refresh branch take the DAC settings it stores.
        /// </summary>
        public override string DescribeSchema()
        {
            // Name and display metadata are set before any validation, so they are already in
            // place when a later check fails and the method returns early.
            Service.Name = Resources.WorkflowReportingService;
            Service.MetaData.DisplayName = Resources.svcMetaDataDisplayName;
            Service.MetaData.Description = Resources.svcMetaDataDescription;

            //Read the configuration
            ServiceConfiguration serviceConfiguration = Service.ServiceConfiguration;
            //Get the Workflow log server config info
            if (serviceConfiguration["Workflow LogDB Connection String"] == null)
            {
                // A missing configuration entry and an entry whose text is empty get the same
                // message. This first check also keeps the ToString call in the next check from
                // running on a null entry.
                ServicePackage.IsSuccessful = false;
                ServicePackage.ServiceMessages.Add(new ServiceSDK.Objects.ServiceMessage("Workflow log database connection must be set.", MessageSeverity.Error));
                return "";
            }
            else
            {
                // Reached only when the entry exists. An entry holding "" passes the null check
                // above but fails here, so both cases end with the same error and an empty return.
                if (string.IsNullOrEmpty(serviceConfiguration["Workflow LogDB Connection String"].ToString()))
                {
                    ServicePackage.IsSuccessful = false;
                    ServicePackage.ServiceMessages.Add(new ServiceSDK.Objects.ServiceMessage("Workflow log database connection must be set.", MessageSeverity.Error));
                    return "";
                }
                else
                {
                    // The settings are kept in a field because the Processes and Process objects
                    // built further down take them, together with the workflow database settings,
                    // to query workflow data.
                    _workflowServerLogDacSettings = HelperFunctions.CreateDacSettings(serviceConfiguration["Workflow LogDB Connection String"].ToString());
                    try
                    {
                        // Creating the builder is the actual check. Its constructor throws
                        // ArgumentException for text it cannot parse or for a keyword it does not
                        // support. For example, "Data Source=x;Colour=1" fails on the unknown
                        // keyword, and the catch below turns that into an error message and an
                        // empty return.
                        SqlConnectionStringBuilder scsb = new SqlConnectionStringBuilder(_workflowServerLogDacSettings.ConnectionString);
                        string server = scsb.DataSource;
                    }
                    catch
                    {
                        // The bare catch takes any exception from parsing, not only
                        // ArgumentException, and reports each one with the same
                        // invalid-connection-string resource message.
                        ServicePackage.IsSuccessful = false;
                        ServicePackage.ServiceMessages.Add(new ServiceSDK.Objects.ServiceMessage(Resources.exInvalidConnString, MessageSeverity.Error));
                        return "";
                    }
                }
            }

            //Get the Workflow server config info
            if (serviceConfiguration["Workflow DB Connection String"] == null)
            {
                // The workflow database entry goes through the same three checks as the log
                // database entry, in the same order: null, empty text, then parsing.
                ServicePackage.IsSuccessful = false;
                ServicePackage.ServiceMessages.Add(new ServiceSDK.Objects.ServiceMessage("Workflow database connection must be set.", MessageSeverity.Error));
                return "";
            }
            else
            {
                if (string.IsNullOrEmpty(serviceConfiguration["Workflow DB Connection String"].ToString()))
                {
                    ServicePackage.IsSuccessful = false;
                    ServicePackage.ServiceMessages.Add(new ServiceSDK.Objects.ServiceMessage("Workflow database connection must be set.", MessageSeverity.Error));
                    return "";
                }
                else
                {
                    // Stored alongside the log settings. The process enumeration and the refresh
                    // branch both pass these two settings objects together.
                    _workflowServerDacSettings = HelperFunctions.CreateDacSettings(serviceConfiguration["Workflow DB Connection String"].ToString());
                    try
                    {
                        SqlConnectionStringBuilder scsb = new SqlConnectionStringBuilder(_workflowServerDacSettings.ConnectionString);
                        string server = scsb.DataSource;
                    }
                    catch
                    {
                        // When this check fails, _workflowServerLogDacSettings has already been
                        // set from the earlier block. The method still returns here, before any
                        // object is built.
                        ServicePackage.IsSuccessful = false;
                        ServicePackage.ServiceMessages.Add(new ServiceSDK.Objects.ServiceMessage(Resources.exInvalidConnString, MessageSeverity.Error));
                        return "";
                    }
                }
            }

            // The flag is optional. With no entry, _useSqlExecution keeps whatever value it
            // already held.
            if (serviceConfiguration["Use Native SQL Execution"] != null)
            {
                // Convert.ToBoolean accepts "true" or "false" in any letter case. Any other text,
                // such as "yes" or "1", throws FormatException. This line comes before the try
                // block, so that exception leaves DescribeSchema instead of becoming a service
                // message.
                _useSqlExecution = Convert.ToBoolean(serviceConfiguration["Use Native SQL Execution"].ToString());
            }

            // From here on, an exception from a describer, a property lookup or a database read is
            // caught below and reported through ServicePackage.
            try
            {
                // One folder collection is shared by every describer in this call and is assigned
                // to Service.ServiceFolders at the end. Each folder created below must therefore
                // be registered on it with Create.
                ServiceFolders serviceFolders = new ServiceFolders();
                // This initial instance is replaced before each object's properties are gathered,
                // so it holds nothing that reaches a method.
                InputProperties inputs = new InputProperties();
                // An empty object list marks a first describe, which builds the whole schema. Any
                // existing objects mean a refresh: the else branch then re-describes only the
                // objects bound to a workflow process.
                if (Service.ServiceObjects.Count == 0)
                {
                    // These static describers each receive the Service and the shared folder
                    // collection. They run before the fixed objects built below.
                    WorkflowReporting.ReportsV2.ProcessInstanceSvc.DescribeSchema(Service, serviceFolders);
                    WorkflowReporting.ReportsV2.ActivityInstanceSvc.DescribeSchema(Service, serviceFolders);
                    WorkflowReporting.ReportsV2.UserPerformanceSvc.DescribeSchema(Service, serviceFolders);
                    WorkflowReporting.ReportsV2.WorkflowParticipantSvc.DescribeSchema(Service, serviceFolders);
                    WorkflowReporting.ReportsV2.WorkflowActivityDestinationSvc.DescribeSchema(Service, serviceFolders);
                    WorkflowReporting.ReportsV2.WorkflowAggregateSvc.DescribeSchema(Service, serviceFolders);
                    EventInstanceSvc.DescribeSchema(Service, serviceFolders);
                    ActivityInstanceDestinationSvc.DescribeSchema(Service, serviceFolders);
                    IPCSvc.DescribeSchema(Service, serviceFolders);
                    WorkflowReporting.ReportsV2.EscalationsSvc.DescribeSchema(Service, serviceFolders);
                    WorkflowReporting.ReportsV2.UserOverviewSvc.DescribeSchema(Service, serviceFolders);
                    WorkflowReporting.ReportsV2.WorkflowActionSvc.DescribeSchema(Service, serviceFolders);
                    WorkflowReporting.ReportsV2.ProcessDataSvc.DescribeSchema(Service, serviceFolders);
                    WorkflowReporting.ReportsV2.ProcessDataAuditSvc.DescribeSchema(Service, serviceFolders);

                    #region ProcessDefinition SO
                    // Each fixed object follows the same steps. It is created with a system name
                    // and a lower-camel Type key and marked active, then placed in its own folder
                    // and given display metadata. Its workflow properties are copied into the
                    // object and into an input list, and finally its methods are added and it is
                    // registered on the Service.
                    ServiceObject pdno = new ServiceObject("ProcessDefinition");
                    pdno.Type = "processDefinition";
                    pdno.Active = true;

                    // GetFolder takes a display name and then a system name. The object is added
                    // to the folder before the folder is registered in the shared collection.
                    ServiceFolder pdf = GetFolder("Process Definition", "ProcessDefinition");
                    pdf.Add(pdno);
                    serviceFolders.Create(pdf);

                    pdno.MetaData.DisplayName = "Process Definition";
                    pdno.MetaData.Description = "";

                    // A fresh input list for each object keeps one object's inputs from appearing
                    // on the next object's method.
                    inputs = new InputProperties();

                    ReturnProperties returnProps;

                    // The key passed to GetProperties is the same string as the Type set above.
                    // Each object in this file uses that pairing.
                    List<WorkflowProperty> wfprops = GetProperties("processDefinition");

                    foreach (WorkflowProperty wfprop in wfprops)
                    {
                        // Every workflow property becomes both an object property and a method
                        // input. GetProperty is called once for each collection instead of sharing
                        // one result between them.
                        pdno.Properties.Create(
                            GetProperty(wfprop.DisplayName, wfprop.Name, "", wfprop.Type, wfprop.SOType, "Workflow"));

                        inputs.Add
                            (GetProperty(wfprop.DisplayName, wfprop.Name, "", wfprop.Type, wfprop.SOType, "Workflow"));
                    }

                    returnProps = new ReturnProperties();
                    // The key given to GetReturnProps is the same string as the method's system
                    // name passed to GetMethod below. The same pairing holds for every method in
                    // this file.
                    returnProps = GetReturnProps("ListProcessDefinitions");
                    // The null argument sits where ItemReference passes its RequiredProperties, so
                    // this list method declares no required properties.
                    pdno.Methods.Create(GetMethod("List Process Definitions", "ListProcessDefinitions",
                        MethodType.List, null, inputs, returnProps));
                    Service.ServiceObjects.Create(pdno);
                    #endregion

                    #region ProcessSets SO
                    // Process sets differ from the other list objects: all their properties are
                    // exposed, but only one of them becomes an input.
                    ServiceObject psso = new ServiceObject("ProcessSets");
                    psso.Type = "processSets";
                    psso.Active = true;

                    ServiceFolder psf = GetFolder("Process Sets", "ProcessSets");
                    psf.Add(psso);
                    serviceFolders.Create(psf);

                    psso.MetaData.DisplayName = "Process Sets";
                    psso.MetaData.Description = "";

                    inputs = new InputProperties();

                    List<WorkflowProperty> wfprops2 = GetProperties("processSets");

                    foreach (WorkflowProperty wfprop in wfprops2)
                    {
                        psso.Properties.Create(
                            GetProperty(wfprop.DisplayName, wfprop.Name, "", wfprop.Type, wfprop.SOType, "Workflow"));

                        // Only the property named Folder becomes an input. The match ignores
                        // letter case, so "folder" or "FOLDER" would also qualify, and every
                        // property still becomes an object property whether or not it matches.
                        if (wfprop.Name.Equals("Folder", StringComparison.InvariantCultureIgnoreCase))
                        {
                            inputs.Add
                                (GetProperty(wfprop.DisplayName, wfprop.Name, "", wfprop.Type, wfprop.SOType, "Workflow"));
                        }
                    }

                    returnProps = new ReturnProperties();
                    returnProps = GetReturnProps("ListProcessSets");
                    psso.Methods.Create(GetMethod("List Process Sets", "ListProcessSets",
                        MethodType.List, null, inputs, returnProps));
                    Service.ServiceObjects.Create(psso);
                    #endregion

                    #region ProcessOverview SO
                    // Process overview follows the general pattern: every property is both an
                    // object property and an input of its single list method.
                    ServiceObject poo = new ServiceObject("ProcessOverview");
                    poo.Type = "processOverview";
                    poo.Active = true;

                    ServiceFolder pof = GetFolder("Process Overview", "ProcessOverview");
                    pof.Add(poo);
                    serviceFolders.Create(pof);

                    poo.MetaData.DisplayName = "Process Overview";
                    poo.MetaData.Description = "";

                    inputs = new InputProperties();

                    List<WorkflowProperty> wfprops3 = GetProperties("processOverview");

                    foreach (WorkflowProperty wfprop in wfprops3)
                    {
                        poo.Properties.Create(
                            GetProperty(wfprop.DisplayName, wfprop.Name, "", wfprop.Type, wfprop.SOType, "Workflow"));

                        inputs.Add
                            (GetProperty(wfprop.DisplayName, wfprop.Name, "", wfprop.Type, wfprop.SOType, "Workflow"));
                    }

                    returnProps = new ReturnProperties();
                    returnProps = GetReturnProps("ListProcesses");
                    poo.Methods.Create(GetMethod("List Processes", "ListProcesses",
                        MethodType.List, null, inputs, returnProps));
                    Service.ServiceObjects.Create(poo);
                    #endregion

                    #region ProcessInstance SO
                    // The ProcessInstance object built here is also the model for the "process"
                    // SmartForm extension created after the process loop.
                    ServiceObject pio = new ServiceObject("ProcessInstance");
                    pio.Type = "processInstance";
                    pio.Active = true;

                    ServiceFolder pif = GetFolder("Process Instance", "ProcessInstance");
                    pif.Add(pio);
                    serviceFolders.Create(pif);
                    
                    pio.MetaData.DisplayName = "Process Instance";
                    pio.MetaData.Description = "";

                    inputs = new InputProperties();

                    // wfprops4 stays in scope after this block. The extension code reuses it for
                    // both the extension properties and the extension method's return properties.
                    List<WorkflowProperty> wfprops4 = GetProperties("processInstance");

                    foreach (WorkflowProperty wfprop in wfprops4)
                    {
                        pio.Properties.Create(
                            GetProperty(wfprop.DisplayName, wfprop.Name, "", wfprop.Type, wfprop.SOType, "Workflow"));

                        inputs.Add
                            (GetProperty(wfprop.DisplayName, wfprop.Name, "", wfprop.Type, wfprop.SOType, "Workflow"));
                    }

                    returnProps = new ReturnProperties();
                    returnProps = GetReturnProps("ListProcessInstances");

                    pio.Methods.Create
                        (GetMethod("List Process Instances", "ListProcessInstances",
                        MethodType.List, null, inputs, returnProps));
                    Service.ServiceObjects.Create(pio);
                    #endregion

                    #region ActivityInstance SO
                    // The ActivityInstance object is the model for the "activity" SmartForm
                    // extension further down.
                    ServiceObject aio = new ServiceObject("ActivityInstance");
                    aio.Type = "activityInstance";
                    aio.Active = true;

                    
                    ServiceFolder aif = GetFolder("Activity Instance", "ActivityInstance");
                    aif.Add(aio);
                    serviceFolders.Create(aif);


                    aio.MetaData.DisplayName = "Activity Instance";
                    aio.MetaData.Description = "";

                    inputs = new InputProperties();

                    // wfprops5 is reused after the process loop to build the activity extension,
                    // so changing this list also changes that extension.
                    List<WorkflowProperty> wfprops5 = GetProperties("activityInstance");

                    foreach (WorkflowProperty wfprop in wfprops5)
                    {
                        aio.Properties.Create(
                            GetProperty(wfprop.DisplayName, wfprop.Name, "", wfprop.Type, wfprop.SOType, "Workflow"));

                        inputs.Add
                            (GetProperty(wfprop.DisplayName, wfprop.Name, "", wfprop.Type, wfprop.SOType, "Workflow"));
                    }

                    returnProps = new ReturnProperties();
                    returnProps = GetReturnProps("ListActivityInstances");

                    aio.Methods.Create
                        (GetMethod("List Activity Instances", "ListActivityInstances",
                        MethodType.List, null, inputs, returnProps));
                    Service.ServiceObjects.Create(aio);
                    #endregion

                    #region EventInstance SO
                    // The EventInstance object is the model for the "event" SmartForm extension
                    // further down.
                    ServiceObject evio = new ServiceObject("EventInstance");
                    evio.Type = "eventInstance";
                    evio.Active = true;

                    ServiceFolder evif = GetFolder("Event Instance", "EventInstance");
                    evif.Add(evio);
                    serviceFolders.Create(evif);

                    evio.MetaData.DisplayName = "Event Instance";
                    evio.MetaData.Description = "";

                    inputs = new InputProperties();

                    // wfprops6 is reused after the process loop to build the event extension.
                    List<WorkflowProperty> wfprops6 = GetProperties("eventInstance");

                    foreach (WorkflowProperty wfprop in wfprops6)
                    {
                        evio.Properties.Create(
                            GetProperty(wfprop.DisplayName, wfprop.Name, "", wfprop.Type, wfprop.SOType, "Workflow"));

                        inputs.Add
                            (GetProperty(wfprop.DisplayName, wfprop.Name, "", wfprop.Type, wfprop.SOType, "Workflow"));
                    }

                    returnProps = new ReturnProperties();
                    returnProps = GetReturnProps("ListEventInstances");

                    evio.Methods.Create
                        (GetMethod("List Event Instances", "ListEventInstances",
                        MethodType.List, null, inputs, returnProps));
                    Service.ServiceObjects.Create(evio);
                    #endregion

                    #region ItemReference Activity SO and its methods
                    // ItemReference is the only fixed object in this file with required properties
                    // and more than one method.
                    ServiceObject iro = new ServiceObject("ItemReference");
                    iro.Type = "itemReference";
                    iro.Active = true;

                    ServiceFolder irf = GetFolder("Item Reference", "ItemReference");
                    irf.Add(iro);
                    serviceFolders.Create(irf);

                    iro.MetaData.DisplayName = "Item Reference";
                    iro.MetaData.Description = "";

                    inputs = new InputProperties();
                    // The same reqProps and inputs collections are passed to all four
                    // ItemReference methods, so each method declares the same inputs and
                    // requirements.
                    RequiredProperties reqProps = new RequiredProperties();

                    List<WorkflowProperty> wfprops7 = GetProperties("itemReference");

                    foreach (WorkflowProperty wfprop in wfprops7)
                    {
                        iro.Properties.Create(
                            GetProperty(wfprop.DisplayName, wfprop.Name, "", wfprop.Type, wfprop.SOType, "Workflow"));

                        // The comparison is exact and case-sensitive. ProcInstID and
                        // ProcInstIDsString are object properties but neither inputs nor required,
                        // while every other property is both. For example, a property list of
                        // ProcInstID, X and Y gives input and required lists of X and Y only.
                        if (!wfprop.Name.Equals("ProcInstID") && !wfprop.Name.Equals("ProcInstIDsString"))
                        {

                            inputs.Add
                                (GetProperty(wfprop.DisplayName, wfprop.Name, "", wfprop.Type, wfprop.SOType,
                                "Workflow"));

                            reqProps.Add
                                (GetProperty(wfprop.DisplayName, wfprop.Name, "", wfprop.Type, wfprop.SOType,
                                "Workflow"));
                        }
                    }

                    returnProps = new ReturnProperties();
                    returnProps = GetReturnProps("ListProcessInstanceIDs");

                    // The four methods share inputs and requirements and differ only in their
                    // names, their types and the return properties fetched for each name.
                    iro.Methods.Create(
                        GetMethod("List Process Instance IDs", "ListProcessInstanceIDs",
                        MethodType.List, reqProps, inputs, returnProps));

                    returnProps = new ReturnProperties();
                    returnProps = GetReturnProps("ListPrimaryProcessInstanceIDs");

                    iro.Methods.Create(
                        GetMethod("List Primary Process Instance IDs", "ListPrimaryProcessInstanceIDs",
                        MethodType.List, reqProps, inputs, returnProps));

                    returnProps = new ReturnProperties();
                    returnProps = GetReturnProps("ProcessInstanceIDsString");

                    // The two string methods are declared with MethodType.Read, while the two ID
                    // list methods above use MethodType.List.
                    iro.Methods.Create(
                        GetMethod("Get Process Instance IDs String", "ProcessInstanceIDsString",
                        MethodType.Read, reqProps, inputs, returnProps));

                    returnProps = new ReturnProperties();
                    returnProps = GetReturnProps("PrimaryProcessInstanceIDsString");

                    iro.Methods.Create(
                        GetMethod("Get Primary Process Instance IDs String", "PrimaryProcessInstanceIDsString",
                        MethodType.Read, reqProps, inputs, returnProps));

                    Service.ServiceObjects.Create(iro);
                    #endregion


                    #region ActivityData SO and its methods
                    // Activity data follows the general pattern, with one list method whose inputs
                    // are all of its properties.
                    ServiceObject ado = new ServiceObject("ActivityData");
                    ado.Type = "activityData";
                    ado.Active = true;

                    ServiceFolder adf = GetFolder("Activity Data", "ActivityData");
                    adf.Add(ado);
                    serviceFolders.Create(adf);

                    ado.MetaData.DisplayName = "Activity Data";
                    ado.MetaData.Description = "";

                    inputs = new InputProperties();

                    List<WorkflowProperty> wfprops8 = GetProperties("activityData");

                    foreach (WorkflowProperty wfprop in wfprops8)
                    {
                        ado.Properties.Create(
                            GetProperty(wfprop.DisplayName, wfprop.Name, "", wfprop.Type, wfprop.SOType, "Workflow"));

                        inputs.Add
                            (GetProperty(wfprop.DisplayName, wfprop.Name, "", wfprop.Type, wfprop.SOType, "Workflow"));
                    }

                    returnProps = new ReturnProperties();
                    returnProps = GetReturnProps("ListActivityData");
                    ado.Methods.Create(GetMethod("List Activity Data", "ListActivityData",
                        MethodType.List, null, inputs, returnProps));
                    Service.ServiceObjects.Create(ado);
                    #endregion


                    #region ActivitySlotData SO and its methods
                    // Activity slot data follows the general pattern. Its display name is set
                    // without spaces, unlike its folder's display name.
                    ServiceObject asdo = new ServiceObject("ActivitySlotData");
                    asdo.Type = "activitySlotData";
                    asdo.Active = true;

                    ServiceFolder asdf = GetFolder("Activity Slot Data", "ActivitySlotData");
                    asdf.Add(asdo);
                    serviceFolders.Create(asdf);

                    asdo.MetaData.DisplayName = "ActivitySlotData";
                    asdo.MetaData.Description = "";

                    inputs = new InputProperties();

                    List<WorkflowProperty> wfprops9 = GetProperties("activitySlotData");

                    foreach (WorkflowProperty wfprop in wfprops9)
                    {
                        asdo.Properties.Create(
                            GetProperty(wfprop.DisplayName, wfprop.Name, "", wfprop.Type, wfprop.SOType, "Workflow"));

                        inputs.Add
                            (GetProperty(wfprop.DisplayName, wfprop.Name, "", wfprop.Type, wfprop.SOType, "Workflow"));
                    }

                    returnProps = new ReturnProperties();
                    returnProps = GetReturnProps("ListActivitySlotData");
                    asdo.Methods.Create(GetMethod("List Activity Slot Data", "ListActivitySlotData",
                        MethodType.List, null, inputs, returnProps));
                    Service.ServiceObjects.Create(asdo);

                    #endregion


                    #region ProcessXML SO
                    // The XML objects in this and the next two blocks are built the same way as
                    // the data objects, each keyed by its own Type string.
                    ServiceObject poxml = new ServiceObject("ProcessXML");
                    poxml.Type = "processXML";
                    poxml.Active = true;

                    ServiceFolder poxmlf = GetFolder("Process XML", "ProcessXML");
                    poxmlf.Add(poxml);
                    serviceFolders.Create(poxmlf);

                    poxml.MetaData.DisplayName = "Process XML";
                    poxml.MetaData.Description = "";

                    inputs = new InputProperties();

                    List<WorkflowProperty> wfprops10 = GetProperties("processXML");

                    foreach (WorkflowProperty wfprop in wfprops10)
                    {
                        poxml.Properties.Create(
                            GetProperty(wfprop.DisplayName, wfprop.Name, "", wfprop.Type, wfprop.SOType, "Workflow"));

                        inputs.Add
                            (GetProperty(wfprop.DisplayName, wfprop.Name, "", wfprop.Type, wfprop.SOType, "Workflow"));
                    }

                    returnProps = new ReturnProperties();
                    returnProps = GetReturnProps("ListProcessXML");
                    poxml.Methods.Create(GetMethod("List Process XML", "ListProcessXML",
                        MethodType.List, null, inputs, returnProps));
                    Service.ServiceObjects.Create(poxml);
                    #endregion


                    #region ActivityXML SO
                    ServiceObject actxml = new ServiceObject("ActivityXML");
                    actxml.Type = "activityXML";
                    actxml.Active = true;

                    ServiceFolder actxmlf = GetFolder("Activity XML", "ActivityXML");
                    actxmlf.Add(actxml);
                    serviceFolders.Create(actxmlf);

                    actxml.MetaData.DisplayName = "Activity XML";
                    actxml.MetaData.Description = "";

                    inputs = new InputProperties();

                    List<WorkflowProperty> wfprops11 = GetProperties("activityXML");

                    foreach (WorkflowProperty wfprop in wfprops11)
                    {
                        actxml.Properties.Create(
                            GetProperty(wfprop.DisplayName, wfprop.Name, "", wfprop.Type, wfprop.SOType, "Workflow"));

                        inputs.Add
                            (GetProperty(wfprop.DisplayName, wfprop.Name, "", wfprop.Type, wfprop.SOType, "Workflow"));
                    }

                    returnProps = new ReturnProperties();
                    returnProps = GetReturnProps("ListActivityXML");
                    actxml.Methods.Create(GetMethod("List Activity XML", "ListActivityXML",
                        MethodType.List, null, inputs, returnProps));
                    Service.ServiceObjects.Create(actxml);

                    #endregion


                    #region ActivitySlotXML SO
                    ServiceObject asdxml = new ServiceObject("ActivitySlotXML");
                    asdxml.Type = "activitySlotXML";
                    asdxml.Active = true;

                    ServiceFolder asdxmlf = GetFolder("Activity Slot XML", "ActivitySlotXML");
                    asdxmlf.Add(asdxml);
                    serviceFolders.Create(asdxmlf);

                    asdxml.MetaData.DisplayName = "Activity Slot XML";
                    asdxml.MetaData.Description = "";

                    inputs = new InputProperties();

                    List<WorkflowProperty> wfprops12 = GetProperties("activitySlotXML");

                    foreach (WorkflowProperty wfprop in wfprops12)
                    {
                        asdxml.Properties.Create(
                            GetProperty(wfprop.DisplayName, wfprop.Name, "", wfprop.Type, wfprop.SOType, "Workflow"));

                        inputs.Add
                            (GetProperty(wfprop.DisplayName, wfprop.Name, "", wfprop.Type, wfprop.SOType, "Workflow"));
                    }

                    returnProps = new ReturnProperties();
                    returnProps = GetReturnProps("ListActivitySlotXML");
                    asdxml.Methods.Create(GetMethod("List Activity Slot XML", "ListActivitySlotXML",
                        MethodType.List, null, inputs, returnProps));
                    Service.ServiceObjects.Create(asdxml);

                    #endregion


                    #region ActivityInstanceDestination SO
                    // Activity instance destination follows the general pattern, keyed by
                    // "activityInstanceDestination" for both its properties and its folder.
                    ServiceObject aido = new ServiceObject("ActivityInstanceDestination");
                    aido.Type = "activityInstanceDestination";
                    aido.Active = true;

                    ServiceFolder aidf = GetFolder("Activity Instance Destination", "ActivityInstanceDestination");
                    aidf.Add(aido);
                    serviceFolders.Create(aidf);

                    aido.MetaData.DisplayName = "Activity Instance Destination";
                    aido.MetaData.Description = "";

                    inputs = new InputProperties();

                    List<WorkflowProperty> wfprops13 = GetProperties("activityInstanceDestination");

                    foreach (WorkflowProperty wfprop in wfprops13)
                    {
                        aido.Properties.Create(
                            GetProperty(wfprop.DisplayName, wfprop.Name, "", wfprop.Type, wfprop.SOType, "Workflow"));

                        inputs.Add
                            (GetProperty(wfprop.DisplayName, wfprop.Name, "", wfprop.Type, wfprop.SOType, "Workflow"));
                    }

                    returnProps = new ReturnProperties();
                    returnProps = GetReturnProps("ListActivityInstanceDestinations");
                    aido.Methods.Create(GetMethod("List Activity Instance Destinations", "ListActivityInstanceDestinations",
                        MethodType.List, null, inputs, returnProps));
                    Service.ServiceObjects.Create(aido);
                    #endregion


                    #region ProcessInstance Audit SO
                    // The audit objects in this and the following blocks each get one list method
                    // whose inputs are all of their properties.
                    ServiceObject piauo = new ServiceObject("ProcessInstanceAudit");
                    piauo.Type = "processInstanceAudit";
                    piauo.Active = true;

                    ServiceFolder piauf = GetFolder("Process Instance Audit", "ProcessInstanceAudit");
                    piauf.Add(piauo);
                    serviceFolders.Create(piauf);

                    piauo.MetaData.DisplayName = "Process Instance Audit";
                    piauo.MetaData.Description = "";

                    inputs = new InputProperties();
                    List<WorkflowProperty> wfprops14 = GetProperties("processInstanceAudit");

                    foreach (WorkflowProperty wfprop in wfprops14)
                    {
                        // Here inputs are filled before object properties, the reverse of the
                        // other blocks. Each collection still receives every property.
                        inputs.Add
                            (GetProperty(wfprop.DisplayName, wfprop.Name, "", wfprop.Type, wfprop.SOType, "Workflow"));

                        piauo.Properties.Create(
                            GetProperty(wfprop.DisplayName, wfprop.Name, "", wfprop.Type, wfprop.SOType, "Workflow"));


                    }

                    returnProps = new ReturnProperties();
                    returnProps = GetReturnProps("ListProcessInstanceAudit");
                    piauo.Methods.Create(GetMethod("List Process Instance Audit", "ListProcessInstanceAudit",
                        MethodType.List, null, inputs, returnProps));
                    Service.ServiceObjects.Create(piauo);
                    #endregion


                    #region ActivityData Audit SO
                    // Activity data audit follows the general pattern, with properties and inputs
                    // taken from the "activityDataAudit" list.
                    ServiceObject adauo = new ServiceObject("ActivityDataAudit");
                    adauo.Type = "activityDataAudit";
                    adauo.Active = true;

                    ServiceFolder adauf = GetFolder("Activity Data Audit", "ActivityDataAudit");
                    adauf.Add(adauo);
                    serviceFolders.Create(adauf);

                    adauo.MetaData.DisplayName = "Activity Data Audit";
                    adauo.MetaData.Description = "";

                    inputs = new InputProperties();

                    List<WorkflowProperty> wfprops15 = GetProperties("activityDataAudit");

                    foreach (WorkflowProperty wfprop in wfprops15)
                    {
                        adauo.Properties.Create(
                            GetProperty(wfprop.DisplayName, wfprop.Name, "", wfprop.Type, wfprop.SOType, "Workflow"));

                        inputs.Add
                            (GetProperty(wfprop.DisplayName, wfprop.Name, "", wfprop.Type, wfprop.SOType, "Workflow"));
                    }

                    returnProps = new ReturnProperties();
                    returnProps = GetReturnProps("ListActivityDataAudit");
                    adauo.Methods.Create(GetMethod("List Activity Data Audit", "ListActivityDataAudit",
                        MethodType.List, null, inputs, returnProps));
                    Service.ServiceObjects.Create(adauo);
                    #endregion


                    #region ActivityInstance Audit SO
                    // Activity instance audit follows the general pattern, keyed by
                    // "activityInstanceAudit".
                    ServiceObject aiauo = new ServiceObject("ActivityInstanceAudit");
                    aiauo.Type = "activityInstanceAudit";
                    aiauo.Active = true;

                    ServiceFolder aiauf = GetFolder("Activity Instance Audit", "ActivityInstanceAudit");
                    aiauf.Add(aiauo);
                    serviceFolders.Create(aiauf);

                    aiauo.MetaData.DisplayName = "Activity Instance Audit";
                    aiauo.MetaData.Description = "";

                    inputs = new InputProperties();

                    List<WorkflowProperty> wfprops16 = GetProperties("activityInstanceAudit");

                    foreach (WorkflowProperty wfprop in wfprops16)
                    {
                        aiauo.Properties.Create(
                            GetProperty(wfprop.DisplayName, wfprop.Name, "", wfprop.Type, wfprop.SOType, "Workflow"));

                        inputs.Add
                            (GetProperty(wfprop.DisplayName, wfprop.Name, "", wfprop.Type, wfprop.SOType, "Workflow"));
                    }

                    returnProps = new ReturnProperties();
                    returnProps = GetReturnProps("ListActivityInstanceAudit");
                    aiauo.Methods.Create(GetMethod("List Activity Instance Audit", "ListActivityInstanceAudit",
                        MethodType.List, null, inputs, returnProps));
                    Service.ServiceObjects.Create(aiauo);
                    #endregion


                    #region ProcessInstanceXML Audit SO
                    // The two XML audit objects in this and the next block follow the general
                    // pattern, each with one list method.
                    ServiceObject pixmlauo = new ServiceObject("ProcessInstanceXMLAudit");
                    pixmlauo.Type = "processInstanceXMLAudit";
                    pixmlauo.Active = true;

                    ServiceFolder pixmlauf = GetFolder("Process Instance XML Audit", "ProcessInstanceXMLAudit");
                    pixmlauf.Add(pixmlauo);
                    serviceFolders.Create(pixmlauf);

                    pixmlauo.MetaData.DisplayName = "Process Instance XML Audit";
                    pixmlauo.MetaData.Description = "";

                    inputs = new InputProperties();

                    List<WorkflowProperty> wfprops17 = GetProperties("processInstanceXMLAudit");

                    foreach (WorkflowProperty wfprop in wfprops17)
                    {
                        pixmlauo.Properties.Create(
                            GetProperty(wfprop.DisplayName, wfprop.Name, "", wfprop.Type, wfprop.SOType, "Workflow"));

                        inputs.Add
                            (GetProperty(wfprop.DisplayName, wfprop.Name, "", wfprop.Type, wfprop.SOType, "Workflow"));
                    }

                    returnProps = new ReturnProperties();
                    returnProps = GetReturnProps("ListProcessInstanceXMLAudit");
                    pixmlauo.Methods.Create(GetMethod("List Process Instance XML Audit", "ListProcessInstanceXMLAudit",
                        MethodType.List, null, inputs, returnProps));
                    Service.ServiceObjects.Create(pixmlauo);
                    #endregion


                    #region ActivityInstanceXML Audit SO
                    ServiceObject aixmlauo = new ServiceObject("ActivityInstanceXMLAudit");
                    aixmlauo.Type = "activityInstanceXMLAudit";
                    aixmlauo.Active = true;

                    ServiceFolder aixmlauf = GetFolder("Activity Instance XML Audit", "ActivityInstanceXMLAudit");
                    aixmlauf.Add(aixmlauo);
                    serviceFolders.Create(aixmlauf);

                    aixmlauo.MetaData.DisplayName = "Activity Instance XML Audit";
                    aixmlauo.MetaData.Description = "";

                    inputs = new InputProperties();

                    List<WorkflowProperty> wfprops18 = GetProperties("activityInstanceXMLAudit");

                    foreach (WorkflowProperty wfprop in wfprops18)
                    {
                        aixmlauo.Properties.Create(
                            GetProperty(wfprop.DisplayName, wfprop.Name, "", wfprop.Type, wfprop.SOType, "Workflow"));

                        inputs.Add
                            (GetProperty(wfprop.DisplayName, wfprop.Name, "", wfprop.Type, wfprop.SOType, "Workflow"));
                    }

                    returnProps = new ReturnProperties();
                    returnProps = GetReturnProps("ListActivityInstanceXMLAudit");
                    aixmlauo.Methods.Create(GetMethod("List Activity Instance XML Audit", "ListActivityInstanceXMLAudit",
                        MethodType.List, null, inputs, returnProps));
                    Service.ServiceObjects.Create(aixmlauo);
                    #endregion

                    #region ActivityEscalationData SO
                    // Activity escalation data follows the general pattern, keyed by
                    // "activityEscalationData".
                    ServiceObject aesdo = new ServiceObject("ActivityEscalationData");
                    aesdo.Type = "activityEscalationData";
                    aesdo.Active = true;

                    ServiceFolder aesdf = GetFolder("Activity Escalation Data", "ActivityEscalationData");
                    aesdf.Add(aesdo);
                    serviceFolders.Create(aesdf);

                    aesdo.MetaData.DisplayName = "Activity Escalation Data";
                    aesdo.MetaData.Description = "";

                    inputs = new InputProperties();

                    List<WorkflowProperty> wfprops19 = GetProperties("activityEscalationData");

                    foreach (WorkflowProperty wfprop in wfprops19)
                    {
                        aesdo.Properties.Create(
                            GetProperty(wfprop.DisplayName, wfprop.Name, "", wfprop.Type, wfprop.SOType, "Workflow"));

                        inputs.Add
                            (GetProperty(wfprop.DisplayName, wfprop.Name, "", wfprop.Type, wfprop.SOType, "Workflow"));
                    }

                    returnProps = new ReturnProperties();
                    returnProps = GetReturnProps("ListActivityEscalationData");
                    aesdo.Methods.Create(GetMethod("List Activity Escalation Data", "ListActivityEscalationData",
                        MethodType.List, null, inputs, returnProps));
                    Service.ServiceObjects.Create(aesdo);
                    #endregion

                    #region EventEscalationData SO
                    ServiceObject eesdo = new ServiceObject("EventEscalationData");
                    eesdo.Type = "eventEscalationData";
                    eesdo.Active = true;

                    // This folder's system name is EscalationData, which differs from the object's
                    // own name, EventEscalationData.
                    ServiceFolder eesdf = GetFolder("Event Escalation Data", "EscalationData");
                    eesdf.Add(eesdo);
                    serviceFolders.Create(eesdf);

                    // The display name marks the object as obsolete, but it is still created
                    // active and registered like the others.
                    eesdo.MetaData.DisplayName = "Event Escalation Data (Obsolete)";
                    eesdo.MetaData.Description = "";

                    inputs = new InputProperties();

                    List<WorkflowProperty> wfprops20 = GetProperties("eventEscalationData");

                    foreach (WorkflowProperty wfprop in wfprops20)
                    {
                        eesdo.Properties.Create(
                            GetProperty(wfprop.DisplayName, wfprop.Name, "", wfprop.Type, wfprop.SOType, "Workflow"));

                        inputs.Add
                            (GetProperty(wfprop.DisplayName, wfprop.Name, "", wfprop.Type, wfprop.SOType, "Workflow"));
                    }

                    returnProps = new ReturnProperties();
                    returnProps = GetReturnProps("ListEventEscalationData");
                    eesdo.Methods.Create(GetMethod("List Event Escalation Data", "ListEventEscalationData",
                        MethodType.List, null, inputs, returnProps));
                    Service.ServiceObjects.Create(eesdo);
                    #endregion


                    #region ProcessEscalationData SO
                    ServiceObject apesdo = new ServiceObject("ProcessEscalationData");
                    apesdo.Type = "processEscalationData";
                    apesdo.Active = true;

                    ServiceFolder apesdf = GetFolder("Process Escalation Data", "ProcessEscalationData");
                    apesdf.Add(apesdo);
                    serviceFolders.Create(apesdf);

                    // Like the event escalation object, this one is labelled obsolete only in its
                    // display name. It stays active and keeps its list method.
                    apesdo.MetaData.DisplayName = "Process Escalation Data (Obsolete)";
                    apesdo.MetaData.Description = "";

                    inputs = new InputProperties();

                    List<WorkflowProperty> wfprops21 = GetProperties("processEscalationData");

                    foreach (WorkflowProperty wfprop in wfprops21)
                    {
                        apesdo.Properties.Create(
                            GetProperty(wfprop.DisplayName, wfprop.Name, "", wfprop.Type, wfprop.SOType, "Workflow"));

                        inputs.Add
                            (GetProperty(wfprop.DisplayName, wfprop.Name, "", wfprop.Type, wfprop.SOType, "Workflow"));
                    }

                    returnProps = new ReturnProperties();
                    returnProps = GetReturnProps("ListProcessEscalationData");
                    apesdo.Methods.Create(GetMethod("List Process Escalation Data", "ListProcessEscalationData",
                        MethodType.List, null, inputs, returnProps));
                    Service.ServiceObjects.Create(apesdo);
                    #endregion

                    #region Process Statistics SO

                    // Process statistics is built in two parts: a list object with at most one
                    // input, then a graph object whose method takes method parameters instead of
                    // inputs.
                    ServiceObject pso = new ServiceObject("ProcessStatistics");
                    pso.Type = "processStatistics";
                    pso.Active = true;

                    ServiceFolder psf2 = GetFolder("Process Statistics", "ProcessStatistics");
                    psf2.Add(pso);
                    serviceFolders.Create(psf2);

                    pso.MetaData.DisplayName = "Process Statistics";
                    pso.MetaData.Description = "";

                    List<WorkflowProperty> wfprops22 = GetProperties("processStatistics");

                    foreach (WorkflowProperty wfprop in wfprops22)
                    {
                        // When a property named IncludeDeletedStatus appears, inputs is replaced
                        // by a new collection holding just that property, so the list method gets
                        // it as its only input. Every property, including that one, still becomes
                        // an object property.
                        if (wfprop.Name.ToString() == "IncludeDeletedStatus")
                        {
                            inputs = new InputProperties();
                            inputs.Add(GetProperty(wfprop.DisplayName, wfprop.Name, "", wfprop.Type, wfprop.SOType, "Workflow"));
                        }

                        pso.Properties.Create(
                            GetProperty(wfprop.DisplayName, wfprop.Name, "", wfprop.Type, wfprop.SOType, "Workflow"));
                    }

                    returnProps = new ReturnProperties();
                    returnProps = GetReturnProps("ListProcessStatistics");

                    // The same inputs variable prepared in the loop above is passed here, with no
                    // required properties.
                    pso.Methods.Create(
                        GetMethod("List Process Statistics", "ListProcessStatistics", MethodType.List,
                            null, inputs, returnProps));
                    Service.ServiceObjects.Create(pso);

                    // The pso and psf2 variables are reused for a second object. The first object
                    // and its folder are already registered, so assigning new instances to these
                    // locals leaves those registrations in place.
                    pso = new ServiceObject("ProcessStatisticsGraph");
                    pso.Type = "processStatisticsGraph";
                    pso.Active = true;

                    psf2 = GetFolder("Process Statistics Graph", "ProcessStatisticsGraph");
                    psf2.Add(pso);
                    serviceFolders.Create(psf2);

                    pso.MetaData.DisplayName = "Process Statistics Graph";
                    pso.MetaData.Description = "";

                    // Properties only: none is added to an input list, and the method below passes
                    // null for both required properties and inputs.
                    foreach (WorkflowProperty wfprop in GetProperties("processStatisticsGraph"))
                    {
                        pso.Properties.Create(
                            GetProperty(wfprop.DisplayName, wfprop.Name, "", wfprop.Type, wfprop.SOType, "Workflow"));
                    }

                    returnProps = new ReturnProperties();
                    returnProps = GetReturnProps("ListProcessStatisticGraph");
                    MethodParameters mp = new MethodParameters();
                    // The graph method takes method parameters from GetMethodParameters, keyed by
                    // the same name as its return properties, and is built with the GetMethod
                    // overload that accepts them as a seventh argument.
                    mp = GetMethodParameters("ListProcessStatisticGraph");

                    pso.Methods.Create(
                        GetMethod("List Process Statistic Graph", "ListProcessStatisticGraph", MethodType.List,
                            null, null, returnProps, mp));
                    Service.ServiceObjects.Create(pso);

                    #endregion


                    // Each of these describers receives the shared folder collection and the
                    // returnProps variable, which at this point still refers to the
                    // ListProcessStatisticGraph return properties. The object each one returns is
                    // registered on the Service by the surrounding Create call.
                    Service.ServiceObjects.Create(DescribeActivityStatisticsSchema(serviceFolders, returnProps));
                    Service.ServiceObjects.Create(DescribeActivityStatisticsGraphSchema(serviceFolders, returnProps));
                    Service.ServiceObjects.Create(DescribeUserPerformanceSchema(serviceFolders, returnProps));
                    Service.ServiceObjects.Create(DescribeUserPerformanceGraphSchema(serviceFolders, returnProps));
                    Service.ServiceObjects.Create(DescribeProcessInformationSchema(serviceFolders, returnProps));
                    Service.ServiceObjects.Create(DescribeProcessActivitiesSchema(serviceFolders, returnProps));
                    Service.ServiceObjects.Create(DescribeProcessVersionCountSchema(serviceFolders, returnProps));
                    Service.ServiceObjects.Create(DescribeUserWorkloadSchema(serviceFolders, returnProps));
                    Service.ServiceObjects.Create(DescribeUserWorkloadDetailSchema(serviceFolders, returnProps));
                    Service.ServiceObjects.Create(DescribeUserWorkloadMeasureSchema(serviceFolders, returnProps));
                    Service.ServiceObjects.Create(DescribeProcessPerformanceDayOnDaySchema(serviceFolders, returnProps));
                    Service.ServiceObjects.Create(DescribeProcessPerformanceWeekOnWeekSchema(serviceFolders, returnProps));
                    Service.ServiceObjects.Create(DescribeProcessPerformanceMonthOnMonthSchema(serviceFolders, returnProps));
                    Service.ServiceObjects.Create(DescribeProcessPerformanceYearOnYearSchema(serviceFolders, returnProps));
                    Service.ServiceObjects.Create(DescribeProcessPerformanceDayOnDayActivitySchema(serviceFolders, returnProps));
                    Service.ServiceObjects.Create(DescribeProcessPerformanceWeekOnWeekActivitySchema(serviceFolders, returnProps));
                    Service.ServiceObjects.Create(DescribeProcessPerformanceMonthOnMonthActivitySchema(serviceFolders, returnProps));
                    Service.ServiceObjects.Create(DescribeProcessPerformanceYearOnYearActivitySchema(serviceFolders, returnProps));
                    Service.ServiceObjects.Create(DescribeProcessPerformanceDayOnDayDetailSchema(serviceFolders, returnProps));
                    Service.ServiceObjects.Create(DescribeProcessPerformanceWeekOnWeekDetailSchema(serviceFolders, returnProps));
                    Service.ServiceObjects.Create(DescribeProcessPerformanceMonthOnMonthDetailSchema(serviceFolders, returnProps));
                    Service.ServiceObjects.Create(DescribeProcessPerformanceYearOnYearDetailSchema(serviceFolders, returnProps));
                    Service.ServiceObjects.Create(DescribeWorklistStatistics(serviceFolders, returnProps));
                    Service.ServiceObjects.Create(DescribeWorklistStatisticsItems(serviceFolders, returnProps));


                    // These graph, status and priority describers use the same calling pattern as
                    // the statistics group above and run after it.
                    Service.ServiceObjects.Create(DescribeActivityGraphSchema(serviceFolders, returnProps));
                    Service.ServiceObjects.Create(DescribeProcessGraphSchema(serviceFolders, returnProps));
                    Service.ServiceObjects.Create(DescribeIntervalGraphSchema(serviceFolders, returnProps));
                    Service.ServiceObjects.Create(DescribeProcessActivityInstancesSchema(serviceFolders, returnProps));
                    Service.ServiceObjects.Create(DescribeProcessActivityInstancesAllSchema(serviceFolders, returnProps));
                    Service.ServiceObjects.Create(DescribeWorkflowDestinationStatus(serviceFolders, returnProps));
                    Service.ServiceObjects.Create(DescribeWorkflowProcessStatus(serviceFolders, returnProps));
                    Service.ServiceObjects.Create(DescribeWorkflowEventStatus(serviceFolders, returnProps));
                    Service.ServiceObjects.Create(DescribeWorkflowActivityStatus(serviceFolders, returnProps));
                    Service.ServiceObjects.Create(DescribeWorkflowStatus(serviceFolders, returnProps));
                    Service.ServiceObjects.Create(DescribeWorkflowPriority(serviceFolders, returnProps));

                    /*Get processes*/
                    Processes processes = new Processes(_workflowServerLogDacSettings, _workflowServerDacSettings);

                    // Processes is built from both DAC settings saved during validation. Each
                    // process it yields goes to DescribeProcess with a null existing object, and
                    // the Service returned replaces the current one, so later steps work on that
                    // result.
                    foreach (Process process in processes.GetProcesses())
                    {
                        Service = DescribeProcess(process, Service, serviceFolders, null);
                    }

                    // The extensions below reuse wfprops4, wfprops5 and wfprops6 from the
                    // ProcessInstance, ActivityInstance and EventInstance blocks, so those blocks
                    // must run earlier in this branch.
                    ServiceExtend serviceExtend = new ServiceExtend();

                    //create processInstance extension
                    ExtendObjects extendObjects = new ExtendObjects();

                    // Each extension object gets one SmartForm ExtendProperty for each workflow
                    // property, plus one list ExtendMethod whose return properties name those same
                    // properties.
                    ExtendObject processInstance = new ExtendObject("process");
                    processInstance.Type = "process";

                    ExtendProperties extendProperties = new ExtendProperties();

                    foreach (WorkflowProperty wfprop in wfprops4)
                    {
                        // GetProperty builds a full Property only so that its Name, SoType and
                        // MetaData can seed the ExtendProperty. The Property itself is not added
                        // to any collection here.
                        Property tempProp = GetProperty(wfprop.DisplayName, wfprop.Name, "", wfprop.Type, wfprop.SOType, "Workflow");
                        ExtendProperty eext = new ExtendProperty(tempProp.Name, tempProp.SoType, tempProp.MetaData);
                        eext.ExtendType = ExtendType.SmartForm;
                        processInstance.ExtendProperties.Add(eext);
                    }

                    // The extension method uses the same system name and display name as the list
                    // method created on the ProcessInstance object.
                    ExtendMethod emeth = new ExtendMethod("ListProcessInstances", true);
                    emeth.Type = MethodType.List;
                    emeth.MetaData.DisplayName = "List Process Instances";
                    foreach (WorkflowProperty wfprop in wfprops4)
                    {
                        // Return properties are added by name only, in the same order as the
                        // extension properties above.
                        emeth.ExtendReturnProperties.Add(wfprop.Name);
                    }

                    // The SmartForm extend type is set on the return property collection as well
                    // as on each ExtendProperty.
                    emeth.ExtendReturnProperties.ExtendTypes.Add(ExtendType.SmartForm);
                    processInstance.ExtendMethods.Add(emeth);

                    extendObjects.Add(processInstance);

                    //create activityInstance extension
                    ExtendObject activityInstance = new ExtendObject("activity");
                    // The activity extension repeats the process extension's steps using wfprops5.
                    activityInstance.Type = "activity";

                    extendProperties = new ExtendProperties();

                    foreach (WorkflowProperty wfprop in wfprops5)
                    {
                        Property tempProp = GetProperty(wfprop.DisplayName, wfprop.Name, "", wfprop.Type, wfprop.SOType, "Workflow");
                        ExtendProperty eext = new ExtendProperty(tempProp.Name, tempProp.SoType, tempProp.MetaData);
                        eext.ExtendType = ExtendType.SmartForm;
                        activityInstance.ExtendProperties.Add(eext);
                    }

                    // Named to match the ActivityInstance object's list method, including its
                    // display name.
                    emeth = new ExtendMethod("ListActivityInstances", true);
                    emeth.Type = MethodType.List;
                    emeth.MetaData.DisplayName = "List Activity Instances";
                    foreach (WorkflowProperty wfprop in wfprops5)
                    {
                        emeth.ExtendReturnProperties.Add(wfprop.Name);
                    }

                    emeth.ExtendReturnProperties.ExtendTypes.Add(ExtendType.SmartForm);
                    activityInstance.ExtendMethods.Add(emeth);

                    extendObjects.Add(activityInstance);

                    //create eventInstance extension
                    ExtendObject eventInstance = new ExtendObject("event");
                    // The event extension repeats the same steps using wfprops6.
                    eventInstance.Type = "event";

                    extendProperties = new ExtendProperties();

                    foreach (WorkflowProperty wfprop in wfprops6)
                    {
                        Property tempProp = GetProperty(wfprop.DisplayName, wfprop.Name, "", wfprop.Type, wfprop.SOType, "Workflow");
                        ExtendProperty eext = new ExtendProperty(tempProp.Name, tempProp.SoType, tempProp.MetaData);
                        eext.ExtendType = ExtendType.SmartForm;
                        eventInstance.ExtendProperties.Add(eext);
                    }

                    // Named to match the EventInstance object's list method.
                    emeth = new ExtendMethod("ListEventInstances", true);
                    emeth.Type = MethodType.List;
                    emeth.MetaData.DisplayName = "List Event Instances";
                    foreach (WorkflowProperty wfprop in wfprops6)
                    {
                        emeth.ExtendReturnProperties.Add(wfprop.Name);
                    }

                    emeth.ExtendReturnProperties.ExtendTypes.Add(ExtendType.SmartForm);
                    eventInstance.ExtendMethods.Add(emeth);

                    extendObjects.Add(eventInstance);

                    // The three extension objects are attached only in the first-describe branch.
                    // The refresh branch does not touch Service.ServiceExtend.
                    serviceExtend.ExtendObjects = extendObjects;
                    Service.ServiceExtend = serviceExtend;
                }
                else
                {
                    // On refresh the Service is reassigned from inside this loop, while the loop
                    // is still enumerating Service.ServiceObjects.
                    foreach (ServiceObject sob in Service.ServiceObjects)
                    {
                        // A new Process is created for each existing object from the same two DAC
                        // settings that the first-describe branch uses.
                        Process proc = new Process(_workflowServerLogDacSettings, _workflowServerDacSettings);
                        // On refresh, each existing object is matched to a workflow process
                        // through the "ProcessFullName" entry in its service metadata. Objects
                        // without that entry, such as the fixed reporting objects, are skipped.
                        if (sob.MetaData.ServiceProperties["ProcessFullName"] == null)
                        {
                            continue;
                        }
                        // GetProcess looks up the full name stored in the object's metadata. When
                        // the loaded ProcessFullName is empty, the object is left as it is.
                        // Otherwise DescribeProcess receives it as the existing object, and the
                        // Service it returns replaces the current one.
                        proc.GetProcess(sob.MetaData.ServiceProperties["ProcessFullName"].ToString());
                        if (proc.ProcessFullName != string.Empty)
                        {
                            Service = DescribeProcess(proc, Service, serviceFolders, sob);
                        }
                    }
                }
                // Assigned on both branches. serviceFolders starts empty on every call, so on
                // refresh the assigned collection holds only the folders added during this call.
                Service.ServiceFolders = serviceFolders;
                // Null, unlike the empty string returned by every failure path, marks success.
                return null;
            }
            catch (Exception exx)
            {
                // The message is prefixed with the service label and carries exx.ToString() as
                // detail, so the stack trace is kept next to the short text. Objects already added
                // before the exception stay on the Service.
                ServicePackage.IsSuccessful = false;
                ServicePackage.ServiceMessages.Add(new ServiceSDK.Objects.ServiceMessage("Workflow Reporting SO Service: " + exx.Message,
                    MessageSeverity.Error, exx.ToString()));
                return "";
            }
        }

    }
}
