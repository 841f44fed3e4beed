/*
 * Runs the event bus server's custom event processing. Main reads configuration, builds the
 * allow-list of policy assemblies, checks database connectivity, loads a message source by
 * reflection, registers the service, and then starts a thread that pulls events from that source.
 * Each instance ID delivered through the Message callback goes to ProcessItem, which queues it and
 * drains the queue one ID at a time. For each instance, ProcessEvent loads its resolved condition
 * and action policies, runs each policy method by reflection in order and records the instance and
 * policy statuses. All state is static and shared by the polling thread, the timer and the message
 * callbacks, so Main must run before any item is processed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Runtime.Serialization.Formatters.Binary;
using System.Reflection;
using System.Timers;
using System.Threading;
using System.Configuration;
using SourceCode.Logging.Diagnostics;
using SourceCode.Logging.Diagnostics.Configuration;

using SourceCode.EventBus.Interfaces;
using SourceCode.EventBus.Interfaces.Utils;
using SourceCode.EventBus.Common;
using SourceCode.EventBus.Configuration;
using SourceCode.EventBus.Authoring;
using SourceCode.EventBus.Mapping;
using SourceCode.EventBus.EventAdmin;
using SourceCode.EventBus.Utils;
using SourceCode.EventBus.Utils.GenericQueue;
using SourceCode.EventBus.Utils.Reflection;
using SourceCode.EventBus.Utils.ServerComponents;
using SourceCode.EventBus.Eventing;
using SourceCode.HostClientAPI;

using Diag;
using CustomEvent = SourceCode.EventBus.Authoring.CustomEvent;
using MethodInfo = System.Reflection.MethodInfo;

namespace SourceCode.EventBus.Server
{
    /// <summary>
    /// Static holder for the server's processing state. Main fills the fields first, and the
    /// callbacks and public queue methods read them afterwards.
    /// </summary>
    public static class EventQueueProcessing
    {
        #region EventBus
        #region Class Level Variables
        #region Timers
        /// <summary>
        /// Created by SetupTimer and enabled at the end of Main. Each tick refreshes the service
        /// registration. ProcessItem turns it off while it drains the queue and turns it back on
        /// afterwards.
        /// </summary>
        public static System.Timers.Timer _getEventFromQueueTimer = null;

        #endregion //Timers

        #region Thread Instances

        /// <summary>
        /// Runs RetrieveEventItemsFromSource. Main starts it once, and nothing here restarts it if
        /// the source call returns or throws.
        /// </summary>
        internal static Thread msmqThread = null;

        #endregion //Thread Instances
        #region Internal DB properties

        /// <summary>
        /// Filled from the EventBusDB connection string by InitializeConfigSettings.
        /// </summary>
        internal static string EventBusConnectionString { get { return _eventBusConnectionString; } set { _eventBusConnectionString = value; }}
        private static string _eventBusConnectionString = "";

        #endregion //Internal DB properties
        #region Config properties

        /// <summary>
        /// Interval in seconds; SetupTimer multiplies it by 1000, so a setting of 30 gives a 30000
        /// ms timer.
        /// </summary>
        internal static int _eventPollingInterval = 0;
        /// <summary>
        /// Read from configuration by InitializeConfigSettings.
        /// </summary>
        internal static int _eventBufferSize = 0;
        internal static string ExecutingPath { get { return _executingPath; } set { _executingPath = value; } }
        /// <summary>
        /// Holds the value returned by ServerDAL.RegisterService. Main treats -1 as a failed
        /// registration and stops before anything is queued.
        /// </summary>
        internal static int ServiceID { get { return _serviceID; } set { _serviceID = value; } }
        /// <summary>
        /// True while ProcessItem is draining _queueList. A ProcessItem call that arrives then only
        /// appends its ID and leaves it to the running drain.
        /// </summary>
        internal static bool ProcessingEvents { get { return _processingEvents; } set { _processingEvents = value; } }
        private static int _serviceID = 0;
        private static bool _processingEvents = false;
        /// <summary>
        /// Normalized full names of the assemblies listed in configuration. ExecuteAssembly refuses
        /// any policy whose assembly name, normalized the same way, is not in this list.
        /// </summary>
        private static List<string> _allowedAssemblies = new List<string>();
        private static string _executingPath = "";

        #endregion //Config properties
        #region Status values

        /// <summary>
        /// Instance-level status codes written through UpdateLogCustomEventInstanceStatus.
        /// </summary>
        private const int InstanceStatusCompleted = 1;
        private const int InstanceStatusFailed = 2;
        private const int InstanceStatusConditionNotMet = 10;
        /// <summary>
        /// Policy-mapping status codes written through UpdateLogEventPolicyMappingInstanceStatus.
        /// On failure, the first unfinished policy gets Failed and the rest get Unavailable.
        /// </summary>
        private const int PolicyStatusCompleted = 4;
        private const int PolicyStatusFailed = 5;
        private const int PolicyStatusUnavailable = 7;

        #endregion //Status values
        #region Variables used by processing

        /// <summary>
        /// Prefix for the source name passed with every log message.
        /// </summary>
        private static string className = "EventQueueProcessing";

        #endregion //Variables used by processing
        #region MSMQObject

        /// <summary>
        /// Message source object created by DoInitializeQueue and used through IMessageSource.
        /// Until then it is null, so the queue pass-through methods throw a NullReferenceException.
        /// </summary>
        private static object queueObject = null;

        #endregion
        #region QueueList

        /// <summary>
        /// IDs waiting for ProcessItem to run them, in FIFO order. It is created in Main, so
        /// calling ProcessItem before Main throws.
        /// </summary>
        internal static List<int> _queueList = null;

        #endregion //QueueList
        #endregion //Class Level Variables
        #region Function Definitions
        #region Initialization And Termination Check
        /// <summary>
        /// The database is tested first, and the &amp;&amp; order means the queue assembly is never
        /// loaded when connectivity fails. Either failure makes Main stop without registering.
        /// </summary>
        private static bool DoInitializationCheck()
        {
            if (!ServerDAL.TestConnectivity())
            {
                return false;
            }

            if (!DoInitializeQueue(Config.EventBusConfiguration.MSMQPath.Trim(), Config.EventBusConfiguration.MSMQErrorPath.Trim()))
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Loads the configured queuing type from the executing path. If that type does not
        /// implement IMessageSource, the as-cast yields null and the call throws. Any exception is
        /// caught, logged, and turned into false.
        /// </summary>
        private static bool DoInitializeQueue(string queueData, string queueErrorData)
        {
            try
            {
                queueObject = ReflectionUtils.GetAssemblyTypeInstance(Path.Combine(_executingPath, Config.EventBusConfiguration.EventQueuingAssembly), Config.EventBusConfiguration.EventQueuingType);
                return (queueObject as IMessageSource).InitializeQueue(queueData, queueErrorData, ServerImplimentation._logger);
            }
            catch (Exception ex)
            {
                ServerImplimentation.logMessage(className + ".RetrieveEventItemsFromSource", ID.EventBusServerException, new string[] { ex.ToString() });
                return false;
            }
        }
        #endregion //Initialization And Termination Check
        #region Processing Methods
        /// <summary>
        /// The order of these steps matters: configuration, allow-list, connectivity and queue
        /// check, registration, queue and timer creation, callback hookup, polling thread,
        /// recorders, queue cleanup, and last of all the timer. Any exception is logged and ends
        /// startup at the step that threw.
        /// </summary>
        internal static void Main()
        {
            #region Service setup

            // Run on its own, no host has called Init: log as Init does when the host has none.
            if (ServerImplimentation._logger == null)
            {
                ServerImplimentation._logger = new SourceCode.Logging.Logger();
            }

            try
            {
                // Logged before configuration is read, so a failed start still leaves a start
                // entry.
                ServerImplimentation.logMessage(className + ".Main", ID.EventBusServerProcessingStart, new string[] { });

                    //Obtain CustomEvent config values from configuration file
                InitializeConfigSettings();
                // Both initializers rethrow their errors, so a bad configuration reaches the catch
                // below and stops startup before the service is registered.
                InitializeAllowedAssemblies();

                    //No config / Sql Connectivity
                    //Terminate
                if (!DoInitializationCheck())
                {
                    // Nothing has been started yet, so returning here leaves no thread, timer or
                    // callback behind.
                    ServerImplimentation.logMessage(className + ".Main", ID.EventBusServerContinueTestConnectivity, new string[] { });
                    return;
                }

                ServerImplimentation.logMessage(className + ".Main", ID.EventBusServerSetupServiceStartProcessing, new string[] { });
                            
                // The ID is stored in the shared field through the private backing field.
                _serviceID = ServerDAL.RegisterService();

                if (_serviceID == -1)
                {
                    return;
                }

                    //Create the file queue
                _queueList = new List<int>();
                    //Setup timers
                SetupTimer();

                    //Message box 
                Message.OnMessageRecieved += new Message.MessageRecievedDelegate(Message_OnMessageRecieved);

                // The message callback is hooked up above, before the polling thread starts. This
                // way IDs produced by the source thread already have a handler that leads to
                // ProcessItem.
                ServerImplimentation.logMessage(className + ".Main", ID.EventBusServerSetupLaunchingPolling, new string[] { });  

                    //Start the msmq poll
                msmqThread = new Thread(new ThreadStart(RetrieveEventItemsFromSource));

                ServerImplimentation.logMessage(className + ".Main", ID.EventBusServerStartedPollingMSMQ, new string[] { });  

                // From here on, ProcessItem can run on the source thread while Main carries on.
                msmqThread.Start();

                    //Do the extended event recording
                LoadEventRecorders();

                // Runs only after the polling thread has started. If it throws, the timer below is
                // never enabled.
                CleanupUnusedMSMQQueue();

                // Enabled last; the timer only refreshes the service, so it is not needed before
                // processing begins.
                _getEventFromQueueTimer.Enabled = true;
            }
            catch (Exception ex)
            {
                ServerImplimentation.logMessage(className + ".Main", ID.EventBusServerException, new string[] { ex.ToString() });  
            }

            #endregion
        }

        /// <summary>
        /// Runs only when the queue path and all three empty-queue settings are non-blank. It finds
        /// a static method by signature in the configured assembly and calls it with no arguments.
        /// A failed lookup is logged and skipped, but an exception thrown by the method itself
        /// reaches Main's catch.
        /// </summary>
        private static void CleanupUnusedMSMQQueue()
        {
            if ( !string.IsNullOrWhiteSpace(Config.EventBusConfiguration.MSMQPath) &&
                 !string.IsNullOrWhiteSpace(Config.EventBusConfiguration.MSMQEmptyQueueAssembly) &&
                 !string.IsNullOrWhiteSpace(Config.EventBusConfiguration.MSMQEmptyQueueType) &&
                 !string.IsNullOrWhiteSpace(Config.EventBusConfiguration.MSMQEmptyMethodSignature) )
            {
                MethodInfo clearQueueMethod = null;

                try
                {
                    clearQueueMethod = ReflectionUtils.GetMethodBySignature(Path.Combine(_executingPath, Config.EventBusConfiguration.MSMQEmptyQueueAssembly),
                                        Config.EventBusConfiguration.MSMQEmptyQueueType, Config.EventBusConfiguration.MSMQEmptyMethodSignature, true, true);
                }
                catch (Exception ex)
                {
                    ServerImplimentation.logMessage(className + ".CleanupUnusedMSMQQueue", ID.EventBusServerCleanupUnusedQueue, new string[] { ex.ToString() });  
                }

                if (clearQueueMethod != null){
                    // The null target and null arguments require the configured method to be
                    // static and take no parameters.
                    clearQueueMethod.Invoke(null, null);
                }
            }
        }

        /// <summary>
        /// Adapter for the Message event: the returned bool is ProcessItem's fastPoll flag for the
        /// ID that was received.
        /// </summary>
        static bool Message_OnMessageRecieved(object sender, int e)
        {
            return ProcessItem(e);
        }

        /// <summary>
        /// Processes every pending instance returned by GetEventsToProcess. Each instance is moved
        /// to the log first, then its condition policies and action policies run in list order, and
        /// each policy is removed once its Completed status is written. Returns true if at least
        /// one instance was taken up, even if it failed.
        /// </summary>
        private static bool ProcessStartup()
        {
            List<ExecutableCustomEventInstance> executableCustomEventInstances = null;

            DateTime dataModified = DateTime.MinValue;

            bool eventProcessed = false;
            bool mainConditionsProcessed = false;

            try
            {
                executableCustomEventInstances = populateItemsToProcess();

                // Null means loading or grouping the rows failed, or the query returned no table.
                if (executableCustomEventInstances == null) return false;

                foreach (ExecutableCustomEventInstance executableInstance in executableCustomEventInstances)
                {
                    eventProcessed = true;

                    ServerImplimentation.logMessage(className + ".Process", ID.EventBusServerProcessingCustomEvent, new string[] { executableInstance.CustomEventInstanceID.ToString() });  

                    try
                    {
                        // Moved to the log before any policy runs, so the status updates below
                        // land on the log rows. DateTime.MinValue is passed as the modified time.
                        ServerDAL.MoveCustomEventInstanceToLog(executableInstance.CustomEventInstanceID, dataModified);

                        while (executableInstance.ResolvedCustomEvent.ConditionResolvedPolicyMapping.Count > 0)
                        {
                            // The mapping stays at index 0 until it has run and been marked
                            // Completed. If anything throws, the catch therefore finds the failing
                            // policy at the head of the list.
                            bool conditionMet = ExecuteAssembly(executableInstance.CustomEventInstanceID, executableInstance.CustomEvent.ID, executableInstance.ResolvedCustomEvent.ConditionResolvedPolicyMapping[0], true, executableInstance.CustomEvent.EventTypeID);
                            ServerDAL.UpdateLogEventPolicyMappingInstanceStatus(executableInstance.CustomEventInstanceID, executableInstance.ResolvedCustomEvent.ConditionResolvedPolicyMapping[0].ID, PolicyStatusCompleted);
                            executableInstance.ResolvedCustomEvent.ConditionResolvedPolicyMapping.RemoveAt(0);
                            if (!conditionMet)
                            {
                                ServerDAL.UpdateLogCustomEventInstanceStatus(executableInstance.CustomEventInstanceID, InstanceStatusConditionNotMet);
                                break;
                            }
                        }

                        mainConditionsProcessed = true; 

                        while (executableInstance.ResolvedCustomEvent.ActionResolvedPolicyMapping.Count > 0)
                        {
                            ExecuteAssembly(executableInstance.CustomEventInstanceID, executableInstance.CustomEvent.ID, executableInstance.ResolvedCustomEvent.ActionResolvedPolicyMapping[0], false, executableInstance.CustomEvent.EventTypeID);
                            ServerDAL.UpdateLogEventPolicyMappingInstanceStatus(executableInstance.CustomEventInstanceID, executableInstance.ResolvedCustomEvent.ActionResolvedPolicyMapping[0].ID, PolicyStatusCompleted);
                            executableInstance.ResolvedCustomEvent.ActionResolvedPolicyMapping.RemoveAt(0);
                        }

                        ServerDAL.UpdateLogCustomEventInstanceStatus(executableInstance.CustomEventInstanceID, InstanceStatusCompleted);
                        // Removed from the shared queue so a drain in ProcessItem does not run it
                        // again.
                        _queueList.Remove(executableInstance.CustomEventInstanceID);
                    }
                    catch (Exception ex)
                    {
                        ServerImplimentation.logMessage(className + ".Process", ID.EventBusServerException, new string[] { ex.ToString() });  
                        ServerDAL.UpdateLogCustomEventInstanceStatus(executableInstance.CustomEventInstanceID, InstanceStatusFailed);
                        _queueList.Remove(executableInstance.CustomEventInstanceID);

                        // Marks the remaining mappings. For example, with conditions [A,B,C] and B
                        // throwing, A has already been removed, B gets Failed, C gets Unavailable,
                        // and all actions get Unavailable.
                        bool errorPolicyExecution = true;

                        if (!mainConditionsProcessed)
                        {
                            foreach (ResolvedPolicyMapping policy in executableInstance.ResolvedCustomEvent.ConditionResolvedPolicyMapping)
                            {
                                if (errorPolicyExecution)
                                {
                                    ServerDAL.UpdateLogEventPolicyMappingInstanceStatus(executableInstance.CustomEventInstanceID, policy.ID, PolicyStatusFailed);
                                    errorPolicyExecution = false;
                                }
                                else
                                {
                                    ServerDAL.UpdateLogEventPolicyMappingInstanceStatus(executableInstance.CustomEventInstanceID, policy.ID, PolicyStatusUnavailable);
                                }
                            }
                        }

                        // Action mappings get Failed for the first one only when the conditions
                        // had all finished, which means an action threw. Otherwise every action is
                        // Unavailable.
                        errorPolicyExecution = true;
                        foreach (ResolvedPolicyMapping policy in executableInstance.ResolvedCustomEvent.ActionResolvedPolicyMapping)
                        {
                            if (errorPolicyExecution && mainConditionsProcessed)
                            {
                                ServerDAL.UpdateLogEventPolicyMappingInstanceStatus(executableInstance.CustomEventInstanceID, policy.ID, PolicyStatusFailed);
                                errorPolicyExecution = false;
                            }
                            else
                            {
                                ServerDAL.UpdateLogEventPolicyMappingInstanceStatus(executableInstance.CustomEventInstanceID, policy.ID, PolicyStatusUnavailable);
                            }
                        }
                    }
                }

                return eventProcessed;
            }
            catch (Exception ex)
            {
                ServerImplimentation.logMessage(className + ".Process", ID.EventBusServerException, new string[] { ex.ToString() });  
                return eventProcessed;
            }
        }

        /// <summary>
        /// Runs one instance by ID and returns the fastPoll flag that ServerDAL.ProcessEvent
        /// reports. ProcessItem passes that flag back to the message source. Conditions run first;
        /// the first condition that returns false marks the instance ConditionNotMet and returns,
        /// so no actions run. Failures are marked the same way as in ProcessStartup.
        /// </summary>
        private static bool ProcessEvent(int ID = 0)
        {
            ExecutableCustomEventInstance executableCustomEventInstance = null;

            bool fastPoll = false;
            bool mainConditionsProcessed = false;

            try
            {
                // fastPoll is set by the data layer even when no instance comes back, so the
                // caller still gets the flag.
                executableCustomEventInstance = populateItemToProcess(ID, out fastPoll);

                if (executableCustomEventInstance == null) return fastPoll;

                ServerImplimentation.logMessage(className + ".Process", Diag.ID.EventBusServerProcessingCustomEvent, new string[] { executableCustomEventInstance.CustomEventInstanceID.ToString() });  

                try
                {
                    while (executableCustomEventInstance.ResolvedCustomEvent.ConditionResolvedPolicyMapping.Count > 0)
                    {
                        bool conditionMet = ExecuteAssembly(executableCustomEventInstance.CustomEventInstanceID,
                            executableCustomEventInstance.CustomEvent.ID,
                            executableCustomEventInstance.ResolvedCustomEvent.ConditionResolvedPolicyMapping[0],
                            true, 
                            executableCustomEventInstance.CustomEvent.EventTypeID);

                        // Completed is written for a condition whether it returned true or false;
                        // the outcome is recorded on the instance instead.
                        ServerDAL.UpdateLogEventPolicyMappingInstanceStatus(executableCustomEventInstance.CustomEventInstanceID, 
                            executableCustomEventInstance.ResolvedCustomEvent.ConditionResolvedPolicyMapping[0].ID,
                            PolicyStatusCompleted);

                        // Consuming the head only after success keeps a throwing policy at index 0
                        // for the Failed marking in the catch.
                        executableCustomEventInstance.ResolvedCustomEvent.ConditionResolvedPolicyMapping.RemoveAt(0);

                        if (!conditionMet)
                        {
                            ServerDAL.UpdateLogCustomEventInstanceStatus(executableCustomEventInstance.CustomEventInstanceID, InstanceStatusConditionNotMet);
                            
                            return fastPoll;
                        }
                    }

                    // From here on, a failure is attributed to an action rather than a condition.
                    mainConditionsProcessed = true;

                    while (executableCustomEventInstance.ResolvedCustomEvent.ActionResolvedPolicyMapping.Count > 0)
                    {
                        ExecuteAssembly(executableCustomEventInstance.CustomEventInstanceID,
                            executableCustomEventInstance.CustomEvent.ID,
                            executableCustomEventInstance.ResolvedCustomEvent.ActionResolvedPolicyMapping[0],
                            false, 
                            executableCustomEventInstance.CustomEvent.EventTypeID);

                        ServerDAL.UpdateLogEventPolicyMappingInstanceStatus(executableCustomEventInstance.CustomEventInstanceID, 
                            executableCustomEventInstance.ResolvedCustomEvent.ActionResolvedPolicyMapping[0].ID,
                            PolicyStatusCompleted);

                        executableCustomEventInstance.ResolvedCustomEvent.ActionResolvedPolicyMapping.RemoveAt(0);
                    }

                    // Reached only when every condition was met and every action ran without
                    // throwing.
                    ServerDAL.UpdateLogCustomEventInstanceStatus(executableCustomEventInstance.CustomEventInstanceID, InstanceStatusCompleted);
                }
                catch (Exception ex)
                {
                    ServerImplimentation.logMessage(className + ".Process", Diag.ID.EventBusServerException, new string[] { ex.ToString() });  
                    // The first remaining condition, or the first remaining action once the
                    // conditions are done, gets Failed; everything after it gets Unavailable.
                    ServerDAL.UpdateLogCustomEventInstanceStatus(executableCustomEventInstance.CustomEventInstanceID, InstanceStatusFailed);

                    bool errorPolicyExecution = true;

                    if (!mainConditionsProcessed)
                    {
                        foreach (ResolvedPolicyMapping policy in executableCustomEventInstance.ResolvedCustomEvent.ConditionResolvedPolicyMapping)
                        {
                            if (errorPolicyExecution)
                            {
                                ServerDAL.UpdateLogEventPolicyMappingInstanceStatus(executableCustomEventInstance.CustomEventInstanceID, policy.ID, PolicyStatusFailed);
                                errorPolicyExecution = false;
                            }
                            else
                            {
                                ServerDAL.UpdateLogEventPolicyMappingInstanceStatus(executableCustomEventInstance.CustomEventInstanceID, policy.ID, PolicyStatusUnavailable);
                            }
                        }
                    }

                    errorPolicyExecution = true;
                    foreach (ResolvedPolicyMapping policy in executableCustomEventInstance.ResolvedCustomEvent.ActionResolvedPolicyMapping)
                    {
                        if (errorPolicyExecution && mainConditionsProcessed)
                        {
                            ServerDAL.UpdateLogEventPolicyMappingInstanceStatus(executableCustomEventInstance.CustomEventInstanceID, policy.ID, PolicyStatusFailed);
                            errorPolicyExecution = false;
                        }
                        else
                        {
                            ServerDAL.UpdateLogEventPolicyMappingInstanceStatus(executableCustomEventInstance.CustomEventInstanceID, policy.ID, PolicyStatusUnavailable);
                        }
                    }
                    
                }
            }
            catch (Exception ex)
            {
                // Catches failures in loading or logging, and in the status updates of the inner
                // catch. The flag is still returned so the queue keeps its polling hint.
                ServerImplimentation.logMessage(className + ".Process", Diag.ID.EventBusServerException, new string[] { ex.ToString() });  
            }

            return fastPoll;
        }

        /// <summary>
        /// Turns the pending-events table into one ExecutableCustomEventInstance per instance ID.
        /// Each row holds one serialized policy mapping, and rows of the same instance must be
        /// adjacent. For example, rows with IDs 5,5,7 build group 5 from two mappings, close it
        /// when 7 appears, and close 7 after the loop. An empty table returns an empty list, and
        /// any bad row returns null.
        /// </summary>
        private static List<ExecutableCustomEventInstance> populateItemsToProcess()
        {
            List<ExecutableCustomEventInstance> executableCustomEventInstances = null;
            ResolvedCustomEvent resolvedCustomEvent = null;
            ResolvedPolicyMapping resolvedPolicyMapping = null;
            System.Data.DataTable dataTable = null;
            CustomEvent customEvent = new CustomEvent();
            ExecutableCustomEventInstance executableCustomEventInstance = null;

            int customEventInstanceID = -1;
            int serviceID = -1;
            Guid customEventInstanceGuid = Guid.Empty;
            DateTime raised = DateTime.MinValue;

            try
            {
                dataTable = ServerDAL.GetEventsToProcess();
                if (dataTable == null) return null;

                executableCustomEventInstances = new List<ExecutableCustomEventInstance>();

                foreach (System.Data.DataRow dr in dataTable.Rows)
                {
                    // A change of ID closes the previous group. The -1 start value stops an empty
                    // group from being added on the first row.
                    if (customEventInstanceID != (int)dr["CustomEventInstanceID"])
                    {
                        if (customEventInstanceID != -1)
                        {
                            executableCustomEventInstance = new ExecutableCustomEventInstance(customEventInstanceID, serviceID, customEventInstanceGuid, raised, customEvent, resolvedCustomEvent);
                            executableCustomEventInstances.Add(executableCustomEventInstance);
                            executableCustomEventInstance = null;
                        }

                        customEventInstanceID = (int)dr["CustomEventInstanceID"];
                        serviceID = (int)dr["ServiceID"];
                        customEventInstanceGuid = (Guid)dr["CustomEventInstanceGuid"];
                        raised = (DateTime)dr["Raised"];
                        // These casts assume the columns are non-null and of these exact types. A
                        // DBNull throws an InvalidCastException and the whole load returns null.
                        customEvent = new CustomEvent((int)dr["CustomEventID"], (string)dr["CustomEventName"], (string)dr["EventName"], (int)dr["EventTypeID"]);
                        resolvedCustomEvent = new ResolvedCustomEvent();
                    }

                    resolvedPolicyMapping = DeserializeResolvedPolicyMapping((byte[])dr["ResolvedData"]);
                    // A mapping whose type is neither Condition nor Action is dropped.
                    switch (resolvedPolicyMapping.PolicyTypeID)
                    {
                        case (int)PolicyType.Condition:
                            resolvedCustomEvent.ConditionResolvedPolicyMapping.Add(resolvedPolicyMapping);
                            break;
                        case (int)PolicyType.Action:
                            resolvedCustomEvent.ActionResolvedPolicyMapping.Add(resolvedPolicyMapping);
                            break;
                    }

                }

                // resolvedCustomEvent stays null only when there were no rows, so the last group
                // is added only if one was started.
                if (resolvedCustomEvent != null)
                {
                    executableCustomEventInstance = new ExecutableCustomEventInstance(customEventInstanceID, serviceID, customEventInstanceGuid, raised, customEvent, resolvedCustomEvent);
                    executableCustomEventInstances.Add(executableCustomEventInstance);
                }

                return executableCustomEventInstances;
            }
            catch (Exception ex)
            {
                ServerImplimentation.logMessage(className + ".populateItemsToProcess", ID.EventBusServerException, new string[] { ex.ToString() });  
                return null;
            }
            finally
            {
                // The return value was already evaluated before this block runs, so clearing the
                // local does not affect what the caller receives.
                executableCustomEventInstances = null;
                resolvedCustomEvent = null;
                resolvedPolicyMapping = null;
                executableCustomEventInstance = null;
                if (dataTable != null)
                {
                    dataTable.Dispose();
                    dataTable = null;
                }
            }
        }

        /// <summary>
        /// Same row grouping as populateItemsToProcess, but only one instance is returned. When the
        /// table holds rows for several IDs, the group built last is the one returned. Returns null
        /// when there are no rows or when loading throws.
        /// </summary>
        private static ExecutableCustomEventInstance populateItemToProcess(int ID, out bool fastPoll)
        {
            fastPoll = false;
            ResolvedCustomEvent resolvedCustomEvent = null;
            ResolvedPolicyMapping resolvedPolicyMapping = null;
            System.Data.DataTable dataTable = null;
            CustomEvent customEvent = new CustomEvent();
            ExecutableCustomEventInstance executableCustomEventInstance = null;

            int customEventInstanceID = -1;
            int serviceID = -1;
            Guid customEventInstanceGuid = Guid.Empty;
            DateTime raised = DateTime.MinValue;

            try
            {
                // The data layer sets fastPoll before the null check, so the flag survives an
                // empty result.
                dataTable = ServerDAL.ProcessEvent(ID, out fastPoll);
                if (dataTable == null) return null;

                foreach (System.Data.DataRow row in dataTable.Rows)
                {
                    if (customEventInstanceID != (int)row["CustomEventInstanceID"])
                    {
                        if (customEventInstanceID != -1)
                        {
                            executableCustomEventInstance = new ExecutableCustomEventInstance(customEventInstanceID, serviceID, customEventInstanceGuid, raised, customEvent, resolvedCustomEvent);
                        }

                        customEventInstanceID = (int)row["CustomEventInstanceID"];
                        serviceID = (int)row["ServiceID"];
                        customEventInstanceGuid = (Guid)row["CustomEventInstanceGuid"];
                        raised = (DateTime)row["Raised"];
                        customEvent = new CustomEvent((int)row["CustomEventID"], (string)row["CustomEventName"], (string)row["EventName"], (int)row["EventTypeID"]);
                        resolvedCustomEvent = new ResolvedCustomEvent();
                    }

                    resolvedPolicyMapping = DeserializeResolvedPolicyMapping((byte[])row["ResolvedData"]);
                    switch (resolvedPolicyMapping.PolicyTypeID)
                    {
                        case (int)PolicyType.Condition:
                            resolvedCustomEvent.ConditionResolvedPolicyMapping.Add(resolvedPolicyMapping);
                            break;
                        case (int)PolicyType.Action:
                            resolvedCustomEvent.ActionResolvedPolicyMapping.Add(resolvedPolicyMapping);
                            break;
                    }

                }

                if (resolvedCustomEvent != null)
                {
                    executableCustomEventInstance = new ExecutableCustomEventInstance(customEventInstanceID, serviceID, customEventInstanceGuid, raised, customEvent, resolvedCustomEvent);
                }

                return executableCustomEventInstance;
            }
            catch (Exception ex)
            {
                ServerImplimentation.logMessage(className + ".populateItemsToProcess", Diag.ID.EventBusServerException, new string[] { ex.ToString() });  
                return null;
            }
            finally
            {
                resolvedCustomEvent = null;
                resolvedPolicyMapping = null;
                executableCustomEventInstance = null;
                if (dataTable != null)
                {
                    dataTable.Dispose();
                    dataTable = null;
                }
            }
        }

        /// <summary>
        /// Rebuilds one ResolvedPolicyMapping from the bytes stored in the ResolvedData column. The
        /// stream is closed in every case. Deserialization or cast errors propagate to the populate
        /// methods, which log them and return null.
        /// </summary>
        private static ResolvedPolicyMapping DeserializeResolvedPolicyMapping(byte[] resolvedData)
        {
            //BinaryFormatter to deserialize
            BinaryFormatter bf = null;
            MemoryStream ms = null;

            try
            {
                bf = new BinaryFormatter();
                ms = new MemoryStream();

                ms.Write(resolvedData, 0, resolvedData.Length);
                // Writing leaves the position at the end, so the stream is rewound; otherwise
                // Deserialize would start at the end and fail.
                ms.Seek(0, System.IO.SeekOrigin.Begin);

                return (ResolvedPolicyMapping)bf.Deserialize(ms);
            }
            finally
            {
                if (ms != null)
                {
                    ms.Close();
                    ms.Dispose();
                    ms = null;
                }
            }

            
        }

        /// <summary>
        /// Body of msmqThread. How long GetEventsFromQueue runs is up to the message source. When
        /// it throws, the error is logged and the thread ends.
        /// </summary>
        private static void RetrieveEventItemsFromSource()
        {
            try
            {
                (queueObject as IMessageSource).GetEventsFromQueue();
            }
            catch (Exception ex)
            {
                ServerImplimentation.logMessage(className + ".RetrieveEventItemsFromSource", ID.EventBusServerException, new string[] { ex.ToString() });  
            }
        }
        #endregion
        #region Config Settings
        //Obtain the service config values from configuration file
        internal static void InitializeConfigSettings()
        {
            // Reads the connection string, polling interval and buffer size. Any error is logged
            // with its message and rethrown, so Main stops starting up.
            try
            {
                _eventBusConnectionString = Config.GetConnectionString(Config.ConnectionStringType.EventBusDB);
                _eventPollingInterval = Config.EventBusConfiguration.EventPollingInterval;
                _eventBufferSize = Config.EventBusConfiguration.EventBuffersize;
                ServerImplimentation.logMessage(className + ".InitializeConfigSettings", ID.EventBusServerInitializeConfig, new string[] { });  
            }
            catch (Exception ex)
            {
                ServerImplimentation.logMessage(className + ".InitializeConfigSettings", ID.EventBusServerInitializeConfigError, new string[] { ex.Message });  
                throw;
            }
        }

        /// <summary>
        /// Fills _allowedAssemblies, putting each configured name through GetAssemblyFullname so it
        /// matches the form that ExecuteAssembly compares against. The list is only appended to, so
        /// a second call adds duplicates, which Contains still handles. Errors are logged and
        /// rethrown.
        /// </summary>
        private static void InitializeAllowedAssemblies()
        {
            string sassemblyName = "";
            try
            {
                foreach (SourceCode.EventBus.Configuration.AssemblyConfigurationElement assemblyElement in Config.EventBusConfiguration.Assemblies)
                {
                    sassemblyName = ReflectionUtils.GetAssemblyFullname(assemblyElement.FullName);
                    _allowedAssemblies.Add(sassemblyName);
                }
            }
            catch (Exception ex)
            {
                ServerImplimentation.logMessage(className + ".InitializeAllowedAssemblies", ID.EventBusServerInitializeConfigError, new string[] { ex.Message });  
                throw;
            }
        }
        #endregion
        #region Execute Code
        /// <summary>
        /// Runs one policy method by reflection and, for conditions, returns its result as a bool.
        /// The steps are: check the assembly against the allow-list, find the method and its
        /// declared parameters, and convert each resolved input with the same name to the declared
        /// type. For example, an input "5" with declared type System.Int32 becomes 5. Action calls
        /// always return false and callers ignore it. Any error is logged with the instance ID and
        /// rethrown.
        /// </summary>
        private static bool ExecuteAssembly(int CustomEventInstanceID, int CustomEventID, ResolvedPolicyMapping resolvedPolicyMapping, bool isConditional, int eventTypeID)
        {
            MethodInfo methodInfo = null;
            object[] parameters = null;
            bool returnValue = false;
            String AssemblyFullname = "";


            try
            {
                // Normalized the same way as in InitializeAllowedAssemblies, so equal names
                // compare equal in Contains.
                AssemblyFullname = ReflectionUtils.GetAssemblyFullname(resolvedPolicyMapping.AssemblyFullName);

                if (!_allowedAssemblies.Contains(AssemblyFullname))
                {
                        throw new Exception(SourceCode_EventBus_Server.UnAuthorizedAssembly);
                }

                methodInfo = ReflectionUtils.GetMethodBySignature(resolvedPolicyMapping.AssemblyFullName, resolvedPolicyMapping.AssemblyTypeName, resolvedPolicyMapping.MethodSignature, true, true);
                System.Collections.CollectionBase methodParameters = ReflectionUtils.GetParameters(resolvedPolicyMapping.AssemblyFullName, resolvedPolicyMapping.AssemblyTypeName, resolvedPolicyMapping.MethodSignature);
                parameters = new Object[methodParameters.Count];
                int i = 0;
                bool FromParameterProcessed = true;
                bool AttachmentProcessParameter = true;

                object returnResult;

                // Arguments are filled by position in the order GetParameters returns them, and
                // matched to inputs by parameter name.
                foreach (SourceCode.EventBus.Utils.Reflection.ParameterInfo parameter in methodParameters)
                {
                    bool ProcessParameter = true;   //the paramater will be processed, unless overwitten within the logic
                    Object tempParam = null;

                    try
                    {
                         // This throws if the input is missing, if its value cannot be converted,
                         // or if Type.GetType cannot find the type name and returns null. The
                         // catch below handles these for email events only.
                         tempParam = Convert.ChangeType(resolvedPolicyMapping.ResolvedInputs.Item(parameter.Name).Value, Type.GetType(parameter.TypeFullName));

                            //for email type events, overwrite the from field with the system defined email address
                        if ((eventTypeID == (int)EventType.Microsoft_Exchange) || (eventTypeID == (int)EventType.Email_SMTP) || (eventTypeID == (int)EventType.Lotus_Notes))
                            if (parameter.Name == "from")
                                if (tempParam is string)
                                    if (string.IsNullOrEmpty(tempParam as string))
                                    {
                                        // For Exchange, SMTP and Notes events, an empty "from"
                                        // string is replaced by the configured sender address.
                                        tempParam = Config.EventBusConfiguration.SendMailFrom;
                                        FromParameterProcessed = true;
                                        ProcessParameter = true;
                                    }
                    }
                    catch
                    {
                            //for email type events, overwrite the from and attachment fields with the system defined email address
                        if ((eventTypeID == (int)EventType.Microsoft_Exchange) || (eventTypeID == (int)EventType.Email_SMTP) || (eventTypeID == (int)EventType.Lotus_Notes))
                            if (parameter.Name == "from")
                            {
                                // When the "from" input cannot be read or converted for an email
                                // event, the configured sender is used instead of failing.
                                tempParam = Config.EventBusConfiguration.SendMailFrom;
                                FromParameterProcessed = true;
                                ProcessParameter = true;
                            }
                            else
                                if (parameter.Name == "attachments")
                                {
                                    // An attachments input that cannot be converted is skipped for
                                    // email events, so its argument stays null. Any other
                                    // parameter failure rethrows and fails the policy.
                                    AttachmentProcessParameter = false;
                                    ProcessParameter = false;
                                }
                                else
                                    throw;
                        else
                            throw;
                    }

                    // The array starts out full of nulls, so a skipped parameter is passed as
                    // null. i still moves forward to keep later arguments in their slots.
                    if (ProcessParameter)
                        parameters[i] = tempParam;

                    i = i + 1;
                }

                //if the overwite condition is applicable, make sure the input is updated to the overwitten value. if not it should'nt be persisted incorrectly
                if ((eventTypeID == (int)EventType.Microsoft_Exchange) || (eventTypeID == (int)EventType.Email_SMTP) || (eventTypeID == (int)EventType.Lotus_Notes))
                {
                    if (!FromParameterProcessed)
                        resolvedPolicyMapping.ResolvedInputs.Item("from").Value = Config.EventBusConfiguration.SendMailFrom;
                    
                    // Clears the stored attachments input so the value that failed conversion is
                    // not kept with the mapping.
                    if (!AttachmentProcessParameter)
                    {
                        ResolvedInput attachmentsInput = resolvedPolicyMapping.ResolvedInputs.Item("attachments");
                        if (attachmentsInput != null)
                            attachmentsInput.Value = string.Empty;
                    }

                }


                // The null target requires the policy method to be static.
                returnResult = methodInfo.Invoke(null, parameters);
                ServerImplimentation.logMessage(className + ".ExecuteAssembly", ID.EventBusServerExecuteAssembly, new string[] { });  

                // Only a result whose text parses as a boolean can meet a condition; "True" gives
                // true, and anything else gives false. A null result throws here and fails the
                // policy.
                if ((isConditional) && (!Boolean.TryParse(returnResult.ToString(), out returnValue)))
                    returnValue = false;

                return returnValue;

            }
            catch (Exception ex)
            {
                // When Invoke wraps the method's own exception, its message is in InnerException,
                // so it is appended to the logged and rethrown text.
                string InnerExceptionMessage = ex.InnerException == null ? "" : " : " + ex.InnerException.Message;

                ServerImplimentation.logMessage(className + ".ExecuteAssembly", ID.EventBusServerExecuteAssemblyError, new string[] { CustomEventInstanceID.ToString(), ex.Message + InnerExceptionMessage });
                    throw new Exception(ex.Message + InnerExceptionMessage);
            }
            finally
            {
                parameters = null;
                methodInfo = null;
            }
        }

        #endregion
        #region Timers

        /// <summary>
        /// Builds the refresh timer without starting it; Main enables it later. An interval of zero
        /// or less makes the Timer constructor throw ArgumentException, which ends Main. AutoReset
        /// makes it fire repeatedly.
        /// </summary>
        private static void SetupTimer()
        {
            _getEventFromQueueTimer = new System.Timers.Timer(_eventPollingInterval * 1000);
            _getEventFromQueueTimer.Elapsed += new ElapsedEventHandler(TimerExecute);
            _getEventFromQueueTimer.AutoReset = true;
        }

        #endregion
        #region Queue
        /// <summary>
        /// Queues an ID and, if no drain is running, runs queued IDs in FIFO order until the list
        /// is empty. The timer is off during the drain. It returns the fastPoll flag of the last
        /// event run. A call that only queues returns false right away: if 13 arrives while 12
        /// runs, the loop picks up 13 because it checks Count again.
        /// </summary>
        public static bool ProcessItem(int ID)
        {
            bool fastPoll = false;

            _queueList.Add(ID);

            if (!_processingEvents)
            {
                _processingEvents = true;
                _getEventFromQueueTimer.Enabled = false;
                
                while (_queueList.Count > 0)
                {
                    // ProcessEvent catches its own exceptions, so one failing event does not stop
                    // the drain or leave the flag set.
                    fastPoll = ProcessEvent(_queueList[0]);
                    _queueList.RemoveAt(0);
                }                

                _processingEvents = false;
                
                _getEventFromQueueTimer.Enabled = true;
            }

            return fastPoll;
        }

        /// <summary>
        /// Moves a logged instance back for processing. The data layer returns the new instance ID,
        /// or -1 when nothing could be moved, in which case no processing happens.
        /// </summary>
        public static void RetryItem(int logCustomEventInstanceID)
        {
            int customEventInstanceID = ServerDAL.MoveCustomEventInstanceFromLog(logCustomEventInstanceID);
            if (customEventInstanceID != -1)
                ProcessItem(customEventInstanceID);

        }
        /// <summary>
        /// Passes straight through to the message source, so the format of the string is whatever
        /// that source returns.
        /// </summary>
        public static string GetCustomEventsInErrorQueue()
        {
            return (queueObject as IMessageSource).GetQueueErrorItems();
        }

        /// <summary>
        /// Passes the message ID to the message source and returns its result unchanged.
        /// </summary>
        public static bool RetryQueueErrorItem(string messageID)
        {
            return (queueObject as IMessageSource).RetryQueueErrorItem(messageID);
        }
        #endregion

        #region Events
        #region Timer

        /// <summary>
        /// Runs on a timer thread once per polling interval, to keep the service registration
        /// current.
        /// </summary>
        private static void TimerExecute(object sender, ElapsedEventArgs e)
        {
            ServerDAL.RefreshService();
        }

        #endregion
        #region EventRecorders
        /// <summary>
        /// Creates and starts each configured event recorder. The configured assembly value is
        /// passed as is, not combined with the executing path. A null instance is skipped but still
        /// logged as loaded. An exception stops the remaining recorders and reaches Main's catch.
        /// </summary>
        static void LoadEventRecorders()
        {
            object eventRecorderInstance;

            foreach (EventRecorderConfigurationElement er in Config.EventBusConfiguration.EventRecorders)
            {
                ServerImplimentation.logMessage(className + ".LoadEventRecorders", ID.EventBusLoadEventRecorder, new string[] { er.Name });

                eventRecorderInstance = ReflectionUtils.GetAssemblyTypeInstance(er.Assembly, er.Type);

                if (eventRecorderInstance != null)
                {
                    ((IEventRecorder)eventRecorderInstance).Start();
                    eventRecorderInstance = null;
                }


                ServerImplimentation.logMessage(className + ".LoadEventRecorders", ID.EventBusLoadEventRecorderLoaded, new string[] { er.Name });                
            }

            ServerImplimentation.logMessage(className + ".LoadEventRecorders", ID.EventBusServerQueueFilledEventRecorders, new string[] { });
        }
        #endregion
        #endregion
        #endregion
        #endregion
    }

    /// <summary>
    /// Holds one instance's identity, event definition and resolved policies. The processing
    /// methods remove mappings from its lists as they run, so the object is consumed by processing.
    /// </summary>
    public class ExecutableCustomEventInstance
    {
        public int CustomEventInstanceID;
        /// <summary>
        /// Holds the ServiceID column of the row the instance was built from.
        /// </summary>
        public int Service;
        public Guid CustomEventInstanceGuid;
        public DateTime Raised;
        public CustomEvent CustomEvent;
        public ResolvedCustomEvent ResolvedCustomEvent;

        /// <summary>
        /// Leaves every field at its default, including null event and policy references.
        /// </summary>
        public ExecutableCustomEventInstance()
        {}
        public ExecutableCustomEventInstance(int customEventInstanceID, int service, Guid customEventInstanceGuid, DateTime raised, CustomEvent customEvent, ResolvedCustomEvent resolvedCustomEvent)
        {
            CustomEventInstanceID = customEventInstanceID;
            Service = service;
            CustomEventInstanceGuid = customEventInstanceGuid;
            Raised = raised;
            CustomEvent = customEvent;
            ResolvedCustomEvent = resolvedCustomEvent;
        }
    }
}
