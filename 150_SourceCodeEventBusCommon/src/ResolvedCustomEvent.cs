/*
 * Pairs a custom event ID, an instance GUID and a log ID with lists of condition and action
 * ResolvedPolicyMapping entries, both created empty by the constructor.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.EventBus.Common
{
    [System.Serializable]
    public class ResolvedCustomEvent
    {
        public int CustomEventID = 0;
        public Guid CustomEventInstanceGuid;
        public int LogID = 0;

        public List<ResolvedPolicyMapping> ConditionResolvedPolicyMapping;
        public List<ResolvedPolicyMapping> ActionResolvedPolicyMapping;

        public ResolvedCustomEvent()
        {
            ConditionResolvedPolicyMapping = new List<ResolvedPolicyMapping>();
            ActionResolvedPolicyMapping = new List<ResolvedPolicyMapping>();
        }
    }
}
