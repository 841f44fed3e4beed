using System;
using System.Collections.Generic;
using System.Data;
using SourceCode.Data;
using SourceCode.EventBus.Authoring;
using Common = SourceCode.EventBus.Common;

namespace SourceCode.EventBus.EventAdmin
{
    /// <summary>
    /// Reads and writes the custom events and their policy mappings in the event bus database,
    /// through the stored procedures of its [Eventbus] schema. Each call opens its own Dac on the
    /// "EventBusDB" connection, as ServerDAL does.
    /// </summary>
    public class Admin : IDisposable
    {
        private const string _connectionName = "EventBusDB";

        private static Dac CreateDac()
        {
            return new Dac(_connectionName);
        }

        /// <summary>
        /// Runs a procedure and returns its rows as the data/item XML of SourceCode.EventBus.Utils.Data.
        /// </summary>
        private static string GetXml(string storedProcedureName, params object[] parameters)
        {
            using (Dac dac = CreateDac())
            using (IDataReader reader = dac.ExecuteReader(storedProcedureName, parameters))
            using (DataTable table = new DataTable())
            {
                table.Load(reader);
                return Utils.Data.GetXml(table);
            }
        }

        private static object DbValue(object value)
        {
            return value ?? DBNull.Value;
        }

        #region Lists
        /// <summary>
        /// The custom events whose name or description holds the filter; those of one user, or of
        /// all users when userName is null.
        /// </summary>
        public static string GetCustomEventsPerFilter(string filter, string userName)
        {
            return GetXml("[Eventbus].[sGetCustomEvents]", "Filter", DbValue(filter), "UserName", DbValue(userName));
        }

        /// <summary>
        /// The custom events of a comma separated list of ids that pass the filter.
        /// </summary>
        public static string GetCustomEventsWithIDs(string ids, string filter)
        {
            return GetXml("[Eventbus].[sGetCustomEventsWithIDs]", "IDs", DbValue(ids), "Filter", DbValue(filter));
        }

        public static string GetDistinctEventingProcesses(string processFullName)
        {
            return GetXml("[Eventbus].[sGetDistinctEventingProcesses]", "ProcessFullName", DbValue(processFullName));
        }

        public static string GetCustomEventsByProcessFullName(string processFullName)
        {
            return GetXml("[Eventbus].[sGetCustomEventsByProcessFullName]", "ProcessFullName", DbValue(processFullName));
        }

        /// <summary>
        /// The worklist notification events whose description begins with the given
        /// "Process:folder\name": their ids and event identifiers.
        /// </summary>
        public static Dictionary<int, string> GetNotificationEventsFromDescription(string description)
        {
            var events = new Dictionary<int, string>();
            using (Dac dac = CreateDac())
            using (IDataReader reader = dac.ExecuteReader("[Eventbus].[sGetNotificationEvents]", "Description", description))
            {
                while (reader.Read())
                {
                    events[(int)reader["CustomEventID"]] = (string)reader["EventIdentifier"];
                }
            }
            return events;
        }
        #endregion

        #region Custom events with their mappings
        /// <summary>
        /// One custom event (first result set) with its policy mappings (second result set), the
        /// conditions and the actions in their order.
        /// </summary>
        public static CustomEvent GetCustomEventWithMappings(int id)
        {
            CustomEvent customEvent = null;
            using (Dac dac = CreateDac())
            using (IDataReader reader = dac.ExecuteReader("[Eventbus].[sGetCustomEvent]", "CustomEventID", id))
            {
                if (reader.Read())
                {
                    customEvent = new CustomEvent(id, (string)reader["Name"], (string)reader["Description"],
                        (string)reader["EventIdentifier"], (string)reader["EventData"], (int)reader["EventTypeID"]);
                    customEvent.SystemID = (string)reader["SystemID"];
                    customEvent.ExternalOwned = (bool)reader["ExternalOwned"];
                }
                if (customEvent == null)
                {
                    throw new ArgumentException(String.Format("Custom event {0} does not exist.", id), "id");
                }
                reader.NextResult();
                while (reader.Read())
                {
                    var policyMapping = new PolicyMapping();
                    policyMapping.ID = (int)reader["EventPolicyMappingID"];
                    policyMapping.AssemblyFullName = (string)reader["AssemblyFullName"];
                    policyMapping.AssemblyTypeName = (string)reader["AssemblyTypeName"];
                    policyMapping.MethodSignature = (string)reader["MethodSignature"];
                    policyMapping.ExecutableTypeID = (int)reader["ExecutableTypeID"];
                    policyMapping.MappingData = reader["MappingData"] as byte[];
                    if ((int)reader["PolicyTypeID"] == (int)PolicyTypeID.ConditionalPolicy)
                        customEvent.ConditionalPolicyMappings.Add(policyMapping);
                    else
                        customEvent.ActionPolicyMappings.Add(policyMapping);
                }
            }
            return customEvent;
        }

        /// <summary>
        /// The custom events a raised event starts (matched on system, event identifier and event
        /// data), each with the policy mappings the client recorder resolves.
        /// </summary>
        public static List<Common.CustomEvent> GetCustomEventsToRaise(string systemID, string eventIdentifier, string eventData)
        {
            var customEvents = new List<Common.CustomEvent>();
            using (Dac dac = CreateDac())
            using (IDataReader reader = dac.ExecuteReader("[Eventbus].[sGetCustomEventsToRaise]", "SystemID", DbValue(systemID), "EventIdentifier", DbValue(eventIdentifier), "EventData", DbValue(eventData)))
            {
                while (reader.Read())
                {
                    var customEvent = new Common.CustomEvent((int)reader["CustomEventID"]);
                    customEvent.LogID = (int)reader["LogID"];
                    customEvents.Add(customEvent);
                }
                reader.NextResult();
                while (reader.Read())
                {
                    var policyMapping = new Common.EventPolicyMapping((int)reader["EventPolicyMappingID"], (int)reader["CustomEventID"],
                        (string)reader["AssemblyFullName"], (string)reader["AssemblyTypeName"], (string)reader["MethodSignature"],
                        (int)reader["PolicyTypeID"], (int)reader["ExecutableTypeID"], reader["MappingData"] as byte[], (int)reader["LogID"]);
                    Common.CustomEvent customEvent = customEvents.Find(e => e.ID == policyMapping.CustomEventID);
                    if (policyMapping.PolicyTypeID == (int)PolicyTypeID.ConditionalPolicy)
                        customEvent.ConditionalPolicyMappings.Add(policyMapping);
                    else
                        customEvent.ActionPolicyMappings.Add(policyMapping);
                }
            }
            return customEvents;
        }

        /// <summary>
        /// Saves the custom event (a new one when its ID is 0) and replaces its policy mappings with
        /// new ones, in one transaction; returns its id.
        /// </summary>
        public int UpdateCustomEventWithMappings(CustomEvent customEvent, string userName)
        {
            int customEventID = customEvent.ID;
            using (Dac dac = CreateDac())
            {
                dac.ExecuteInTransaction(x =>
                {
                    customEventID = dac.ExecuteScalar<int>("[Eventbus].[sUpdateCustomEvent]",
                        "CustomEventID", customEvent.ID, "Name", DbValue(customEvent.Name), "Description", DbValue(customEvent.Description),
                        "SystemID", DbValue(customEvent.SystemID), "EventIdentifier", DbValue(customEvent.EventIdentifier),
                        "EventData", DbValue(customEvent.EventData), "EventTypeID", customEvent.EventTypeID,
                        "ExternalOwned", customEvent.ExternalOwned, "UserName", DbValue(userName));
                    dac.ExecuteNonQuery("[Eventbus].[sDeleteEventPolicyMappings]", "CustomEventID", customEventID);
                    foreach (PolicyMapping policyMapping in customEvent.ConditionalPolicyMappings)
                        SaveEventPolicyMapping(dac, 0, customEventID, policyMapping, (int)PolicyTypeID.ConditionalPolicy);
                    foreach (PolicyMapping policyMapping in customEvent.ActionPolicyMappings)
                        SaveEventPolicyMapping(dac, 0, customEventID, policyMapping, (int)PolicyTypeID.ActionPolicy);
                    x.Commit();
                });
            }
            return customEventID;
        }

        /// <summary>
        /// A deployed event comes from another event bus database, where its id means nothing
        /// here: it is saved as a new one.
        /// </summary>
        public int DeployCustomEvent(CustomEvent customEvent, string userName)
        {
            customEvent.ID = 0;
            return UpdateCustomEventWithMappings(customEvent, userName);
        }

        /// <summary>
        /// Saves one policy mapping of a custom event (a new one when its ID is 0); returns its id.
        /// </summary>
        public int UpdateEventPolicyMapping(int customEventID, PolicyMapping policyMapping, int policyTypeID)
        {
            using (Dac dac = CreateDac())
            {
                return SaveEventPolicyMapping(dac, policyMapping.ID, customEventID, policyMapping, policyTypeID);
            }
        }

        private static int SaveEventPolicyMapping(Dac dac, int id, int customEventID, PolicyMapping policyMapping, int policyTypeID)
        {
            return dac.ExecuteScalar<int>("[Eventbus].[sUpdateEventPolicyMapping]",
                "EventPolicyMappingID", id, "CustomEventID", customEventID,
                "AssemblyFullName", DbValue(policyMapping.AssemblyFullName), "AssemblyTypeName", DbValue(policyMapping.AssemblyTypeName),
                "MethodSignature", DbValue(policyMapping.MethodSignature), "PolicyTypeID", policyTypeID,
                "ExecutableTypeID", policyMapping.ExecutableTypeID, "MappingData", DbValue(policyMapping.MappingData));
        }

        public void DeleteCustomEventWithMappings(int id)
        {
            using (Dac dac = CreateDac())
            {
                dac.ExecuteNonQuery("[Eventbus].[sDeleteCustomEvent]", "CustomEventID", id);
            }
        }

        public void DeleteEventPolicyMapping(int id)
        {
            using (Dac dac = CreateDac())
            {
                dac.ExecuteNonQuery("[Eventbus].[sDeleteEventPolicyMapping]", "EventPolicyMappingID", id);
            }
        }

        /// <summary>
        /// Deletes the notification event of a system with that event identifier and event data.
        /// </summary>
        public void DeleteCustomEventForNotification(string systemID, string eventIdentifier, string eventData)
        {
            using (Dac dac = CreateDac())
            {
                dac.ExecuteNonQuery("[Eventbus].[sDeleteCustomEventForNotification]", "SystemID", systemID, "EventIdentifier", eventIdentifier, "EventData", eventData);
            }
        }

        /// <summary>
        /// Makes a logged version of a custom event its current one; false when none was changed.
        /// </summary>
        public bool ChangeCustomEventVersion(int logCustomEventID, string userName)
        {
            using (Dac dac = CreateDac())
            {
                return dac.ExecuteNonQuery("[Eventbus].[sChangeCustomEventVersion]", "LogCustomEventID", logCustomEventID, "UserName", DbValue(userName)) > 0;
            }
        }
        #endregion

        public void Dispose()
        {
        }
    }
}
