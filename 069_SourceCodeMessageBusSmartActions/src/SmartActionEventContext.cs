using SourceCode.Workflow.Client;
using System;

namespace SourceCode.MessageBus.SmartActions
{
    /// <summary>
    /// Per-message context handed to every registered smart action handler. The listener fills the
    /// internal setters before any handler runs.
    /// </summary>
    public class SmartActionEventContext : ListenerContext
    {
        public SmartActionEventContext(ListenerContext info) : base(info) { }
        // Summary:
        //     Gets the extended information of the Smart Action email.
        public SmartActionExtendedInformation ExtendedInformation { get; internal set; }
        /// <summary>
        /// Set from the inverted extended information. The listener passes it with every reply it
        /// sends.
        /// </summary>
        public MessageExtendedInformation ReplyExtendedInformation { get; internal set; }

        // Summary:
        //     Gets the user's Workflow connection.
        public Connection WorkflowConnection { get; internal set; }
        // Summary:
        //     Gets the opened worklist item for the matching serial number.
        public WorklistItem WorklistItem { get; internal set; }
        // Summary:
        //     Gets or sets the outcome parameter, which is typically the first value in the
        //     subject line of the Smart Action email.
        public object OutcomeParameter { get; set; }
    }
}
