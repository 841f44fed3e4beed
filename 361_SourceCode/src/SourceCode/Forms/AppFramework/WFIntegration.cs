/*
 * Connects the form runtime's broker objects to the workflow client. HandleWorkflowMethods reads
 * the metadata method name and either starts a process, actions a worklist item, or loads process
 * or worklist information; it then maps workflow process property results back into the returned
 * collection. One workflow connection is opened lazily through WFConnection, shared by every step
 * of that call, and closed and dropped in its finally block. Values go out through the Apply
 * methods, which parse durations and priorities as integers and copy data and XML fields; item
 * references become SmartObject item XML through the ISmartObjectIntegrator. Static helpers fill
 * broker process values and item references from earlier result sets, using a dictionary that maps
 * each broker mapping to a setter action.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using SourceCode.Data.SmartObjectsClient;
using SourceCode.Forms.Management;
using SourceCode.Forms.Runtime.Execution;
using SourceCode.Forms.Utilities;
using SourceCode.Workflow.Client;
using SourceCode.Workflow.ItemReferences.SmartObjectItem;
using EventInstance = SourceCode.Workflow.Client.EventInstance;
using DataType = SourceCode.Workflow.Client.DataType;

namespace SourceCode.Forms.AppFramework
{
    /// <summary>
    /// Keeps a workflow connection open across the steps of one HandleWorkflowMethods call; the
    /// SmartObject integrator is only used when item references are applied.
    /// </summary>
    internal class WFIntegration : IWorkflowIntegrator
    {
        /// <summary>
        /// Null means no connection is open. CleanupWFConnection sets it back to null, so the next
        /// WFConnection access opens a fresh connection.
        /// </summary>
        private Connection _wfConnection;
        /// <summary>
        /// Read only by ApplyItemReferences to get SmartObject property names. The parameterless
        /// constructor leaves it null, so applying item references needs an instance built with the
        /// other constructor.
        /// </summary>
        private ISmartObjectIntegrator _soIntegrator;
        /// <summary>
        /// Lazy accessor: the first read after construction or cleanup opens a connection, and
        /// later reads in the same call reuse it.
        /// </summary>
        private Connection WFConnection
        {
            get
            {
                if (_wfConnection == null)
                {
                    // The connection is opened only on first use, so a call that never touches the
                    // workflow server opens none.
                    _wfConnection = ConnectionClass.GetWorkflowClientConnection();
                }

                return _wfConnection;
            }

            set
            {
                _wfConnection = value;
            }
        }

        /// <summary>
        /// Use this constructor when process instances may carry item references, because
        /// ApplyItemReferences calls the integrator.
        /// </summary>
        internal WFIntegration(ISmartObjectIntegrator SOIntegrator)
        {
            _soIntegrator = SOIntegrator;
        }

        /// <summary>
        /// Leaves the SmartObject integrator unset; fine for starting, actioning or loading
        /// processes that have no item references.
        /// </summary>
        internal WFIntegration()
        {
        }

        #region Public Methods
        /// <summary>
        /// Entry point for workflow calls from the form runtime. The method name is matched
        /// case-insensitively. A null or unknown method matches no case, but the cloned metadata is
        /// still attached and result mappings still run on the empty collection.
        /// </summary>
        public BrokerObjectCollection HandleWorkflowMethods(BrokerProcess process, WorkflowBrokerMetaData metaData)
        {
            ThrowHelper.CheckNull(nameof(process), process);
            ThrowHelper.CheckNull(nameof(metaData), metaData);

            // Assigned on every call so that user objects built from workflow data can resolve
            // display names through the connection class.
            BrokerProcessInstanceUser.DisplayNameResolver = ConnectionClass.GetUserDisplayName;

            BrokerObjectCollection collection = new BrokerObjectCollection();

            try
            {
                // Upper-casing makes, for example, "startProcess" and "StartProcess" both match
                // "STARTPROCESS"; the null-conditional turns a missing method into a null that
                // matches no case.
                switch (metaData.Method?.ToUpperInvariant())
                {
                    case "STARTPROCESS":
                        {
                            Logging.Instance.WriteToLog(LoggingCategoryType.Runtime, "FormRuntime", "Start Workflow", process.Name, LogType.Verbose);
                            // The started process is added as the only broker object in the
                            // collection.
                            collection.Add(StartProcess(process));
                            break;
                        }

                    case "ACTIONPROCESS":
                        {
                            Logging.Instance.WriteToLog(LoggingCategoryType.Runtime, "FormRuntime", "Action Workflow", process.Name, LogType.Verbose);
                            // Actioning returns a status string ("completed", "updated" or
                            // "false"), which is stored on the collection instead of being added
                            // as an object.
                            collection.WorkflowMethodResult = ActionProcess(process, metaData);

                            break;
                        }

                    case "LOADPROCESS":
                        {
                            Logging.Instance.WriteToLog(LoggingCategoryType.Runtime, "FormRuntime", "Load Workflow", "Type: " + metaData.Type + " Value: " + metaData.Value, LogType.Verbose);
                            // Loading adds one BrokerProcess, filled from either a worklist item
                            // or a new, unstarted process instance, depending on the metadata
                            // type.
                            collection.Add(LoadProcessInfo(metaData));
                            break;
                        }
                }

                // A clone is attached so later changes to the returned collection's metadata do
                // not change the caller's metadata object.
                collection.MetaData = metaData.Clone() as BrokerMetaData;
                // Runs after the switch so the mappings act on whatever objects the chosen case
                // added.
                ApplyProcessResultMappings(process, collection);
            }
            finally
            {
                // The finally block releases the connection even when a workflow call throws, so
                // no connection outlives the request.
                CleanupWFConnection();
            }

            return collection;
        }
        #endregion

        #region Local Methods

        /// <summary>
        /// Closes, disposes and clears the connection in that order; if nothing opened a connection
        /// this does nothing.
        /// </summary>
        private void CleanupWFConnection()
        {
            if (_wfConnection != null)
            {
                _wfConnection.Close();
                _wfConnection.Dispose();
                _wfConnection = null;
            }
        }

        /// <summary>
        /// Takes the process results whose SourceType starts with "WorkflowProcessProperty",
        /// ignoring case, and passes them as one mapping collection to FormRuntime.ReplaceResultset
        /// with false. With no such results the collection is left untouched.
        /// </summary>
        private void ApplyProcessResultMappings(BrokerProcess process, BrokerObjectCollection collection)
        {
            // The query is deferred, so Any and the loop below each enumerate the process results.
            var processPropertyResults = process.Results.Where(r => r.SourceType.StartsWith("WorkflowProcessProperty", StringComparison.OrdinalIgnoreCase));
            if (processPropertyResults.Any())
            {
                BrokerMappingCollection mappings = new BrokerMappingCollection();
                foreach (var processPropertyResult in processPropertyResults)
                {
                    mappings.Add(processPropertyResult);
                }

                FormRuntime.ReplaceResultset(collection, mappings, false);
            }
        }

        /// <summary>
        /// Executes start process through Workflow Client.
        /// </summary>
        /// <param name="process"></param>
        /// <returns>Returns a BrokerProcess loaded from the process instance that has been started</returns>
        internal BrokerProcess StartProcess(BrokerProcess process)
        {
            // Creates the instance, applies folio, priority, duration and field values before
            // starting so the start carries them, then reads the started instance back. Only the
            // name and results are copied from the request, so the caller gets those even when the
            // read-back fails.
            BrokerProcess result = new BrokerProcess();
            try
            {
                result.Name = process.Name;
                ProcessInstance procInst = WFConnection.CreateProcessInstance(process.Name);
                if (process.ProcessInstance != null)
                {
                    // Without a broker process instance the workflow starts with its defaults.
                    ApplyProcessInstanceValues(procInst, process.ProcessInstance);
                }

                WFConnection.StartProcessInstance(procInst);

                try
                {
                    // A failure while reading the started instance back is only logged; the
                    // process has already started, so rethrowing here would report a start that
                    // actually happened as failed.
                    result.LoadFromWorkflowClient(procInst);
                }
                catch (Exception ex)
                {
                    Logging.Instance.WriteToLog(LoggingCategoryType.Runtime, "FormRuntime.startProcess getInformation: " + ex.Message, LogType.Error);
                }

                // The request's result mappings are carried over so ApplyProcessResultMappings can
                // map values from the started instance.
                result.Results = process.Results;
            }
            catch (Exception e)
            {
                // Failures while creating or starting the instance are logged and rethrown to the
                // caller.
                Logging.Instance.WriteToLog(LoggingCategoryType.Runtime, "FormRuntime.startProcess: " + e.Message, LogType.Error);
                throw;
            }

            return result;
        }

        /// <summary>
        /// Apply Item References
        /// </summary>
        /// <param name="itemReferences">Item references added on panel adapter.</param>
        /// <param name="itemRefField">Item References XML field which are changed when Item References data is copied in runtime process.</param>
        /// <returns>Returns updated itemRefField XML field with applied Item References data.</returns>
        internal string ApplyItemReferences(BrokerProcessItemReferenceCollection itemReferences, string itemRefField)
        {
            // Parses the existing item reference XML, then turns each broker object of each item
            // reference into an SOItem built from fields that match the SmartObject method's
            // property names. Items with no matched property are not added. The finally block
            // reads the manager's XML back even when an exception occurs, but because the
            // exception is rethrown only the normal path returns it.
            SOItemReferenceManager itemRefManager = new SOItemReferenceManager(itemRefField);
            try
            {
                foreach (BrokerProcessItemReference itemRef in itemReferences)
                {
                    SOSettings settings = itemRefManager.GetSettings(itemRef.Name);
                    string methodName = settings.Method.MethodName;
                    // Attachment lists are recognised by a case-sensitive "_Attachments" name
                    // suffix together with the "GetAttachments" method; they switch on
                    // duplicate-value skipping in AddMatchingPropertyFromBrokerObjectField.
                    bool isSPAttachment = itemRef.Name.EndsWith("_Attachments") && methodName == "GetAttachments";
                    // The method type is compared to "list" ignoring case; the flag selects which
                    // property names the integrator returns.
                    bool isList = string.Equals(settings.Method.MethodType, "list", StringComparison.InvariantCultureIgnoreCase);

                    // A null list means no property names were found for this object and method,
                    // so this reference adds no items.
                    List<string> propertyNames = _soIntegrator.GetSmartObjectPropertyNamesForMethod(itemRef.ObjectGuid, methodName, isList, true);
                    if (propertyNames != null)
                    {
                        foreach (BrokerObjectCollection collection in itemRef.Collection)
                        {
                            // Reset once per collection but shared by all objects and properties
                            // in it, so attachment duplicate checks compare against the last value
                            // added anywhere in the collection.
                            string previousValue = null;
                            foreach (BrokerObject brokerObject in collection.OfType<BrokerObject>())
                            {
                                SOItem soItem = new SOItem();
                                foreach (string propertyName in propertyNames)
                                {
                                    AddMatchingPropertyFromBrokerObjectField(ref previousValue, isSPAttachment, brokerObject, soItem, propertyName);
                                }

                                // An empty SOItem is dropped so that objects with no usable field
                                // values do not become blank items.
                                if (soItem.Properties.Count > 0 || soItem.Parameters.Count > 0)
                                {
                                    itemRefManager.AddItem(itemRef.Name, soItem);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Instance.WriteToLog(LoggingCategoryType.Runtime, "ApplyItemReferences: " + ex.Message, LogType.Error);
                throw;
            }
            finally
            {
                // Reads the manager's current XML so every added item is reflected in the returned
                // string.
                itemRefField = itemRefManager.ItemReferencesXml;
            }

            return itemRefField;
        }

        /// <summary>
        /// Adds a property when the broker object has a non-empty field with that name. For
        /// attachments, a value equal to the last one added is skipped. For example, if object one
        /// adds FileName "x", object two's FileName "x" is skipped. For other items every match is
        /// added, and value is only tracked.
        /// </summary>
        private void AddMatchingPropertyFromBrokerObjectField(ref string value, bool isSPAttachment, BrokerObject brokerObject, SOItem soItem, string propertyName)
        {
            BrokerField matchingField = GetMatchingField(brokerObject.Fields, propertyName);
            if (matchingField != null)
            {
                if (!isSPAttachment || value != matchingField.Value)
                {
                    value = matchingField.Value;
                    soItem.Properties.Add(new SOProperty { Name = propertyName, Value = matchingField.Value });
                }
            }
        }

        internal static BrokerField GetMatchingField(BrokerFieldCollection brokerFieldCollection, string propertyName)
        {
            // Returns the first field whose name matches ignoring case and whose value is not null
            // or empty, so an empty field counts as no match.
            return brokerFieldCollection.FirstOrDefault(f => f.Name.Equals(propertyName, StringComparison.InvariantCultureIgnoreCase) && !string.IsNullOrEmpty(f.Value));
        }

        /// <summary>
        /// Reads one value from a loaded broker process. The source type must match one of the
        /// cases exactly, including case; any other source type returns an empty string. The
        /// process instance, activity or event used by the chosen case must be present.
        /// </summary>
        internal static string GetCurrentWorkflowInformation(BrokerProcess workflowProcess, string sourceType, string propertyName)
        {
            string workflowInformation = string.Empty;
            switch (sourceType)
            {
                case "WorkflowProcessDataField":
                    {
                        workflowInformation = workflowProcess.ProcessInstance.DataFields.LookupValue(propertyName);
                        break;
                    }

                case "WorkflowActivityDataField":
                    {
                        workflowInformation = workflowProcess.ActivityInstanceDestination.DataFields.LookupValue(propertyName);
                        break;
                    }

                case "WorkflowProcessProperty":
                    {
                        workflowInformation = workflowProcess.ProcessInstance.LookupPropertyValue(propertyName);
                        break;
                    }

                case "WorkflowActivityProperty":
                    {
                        workflowInformation = workflowProcess.ActivityInstanceDestination.LookupPropertyValue(propertyName);
                        break;
                    }

                case "WorkflowEventProperty":
                    {
                        workflowInformation = workflowProcess.EventInstance.LookupPropertyValue(propertyName);
                        break;
                    }

                case "WorkflowProcessXmlField":
                    {
                        workflowInformation = workflowProcess.ProcessInstance.XMLFields.LookupValue(propertyName);
                        break;
                    }

                case "WorkflowActivityXmlField":
                    {
                        workflowInformation = workflowProcess.ActivityInstanceDestination.XMLFields.LookupValue(propertyName);
                        break;
                    }
            }

            return workflowInformation;
        }

        internal string ActionProcess(BrokerProcess process, WorkflowBrokerMetaData metaData)
        {
            // Starts from "false" and runs only when the request names an action. It opens the
            // worklist item by serial number, copies process, activity and event values onto it,
            // executes the named action, and reports "completed" when the item then shows
            // Completed, otherwise "updated".
            string actionResult = "false";

            try
            {
                BrokerProcessInstance procInst = process.ProcessInstance;
                // A missing process instance or action name leaves the result at "false".
                string actionName = procInst?.ActionName?.Value;

                if (!string.IsNullOrEmpty(actionName))
                {
                    // procInst cannot be null here, since a non-empty action name was read from
                    // it.
                    WorklistItem workListItem = GetWorkListItem(procInst?.SerialNumber.Value, metaData);

                    // Values are written to the worklist item before the action runs so the
                    // executed action carries them to the server.
                    ApplyProcessInstanceValues(workListItem.ProcessInstance, procInst);
                    ApplyActivityInstanceDestinationValues(workListItem.ActivityInstanceDestination, process.ActivityInstanceDestination);
                    ApplyEventInstanceValues(workListItem.EventInstance, process.EventInstance);

                    // The action is looked up by name on the worklist item and executed.
                    workListItem.Actions[actionName].Execute();

                    // The status is read after execution to tell a finished item from one that
                    // only moved on.
                    if (workListItem.Status == WorklistStatus.Completed)
                    {
                        actionResult = "completed";
                    }
                    else
                    {
                        actionResult = "updated";
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged and rethrown, so the status-code step below is reached
                // only when no action name was supplied.
                Logging.Instance.WriteToLog(LoggingCategoryType.Runtime, "FormRuntime.actionProcess: " + e.Message, LogType.Error);
                throw;
            }

            // With no action run and a web request in progress, the response is marked as status
            // 500 while "false" is still returned.
            if (actionResult.Equals("false") && System.Web.HttpContext.Current != null)
            {
                System.Web.HttpContext.Current.Response.StatusCode = 500;
            }

            return actionResult;
        }

        /// <summary>
        /// Applies the process instance values to the WF process instance.
        /// </summary>
        /// <param name="procInst">The proc inst.</param>
        /// <param name="brokerInstance">The broker instance.</param>
        internal void ApplyProcessInstanceValues(ProcessInstance procInst, BrokerProcessInstance brokerInstance)
        {
            // Folio, expected duration and priority are set only when their broker value is
            // non-empty. Durations and priorities go through int.Parse, so "3" becomes 3 and a
            // non-numeric value throws. Data and XML fields are copied after these, and item
            // references are applied last.
            ThrowHelper.CheckNull(nameof(brokerInstance), brokerInstance);
            ThrowHelper.CheckNull(nameof(procInst), procInst);

            if (!string.IsNullOrEmpty(brokerInstance.Folio?.Value))
            {
                procInst.Folio = brokerInstance.Folio.Value;
            }

            if (!string.IsNullOrEmpty(brokerInstance.ExpectedDuration?.Value))
            {
                procInst.ExpectedDuration = int.Parse(brokerInstance.ExpectedDuration.Value);
            }

            if (!string.IsNullOrEmpty(brokerInstance.Priority?.Value))
            {
                procInst.Priority = int.Parse(brokerInstance.Priority.Value);
            }

            this.ApplyDataFieldValues(procInst.DataFields, brokerInstance.DataFields);
            this.ApplyXmlFieldValues(procInst.XmlFields, brokerInstance.XMLFields);

            // Item references are merged only when the broker has some and the instance already
            // holds non-empty ITEMREFERENCES XML, because the merge builds on that existing XML.
            if (brokerInstance.ItemReferences.Count > 0
                    && procInst.XmlFields["ITEMREFERENCES"] != null
                    && !string.IsNullOrEmpty(procInst.XmlFields["ITEMREFERENCES"].Value))
            {
                // The merged XML replaces the field value on the instance.
                procInst.XmlFields["ITEMREFERENCES"].Value = ApplyItemReferences(brokerInstance.ItemReferences, procInst.XmlFields["ITEMREFERENCES"].Value);
            }
        }

        /// <summary>
        /// Applies the activity instance destination values.
        /// </summary>
        /// <param name="actInst">The act inst.</param>
        /// <param name="brokerActivityInstance">The broker activity instance.</param>
        internal void ApplyActivityInstanceDestinationValues(ActivityInstanceDestination actInst, BrokerProcessActivityInstanceDestination brokerActivityInstance)
        {
            // Same rules as for the process instance, but with no folio and no item references:
            // non-empty duration and priority are parsed as integers, then data and XML fields are
            // copied.
            ThrowHelper.CheckNull(nameof(brokerActivityInstance), brokerActivityInstance);
            ThrowHelper.CheckNull(nameof(actInst), actInst);

            if (!string.IsNullOrEmpty(brokerActivityInstance.ExpectedDuration?.Value))
            {
                actInst.ExpectedDuration = int.Parse(brokerActivityInstance.ExpectedDuration.Value);
            }

            if (!string.IsNullOrEmpty(brokerActivityInstance.Priority?.Value))
            {
                actInst.Priority = int.Parse(brokerActivityInstance.Priority.Value);
            }

            this.ApplyDataFieldValues(actInst.DataFields, brokerActivityInstance.DataFields);
            this.ApplyXmlFieldValues(actInst.XmlFields, brokerActivityInstance.XMLFields);
        }

        /// <summary>
        /// Applies the event instance values.
        /// </summary>
        /// <param name="evInst">The ev inst.</param>
        /// <param name="brokerEventInstance">The broker event instance.</param>
        internal void ApplyEventInstanceValues(EventInstance evInst, BrokerProcessEventInstance brokerEventInstance)
        {
            // Events carry only expected duration and priority; empty values leave the instance's
            // values as they are, and non-numeric ones throw on parse.
            ThrowHelper.CheckNull(nameof(brokerEventInstance), brokerEventInstance);
            ThrowHelper.CheckNull(nameof(evInst), evInst);

            if (!string.IsNullOrEmpty(brokerEventInstance.ExpectedDuration?.Value))
            {
                evInst.ExpectedDuration = int.Parse(brokerEventInstance.ExpectedDuration.Value);
            }

            if (!string.IsNullOrEmpty(brokerEventInstance.Priority?.Value))
            {
                evInst.Priority = int.Parse(brokerEventInstance.Priority.Value);
            }
        }

        /// <summary>
        /// Copies the brokry process data fields to the istance Data Fields
        /// </summary>
        /// <param name="instanceDataFields">The instance data fields.</param>
        /// <param name="brokerFieldCollection">The broker field collection.</param>
        internal void ApplyDataFieldValues(DataFields instanceDataFields, BrokerProcessDataFieldCollection brokerFieldCollection)
        {
            // Broker fields with no value object are skipped. Names are upper-cased to index the
            // instance fields, so a broker field "Amount" writes the field "AMOUNT". Each value is
            // converted by the target field's type.
            ThrowHelper.CheckNull(nameof(brokerFieldCollection), brokerFieldCollection);
            ThrowHelper.CheckNull(nameof(instanceDataFields), instanceDataFields);

            foreach (BrokerProcessDataField brokerField in brokerFieldCollection)
            {
                if (brokerField.Value != null)
                {
                    DataField field = instanceDataFields[brokerField.Name.ToUpper()];
                    ReturnValueAsDataFieldAccordingToType(field, brokerField.Value.Value);
                }
            }
        }

        /// <summary>
        /// Copies the brokry process XML fields to the istance XML Fields
        /// </summary>
        /// <param name="instanceXmlFields">The instance XML fields.</param>
        /// <param name="brokerFieldCollection">The broker XML field collection.</param>
        internal void ApplyXmlFieldValues(XmlFields instanceXmlFields, BrokerProcessXmlFieldCollection brokerFieldCollection)
        {
            ThrowHelper.CheckNull(nameof(brokerFieldCollection), brokerFieldCollection);
            ThrowHelper.CheckNull(nameof(instanceXmlFields), instanceXmlFields);

            // Both null and empty values are skipped, so an empty string never overwrites an
            // existing XML field. Names are upper-cased the same way as data fields.
            foreach (BrokerProcessXmlField brokerField in brokerFieldCollection)
            {
                if (brokerField.Value != null && !string.IsNullOrEmpty(brokerField.Value.Value))
                {
                    instanceXmlFields[brokerField.Name.ToUpper()].Value = brokerField.Value.Value;
                }
            }
        }

        /// <summary>
        /// Loads the info of a Process/WorkItem in a BrokerProcess object.
        /// </summary>
        /// <param name="metaData">The meta data.</param>
        /// <returns>A BrokerProcess object with the information of a ProcessInstance</returns>
        internal BrokerProcess LoadProcessInfo(WorkflowBrokerMetaData metaData)
        {
            // The metadata type is lower-cased: "sn" opens the worklist item whose serial number
            // is in Value, and "processname" creates a new process instance from the name in Value
            // without starting it. Any other type returns an empty BrokerProcess. Failures are
            // rethrown as a RuntimeException that carries the case's message.
            string exceptionMessage = null;
            BrokerProcess returnedProcess = new BrokerProcess();

            try
            {
                switch (metaData.Type?.ToLowerInvariant())
                {
                    case "sn":
                        {
                            // The message template is set before the workflow call so the catch
                            // block can say which kind of load failed.
                            exceptionMessage = "Worklist item could not be opened. <br/>{0}";
                            WorklistItem procInst = GetWorkListItem(metaData.Value, metaData);
                            returnedProcess.Name = metaData.Value;
                            returnedProcess.LoadFromWorkflowClient(procInst);
                            break;
                        }

                    case "processname":
                        {
                            exceptionMessage = "Workflow could not be loaded. <br/>{0}";
                            // Creating the instance without starting it lets its default field
                            // values be read without starting a workflow run.
                            ProcessInstance procInst = WFConnection.CreateProcessInstance(metaData.Value);
                            returnedProcess.Name = metaData.Value;
                            returnedProcess.LoadFromWorkflowClient(procInst);
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                // With no template, the raw exception message is used.
                if (string.IsNullOrEmpty(exceptionMessage))
                {
                    exceptionMessage = ex.Message;
                }
                else
                {
                    // The template's {0} takes the inner message; for example "timeout" becomes
                    // "Worklist item could not be opened. <br/>timeout".
                    exceptionMessage = string.Format(exceptionMessage, ex.Message);
                }

                throw new RuntimeException(exceptionMessage, ex);
            }

            return returnedProcess;
        }

        /// <summary>
        /// Gets the work list item.
        /// </summary>
        /// <param name="serialNumber">The serial number.</param>
        /// <param name="metaData">The meta data.</param>
        /// <returns>The specified WorklistItem</returns>
        protected WorklistItem GetWorkListItem(string serialNumber, WorkflowBrokerMetaData metaData)
        {
            // Chooses how to open the item from the shared and managed users in the metadata. Both
            // present: shared open on behalf of the managed user. Only shared: shared open. Only
            // managed: managed open. Neither: the current user's own open. The literal text "null"
            // in any case counts as absent. "ASP" is passed as the platform, along with the
            // allocation flag.
            ThrowHelper.CheckNull(nameof(serialNumber), serialNumber);
            ThrowHelper.CheckNull(nameof(metaData), metaData);

            WorklistItem returnWorklistItem;
            try
            {
                string sharedUser = metaData.SharedUser;
                string managedUser = metaData.ManagedUser;
                bool isAllocated = metaData.IsAllocated;

                // A shared user that starts with a comma has every comma removed, not just the
                // first; for example ",a,b" becomes "ab".
                if (!string.IsNullOrEmpty(sharedUser) && sharedUser.StartsWith(",", StringComparison.CurrentCulture))
                {
                    sharedUser = sharedUser.Replace(",", "");
                }

                if (!string.IsNullOrEmpty(sharedUser) && sharedUser.ToLowerInvariant() != "null" && !string.IsNullOrEmpty(managedUser) && managedUser.ToLowerInvariant() != "null")
                {
                    returnWorklistItem = WFConnection.OpenSharedWorklistItem(sharedUser, managedUser, serialNumber, "ASP", isAllocated);
                }
                else if (!string.IsNullOrEmpty(sharedUser) && sharedUser.ToLowerInvariant() != "null")
                {
                    returnWorklistItem = WFConnection.OpenSharedWorklistItem(sharedUser, null, serialNumber, "ASP", isAllocated);
                }
                else if (!string.IsNullOrEmpty(managedUser) && managedUser.ToLowerInvariant() != "null")
                {
                    returnWorklistItem = WFConnection.OpenManagedWorklistItem(managedUser, serialNumber, "ASP", isAllocated);
                }
                else
                {
                    returnWorklistItem = WFConnection.OpenWorklistItem(serialNumber, "ASP", isAllocated);
                }
            }
            catch (Exception e)
            {
                // Logged before rethrowing so the failed serial number lookup is recorded.
                Logging.Instance.WriteToLog(LoggingCategoryType.Runtime, "Could not get worklist item: " + e.Message, LogType.Error);
                throw;
            }

            return returnWorklistItem;
        }

        /// <summary>
        /// Converts a string to the field's type. A null value does nothing. Binary values are
        /// decoded from base64 and fall back to the string's bytes in the default encoding.
        /// Booleans and dates go through FormRuntime helpers. Numeric types are assigned as strings
        /// only when non-empty. Strings are always assigned, and other types are ignored.
        /// </summary>
        protected void ReturnValueAsDataFieldAccordingToType(DataField thisField, string value)
        {
            if (value != null)
            {
                switch (thisField.ValueType)
                {
                    case DataType.TypeBinary:
                        {
                            byte[] bytes;
                            try
                            {
                                bytes = Convert.FromBase64String(value);
                            }
                            catch (Exception e)
                            {
                                Logging.Instance.WriteToLog(LoggingCategoryType.Runtime, thisField.Name + " value not base64." + e.Message, LogType.Error);
                                // Text that is not valid base64 is still stored, as its raw bytes,
                                // and the decoding error is logged.
                                bytes = System.Text.Encoding.Default.GetBytes(value);
                            }

                            thisField.Value = bytes;
                            break;
                        }

                    case DataType.TypeBoolean:
                        {
                            bool returnValue = FormRuntime.ReturnYesNo(value);
                            thisField.Value = returnValue;
                            break;
                        }

                    case DataType.TypeDate:
                        {
                            string fieldValue = FormRuntime.ReturnDate(value);
                            thisField.Value = fieldValue;
                            break;
                        }

                    case DataType.TypeDecimal:
                    case DataType.TypeDouble:
                    case DataType.TypeInteger:
                    case DataType.TypeLong:
                        {
                            // An empty string leaves the numeric field unchanged rather than
                            // writing a blank value.
                            if (value.Length > 0)
                            {
                                thisField.Value = value;
                            }

                            break;
                        }

                    case DataType.TypeString:
                        {
                            // Unlike numeric types, an empty string is written here and clears the
                            // field.
                            thisField.Value = value;
                            break;
                        }

                    default:
                        {
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Updates the mapped package fields using the previous result sets.
        /// </summary>
        /// <param name="brokerProcess">The broker process.</param>
        /// <param name="previousResults">The previous results.</param>
        internal static void UpdatePackageValues(BrokerProcess brokerProcess, BrokerCollectionSet previousResults)
        {
            // Collects a setter for every mapped but empty value on the process instance, event,
            // activity destination and their data fields, then fills each from the matching
            // previous result. ProcessInstance, EventInstance and ActivityInstanceDestination must
            // be non-null, since only brokerProcess itself is checked.
            ThrowHelper.CheckNull(nameof(brokerProcess), brokerProcess);

            IDictionary<BrokerMapping, Action<string>> replacementPackageDictionary = new Dictionary<BrokerMapping, Action<string>>();

            ConstructReplacementPackageDictionary(replacementPackageDictionary, brokerProcess.ProcessInstance.Folio);
            ConstructReplacementPackageDictionary(replacementPackageDictionary, brokerProcess.ProcessInstance.ExpectedDuration);
            ConstructReplacementPackageDictionary(replacementPackageDictionary, brokerProcess.ProcessInstance.Priority);
            ConstructReplacementPackageDictionary(replacementPackageDictionary, brokerProcess.ProcessInstance.SerialNumber);
            ConstructReplacementPackageDictionary(replacementPackageDictionary, brokerProcess.ProcessInstance.ActionName);

            ConstructReplacementPackageDictionary(replacementPackageDictionary, brokerProcess.EventInstance.ExpectedDuration);
            ConstructReplacementPackageDictionary(replacementPackageDictionary, brokerProcess.EventInstance.Priority);

            ConstructReplacementPackageDictionary(replacementPackageDictionary, brokerProcess.ActivityInstanceDestination.ExpectedDuration);
            ConstructReplacementPackageDictionary(replacementPackageDictionary, brokerProcess.ActivityInstanceDestination.Priority);

            foreach (BrokerProcessDataField pdf in brokerProcess.ProcessInstance.DataFields)
            {
                ConstructReplacementPackageDictionary(replacementPackageDictionary, pdf.Value);
            }

            foreach (BrokerProcessDataField adf in brokerProcess.ActivityInstanceDestination.DataFields)
            {
                ConstructReplacementPackageDictionary(replacementPackageDictionary, adf.Value);
            }

            // Every collected mapping is resolved against the previous results, and its setter
            // fills all items that share that mapping.
            foreach (KeyValuePair<BrokerMapping, Action<string>> pair in replacementPackageDictionary)
            {
                BrokerMapping mapping = pair.Key;

                string sourceType = mapping.SourceType;
                string sourceId = mapping.SourceID;
                string sourcePath = mapping.SourcePath;
                Guid sourceInstanceId = mapping.SourceInstanceID;
                Guid sourceSubFormId = mapping.SourceSubFormID;

                // The mapping's source type, id, path, instance and subform ids together identify
                // the earlier result value to use.
                string previousResultValue = FormRuntime.GetPreviousResultValue(previousResults, sourceType, sourceId, sourcePath, sourceInstanceId, sourceSubFormId);

                pair.Value.Invoke(previousResultValue);
            }
        }

        /// <summary>
        /// Updates the item references using the previous result sets.
        /// </summary>
        /// <param name="brokerProcess">The broker process.</param>
        /// <param name="previousResults">The previous results.</param>
        internal static void UpdateItemReferences(BrokerProcess brokerProcess, BrokerCollectionSet previousResults)
        {
            // Copies fields from earlier result objects into the item reference objects they
            // belong to. A result object belongs when its group's parent GUID, context GUID and
            // context type match the item reference, and it pairs with the item object that has
            // the same Counter. previousResults must be non-null whenever item references exist.
            ThrowHelper.CheckNull(nameof(brokerProcess), brokerProcess);

            BrokerProcessItemReferenceCollection processItemReferences = brokerProcess.ProcessInstance?.ItemReferences;

            if (processItemReferences != null)
            {
                foreach (var itemReference in processItemReferences)
                {
                    foreach (var itemRefObjectCollection in itemReference.Collection)
                    {
                        for (int i = 0; i < previousResults.Count; i++)
                        {
                            foreach (BrokerObject brokerObject in previousResults[i].OfType<BrokerObject>().Where(o => o.Group.ParentGuid == itemReference.ObjectGuid && o.Group.ContextGuid == itemReference.ContextGuid && o.Group.ContextType == itemReference.ContextType))
                            {
                                // Counters compare as nullable ints, so a result object with no
                                // counter pairs with the first item object that also has none.
                                int? counter = brokerObject.Counter;
                                BrokerObject itemRefObject = itemRefObjectCollection.OfType<BrokerObject>().FirstOrDefault(item => item.Counter == counter);
                                if (itemRefObject != null)
                                {
                                    AddResultFieldsToItemReference(itemRefObject, brokerObject);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Upserts each result field by name and type: existing fields get the new value, missing
        /// ones are added. Cleared is reset so the copied value counts as set.
        /// </summary>
        internal static void AddResultFieldsToItemReference(BrokerObject itemRefObject, BrokerObject brokerObject)
        {
            foreach (BrokerField fieldResult in brokerObject.Fields)
            {
                BrokerField field = GetFieldByNameAndType(itemRefObject.Fields, fieldResult.Name, fieldResult.Type);
                if (field == null)
                {
                    field = new BrokerField { Name = fieldResult.Name, Type = fieldResult.Type };
                    itemRefObject.Fields.Add(field);
                }

                field.Value = fieldResult.Value;
                field.Cleared = false;
            }
        }

        /// <summary>
        /// Name and type are both compared ignoring case; the first match is returned, or null when
        /// none matches.
        /// </summary>
        internal static BrokerField GetFieldByNameAndType(BrokerFieldCollection items, string name, string type)
        {
            BrokerField returnValue = null;
            foreach (BrokerField item in items)
            {
                if (string.Equals(item.Name, name, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(item.Type, type, StringComparison.OrdinalIgnoreCase))
                {
                    returnValue = item;
                    break;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// For all the complex elements in the collection that specify value "mapping", add their sibling element to toSet.
        /// </summary>
        /// <param name="toSet">The dictionary of mappings.</param>
        /// <param name="resultItems">The collection to be served as the key for the dictionary of mappings.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "toSet is already validated.")]
        internal static void ConstructReplacementPackageDictionary(IDictionary<BrokerMapping, Action<string>> toSet, BrokerComplexItemCollection resultItems)
        {
            // Only items that have a mapping and an empty value get a setter, so values already
            // supplied are never replaced. Keys use BrokerMapping's equality, and collections
            // without items are skipped.
            if (resultItems != null && resultItems.hasCollection)
            {
                foreach (BrokerComplexItem item in resultItems)
                {
                    if (item.Mapping != null && string.IsNullOrEmpty(item.Value))
                    {
                        /* Copy the item into a local scope so that the closure below has a reference to the correct node */
                        BrokerComplexItem local = item;

                        // When another item already uses this mapping, the existing setter is
                        // wrapped so that one previous value fills both items, in the order they
                        // were added.
                        if (toSet.ContainsKey(local.Mapping))
                        {
                            Action<string> existingAction = toSet[local.Mapping];
                            // For example, if two data fields share a mapping, invoking the action
                            // with "42" first sets the earlier field to "42" and then sets this
                            // one.
                            toSet[local.Mapping] = value =>
                            {
                                existingAction.Invoke(value);
                                local.Value = value;
                            };
                        }
                        else
                        {
                            // The first item seen for a mapping gets a setter that simply assigns
                            // the value.
                            toSet.Add(local.Mapping, value => local.Value = value);
                        }
                    }
                }
            }
        }

    #endregion
    }
}
