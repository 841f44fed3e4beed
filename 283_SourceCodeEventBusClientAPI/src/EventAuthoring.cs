/*
 * Authoring calls that read, update and delete custom events and their policy mappings on the
 * event bus server. Each method passes its arguments positionally to the server class through
 * RemoteSessionCall and casts the reply.
 */
using SourceCode.EventBus.Authoring;

namespace SourceCode.EventBus.ClientAPI
{
    public class EventAuthoring : SourceCode.Hosting.Client.BaseAPI.BaseAPI
    {
        public CustomEvent GetCustomEventWithMappings(int id)
        {
            return (CustomEvent)RemoteSessionCall("SourceCode.EventBus.Server.ClientServerImplimentation", "GetCustomEventWithMappings", new object[] { id });
        }

        /// <summary>
        /// The client method name differs from the server method it invokes,
        /// UpdateCustomEventWithMappings, so renaming either side must keep this string in step.
        /// </summary>
        public int UpdateCustomEvent(CustomEvent customEvent)
        {
            return (int)RemoteSessionCall("SourceCode.EventBus.Server.ClientServerImplimentation", "UpdateCustomEventWithMappings", new object[] { customEvent });
        }

        /// <summary>
        /// Arguments are matched by position, so the policy type ID must stay after the mapping
        /// object.
        /// </summary>
        public int UpdateEventPolicyMapping(int customEventID, PolicyMapping policyMapping, int policyTypeID)
        {
            return (int)RemoteSessionCall("SourceCode.EventBus.Server.ClientServerImplimentation", "UpdateEventPolicyMapping", new object[] { customEventID, policyMapping, policyTypeID });
        }

        /// <summary>
        /// No reply is read; a failed delete is seen only as an exception.
        /// </summary>
        public void DeleteCustomEventWithMappings(int id)
        {
            RemoteSessionCall("SourceCode.EventBus.Server.ClientServerImplimentation", "DeleteCustomEventWithMappings", new object[] { id });
        }

        public void DeleteEventPolicyMapping(int id)
        {
            RemoteSessionCall("SourceCode.EventBus.Server.ClientServerImplimentation", "DeleteEventPolicyMapping", new object[] { id });
        }
    }
}
