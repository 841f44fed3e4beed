using System;
using System.Collections;
using System.Collections.Generic;
using SourceCode.EventBus.Authoring;
using SourceCode.EventBus.Common;
using SourceCode.EventBus.EventAdmin;
using SourceCode.EventBus.Interfaces.Utils;
using SourceCode.EventBus.Mapping;
using SourceCode.EventBus.Server;
using SourceCode.MessageBus.Configuration;
using static SourceCode.EventBus.Utils.Config;
using CustomEvent = SourceCode.EventBus.Common.CustomEvent;

namespace SourceCode.EventBus.ClientRecorder
{
    /// <summary>
    /// Records a raised event: each custom event it starts is resolved against the event's context
    /// data, saved as a custom event instance and handed to the event bus server, which runs its
    /// policies.
    /// </summary>
    public class Event
    {
        /// <summary>
        /// The workflow context value that the workflow's context resolver gives for a property.
        /// </summary>
        private const string WorkflowContextRuntimeData = "<Resolver id=\"2EF2EECE-C347-480a-BAC4-81ADF8872B26\" tc=\"18\" canRead=\"True\">{0}</Resolver>";

        /// <param name="contextData">What the policies' inputs are resolved from.</param>
        /// <param name="providerID">The system raising the event.</param>
        /// <param name="eventName">The custom events' event identifier.</param>
        /// <param name="data">The custom events' event data.</param>
        public void RaiseEvent(object contextData, string providerID, string eventName, string data)
        {
            foreach (CustomEvent customEvent in Admin.GetCustomEventsToRaise(providerID, eventName, data))
            {
                var resolvedCustomEvent = new ResolvedCustomEvent();
                resolvedCustomEvent.CustomEventID = customEvent.ID;
                resolvedCustomEvent.CustomEventInstanceGuid = Guid.NewGuid();
                resolvedCustomEvent.LogID = customEvent.LogID;
                Resolve(contextData, customEvent.ConditionalPolicyMappings, resolvedCustomEvent.ConditionResolvedPolicyMapping);
                Resolve(contextData, customEvent.ActionPolicyMappings, resolvedCustomEvent.ActionResolvedPolicyMapping);

                int customEventInstanceID = ServerDAL.SaveEventInstance(resolvedCustomEvent);
                if (customEventInstanceID == 0)
                {
                    throw new Exception("Unable to save event instance to database.");
                }
                Message.Send(this, customEventInstanceID);
            }
        }

        /// <summary>
        /// A mapping saved without mapping data is the default mail notification.
        /// </summary>
        private static void Resolve(object contextData, IEnumerable eventPolicyMappings, List<ResolvedPolicyMapping> resolved)
        {
            foreach (EventPolicyMapping eventPolicyMapping in eventPolicyMappings)
            {
                Mapper mapper = Mapping.Serialization.DeSerialize(eventPolicyMapping.Data);
                if (mapper == null)
                {
                    mapper = new Mapper();
                    mapper.Inputs = GetDefaultMailNotificationPolicyMapping(MessageBusConfigurationSectionGroup.Instance.System.EnableListeners).InputMappings;
                }

                ResolvedPolicyMapping resolvedPolicyMapping = Resolver.ResolveEventPolicy(ref contextData, mapper, eventPolicyMapping);
                resolvedPolicyMapping.ID = eventPolicyMapping.ID;
                resolvedPolicyMapping.AssemblyFullName = eventPolicyMapping.AssemblyFullName;
                resolvedPolicyMapping.AssemblyTypeName = eventPolicyMapping.AssemblyTypeName;
                resolvedPolicyMapping.MethodSignature = eventPolicyMapping.MethodSignature;
                resolvedPolicyMapping.PolicyTypeID = eventPolicyMapping.PolicyTypeID;
                resolvedPolicyMapping.ExecutableTypeID = eventPolicyMapping.ExecutableTypeID;
                resolvedPolicyMapping.LogID = eventPolicyMapping.LogID;
                resolved.Add(resolvedPolicyMapping);
            }
        }

        /// <summary>
        /// The configured mail policy, sending a worklist item to its destinations: the link to the
        /// item, and with the message bus listeners on, the standard actions one can reply with and
        /// the serial number the reply is matched on. An empty "from" is the configured sender.
        /// </summary>
        public static PolicyMapping GetDefaultMailNotificationPolicyMapping(bool enableListeners)
        {
            var policyMapping = new PolicyMapping();
            policyMapping.AssemblyFullName = EventBusConfiguration.MailAssembly;
            policyMapping.AssemblyTypeName = EventBusConfiguration.MailAssemblyType;
            policyMapping.MethodSignature = EventBusConfiguration.MailMethodSignature;
            policyMapping.ExecutableTypeID = (int)MethodExecutableType.Mail;

            policyMapping.InputMappings.Add(Input("to", "System.String", true, "", "WorkFlowItemContextEventDestinations"));
            policyMapping.InputMappings.Add(Input("from", "System.String", true, "", Value("")));
            policyMapping.InputMappings.Add(Input("cc", "System.String", false, "", Value("")));
            policyMapping.InputMappings.Add(Input("bcc", "System.String", false, "", Value("")));
            policyMapping.InputMappings.Add(Input("subject", "System.String", true, "{0}: {1}", "WorkFlowItemContextProcessFullName", "ActivityInstanceName"));
            if (enableListeners)
                policyMapping.InputMappings.Add(Input("body", "System.String", true, "<p><a href=\"{0}\">Open the worklist item</a></p><p>Or reply with one of these actions:</p>{1}<p>SN={2}</p>",
                    "WorkFlowItemContextData", "WorklistStandardActionsHtml", "WorklistItemSerialNumber"));
            else
                policyMapping.InputMappings.Add(Input("body", "System.String", true, "<p><a href=\"{0}\">Open the worklist item</a></p>", "WorkFlowItemContextData"));
            policyMapping.InputMappings.Add(Input("isHtml", "System.Boolean", true, "", Value("true")));
            policyMapping.InputMappings.Add(Input("attachments", "System.String", false, "", Value("")));
            return policyMapping;
        }

        private static string Value(string value)
        {
            return new ValueTypeDataProvider { Value = value }.GetGetRuntimeData();
        }

        /// <summary>
        /// Each part is runtime data, or the name of a workflow context property.
        /// </summary>
        private static InputMapping Input(string name, string type, bool isRequired, string format, params string[] parts)
        {
            var sourceField = new SourceField();
            sourceField.DesignFormating = format;
            foreach (string part in parts)
            {
                var sourceFieldPart = new SourceFieldPart();
                sourceFieldPart.DisplayName = name;
                sourceFieldPart.RuntimeData = part.StartsWith("<") ? part : String.Format(WorkflowContextRuntimeData, part);
                sourceField.SourceFieldParts.Add(sourceFieldPart);
            }
            return new InputMapping(new PolicyField(name, type, false, type != "System.String", isRequired), sourceField);
        }
    }
}
