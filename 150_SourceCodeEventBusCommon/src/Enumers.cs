/*
 * Groups the integer codes used for event types, executable and policy types, event and mapping
 * statuses, queuing and list kinds, plus three fixed system identifier strings.
 */
using System;

namespace SourceCode.EventBus.Common
{
    /// <summary>
    /// Summary description for Enumers.
    /// </summary>
    public static class Enumerators
    {
        public enum EventType
        {
            Default = 1
            , Worklist_Item_Notification = 2
            , Custom_Notification = 3
            , Scheduled_Event = 4
        }

        public enum ExecutableType
        {
            Assembly = 2
        }

        public enum PolicyType
        {
            Conditional = 1
            , Action = 2
            , Exception = 3
        }

        /// <summary>
        /// Event statuses and EventPolicyMappingStatus values do not overlap: 1, 2, 3, 8 and 10
        /// here, 4 to 7 and 9 below, so together they cover 1 to 10.
        /// </summary>
        public enum EventStatus
        {
            Success = 1
            , Failed = 2
            , Processing = 3
            , Repaired = 8
            , ConditionFalse = 10
        }

        public enum EventPolicyMappingStatus
        {
            Success = 4
            , Failed = 5
            , Processing = 6
            , Not_Executed = 7
            , Repaired = 9
        }

        public enum EventQueuingType
        {
            Internal = 0
            , External = 1
        }

        public enum ListType
        {
            List = 0
            , EventIdentifier = 1
            , EventData = 2
        }
    }

    [Serializable]
    public static class SystemIDLookup
    {
        /// <summary>
        /// These are plain strings, so casing counts in ordinal comparisons: the scheduler value is
        /// upper case, the other two lower case.
        /// </summary>
        public const string WorkflowSystemID = "bc76ec99-6acd-4e9a-8dd8-db05b6be30ee";
        public const string SmartObjectSystemID = "61012dd2-ebfd-4dde-8639-340befc0f974";
        public const string EventbusSchedulerSystemID = "927D90EA-EEB8-40D5-9BE1-AE4D9E2D7DA4";
    }
}
