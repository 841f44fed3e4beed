/*
 * Runs one SharePoint event-receiver broker method and returns its result as a DataTable.
 * ExecuteObject queues a load of basic web properties, then dispatches first on the method type
 * and then on the method name. It disposes the operation context's client context in a finally
 * block, so each instance serves a single execution. The list method returns rows built from event
 * receiver definitions. The execute and create methods register or delete receivers through
 * RemoteEventReceiverFunctions or a prepared execution plan, and return null. Their inputs come
 * from the service assembly's executing-method properties.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Microsoft.SharePoint.Client;
using SourceCode.Logging;
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPEvent.Plans.EventExecutionPlans;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using Resource = SourceCode.SmartObjects.Services.SharePoint.Properties.Resources;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPEvent
{
    /// <summary>
    /// Can be built from a context and logger, or from an operation context; ExecuteObject needs
    /// OperationContext, so the first form only works if that property is assigned afterwards.
    /// </summary>
    public class EventExecutableObject : IExecutableObject
    {
        #region Fields

        /// <summary>
        /// The client context the method bodies query through; with the operation-context
        /// constructor it is the same object as OperationContext.Context.
        /// </summary>
        private SourceCode.SharePoint15.Client.Context _context;
        private ILogger _logger;

        #endregion

        #region Properties

        public IOperationContext OperationContext { get; set; }

        #endregion

        #region Constructors
        
        public EventExecutableObject(SourceCode.SharePoint15.Client.Context context, ILogger logger)
        {
            _context = context;
            _logger = logger;
        }

        public EventExecutableObject(IOperationContext eventExecutionContextInfo)
        {
            OperationContext = eventExecutionContextInfo;
            _context = eventExecutionContextInfo.Context;
        }

        #endregion

        #region Methods

        public DataTable ExecuteObject()
        {
            // Checked before the try block, so the finally block never runs against a null
            // operation context.
            if (OperationContext == null)
            {
                throw new ArgumentException(Resource.error_ExecutionContextNotInstantiated);
            }

            try
            {
                // Only queues the web load; these properties are fetched by the next ExecuteQuery
                // on this client context, batched with that request.
                LoadBasicEventReceiverWebProperties(_context);

                DataTable resultTable = null;
                // Method types other than List, Execute and Create match no case and return null.
                switch (OperationContext.Method.Type)
                {
                    case MethodType.List:
                        resultTable = CallListMethod();
                        break;
                    case MethodType.Execute:
                    case MethodType.Create:
                        CallExecuteMethod();
                        break;
                }

                return resultTable;
            }
            catch (Exception ex)
            {
                // Tags the exception with the broker method name under the key "Broker Method";
                // the bare throw rethrows it with its original stack trace.
                String methodName = OperationContext.Method.Name;
                ex.Data.Add("Broker Method", methodName);
                
                throw;
            }
            finally
            {
                // Disposes the client context whether the method succeeded or failed, so the
                // context cannot be used again after this call.
                OperationContext.Context.Dispose();
            }
        }

        /// <summary>
        /// Only GetEventReceivers yields a table; any other list method name returns null.
        /// </summary>
        private DataTable CallListMethod()
        {
            String s = OperationContext.Method.Name;

            if (s == "GetEventReceivers")
            {
                return ExecuteGetEventReceiversMethod();
            }

            return null;
        }

        /// <summary>
        /// Names are matched exactly and case-sensitively; an unrecognised name does nothing and
        /// raises no error.
        /// </summary>
        private void CallExecuteMethod()
        {
            String s = OperationContext.Method.Name;

            if (s == "RegisterEvent")
            {
                this.ExecuteRegisterEventMethod();
            }
            else if (s == "RemoveAllEvents")
            {
                this.ExecuteRemoveAllEventsMethod();
            }
            else if (s == "RemoveAllEventsForSite")
            {
                this.ExecuteRemoveAllEventsForSiteMethod();
            }
            else if (s == "RemoveSpecificEvents")
            {
                this.ExecuteRemoveSpecificEventsMethod();
            }
            else if (s == "RegisterSiteEvent")
            {
                this.ExecuteRegisterSiteEventMethod();
            }
        }

        /// <summary>
        /// Runs the prepared plan and expects its result value to be the receiver definition
        /// collection. It adds one row per definition to a table whose columns come from the
        /// executing method's return properties.
        /// </summary>
        private DataTable ExecuteGetEventReceiversMethod()
        {
            TransientPlanExecutor executor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            SPClientCommandResult result = executor.ExecutePlan();

            ServiceAssemblyBase serviceAssembly = OperationContext.ServiceAssemblyBase;
            DataTable resultTable = RuntimeHelper.InstantiateResultTable(serviceAssembly.GetExecutingMethodReturnProperties());

            EventReceiverDefinitionCollection definitions = result.Value as EventReceiverDefinitionCollection;
            foreach (var def in definitions)
            {
                CreateTableRowForEventReceiverDefinition(resultTable, def);
            }

            return resultTable;
        }

        /// <summary>
        /// All registration details live in the prepared execution plan; the command result is
        /// discarded.
        /// </summary>
        private void ExecuteRegisterEventMethod()
        {
            TransientPlanExecutor executor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            executor.ExecutePlan();
        }

        private void ExecuteRemoveAllEventsMethod()
        {
            // ListId must hold GUID text; new Guid throws FormatException otherwise, before any
            // query is sent.
            IList<Property> methodInputs = OperationContext.ServiceAssemblyBase.GetExecutingMethodInputProperties();
            String listId = ServiceObjectHelper.GetPropertyValue("ListId", methodInputs);
            Guid listGuid = new Guid(listId);

            RemoteEventReceiverFunctions remoteEventReceiverFunctions = new RemoteEventReceiverFunctions(OperationContext.Context);
            // GetById only builds a client-side reference; the Load and ExecuteQuery below fetch
            // the list before its receivers are deleted.
            List list = _context.ClientContext.Web.Lists.GetById(listGuid);

            //Load the selected list.
            OperationContext.Context.ClientContext.Load(list);
            OperationContext.Context.ClientContext.ExecuteQuery();

            //Delete Event Receivers.
            remoteEventReceiverFunctions.DeleteAllEventReceivers(list);
        }

        /// <summary>
        /// One query loads the web's whole Lists collection; the receivers of each loaded list are
        /// then deleted in turn.
        /// </summary>
        private void ExecuteRemoveAllEventsForSiteMethod()
        {
            RemoteEventReceiverFunctions remoteEventReceiverFunctions = new RemoteEventReceiverFunctions(OperationContext.Context);

            //Load Lists
            OperationContext.Context.ClientContext.Load(_context.ClientContext.Web.Lists);
            OperationContext.Context.ClientContext.ExecuteQuery();

            // ToArray takes a snapshot of the loaded collection before the delete calls run
            // against each list.
            foreach (List anyList in _context.ClientContext.Web.Lists.ToArray())
            {
                remoteEventReceiverFunctions.DeleteAllEventReceivers(anyList);
            }
        }

        /// <summary>
        /// RemoteReceiverTypes is a semicolon-separated list of integer receiver ids, and empty
        /// entries are dropped, so "1;;3;" becomes [1, 3]. A non-numeric entry makes int.Parse
        /// throw FormatException after the list loads but before any receiver is deleted.
        /// </summary>
        private void ExecuteRemoveSpecificEventsMethod()
        {
            IList<Property> methodInputs = OperationContext.ServiceAssemblyBase.GetExecutingMethodInputProperties();
            String listId = ServiceObjectHelper.GetPropertyValue("ListId", methodInputs);
            String[] remoteReceiverTypes = ServiceObjectHelper.GetPropertyValue("RemoteReceiverTypes", methodInputs).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            Guid listGuid = new Guid(listId);

            RemoteEventReceiverFunctions remoteEventReceiverFunctions = new RemoteEventReceiverFunctions(OperationContext.Context);

            List list = _context.ClientContext.Web.Lists.GetById(listGuid);

            //Load the selected list.
            _context.ClientContext.Load(list);
            _context.ClientContext.ExecuteQuery();

            List<Int32> receiverIds = remoteReceiverTypes.ToList().Select(int.Parse).ToList();

            //Delete Event Receivers.
            remoteEventReceiverFunctions.DeleteEventReceiver(receiverIds, list);
        }

        private void ExecuteRegisterSiteEventMethod()
        {
            IList<Property> methodInputs = OperationContext.ServiceAssemblyBase.GetExecutingMethodInputProperties();
            ExecuteRegisterSiteEventMethod(methodInputs);
        }

        /// <summary>
        /// A non-empty receiver URL is required and is checked before the type. The type text is
        /// matched case-insensitively against EventReceiverType names, so "itemadded" resolves to
        /// ItemAdded. Text that does not parse throws with the resource message.
        /// </summary>
        private void ExecuteRegisterSiteEventMethod(IList<Property> inputs)
        {
            String eventTypeInput = ServiceObjectHelper.GetPropertyValue(PropertyDefinitions.RemoteReceiverType.Name, inputs);
            String remUrlInput = ServiceObjectHelper.GetPropertyValue(PropertyDefinitions.RemoteEventReceiverUrl.Name, inputs);

            if (String.IsNullOrEmpty(remUrlInput))
            {
                throw new NullReferenceException("remoteEventReceiverURL");
            }

            if (!Enum.TryParse(eventTypeInput, true, out EventReceiverType eventReceiverType))
            {
                throw new Exception(String.Format(CultureInfo.InvariantCulture, Resource.error_EventReceiverTypeNotFound, eventTypeInput));
            }

            RemoteEventReceiverFunctions remoteEventReceiverFunctions = new RemoteEventReceiverFunctions(OperationContext.Context);

            remoteEventReceiverFunctions.RegisterSiteEventReceiver(eventReceiverType, remUrlInput);
        }

        /// <summary>
        /// Column names come from PropertyDefinitions, so the table must already contain those
        /// columns or the row indexer throws. HostId and SiteId are written as Guid.Empty.
        /// </summary>
        private void CreateTableRowForEventReceiverDefinition(DataTable dt, EventReceiverDefinition eventRec)
        {
            DataRow row = dt.NewRow();

            row[PropertyDefinitions.EventReceiverId.Name] = eventRec.ReceiverId;
            row[PropertyDefinitions.EventReceiverName.Name] = eventRec.ReceiverName;
            row[PropertyDefinitions.RemoteEventReceiverUrl.Name] = eventRec.ReceiverUrl;
            row[PropertyDefinitions.HostId.Name] = Guid.Empty;
            row[PropertyDefinitions.SiteId.Name] = Guid.Empty;
            row[PropertyDefinitions.Synchronization.Name] = eventRec.Synchronization;
            row[PropertyDefinitions.SequenceNumber.Name] = eventRec.SequenceNumber;
            row[PropertyDefinitions.EventReceiverType.Name] = eventRec.EventType;

            dt.Rows.Add(row);
        }

        /// <summary>
        /// The lambdas limit the load to these web fields, including the nested time-zone id and
        /// the current user's login name; nothing is sent until a later ExecuteQuery.
        /// </summary>
        private static void LoadBasicEventReceiverWebProperties(SourceCode.SharePoint15.Client.Context context)
        {
            context.ClientContext.Load(context.ClientContext.Web,
                w => w.Id,
                w => w.Title,
                w => w.ServerRelativeUrl,
                w => w.UIVersion,
                w => w.RegionalSettings.TimeZone.Id,
                w => w.Language,
                w => w.CurrentUser.LoginName);
        }

        #endregion
    }
}
