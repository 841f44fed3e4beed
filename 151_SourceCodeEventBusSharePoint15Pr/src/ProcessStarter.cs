/*
 * Starts workflow processes in response to SharePoint list events and records what it did. The
 * first Execute overload parses the SharePoint context XML, adds list fields, and looks up the
 * workflows and start conditions registered for the list event. For each workflow whose condition
 * passes, it checks deployment through the process-set SmartObject and then either logs a
 * not-deployed message or queues a start message on the event bus. The second overload and
 * StartProcess start a process directly: they copy the fields XML into the instance, merge item
 * references through SetItemReference and its helpers, resolve the folio, start the instance and
 * log. The class keeps no mutable shared state; its static fields are fixed names used for logging
 * and SmartObject calls.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using SourceCode.EventBus.ClientAPI;
using SourceCode.Framework.Data;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SharePoint15.EventBus.RemoteEventRecorder;
using static SourceCode.SharePoint15.EventBus.RemoteEventRecorder.EventManagement;
using SourceCode.SharePoint15.EventBus.RemoteEventRecorder.Objects;
using SourceCode.SharePoint15.Utilities;
using SourceCode.SharePoint15.WorkflowIntegration;
using SourceCode.SmartObjects.Client;
using SourceCode.Workflow.Client;
using SourceCode.Workflow.Data.Resolvers;
#endregion

namespace SourceCode.EventBus.SharePoint15.ProcessStarter
{
    /// <summary>
    /// Every member is static, and the class holds no instance state; callers use it only through
    /// the static entry points.
    /// </summary>
    public class ProcessStarter
    {
        /// <summary>
        /// The assembly and class full names are passed to every Logger call so that log entries
        /// identify where they came from.
        /// </summary>
        private static readonly string ExecutingAssembly = Assembly.GetExecutingAssembly().FullName;
        private static readonly string ExecutingClass = typeof(ProcessStarter).FullName;
        /// <summary>
        /// Names the entry in the application configuration's connection strings that is used for
        /// each SmartObject connection opened here. This is separate from the
        /// hostServerConnectionString parameters that the Execute overloads receive.
        /// </summary>
        private const string HostServer = "HostServer";
        /// <summary>
        /// System name of the process-set SmartObject that IsWorkflowDeployed reads; the constants
        /// below name its Read method, its FullName input and the ProcID and ProcSetID return
        /// properties.
        /// </summary>
        private const string SmoProcessSetSystemName = "com_K2_System_Workflow_SmartObject_ProcessSet";
        private const string Read = "Read";
        private const string FullName = "FullName";
        private const string ProcID = "ProcID";
        private const string ProcSetID = "ProcSetID";

        /// <summary>
        /// Invokes all processes.
        /// </summary>
        /// <param name="hostName">The host name.</param>
        /// <param name="workflowServerConnectionString">The workflow server connection string.</param>
        /// <param name="hostServerConnectionString">The host server connection string.</param>
        /// <param name="sharePointContextDataString">SharePoint Context Data.</param>
        public static void Execute(string hostName, string workflowServerConnectionString, string hostServerConnectionString, string sharePointContextDataString)
        {
             // The integration manager is built on the host server connection string and serves
             // both the workflow and condition lookup and the folio lookup; the using block
             // disposes it after all workflows are handled.
             using (WorkflowIntegrationManager workflowIntegrationManager = new WorkflowIntegrationManager(hostServerConnectionString))
            {
                // The context XML arrives as a string and is parsed once; every workflow started
                // below shares this one parsed object and its field list.
                SharePointContextData processStarterSharePointContextData = SharePointContextData.LoadFromXmlString(sharePointContextDataString);    
                // The list title, list id and item id are added as string process fields so that
                // they travel inside the serialized context data built for each workflow below.
                ProcessField pfListTitle = new ProcessField(ProcessFieldType.String, "ListTitle", processStarterSharePointContextData.ListTitle.ToString());
                processStarterSharePointContextData.Fields.Add(pfListTitle);

                ProcessField pfListId = new ProcessField(ProcessFieldType.String, "ListId", processStarterSharePointContextData.ListId.ToString());
                processStarterSharePointContextData.Fields.Add(pfListId);

                ProcessField pfRelatedItemId = new ProcessField(ProcessFieldType.String, "ListItemId", processStarterSharePointContextData.ListItemId.ToString());
                processStarterSharePointContextData.Fields.Add(pfRelatedItemId);

                // Keys are workflow names and values are their start-condition text for this site,
                // list and remote event; an empty value means the workflow starts without a
                // condition.
                Dictionary<string, string> workflowNamesAndConditions = workflowIntegrationManager.GetWorkflowNamesAndConditions(processStarterSharePointContextData.SiteUrl, processStarterSharePointContextData.ListId, processStarterSharePointContextData.RemoteEventId);
                // One evaluator instance is reused for every workflow in the loop.
                ConditionalStartRuleEval conditionalStartRuleEval = new ConditionalStartRuleEval();

                foreach (KeyValuePair<string, string> eventbasedWorkflow in workflowNamesAndConditions)
                {
                    // Short-circuit order matters: a workflow with no condition is never
                    // evaluated, and a condition whose evaluation throws counts as false because
                    // EvaluateConditionalStartRule swallows the error and returns false.
                    if (string.IsNullOrEmpty(eventbasedWorkflow.Value) || EvaluateConditionalStartRule(conditionalStartRuleEval, eventbasedWorkflow, processStarterSharePointContextData, hostServerConnectionString))
                    {
                        // A fresh context object is built per workflow, but all of them wrap the
                        // same SharePointContextData, so the fields added above appear in every
                        // one.
                        ProcessStarterContextData processStarterContextData = new ProcessStarterContextData(hostName, workflowServerConnectionString, eventbasedWorkflow.Key, processStarterSharePointContextData);
                        // The process will run as the SharePoint user whose action raised the
                        // event.
                        processStarterContextData.ImpersonateUser = processStarterSharePointContextData.UserLogin;
                        // The link id comes from the EventLogLinkId field of the serialized fields
                        // XML and is Guid.Empty when that field is absent or unparsable.
                        // GetEventLinkId throws ArgumentException when GetFieldsXml returns an
                        // empty string because no processData element exists.
                        Guid eventLinkId = GetEventLinkId(GetFieldsXml(processStarterContextData.ToString()));

                        // The deployment check runs before anything is queued; IsWorkflowDeployed
                        // throws ArgumentException on a blank host name, connection string or
                        // workflow name, which ends the whole loop.
                        if (!IsWorkflowDeployed(hostName, workflowServerConnectionString, eventbasedWorkflow.Key))
                        {
                            // BuildWorkflowNotDeployedMessage throws when the list title or item
                            // id is blank or the list id is empty, so those values must be present
                            // even for this logging path.
                            string message = BuildWorkflowNotDeployedMessage(eventbasedWorkflow.Key, processStarterSharePointContextData.ListId, processStarterSharePointContextData.ListTitle, processStarterSharePointContextData.ListItemId.ToString(), eventLinkId);
                            // A workflow that is not deployed is only logged at information level
                            // and skipped; the loop continues with the next workflow.
                            WorkflowNotDeployedLog(MethodBase.GetCurrentMethod().Name, message);
                        }
                        else
                        {
                            ////Get the ItemReferences
                            ProcessField processField = processStarterContextData.Fields.Single(field => field.Name.Equals("ItemReferences"));
                            // The ItemReferences value picked just above must come from exactly
                            // one field with that name, because Single throws on zero or several
                            // matches. The manager then builds the folio from the workflow name
                            // and that value.
                            string folio = workflowIntegrationManager.GetFolioForWorkflowInstance(eventbasedWorkflow.Key, processField.Value);
                            processStarterContextData.Folio = folio;
                            // The process is not started here: the serialized context, now
                            // carrying the folio, is queued as an event-bus message, and whatever
                            // handles that message does the start.
                            QueueMessageStartWorkflow(processStarterContextData.ToString(), hostServerConnectionString);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Evaluates one workflow's start condition and converts any exception into a logged error
        /// plus a false result, so one bad condition cannot stop the other workflows in Execute.
        /// </summary>
        private static bool EvaluateConditionalStartRule(ConditionalStartRuleEval conditionalStartRuleEval, KeyValuePair<string, string> eventbasedWorkflow, SharePointContextData processStarterSharePointContextData, string hostServerConnectionString)
        {
            bool flag = false;
            try
            {
                // flag stays false unless this call returns normally with true.
                flag = conditionalStartRuleEval.EvaluateStartRule(eventbasedWorkflow, processStarterSharePointContextData, hostServerConnectionString);
            }
            catch (Exception e)
            {
                using (Logger logger = new Logger())
                {
                    // The error is logged under the method name Execute, the caller, rather than
                    // this helper's own name.
                    logger.LogError(LogSourceTypes.Service, ExecutingAssembly, ExecutingClass, "Execute", e, string.Empty);
                }
            }

            return flag;
        }

        /// <summary>
        /// Invokes a single process.
        /// </summary>
        /// <param name="hostName">The host name.</param>
        /// <param name="workflowServerConnectionString">The workflow server connection string.</param>
        /// <param name="hostServerConnectionString">The host server connection string.</param>
        /// <param name="sharePointContextDataString">SharePoint Context Data.</param>
        /// <param name="workflowName">The name of the workflow.</param>
        /// <param name="folio">The folio to use.</param>
        public static void Execute(string hostName, string workflowServerConnectionString, string hostServerConnectionString, string sharePointContextDataString, string workflowName, string folio)
        {
            // Unlike the first overload, this path skips condition evaluation and the deployment
            // check and starts the named workflow immediately with the caller's folio.
            SharePointContextData processStarterSharePointContextData = SharePointContextData.LoadFromXmlString(sharePointContextDataString);
            ProcessStarterContextData processStarterContextData = new ProcessStarterContextData(hostName, workflowServerConnectionString, workflowName, processStarterSharePointContextData);
            // The process will be started as the SharePoint user recorded in the context.
            processStarterContextData.ImpersonateUser = processStarterSharePointContextData.UserLogin;
            // When the context carries no link id, a newly generated GUID is added as an
            // EventLogLinkId field so that this start still gets a non-empty link id in the fields
            // XML.
            if (processStarterContextData.ProcessStarterSharePointContextData.EventLogLinkId == Guid.Empty)
            {
                ProcessField pfEventLogLinkId = new ProcessField(ProcessFieldType.String, "EventLogLinkId", Guid.NewGuid().ToString());
                processStarterContextData.ProcessStarterSharePointContextData.Fields.Add(pfEventLogLinkId);
            }

            // Setting the folio on the context only changes its serialized form; the folio string
            // is also passed directly to StartProcess below.
            processStarterContextData.Folio = folio;
            // The start is asynchronous, and version 0 makes StartProcess use the process's
            // default version; this overload passes no priority, so priority 0 leaves the instance
            // priority untouched.
            StartProcess(hostName, workflowServerConnectionString, workflowName, folio, false, GetFieldsXml(processStarterContextData.ToString()), processStarterSharePointContextData.UserLogin, 0);
        }

        /// <summary>
        /// Opens an event-bus client connection with the host server connection string and queues
        /// the serialized context as a ProcessOccurred message; the using block disposes the
        /// connection after queuing.
        /// </summary>
        private static void QueueMessageStartWorkflow(string contextData, string hostServerConnectionString)
        {
            SourceCode.EventBus.ClientAPI.Client client = new SourceCode.EventBus.ClientAPI.Client();
            using (client.Connection = client.CreateConnection())
            {
                client.Connection.Open(hostServerConnectionString);

                // The two fixed identifiers are passed unchanged on every call, and ToString on a
                // string returns the same string.
                client.QueueMessage(contextData.ToString(), "67028B33-96E9-4A9E-A8D9-3FAF6EC02E82", "01C991D0-0F1A-45B2-9897-203AA4C4441F", SharePointEventBusEventData.ProcessOccurred.ToString());
            }
        }

        /// <summary>
        /// This method starts a process and correctly sets the fields.
        /// </summary>
        /// <param name="hostName">The host name.</param>
        /// <param name="connStr">The workflow server connection string.</param>
        /// <param name="processFullname">Full process name.</param>
        /// <param name="folio">Folio.</param>
        /// <param name="synchronous">True if this method should wait for completion of the process, false for asynchronous.</param>
        /// <param name="fieldsXml">Fields Xml.</param>
        /// <param name="impersonateUser">The user to impersonate.</param>
        /// <param name="defaultVersion">The process default version.</param>
        public static void StartProcess(string hostName, string connStr, string processFullname, string folio, bool synchronous, string fieldsXml, string impersonateUser, int defaultVersion)
        {
            // Forwards to the full overload with priority 0, which leaves the instance's priority
            // unset.
            StartProcess(hostName, connStr, processFullname, folio, synchronous, fieldsXml, impersonateUser, defaultVersion, 0);
        }

        /// <summary>
        /// This method starts a process and correctly sets the fields.
        /// </summary>
        /// <param name="hostName">The host name.</param>
        /// <param name="connStr">The workflow server connection string.</param>
        /// <param name="processFullname">Full process name.</param>
        /// <param name="folio">Folio.</param>
        /// <param name="synchronous">True if this method should wait for completion of the process, false for asynchronous.</param>
        /// <param name="fieldsXml">Fields Xml.</param>
        /// <param name="impersonateUser">The user to impersonate.</param>
        /// <param name="defaultVersion">The process default version.</param>
        /// <param name="priority">The process default priority.</param>
        public static void StartProcess(string hostName, string connStr, string processFullname, string folio, bool synchronous, string fieldsXml, string impersonateUser, int defaultVersion, int priority)
        {
            // eventType stays "notSet" until an internal EVENTTYPE field is read. Fields are
            // handled in document order, so an EVENTTYPE field must come before ItemReferences in
            // the fields XML for SetItemReference to see the real event type.
            string eventType = "notSet";
            // Captured once so that log and error entries name this method.
            string executingMethod = MethodBase.GetCurrentMethod().Name;

            // The connection is created outside the try block so the finally block can close it on
            // every path, including a failed Open.
            Connection conn = new Connection();
            // These four values are gathered from internal fields only to build the log message
            // after the start; they do not affect the instance.
            Guid eventLogLinkId = Guid.Empty;
            string listDisplayName = string.Empty;
            string listItemId = string.Empty;
            string listId = string.Empty;
            try
            {
                // Opening with the host name and workflow connection string must happen before
                // impersonation and instance creation on this connection.
                conn.Open(hostName, connStr);
                // Without a user name the process is started as the connection's own identity.
                if (!string.IsNullOrEmpty(impersonateUser))
                {
                    conn.ImpersonateUser(impersonateUser);
                }

                // A positive defaultVersion selects that exact version, so 3 creates a version-3
                // instance; 0 or any negative value uses the process's default version.
                ProcessInstance instance = ((defaultVersion > 0) ? conn.CreateProcessInstance(processFullname, defaultVersion) : conn.CreateProcessInstance(processFullname));

                // An empty or null fields XML skips all field mapping, and the instance starts
                // with its design-time field values.
                if (!string.IsNullOrEmpty(fieldsXml))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(fieldsXml);
                    if (doc.DocumentElement != null)
                    {
                        // The //field expression selects field elements at any depth, not only
                        // direct children of the root.
                        XmlNodeList fields = doc.SelectNodes("//field");
                        if (fields != null)
                        {
                            foreach (XmlNode field in fields)
                            {
                                // Internal fields are matched on type case-insensitively and only
                                // when they have non-empty text. They are read into local values
                                // here and are never written to the instance.
                                if (field.Attributes != null && field.Attributes["type"].Value.Equals("internal", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(field.FirstChild.Value))
                                {
                                    // Names are upper-cased so that, for example, ListId and
                                    // LISTID both match the LISTID case; any other internal name
                                    // is ignored.
                                    switch (field.Attributes["name"].Value.ToUpper())
                                    {
                                        case "EVENTTYPE":
                                            eventType = field.FirstChild.Value;
                                            break;
                                        case "EVENTLOGLINKID":
                                            // Guid.Parse throws FormatException on text that is
                                            // not a GUID; the general catch below logs it and
                                            // rethrows, so the start fails.
                                            eventLogLinkId = Guid.Parse(field.FirstChild.Value);
                                            break;
                                        case "LISTID":
                                            listId = field.FirstChild.Value;
                                            break;
                                        case "LISTITEMID":
                                            listItemId = field.FirstChild.Value;
                                            break;
                                        case "LISTTITLE":
                                            listDisplayName = field.FirstChild.Value;
                                            break;
                                    }
                                }

                                // The type test here is case-sensitive, unlike the internal test
                                // above: only type "data" with text is written, by name, into the
                                // instance's data fields.
                                if (field.Attributes != null && field.Attributes["type"].Value == "data" && !string.IsNullOrEmpty(field.FirstChild.Value))
                                {
                                    instance.DataFields[field.Attributes["name"].Value].Value = field.FirstChild.Value;
                                }
                                else if (field.Attributes != null && field.Attributes["type"].Value == "xml" && !string.IsNullOrEmpty(field.FirstChild.Value))
                                {
                                    // XML fields other than ItemReferences, compared
                                    // case-insensitively, replace the instance's XML field value
                                    // as-is.
                                    if (!field.Attributes["name"].Value.Equals("ItemReferences", StringComparison.OrdinalIgnoreCase))
                                    {
                                        instance.XmlFields[field.Attributes["name"].Value].Value = field.FirstChild.Value;
                                    }
                                    else
                                    {
                                        // ItemReferences is merged into the instance's existing
                                        // item-reference XML rather than replacing it; eventType
                                        // is whatever the earlier fields set.
                                        SetItemReference(instance, field, eventType);
                                    }
                                }
                            }
                        }
                    }
                }

                // An empty folio or the literal [USEDATE] becomes the current local time in
                // sortable form, yyyy-MM-ddTHH:mm:ss.
                if (string.IsNullOrEmpty(folio) || folio == "[USEDATE]")
                {
                    folio = DateTime.Now.ToString("s");
                }
                else if (!string.IsNullOrEmpty(folio))
                {
                            // The folio is tried as XML; plain text such as Order 42 fails to
                            // parse, fxml stays null, and the text is used unchanged.
                            XElement fxml = null;
                            try
                            {
                                fxml = XElement.Parse(folio);
                            }
                            catch
                            {
                                fxml = null;
                            }
                            // Only a root element named cd is treated as an expression. Its p
                            // child's value is resolved by a resolver manager bound to this
                            // instance, with five part resolvers keyed by fixed identifiers, so it
                            // can read instance fields, SmartObjects and functions.
                            if (fxml != null && fxml.Name.LocalName == "cd")
                            {
                                // build resolver manager
                                object result = new ResolverManager(instance)
                                                {
                                                    Resolvers =
                                                    {
                                                        {
                                                            "106C5886-18B1-4c09-BEB3-6F7342669D18", new K2FieldResolver()
                                                        },
                                                        {
                                                            "103F7A63-4B27-4e64-8283-630D4D352EEE", new ValueTypePartResolver()
                                                        },
                                                        {
                                                            "DCAB9253-08BC-4B14-A7B8-AD1D972642D9", new SmartObjectItemReferenceFieldPartResolver()
                                                        },
                                                        {
                                                            "22d1b47c-1d4a-4a8f-9f7e-3cb991e144c6", new FunctionFieldPartResolver()
                                                        },
                                                        {
                                                            "59F5D9BC-3B14-45ca-9C94-6FCB3C4D862F", new SmartObjectFieldPartResolver()
                                                        }
                                                    }
                                                }.GetValue(fxml.Element("p").Value);
                                // A string[] result is joined with no separator, so the parts PO-
                                // and 17 give PO-17; a string is used directly, and any other
                                // object goes through ToString.
                                if (result is string[])
                                {
                                    StringBuilder output = new StringBuilder();
                                    foreach (string s in result as string[])
                                    {
                                        output.Append(s);
                                    }

                                    folio = output.ToString();
                                }
                                else if (result is string)
                                {
                                    folio = (string)result;
                                }
                                else
                                {
                                    folio = result.ToString();
                                }
                            }
                        }

                // The folio is assigned after field mapping so that expressions resolve against
                // the field values set above.
                instance.Folio = folio;

                // Zero or negative priorities leave the server's default priority in place.
                if (priority > 0)
                {
                    instance.Priority = priority;
                }

                // start process
                conn.StartProcessInstance(instance, synchronous);

                // This log entry is written only after the start call returns; with synchronous
                // true that happens only once the process has completed.
                using (Logger logger = new Logger())
                {
                    // new Guid() equals Guid.Empty. An empty link id means no EventLogLinkId field
                    // was read, and the message says Manual Start instead of listing the list
                    // details.
                    Guid emptyGuid = new Guid();
                    StringBuilder message = new StringBuilder();
                    message.AppendLine(string.Format(CultureInfo.CurrentCulture, "Id : {0}", eventLogLinkId));                    
                    message.AppendLine(string.Format(CultureInfo.CurrentCulture, Properties.Resources.StartingProcess, processFullname));
                    if (eventLogLinkId.Equals(emptyGuid))
                    {
                        message.AppendLine("Manual Start");
                    }
                    else
                    {                       
                        message.AppendLine(string.Format(CultureInfo.CurrentCulture, Properties.Resources.ListDisplayName, listDisplayName));
                        message.AppendLine(string.Format(CultureInfo.CurrentCulture, Properties.Resources.ListId, listId.ToString()));
                        message.AppendLine(string.Format(CultureInfo.CurrentCulture, Properties.Resources.ListItemId, listItemId));
                    }

                    string messageString = message.ToString();
                    // The same text is passed in all three message slots of LogInformation.
                    logger.LogInformation(LogSourceTypes.Service, ExecutingAssembly, ExecutingClass, executingMethod, messageString, messageString, messageString);
                }
            }
            catch (GetValueException e)
            {
                // GetValueException comes from folio resolution; its innermost exception decides
                // whether SmartObject broker details can be added.
                Exception baseException = e.GetBaseException();
                using (Logger logger = new Logger())
                {
                    logger.LogError(LogSourceTypes.Service, ExecutingAssembly, ExecutingClass, executingMethod, e, string.Empty);
                }

                // For a SmartObject failure, each broker message is appended under the
                // folio-resolution error text, and a new exception wrapping the
                // SmartObjectException is thrown instead of the original.
                SmartObjectException soException = baseException as SmartObjectException;
                if (soException != null)
                {
                    StringBuilder exceptionMessage = new StringBuilder(Properties.Resources.ErrorResolvingFolio);
                    foreach (SmartObjectExceptionData exceptionData in soException.BrokerData)
                    {
                        string dataExceptionMessage = exceptionData.Message;
                        exceptionMessage.AppendLine(dataExceptionMessage);
                    }

                    throw new Exception(exceptionMessage.ToString(), soException);
                }

                // Any other GetValueException is rethrown after it has been logged above.
                throw e;
            }
            catch (Exception e)
            {
                // Any other failure, including XML parsing, a bad GUID or a failed start, is
                // logged and then rethrown unchanged to the caller.
                using (Logger logger = new Logger())
                {
                    logger.LogError(LogSourceTypes.Service, ExecutingAssembly, ExecutingClass, executingMethod, e, string.Empty);
                }

                throw;
            }
            finally
            {
                // Runs on success and failure alike, so the workflow connection is always closed.
                conn.Close();
            }
        }

        /// <summary>
        /// Invokes the event processor.
        /// </summary>
        /// <param name="hostName">The host name.</param>
        /// <param name="workflowServerConnectionString">The workflow server connection string.</param>
        /// <param name="hostServerConnectionString">The host server connection string.</param>
        /// <param name="sharePointContextDataString">SharePoint Context Data.</param>
        public static void ExecuteWebhookEventProcessor(string hostName, string workflowServerConnectionString, string hostServerConnectionString, string sharePointContextDataString)
        {
            // The context is parsed and the list id converted outside the try block, so malformed
            // context XML throws to the caller instead of only being logged.
            string executingMethod = MethodBase.GetCurrentMethod().Name;
            SharePointContextData processStarterSharePointContextData = SharePointContextData.LoadFromXmlString(sharePointContextDataString);
            // The list id is round-tripped through its string form into a new Guid.
            Guid listId = new Guid(processStarterSharePointContextData.ListId.ToString());
            try
            {
                // invoke event processor for list event change
                IEventProcessor eventProcessor = (IEventProcessor)(((IServiceProvider)HostServerContext.Current).GetService(typeof(IServiceMarshalling)) as IServiceMarshalling).GetHostedService("SourceCode.Hosting.Server.Services.EventProcessor");
                // The event processor is fetched by name from the current host server's
                // service-marshalling service, and it is told which list changed; any processing
                // of the change happens inside that service.
                eventProcessor.ProcessListChanges(listId);
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so the caller never learns that list-change
                // processing failed.
                using (Logger logger = new Logger())
                {
                    logger.LogError(LogSourceTypes.Service, ExecutingAssembly, ExecutingClass, executingMethod, e, string.Empty);
                }

                // no need to throw exception
            }
        }

        /// <summary>
        /// Sets the item reference.
        /// </summary>
        /// <param name="instance">The process instance.</param>
        /// <param name="field">The field xml.</param>
        /// <param name="eventType">Type of the event.</param>
        private static void SetItemReference(ProcessInstance instance, XmlNode field, string eventType)
        {
            // Only ItemDeleted, compared case-insensitively, turns on the flag that adds an
            // ignore-missing input to the primary item below.
            bool linkEventBus = eventType.Equals("ItemDeleted", StringComparison.OrdinalIgnoreCase);

            // Captured once so that the error log names this method.
            string executingMethod = MethodBase.GetCurrentMethod().Name;
            // itemReferences stays null unless a matching primary item reference is found; a null
            // value makes the method return before the XML field is rewritten.
            XElement itemReferences = null;
            try
            {
                // Item ids start at 1 and count up across the incoming items and then across the
                // secondary items added in the InputXML branch below.
                int itemId = 1;
                if (field.Attributes != null)
                {
                    // The instance's existing XML field with the same name holds the design-time
                    // item references; if the lookup yields null there is nothing to merge into.
                    XmlField myField = instance.XmlFields[field.Attributes["name"].Value];
                    if (myField == null)
                    {
                        return;
                    }

                    // The incoming field text must be XML whose root carries name and type
                    // attributes plus an items list.
                    XElement primaryItemReference = XElement.Parse(field.FirstChild.Value);
                    string strItemRefName = string.Empty;
                    string strItemRefType = string.Empty;

                    // Get the name of the item reference
                    XAttribute itemRefName = primaryItemReference.Attribute("name");
                    if (itemRefName != null)
                    {
                        strItemRefName = itemRefName.Value;
                    }

                    // Get the type of the item reference, needed when multiple ItemsReferences uses the same SmartObject
                    XAttribute itemRefType = primaryItemReference.Attribute("type");
                    if (itemRefType != null)
                    {
                        strItemRefType = itemRefType.Value;
                    }

                    // Both name and type are needed to pick the target reference; if either is
                    // missing, itemReferences stays null and the method returns unchanged.
                    if (!string.IsNullOrEmpty(strItemRefName) && !string.IsNullOrEmpty(strItemRefType))
                    {
                        // The instance's current field value is parsed so that incoming items can
                        // be merged into it.
                        itemReferences = XElement.Parse(myField.Value);

                        // find item reference with the type matching the type from the Xml Field
                        XElement itemReference = itemReferences.Elements("itemReference").SingleOrDefault(p => p.Attribute("primary").Value.Equals("true", StringComparison.OrdinalIgnoreCase) && p.Attribute("type").Value.Equals(strItemRefType, StringComparison.OrdinalIgnoreCase) && p.Element("settings").Element("method").Element("objectName").Value.Equals(strItemRefName, StringComparison.OrdinalIgnoreCase) && (p.Attribute("startMode") == null || string.Equals(p.Attribute("startMode").Value, "sharePointEvent", StringComparison.OrdinalIgnoreCase)));
                        // The match needs primary="true", the same type and object name
                        // (case-insensitive), and a startMode that is absent or sharePointEvent.
                        // SingleOrDefault throws if more than one reference matches.
                        if (itemReference != null)
                        {
                            // An items container is created when the matched reference has none,
                            // so the items below always have a place to go.
                            XElement items = itemReference.Element("items");
                            if (items == null)
                            {
                                items = new XElement("items");
                                itemReference.Add(items);
                            }

                            // Only for a delete event, the primary item is told to tolerate a
                            // missing item or document, because the SharePoint item may already be
                            // gone.
                            if (linkEventBus)
                            {
                                // get methodName
                                string methodName = itemReferences.XPathSelectElement("itemReference[@primary='true']/settings/method/methodName").Value;
                                // The method name comes from the first primary reference found by
                                // XPath, which is not necessarily the one matched above.
                                if (methodName != null)
                                {
                                    bool ignoreItemNotFound = false;
                                    // The flag property's value is True, from bool.ToString(); its
                                    // name is filled in below only for the two supported methods.
                                    XElement ignoreInputValue = new XElement("property", true.ToString());
                                    XAttribute ignoreInputName = new XAttribute("name", string.Empty);
                                    // GetListItem and GetDocumentById each get their own
                                    // ignore-missing property name; for any other method no
                                    // property is added.
                                    if (methodName.Equals("GetListItem", StringComparison.OrdinalIgnoreCase))
                                    {
                                        ignoreItemNotFound = true;
                                        ignoreInputName.SetValue("K2_Int_IgnoreMissingItem");
                                    }
                                    else if (methodName.Equals("GetDocumentById", StringComparison.OrdinalIgnoreCase))
                                    {
                                        ignoreItemNotFound = true;
                                        ignoreInputName.SetValue("K2_Int_IgnoreMissingDocument");
                                    }

                                    if (ignoreItemNotFound)
                                    {
                                        ignoreInputValue.Add(ignoreInputName);
                                        // The flag goes into the first incoming item's properties
                                        // before the items are copied below, so it travels with
                                        // that item.
                                        primaryItemReference.Element("items").Element("item").Element("properties").Add(ignoreInputValue);
                                    }
                                }
                            }

                            // Each incoming item gets a sequential id and is added to the matched
                            // reference. Two incoming items get ids 1 and 2 and leave itemId at 3
                            // for later items; because each item already has a parent, LINQ to XML
                            // adds a copy.
                            XElement targetItems = primaryItemReference.Element("items");
                            if (targetItems != null)
                            {
                                foreach (XElement item in targetItems.Elements("item"))
                                {
                                    item.Add(new XAttribute("id", itemId.ToString()));
                                    itemId++;
                                    items.Add(item);
                                }
                            }
                        }
                    }
                }

                // Returning here leaves the instance's XML field untouched when no target
                // reference was found.
                if (itemReferences == null)
                {
                    return;
                }

                // The InputXML data field is read only if some data field has that name, checked
                // case-insensitively; when it is missing or empty, the metadata-based path below
                // is used instead.
                string inputXml = string.Empty;
                if (instance != null)
                {
                    if (instance.DataFields?.Count > 0)
                    {
                        if (instance.DataFields.Cast<DataField>().Any(f => f.Name.Equals("InputXML", StringComparison.OrdinalIgnoreCase)))
                        {
                            inputXml = instance.DataFields["InputXML"].Value?.ToString();
                        }
                    }
                }

                // With InputXML, secondary references are filled from its SecondarySmartObjects
                // description; without it, and only if some reference has startMode
                // sharePointEvent, they are filled from the primary SmartObject's association
                // metadata.
                if (!string.IsNullOrEmpty(inputXml))
                {
                    // The SmartObject connection uses the configuration's HostServer connection
                    // string; the using block further down disposes it.
                    SmartObjectClientServer smartObjectClientServer = new SmartObjectClientServer();
                    smartObjectClientServer.CreateConnection();
                    smartObjectClientServer.Connection.Open(ConfigurationManager.ConnectionStrings[ProcessStarter.HostServer].ToString());

                    string smoName = string.Empty;
                    // The SmartObject and method names come from the first primary reference; when
                    // no object name is found, no secondary data is added.
                    if (itemReferences.XPathSelectElement("itemReference[@primary='true']/settings/method/objectName") != null)
                    {
                        smoName = itemReferences.XPathSelectElement("itemReference[@primary='true']/settings/method/objectName").Value;
                    }

                    string methodName = string.Empty;
                    if (itemReferences.XPathSelectElement("itemReference[@primary='true']/settings/method/methodName") != null)
                    {
                        methodName = itemReferences.XPathSelectElement("itemReference[@primary='true']/settings/method/methodName").Value;
                    }

                    // if smo exists continue
                    if (!string.IsNullOrEmpty(smoName))
                    {
                        // Input values are collected from every item under every primary
                        // reference, which now includes the merged incoming items; Dictionary.Add
                        // throws if two properties share a name.
                        Dictionary<string, string> primarySmartObjectInputProps = new Dictionary<string, string>();
                        IEnumerable<XElement> primaryItemRefInputProps = itemReferences.XPathSelectElements("itemReference[@primary='true']/items/item/properties/property");

                        foreach (XElement primaryItemRefInputProp in primaryItemRefInputProps)
                        {
                            primarySmartObjectInputProps.Add(primaryItemRefInputProp.Attribute("name").Value, primaryItemRefInputProp.Value);
                        }

                        using (smartObjectClientServer.Connection)
                        {
                            // InputXML must hold a Property element whose Name is
                            // SecondarySmartObjects; its Value element describes the secondary
                            // references, and without it nothing is added.
                            XElement prop = XElement.Parse(inputXml).XPathSelectElement("Property[Name='SecondarySmartObjects']/Value");
                            if (prop != null)
                            {
                                // The primary SmartObject is loaded by name so that one record can
                                // be read with the collected inputs.
                                SmartObject smartObject = smartObjectClientServer.GetSmartObject(smoName);
                                if (smartObject != null)
                                {
                                    // Sets the method to execute and its inputs, then
                                    // ExecuteScalar reads one primary record whose properties
                                    // supply the values copied into the secondary items.
                                    AssignSmoInputProperties(smartObject, methodName, primarySmartObjectInputProps);

                                    // Get the primary object and verify it has runtime data before updating secondary
                                    SmartPropertyCollection primarySmartObjectProperties = smartObjectClientServer.ExecuteScalar(smartObject).Properties;

                                    // Each SmartObject entry under SecondaryItemRef is handled
                                    // only if it has a parent-name element and an
                                    // ItemReferenceName naming the target reference.
                                    foreach (XElement secondaryItemRef in prop.Element("SecondaryItemRef").Elements("SmartObject"))
                                    {
                                        if (secondaryItemRef.Element("SmartObjectParentName") != null)
                                        {
                                            XElement secondarySmartObjectName = secondaryItemRef.Element("ItemReferenceName");
                                            if (secondarySmartObjectName != null)
                                            {
                                                // Get corresponding itemReference
                                                // if the primary SO has runtime, not null, data proceed to set the secondary
                                                if (primarySmartObjectProperties != null && primarySmartObjectProperties.Count > 0)
                                                {
                                                    // The target reference is located by name through an
                                                    // XPath string built from that name.
                                                    XElement itemReference = itemReferences.XPathSelectElement("itemReference[@name='" + secondarySmartObjectName.Value + "']");
                                                    if (itemReference != null)
                                                    {
                                                        XElement items = new XElement("items");
                                                        XElement item = new XElement("item");
                                                        bool hasRuntimeData = false;
                                                        int count = 0;
                                                        XElement properties = new XElement("properties");

                                                        // iterate and add properties
                                                        foreach (XElement smartObjectAssociations in secondaryItemRef.Element("SmartObjectAssProps").XPathSelectElements("SmartObjectAssProp"))
                                                        {
                                                            // Each association maps a primary property (Target)
                                                            // to a secondary input (Source), and only non-empty
                                                            // primary values are copied. Target ID with value 7
                                                            // and Source ParentId yield a ParentId property with
                                                            // value 7.
                                                            if (!string.IsNullOrEmpty(primarySmartObjectProperties[smartObjectAssociations.Element("Target").Value].Value))
                                                            {
                                                                XElement property = new XElement("property", new XAttribute("name", smartObjectAssociations.Element("Source").Value), primarySmartObjectProperties[smartObjectAssociations.Element("Target").Value].Value);
                                                                properties.Add(property);
                                                                hasRuntimeData = true;

                                                                // Update this only for the first occurance
                                                                if (count == 0)
                                                                {
                                                                    // The properties element is attached on the first
                                                                    // copied value; later values are still included
                                                                    // because they are added to that same attached
                                                                    // element.
                                                                    item.Add(properties);
                                                                }

                                                                count = count + 1;
                                                            }
                                                        }

                                                        // An item is added only when at least one value was
                                                        // copied; it takes the next itemId and is placed in
                                                        // a new items element on the target reference.
                                                        if (hasRuntimeData)
                                                        {
                                                            item.Add(new XAttribute("id", itemId.ToString()));
                                                            itemId++;

                                                            items.Add(item);
                                                            itemReference.Add(items);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else if (itemReferences.XPathSelectElement("itemReference[@startMode='sharePointEvent']") != null)
                {
                    ////SO or workflow runtime attribute not populated, use SMO metadata instead 
                    SetItemReferenceWithoutXmlInput(itemReferences, itemId);
                }

                // The merged references replace the instance's XML field value; this runs on both
                // branches, even when neither branch added anything.
                instance.XmlFields[field.Attributes["name"].Value].Value = itemReferences.ToString();
            }
            catch (SmartObjectException)
            {
                // SmartObject errors propagate without logging here; StartProcess's general catch
                // logs them.
                throw;
            }
            catch (Exception e)
            {
                // Any other error is logged here and rethrown, so StartProcess logs it a second
                // time.
                using (Logger logger = new Logger())
                {
                    logger.LogError(LogSourceTypes.Service, ExecutingAssembly, ExecutingClass, executingMethod, e, string.Empty);
                }

                throw;
            }
        }

        private static void SetItemReferenceWithoutXmlInput(XElement itemReferences, int itemId)
        {
            //// get the associated SharePoint Event ItemReference
            XElement itemReference = itemReferences.XPathSelectElement("itemReference[@primary='true'and @startMode='sharePointEvent']");
            // The first reference that is both primary and in sharePointEvent start mode is used;
            // with none, nothing is added.
            if (itemReference != null)
            {
                //// find the secondary item references for the associated SharePoint Event ItemReference
                XElement primarySo = itemReference.XPathSelectElement("settings/method");
                // The settings/method element supplies the SmartObject's object name and method
                // name.
                if (primarySo != null)
                {
                    string primarySmoName = primarySo.Element("objectName").Value;

                    //// Get the Primary SO input values set on the automatic event SO wizard
                    Dictionary<string, string> primarySmartObjectInputProps = new Dictionary<string, string>();
                    // Input values come from this reference's items, including any items merged
                    // from the incoming field.
                    IEnumerable<XElement> primaryItemRefInputProps = itemReference.XPathSelectElements("items/item/properties/property");
                    foreach (XElement primaryItemRefInputProp in primaryItemRefInputProps)
                    {
                        primarySmartObjectInputProps.Add(primaryItemRefInputProp.Attribute("name").Value, primaryItemRefInputProp.Value);
                    }

                    //// get the smo properties from the primary SO
                    SmartObjectClientServer smartObjectClientServer = new SmartObjectClientServer();
                    // Opened with the configured HostServer connection string and disposed by the
                    // using block below.
                    smartObjectClientServer.CreateConnection();
                    smartObjectClientServer.Connection.Open(ConfigurationManager.ConnectionStrings[HostServer].ToString());
                    using (smartObjectClientServer.Connection)
                    {
                        //// determine if the primary SO has runtime data
                        SmartObject primarySmartObject = smartObjectClientServer.GetSmartObject(primarySmoName);
                        if (primarySmartObject != null)
                        {
                            // The method name element must be present; AssignSmoInputProperties
                            // throws if that method does not exist on the SmartObject.
                            AssignSmoInputProperties(primarySmartObject, primarySo.Element("methodName").Value, primarySmartObjectInputProps);
                            // One primary record is read; its properties and the SmartObject's
                            // associations drive every secondary reference.
                            SmartPropertyCollection primarySmartObjectProperties = smartObjectClientServer.ExecuteScalar(primarySmartObject).Properties;
                            // Secondary references are those whose primaryReference attribute
                            // equals the primary's name. itemId is passed by value, so every
                            // secondary starts numbering from the same value.
                            foreach (XElement primaryItemRef in itemReferences.XPathSelectElements("itemReference[@primaryReference='" + itemReference.Attribute("name").Value + "']"))
                            {
                                string secondarySmoName = primaryItemRef.XPathSelectElement("settings/method/objectName").Value;
                                SetRuntimeData(primarySmartObjectProperties, primarySmartObject.Associations, itemReferences, primaryItemRef.Attribute("name").Value, itemId, secondarySmoName);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Set the runtime data on the secondary item references
        /// </summary>
        /// <param name="smartObjectProperties">The smart object properties.</param>
        /// <param name="smartObjectAssociations">The smart object associations.</param>
        /// <param name="itemReferences">The XML fields.</param>
        /// <param name="itemReferenceName">Name of the item reference.</param>
        /// <param name="itemId">The item id.</param>
        /// <param name="secondarySmartObjectName">The object name.</param>
        private static void SetRuntimeData(SmartPropertyCollection smartObjectProperties, AssociationCollection smartObjectAssociations, XElement itemReferences, string itemReferenceName, int itemId, string secondarySmartObjectName)
        {
            // if the primary SO has runtime, not null, data proceed to set the secondary
            if (smartObjectProperties != null && smartObjectProperties.Count > 0)
            {
                // The target reference is found by name; an empty primary result or an unknown
                // name adds nothing.
                XElement itemReference = itemReferences.XPathSelectElement("itemReference[@name='" + itemReferenceName + "']");
                if (itemReference != null)
                {
                    // An existing items container is reused here; otherwise one is created.
                    XElement items = itemReference.Element("items");
                    if (items == null)
                    {
                        items = new XElement("items");
                        itemReference.Add(items);
                    }

                    XElement item = new XElement("item");
                    bool hasRuntimeData = false;
                    int count = 0;
                    XElement properties = new XElement("properties");

                    // An attachments secondary, whose name ends with _Attachments
                    // (case-sensitive), receives only the primary record's ID value.
                    if (secondarySmartObjectName.EndsWith("_Attachments"))
                    {
                        XElement p = new XElement("property", new XAttribute("name", "ID"), smartObjectProperties["ID"].Value);

                        properties.Add(p);
                        hasRuntimeData = true;

                        // Update this only for the first occurance
                        if (count == 0)
                        {
                            item.Add(properties);
                        }

                        count = count + 1;
                    }
                    else
                    {
                        // find corresponding association
                        foreach (Association smartObjectAssociation in smartObjectAssociations)
                        {
                            // Associations are matched to the secondary SmartObject
                            // case-insensitively. A property is copied only when the primary value
                            // is non-empty and the reference name ends with its MapTo name: a
                            // reference named Orders_CustomerID with MapTo CustomerID = 12 and
                            // Name ID yields an ID property of 12.
                            if (string.Equals(smartObjectAssociation.SoName, secondarySmartObjectName, StringComparison.OrdinalIgnoreCase))
                            {
                                // Iterate and add properties
                                foreach (AssociatedProperty associatedProperty in smartObjectAssociation.AssociatedProperties)
                                {
                                    if (!string.IsNullOrEmpty(smartObjectProperties[associatedProperty.MapTo].Value) && itemReferenceName.EndsWith(associatedProperty.MapTo, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        XElement p = new XElement("property", new XAttribute("name", associatedProperty.Name), smartObjectProperties[associatedProperty.MapTo].Value);

                                        properties.Add(p);
                                        hasRuntimeData = true;

                                        // Update this only for the first occurance
                                        if (count == 0)
                                        {
                                            item.Add(properties);
                                        }

                                        count = count + 1;
                                    }
                                }
                            }
                        }
                    }

                    // The item is added only if something was copied; itemId is incremented only
                    // in this local copy, so the caller's counter does not change.
                    if (hasRuntimeData)
                    {
                        item.Add(new XAttribute("id", itemId.ToString()));
                        itemId++;

                        items.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the fieldsXml attribute of the serialized context's processData element, or an
        /// empty string when that element is missing.
        /// </summary>
        private static string GetFieldsXml(string sharePointContextData)
        {
            XElement sharePointContext = XElement.Parse(sharePointContextData);
            if (sharePointContext.Element("processData") == null)
            {
                return string.Empty;
            }

            return sharePointContext.Element("processData").Attribute("fieldsXml").Value;
        }

        /// <summary>
        /// Throws ArgumentException on any blank argument, then asks the process-set SmartObject,
        /// through the configured HostServer connection, whether a process with this full name
        /// exists.
        /// </summary>
        internal static bool IsWorkflowDeployed(string hostName, string workflowServerConnectionString, string workflowName)
        {
            if (string.IsNullOrWhiteSpace(hostName))
            {
                throw new ArgumentException("hostName");
            }

            if (string.IsNullOrWhiteSpace(workflowServerConnectionString))
            {
                throw new ArgumentException("workflowServerConnectionString");
            }

            if (string.IsNullOrWhiteSpace(workflowName))
            {
                throw new ArgumentException("workflowName");
            }

            SmartObjectClientServer smartObjectClientServer = new SmartObjectClientServer();
            bool workflowDeployed = false;

            using (BaseAPIConnection connection = smartObjectClientServer.CreateConnection())
            {
                connection.Open(ConfigurationManager.ConnectionStrings[HostServer].ToString());
                // The Read method is run with FullName set to the workflow name, and a single
                // record is returned.
                SmartObject smo = smartObjectClientServer.GetSmartObject(SmoProcessSetSystemName);
                smo.MethodToExecute = Read;
                smo.Methods[Read].InputProperties[FullName].Value = workflowName;
                SmartObject processSet = smartObjectClientServer.ExecuteScalar(smo);
                // The workflow counts as deployed if either ProcID or ProcSetID is non-blank; the
                // null-conditional operators make a missing record or property read as not
                // deployed.
                workflowDeployed = !string.IsNullOrWhiteSpace(processSet?.Properties[ProcID]?.Value) || !string.IsNullOrWhiteSpace(processSet?.Properties[ProcSetID]?.Value);
            }

            return workflowDeployed;
        }

        /// <summary>
        /// Validates its inputs, then builds a not-found message in the same layout as
        /// StartProcess's log: Manual Start for an empty link id, otherwise the list title, id and
        /// item id.
        /// </summary>
        internal static string BuildWorkflowNotDeployedMessage(string workflowName, Guid listId, string listTitle, string listItemId, Guid eventLogLinkId)
        {
            if (string.IsNullOrWhiteSpace(workflowName))
            {
                throw new ArgumentException("workflowName");
            }

            if (string.IsNullOrWhiteSpace(listTitle))
            {
                throw new ArgumentException("listTitle");
            }

            if (string.IsNullOrWhiteSpace(listItemId))
            {
                throw new ArgumentException("listItemId");
            }

            if (listId == Guid.Empty)
            {
                throw new ArgumentException("listId");
            }

            // new Guid() equals Guid.Empty.
            Guid guid = new Guid();
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(string.Format(CultureInfo.CurrentCulture, Properties.Resources.WorkflowNotFoundMessage, workflowName));
            if (eventLogLinkId.Equals(guid))
            {
                sb.AppendLine("Manual Start");
            }
            else
            {
                sb.AppendLine(string.Format(CultureInfo.CurrentCulture, Properties.Resources.ListDisplayName, listTitle));
                sb.AppendLine(string.Format(CultureInfo.CurrentCulture, Properties.Resources.ListId, listId.ToString()));
                sb.AppendLine(string.Format(CultureInfo.CurrentCulture, Properties.Resources.ListItemId, listItemId));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Writes the message at information level, with the same text in all three slots, after
        /// rejecting a blank message or method name.
        /// </summary>
        internal static void WorkflowNotDeployedLog(string methodName, string message)
        {
            if (string.IsNullOrWhiteSpace(message))
            {
                throw new ArgumentException("message");
            }

            if (string.IsNullOrWhiteSpace(methodName))
            {
                throw new ArgumentException("methodName");
            }

            using (Logger logger = new Logger())
            {
                logger.LogInformation(LogSourceTypes.Service, ExecutingAssembly, ExecutingClass, methodName, message, message, message);
            }
        }

        /// <summary>
        /// Throws on blank input; otherwise returns the first EventLogLinkId field found at any
        /// depth. A missing, blank or non-GUID value such as abc gives Guid.Empty, because TryParse
        /// leaves Empty on failure.
        /// </summary>
        internal static Guid GetEventLinkId(string fieldsXml)
        {
            if (string.IsNullOrWhiteSpace(fieldsXml))
            {
                throw new ArgumentException("fieldsXml");
            }

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(fieldsXml);

            Guid eventLogLinkId = Guid.Empty;
            if (doc.DocumentElement != null)
            {
                XmlNode eventLogLinkIdNode = doc.SelectSingleNode("//field[@name='EventLogLinkId']");
                if (eventLogLinkIdNode != null && !string.IsNullOrWhiteSpace(eventLogLinkIdNode.InnerText))
                {
                    Guid.TryParse(eventLogLinkIdNode.InnerText, out eventLogLinkId);
                }
            }

            return eventLogLinkId;
        }

        /// <summary>
        /// Selects the named method on the SmartObject and fills its inputs; it throws
        /// ArgumentException on a null SmartObject, blank method name or null property map.
        /// </summary>
        internal static void AssignSmoInputProperties(SmartObject smo, string methodName, Dictionary<string, string> properties)
        {
            if (smo == null)
            {
                throw new ArgumentException("smo");
            }

            if (string.IsNullOrWhiteSpace(methodName))
            {
                throw new ArgumentException("methodName");
            }

            if (properties == null)
            {
                throw new ArgumentException("properties");
            }

            // The method name is compared case-sensitively; a miss throws with the resource
            // message naming the method and the SmartObject.
            SmartMethodBase method = smo.AllMethods.FirstOrDefault(m => m.Name.Equals(methodName, StringComparison.InvariantCulture));
            if (method == null)
            {
                throw new Exception(string.Format(CultureInfo.CurrentCulture, Properties.Resources.MethodNotFound, methodName, smo.Name));
            }
            else
            {
                // MethodToExecute is set only after the method is known to exist.
                smo.MethodToExecute = methodName;
            }

            // Every key is written to the method's inputs, except the site-URL and list-id keys,
            // which are written only when the method declares them; any other key that the method
            // lacks is not checked first.
            foreach (string key in properties.Keys)
            {
                //// The following properties are not in the event SO definition, however these values may be the same as the SP read list/document library. Ensure that these properties are in the SO definition before populating.
                if ((!key.Equals("com_k2_sharepoint_siteurl", StringComparison.OrdinalIgnoreCase) && (!key.Equals("com_k2_sharepoint_listid", StringComparison.OrdinalIgnoreCase))) || method.InputProperties.Contains(key))
                {
                    method.InputProperties[key].Value = properties[key];
                }
            }
        }
    }
}
