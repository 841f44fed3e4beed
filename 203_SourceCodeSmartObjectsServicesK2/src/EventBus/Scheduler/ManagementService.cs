/*
 * Lists, reads, updates, enables, disables and deletes scheduler schedules for workflow
 * administrators. Each schedule is paired with a custom event whose name is the schedule ID and
 * whose policy mappings give the process full name. Every public method except GetProcessSchedules
 * first calls ValidateProcessScheduleRights, which gathers the process full names a schedule
 * refers to and throws unless the workflow server returns a process set with a positive ProcID for
 * each. Reads attach the matching custom event and set ProcessFullName through UpdateProcessName.
 * Writes build a schedule from a Recurrence subclass, save it, then rewrite the custom event and
 * its mapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Logging;
using SourceCode.SmartObjects.Services.K2Management.Attributes;
using SourceCode.SmartObjects.Services.K2Management.Extensions;
using SourceCode.SmartObjects.Services.K2Management.Properties;
using SourceCode.Workflow.Management;
using Schedule = SourceCode.EventBus.Scheduler.Authoring.Schedule;
using ScheduleCriteria = SourceCode.EventBus.Scheduler.Management.ScheduleCriteria;

namespace SourceCode.SmartObjects.Services.K2Management.EventBus.Scheduler
{
    /// <summary>
    /// The base type is built over the scheduler management client, and the untyped
    /// GetBaseAPIServer calls below are the ones used for GetSchedules and GetSchedule queries.
    /// </summary>
    public class ManagementService : K2ManagementServer<SourceCode.EventBus.Scheduler.Management.Client>
    {
        /// <summary>
        /// The broker is kept by the base class and used later for the user name in access-denied
        /// messages and to build the workflow ManagementService.
        /// </summary>
        public ManagementService(BrokerBase brokerBase)
            : base(brokerBase)
        {

        }

        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public void DeleteSchedules(ProcessScheduleInfo[] ProcessScheduleInfos)
        {
            // Rights are checked for the whole array before anything is removed, so one schedule
            // the caller may not manage aborts the batch with nothing deleted.
            ValidateProcessScheduleRights(ProcessScheduleInfos);

            var eventBusManagementServer = GetBaseAPIServer<SourceCode.EventBus.Management.Client>();
            var eventBusAuthoringServer = GetBaseAPIServer<SourceCode.EventBus.ClientAPI.EventAuthoring>();
            var eventBusScheduleServer = GetBaseAPIServer<SourceCode.EventBus.Scheduler.ClientAPI.ScheduleAuthoring>();

            using (eventBusManagementServer.Connection)
            using (eventBusAuthoringServer.Connection)
            using (eventBusScheduleServer.Connection)
            {
                // One cache is built for the batch and shared by every lookup in the loop.
                var eventBusCache = new EventBusCache(eventBusManagementServer);

                foreach (var schedule in ProcessScheduleInfos)
                {
                    int customEventId = GetCustomEventIDForSchedule(eventBusCache, schedule.ID);
                    // The lookup returns 0 when no custom event is named after the schedule, so
                    // such schedules skip event deletion and only the schedule itself is removed.
                    if (customEventId > 0)
                    {
                        eventBusAuthoringServer.DeleteCustomEventWithMappings(customEventId);
                    }

                    // The schedule is deleted after its custom event and mappings.
                    eventBusScheduleServer.DeleteSchedule(schedule.ID);
                }
            }
        }

        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public ProcessScheduleDefinition GetProcessSchedule(ProcessScheduleInfo[] ProcessSchedules)
        {
            // A null or empty array returns null before any rights check or server call.
            if (ProcessSchedules == null || ProcessSchedules.Length == 0)
            {
                return null;
            }

            ValidateProcessScheduleRights(ProcessSchedules);

            // Every entry was validated, but only the first entry's definition is loaded and
            // returned.
            return GetProcessSchedule(ProcessSchedules[0].ID);
        }

        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public ProcessScheduleInfo[] GetProcessSchedules()
        {
            // No per-schedule rights check is made here; the result is instead narrowed to
            // schedules whose process appears in the caller's process sets.
            var eventBusScheduleServer = GetBaseAPIServer();

            using (eventBusScheduleServer.Connection)
            {
                var eventBusScheduleCriteria = new ScheduleCriteria();
                // Only schedules whose pattern type field equals 2 are fetched, ordered by
                // activation date from earliest to latest.
                eventBusScheduleCriteria.AddFilterField(ScheduleCriteria.FilterField.PatternType, 2);
                eventBusScheduleCriteria.AddSortField(ScheduleCriteria.SortField.ActivationDate, SourceCode.EventBus.Scheduler.Management.Criteria.SortOrder.Ascending);

                var eventBusSchedules = eventBusScheduleServer.GetSchedules(eventBusScheduleCriteria);
                if (eventBusSchedules == null || eventBusSchedules.Count == 0)
                {
                    // An empty array is returned rather than null when nothing matches.
                    return Enumerable.Empty<ProcessScheduleInfo>().ToArray();
                }

                var processScheduleInfos = ProcessScheduleInfo.GetEnumerable(eventBusSchedules.OfType<SourceCode.EventBus.Scheduler.Management.Schedule>()).ToArray();

                // Process names come from each schedule's custom event and must be filled in
                // before the process-set filter below, which compares on ProcessFullName.
                UpdateProcessFullNames(processScheduleInfos);

                var workflowManagementServer = GetBaseAPIServer<WorkflowManagementServer>();
                using (workflowManagementServer.Connection)
                {
                    // Blank full names are dropped so they can never match a schedule.
                    string[] processSets = workflowManagementServer.GetProcSets().Cast<ProcessSet>().Select(i => i.FullName).Where(i => !string.IsNullOrWhiteSpace(i)).ToArray();
                    // Matching ignores case, so "Folder\Proc" matches "folder\proc"; a schedule
                    // whose ProcessFullName stayed null matches nothing and is left out.
                    return processScheduleInfos.Where(i => processSets.Contains(i.ProcessFullName, StringComparer.InvariantCultureIgnoreCase)).ToArray();
                }
            }
        }

        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public RecurrencePatternDaily GetRecurrencePatternDaily(int ScheduleId)
        {
            // Validation loads the full definition through GetProcessSchedule, including process
            // set and data fields, before the schedule is fetched a second time below.
            ValidateProcessScheduleRights(ScheduleId);

            var eventBusScheduleServer = GetBaseAPIServer<SourceCode.EventBus.Scheduler.ClientAPI.ScheduleAuthoring>();
            using (eventBusScheduleServer.Connection)
            {
                return RecurrencePatternDaily.Convert(eventBusScheduleServer.GetSchedule(ScheduleId));
            }
        }

        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public RecurrencePatternInterval GetRecurrencePatternInterval(int ScheduleId)
        {
            // Convert returns null when the stored schedule carries no interval pattern, so asking
            // for the wrong pattern type yields null rather than an error.
            ValidateProcessScheduleRights(ScheduleId);

            var eventBusScheduleServer = GetBaseAPIServer<SourceCode.EventBus.Scheduler.ClientAPI.ScheduleAuthoring>();
            using (eventBusScheduleServer.Connection)
            {
                return RecurrencePatternInterval.Convert(eventBusScheduleServer.GetSchedule(ScheduleId));
            }
        }

        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public RecurrencePatternMonthly GetRecurrencePatternMonthly(int ScheduleId)
        {
            // As with the interval read, Convert returns null when the schedule has no monthly
            // pattern.
            ValidateProcessScheduleRights(ScheduleId);

            var eventBusScheduleServer = GetBaseAPIServer<SourceCode.EventBus.Scheduler.ClientAPI.ScheduleAuthoring>();
            using (eventBusScheduleServer.Connection)
            {
                return RecurrencePatternMonthly.Convert(eventBusScheduleServer.GetSchedule(ScheduleId));
            }
        }

        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public RecurrencePatternOnce GetRecurrencePatternOnce(int ScheduleId)
        {
            ValidateProcessScheduleRights(ScheduleId);

            var eventBusScheduleServer = GetBaseAPIServer<SourceCode.EventBus.Scheduler.ClientAPI.ScheduleAuthoring>();
            using (eventBusScheduleServer.Connection)
            {
                return RecurrencePatternOnce.Convert(eventBusScheduleServer.GetSchedule(ScheduleId));
            }
        }

        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public RecurrencePatternWeekly GetRecurrencePatternWeekly(int ScheduleId)
        {
            ValidateProcessScheduleRights(ScheduleId);

            var eventBusScheduleServer = GetBaseAPIServer<SourceCode.EventBus.Scheduler.ClientAPI.ScheduleAuthoring>();
            using (eventBusScheduleServer.Connection)
            {
                return RecurrencePatternWeekly.Convert(eventBusScheduleServer.GetSchedule(ScheduleId));
            }
        }

        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public RecurrencePatternYearly GetRecurrencePatternYearly(int ScheduleId)
        {
            ValidateProcessScheduleRights(ScheduleId);

            var eventBusScheduleServer = GetBaseAPIServer<SourceCode.EventBus.Scheduler.ClientAPI.ScheduleAuthoring>();
            using (eventBusScheduleServer.Connection)
            {
                return RecurrencePatternYearly.Convert(eventBusScheduleServer.GetSchedule(ScheduleId));
            }
        }

        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public int UpdateProcessScheduleWithRecurrencePatternDaily(ProcessScheduleDefinition ProcessScheduleDefinition, RecurrencePatternDaily RecurrencePatternDaily)
        {
            // Each typed update forwards to UpdateProcessSchedule; the Recurrence subclass passed
            // decides, through its CreateSchedule, what kind of schedule is written.
            return UpdateProcessSchedule(ProcessScheduleDefinition, RecurrencePatternDaily);
        }

        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public int UpdateProcessScheduleWithRecurrencePatternInterval(ProcessScheduleDefinition ProcessScheduleDefinition, RecurrencePatternInterval RecurrencePatternInterval)
        {
            return UpdateProcessSchedule(ProcessScheduleDefinition, RecurrencePatternInterval);
        }

        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public int UpdateProcessScheduleWithRecurrencePatternMonthly(ProcessScheduleDefinition ProcessScheduleDefinition, RecurrencePatternMonthly RecurrencePatternMonthly)
        {
            return UpdateProcessSchedule(ProcessScheduleDefinition, RecurrencePatternMonthly);
        }

        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public int UpdateProcessScheduleWithRecurrencePatternOnce(ProcessScheduleDefinition ProcessScheduleDefinition, RecurrencePatternOnce RecurrencePatternOnce)
        {
            return UpdateProcessSchedule(ProcessScheduleDefinition, RecurrencePatternOnce);
        }

        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public int UpdateProcessScheduleWithRecurrencePatternWeekly(ProcessScheduleDefinition ProcessScheduleDefinition, RecurrencePatternWeekly RecurrencePatternWeekly)
        {
            return UpdateProcessSchedule(ProcessScheduleDefinition, RecurrencePatternWeekly);
        }

        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public int UpdateProcessScheduleWithRecurrencePatternYearly(ProcessScheduleDefinition ProcessScheduleDefinition, RecurrencePatternYearly RecurrencePatternYearly)
        {
            return UpdateProcessSchedule(ProcessScheduleDefinition, RecurrencePatternYearly);
        }

        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public void UpdateSchedulesStatus(ProcessScheduleInfo[] ProcessScheduleInfos)
        {
            // All entries are validated before any status changes.
            ValidateProcessScheduleRights(ProcessScheduleInfos);

            var eventBusScheduleServer = GetBaseAPIServer<SourceCode.EventBus.Scheduler.Management.Client>();
            using (eventBusScheduleServer.Connection)
            {
                foreach (var schedule in ProcessScheduleInfos)
                {
                    // Each entry's Enabled flag picks enable or disable, so one call can switch
                    // some schedules on and others off.
                    if (schedule.Enabled)
                    {
                        eventBusScheduleServer.EnableSchedule(schedule.ID);
                    }
                    else
                    {
                        eventBusScheduleServer.DisableSchedule(schedule.ID);
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the custom event in the shared cache; returns 0 when none matches.
        /// </summary>
        internal int GetCustomEventIDForSchedule(EventBusCache eventBusCache, int scheduleID)
        {
            var customEvents = eventBusCache.GetCustomEvents().Cast<SourceCode.EventBus.Management.CustomEvent>();
            return GetCustomEventIDForSchedule(scheduleID, customEvents);
        }

        /// <summary>
        /// Queries the server for events named after the schedule and owned by the scheduler
        /// service type. The value comes from the int helper below, so a missing event shows up as
        /// 0.
        /// </summary>
        internal int? GetCustomEventIDForSchedule(SourceCode.EventBus.Management.Client clientServer, int scheduleID)
        {
            var eventBusCustomEventCriteria = new SourceCode.EventBus.Management.CustomEventCriteria();
            eventBusCustomEventCriteria.AddFilterField(SourceCode.EventBus.Management.CustomEventCriteria.FilterField.EventName, scheduleID.ToString()); // The ScheduleID is stored as the custom event name
            eventBusCustomEventCriteria.AddFilterField(SourceCode.EventBus.Management.CustomEventCriteria.FilterField.ServiceTypeID, "927D90EA-EEB8-40D5-9BE1-AE4D9E2D7DA4"); // This is the service type ID for event bus scheduler.

            var customEvents = clientServer.GetCustomEvents(eventBusCustomEventCriteria).Cast<SourceCode.EventBus.Management.CustomEvent>();
            return GetCustomEventIDForSchedule(scheduleID, customEvents);
        }

        internal SourceCode.EventBus.Authoring.CustomEvent GetCustomEventWithMappings(SourceCode.EventBus.ClientAPI.EventAuthoring clientApiServer, EventBusCache eventBusCache, int scheduleID)
        {
            // A result of 0 means no event was found, and null is returned without calling the
            // authoring server.
            int customEventId = GetCustomEventIDForSchedule(eventBusCache, scheduleID);
            if (customEventId > 0)
            {
                return clientApiServer.GetCustomEventWithMappings(customEventId);
            }

            return null;
        }

        internal SourceCode.EventBus.Authoring.CustomEvent GetCustomEventWithMappings(SourceCode.EventBus.ClientAPI.EventAuthoring clientApiServer, SourceCode.EventBus.Management.Client clientServer, int scheduleID)
        {
            var customEventId = GetCustomEventIDForSchedule(clientServer, scheduleID);
            // HasValue decides here, unlike the cache overload, which tests for a positive ID.
            if (customEventId.HasValue)
            {
                return clientApiServer.GetCustomEventWithMappings(customEventId.Value);
            }

            return null;
        }

        /// <summary>
        /// Sets ProcessFullName on each schedule in place from its custom event's mappings, over
        /// one cache and one pair of connections for the whole sequence.
        /// </summary>
        internal void UpdateProcessFullNames(IEnumerable<ProcessScheduleInfo> schedules)
        {
            var eventBusManagementServer = GetBaseAPIServer<SourceCode.EventBus.Management.Client>();
            var eventBusAuthoringServer = GetBaseAPIServer<SourceCode.EventBus.ClientAPI.EventAuthoring>();

            using (eventBusManagementServer.Connection)
            using (eventBusAuthoringServer.Connection)
            {
                var eventBusCache = new EventBusCache(eventBusManagementServer);

                foreach (var schedule in schedules)
                {
                    var existingCustomEvent = GetCustomEventWithMappings(eventBusAuthoringServer, eventBusCache, schedule.ID);
                    schedule.UpdateProcessName(existingCustomEvent);
                }
            }
        }

        /// <summary>
        /// Returns the ID of the first event whose EventName equals the schedule ID as text, e.g.
        /// schedule 42 matches EventName "42". The name comparison is exact and ordinal. Returns 0
        /// for a null or empty sequence or when nothing matches.
        /// </summary>
        private int GetCustomEventIDForSchedule(int scheduleID, IEnumerable<SourceCode.EventBus.Management.CustomEvent> customEvents)
        {
            if (customEvents != null && customEvents.Count() > 0)
            {
                var customEvent = customEvents.Cast<SourceCode.EventBus.Management.CustomEvent>().Where(c => c.EventName == scheduleID.ToString()).FirstOrDefault();
                if (customEvent != null)
                {
                    return customEvent.ID;
                }
            }

            return 0;
        }

        /// <summary>
        /// Builds a full definition in four steps: fetch the schedule, attach its custom event and
        /// process name, load the process set by that name, then load the process's data fields.
        /// </summary>
        private ProcessScheduleDefinition GetProcessSchedule(int scheduleId)
        {
            var eventBusScheduleServer = GetBaseAPIServer<SourceCode.EventBus.Scheduler.ClientAPI.ScheduleAuthoring>();
            var eventBusManagementServer = GetBaseAPIServer();
            var eventBusAuthoringServer = GetBaseAPIServer<SourceCode.EventBus.ClientAPI.EventAuthoring>();
            var eventBusClientServer = GetBaseAPIServer<SourceCode.EventBus.Management.Client>();

            var workflowManagementService = new SourceCode.SmartObjects.Services.K2Management.Workflow.Management.ManagementService(BrokerBase);

            using (eventBusManagementServer.Connection)
            using (eventBusScheduleServer.Connection)
            using (eventBusAuthoringServer.Connection)
            using (eventBusClientServer.Connection)
            {
                var processScheduleInfo = ProcessScheduleInfo.Convert(eventBusManagementServer.GetSchedule(scheduleId));

                var customEvent = GetCustomEventWithMappings(eventBusAuthoringServer, eventBusClientServer, scheduleId);
                processScheduleInfo.UpdateProcessName(customEvent);

                var processSet = workflowManagementService.GetProcessSet(processScheduleInfo.ProcessFullName);
                var dataFields = workflowManagementService.GetDataFields(processSet.ProcID);
                return ProcessScheduleDefinition.Create(processScheduleInfo, customEvent, processSet, dataFields, null);
            }
        }

        /// <summary>
        /// Yields the process names a save or read would touch: the name now stored for an existing
        /// schedule (ID &gt; 0), then the incoming name if it is not blank and differs ignoring
        /// case. E.g. stored "A\B" and incoming "a\b" yield one name; incoming "C\D" yields both,
        /// so moving a schedule needs rights on both processes. As an iterator, nothing runs until
        /// enumeration, and each enumeration repeats the server calls.
        /// </summary>
        private IEnumerable<string> GetReferencedProcessFullName(ProcessScheduleInfo processScheduleInfo)
        {
            processScheduleInfo.ThrowIfNull("processScheduleInfo");

            string existingProcessFullName = null;

            if (processScheduleInfo.ID > 0)
            {
                var eventBusAuthoringServer = GetBaseAPIServer<SourceCode.EventBus.ClientAPI.EventAuthoring>();
                var eventBusClientServer = GetBaseAPIServer<SourceCode.EventBus.Management.Client>();
                var eventBusScheduleServer = GetBaseAPIServer();

                using (eventBusAuthoringServer.Connection)
                using (eventBusClientServer.Connection)
                using (eventBusScheduleServer.Connection)
                {
                    // An ID that the scheduler does not know throws instead of being treated as
                    // new.
                    var schedule = eventBusScheduleServer.GetSchedule(processScheduleInfo.ID);
                    if (schedule == null)
                    {
                        throw new Exception(Resources.ErrorScheduleNotFound);
                    }

                    var existingProcessInfo = ProcessScheduleInfo.Convert(schedule);

                    var customEvent = GetCustomEventWithMappings(eventBusAuthoringServer, eventBusClientServer, schedule.ID);
                    existingProcessInfo.UpdateProcessName(customEvent);

                    existingProcessFullName = existingProcessInfo.ProcessFullName;
                    // The connections stay open across this yield until the caller moves to the
                    // next item or stops enumerating.
                    yield return existingProcessFullName;
                }
            }

            if (!string.IsNullOrWhiteSpace(processScheduleInfo.ProcessFullName) && !processScheduleInfo.ProcessFullName.Equals(existingProcessFullName, StringComparison.InvariantCultureIgnoreCase))
            {
                yield return processScheduleInfo.ProcessFullName;
            }
        }

        private int UpdateProcessSchedule(ProcessScheduleDefinition ProcessScheduleDefinition, Recurrence Recurrence)
        {
            // A missing name is rejected before any rights check or server call.
            if (string.IsNullOrEmpty(ProcessScheduleDefinition.Name))
            {
                throw new ArgumentException(Resources.ErrorRequiredEmpty, "Name");
            }

            ValidateProcessScheduleRights(ProcessScheduleDefinition);

            var eventBusScheduleServer = GetBaseAPIServer<SourceCode.EventBus.Scheduler.ClientAPI.ScheduleAuthoring>();
            var eventBusAuthoringServer = GetBaseAPIServer<SourceCode.EventBus.ClientAPI.EventAuthoring>();
            var eventBusClientServer = GetBaseAPIServer<SourceCode.EventBus.Management.Client>();

            using (eventBusScheduleServer.Connection)
            using (eventBusAuthoringServer.Connection)
            using (eventBusClientServer.Connection)
            {
                // The schedule carries the recurrence type and pattern values of the Recurrence
                // subclass.
                var schedule = Recurrence.CreateSchedule(ProcessScheduleDefinition) as Schedule;

                // An ID of 0 means a new schedule; a positive ID updates the existing one and
                // triggers the cleanup below.
                schedule.ID = ProcessScheduleDefinition.ID;

                int customEventId = 0;
                if (schedule.ID > 0)
                {
                    customEventId = GetCustomEventIDForSchedule(eventBusClientServer, schedule.ID).Value;

                    // Delete if the recurrence pattern is once, a new schedule will be created
                    bool deleteSchedule = Recurrence.GetType() == typeof(RecurrencePatternOnce);
                    // A one-time pattern replaces the existing schedule: it is deleted and its ID
                    // reset to 0 so the save below creates a new schedule with a new ID.
                    if (deleteSchedule)
                    {
                        eventBusScheduleServer.DeleteSchedule(schedule.ID);
                        schedule.ID = 0;
                    }

                    if (customEventId > 0)
                    {
                        // On replacement the old event and all its mappings go too; otherwise only
                        // the policy mapping is removed and the event keeps its ID so the save
                        // below updates it in place.
                        if (deleteSchedule)
                        {
                            eventBusAuthoringServer.DeleteCustomEventWithMappings(customEventId);
                            customEventId = 0;
                        }
                        else
                        {
                            eventBusAuthoringServer.DeleteEventPolicyMapping(customEventId);
                        }
                    }
                }

                // UpdateSchedule returns the saved ID, which for a new schedule exists only from
                // here on. It is written back to the definition before CreateCustomEvent so the
                // event is built for the saved schedule.
                var scheduleId = eventBusScheduleServer.UpdateSchedule(schedule);
                ProcessScheduleDefinition.ID = scheduleId;

                var customEvent = ProcessScheduleDefinition.CreateCustomEvent();
                // The single policy mapping is rebuilt from the definition's data fields each
                // time, which is why any old mapping was removed first.
                customEvent.ActionPolicyMappings.Add(
                    ProcessScheduleDefinition.CreatePolicyMapping(ProcessScheduleDefinition.DataFields));

                // After a one-time recreate this is 0, so a new event is created.
                customEvent.ID = customEventId;
                eventBusAuthoringServer.UpdateCustomEvent(customEvent);

                // Callers get the possibly new schedule ID, which differs from the input when a
                // one-time schedule was recreated.
                return scheduleId;
            }
        }

        private void ValidateProcessScheduleRights(ProcessScheduleInfo processScheduleInfo)
        {
            // Every name from GetReferencedProcessFullName is checked, covering both the stored
            // and the incoming process.
            var processFullNames = GetReferencedProcessFullName(processScheduleInfo);
            processFullNames.ThrowIfNullOrEmpty("processFullNames");

            var workflowManagementServer = GetBaseAPIServer<WorkflowManagementServer>();
            using (workflowManagementServer.Connection)
            {
                foreach (var processFullName in processFullNames)
                {
                    var processSet = workflowManagementServer.GetProcSet(processFullName);

                    // A process set that is missing or has a ProcID of 0 or less counts as no
                    // access, and the message names the broker's user.
                    if (processSet == null || processSet.ProcID <= 0)
                    {
                        throw new Exception(string.Format(Resources.AccessDenied, BrokerBase.UserName));
                    }
                }
            }
        }

        private void ValidateProcessScheduleRights(int scheduleId)
        {
            // The schedule is resolved to its full definition first, so rights are checked against
            // the process it currently refers to.
            var processScheduleDefinition = GetProcessSchedule(scheduleId);
            ValidateProcessScheduleRights(processScheduleDefinition);
        }

        private void ValidateProcessScheduleRights(IEnumerable<ProcessScheduleInfo> processScheduleInfos)
        {
            // Each entry is checked in order, and the first failure stops the loop with an
            // exception.
            processScheduleInfos.ThrowIfNull("processScheduleInfos");

            foreach (var processScheduleInfo in processScheduleInfos)
            {
                ValidateProcessScheduleRights(processScheduleInfo);
            }
        }
    }
}
