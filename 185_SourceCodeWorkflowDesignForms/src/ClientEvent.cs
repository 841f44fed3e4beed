using System;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Authoring.Design;

namespace SourceCode.Workflow.Design.Forms
{
    /// <summary>
    /// Client Event
    /// </summary>
    [SourceCode.Framework.Design.K2ImageAttribute(typeof(SourceCode.Workflow.Design.Forms.Resources.ClientEventImage))]
    public class ClientEvent : SourceCode.Workflow.Authoring.Event
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ClientEvent"/> class.
        /// </summary>
        public ClientEvent()
        {
            // The item is set before anything else so that ClientEventItem, which casts EventItem,
            // returns this instance rather than null.
            EventItem = new ClientEventItem();
            Type = EventTypes.Client;

            // the default behaviour for client events
            SucceedingRule = new DefaultEventSucceedingRule(ExtenderOutputType.Code);
        }

        /// <summary>
        /// Gets or sets the client event item.
        /// </summary>
        /// <value>The client event item.</value>
        public ClientEventItem ClientEventItem { get { return EventItem as ClientEventItem; } private set { EventItem = value; } }
    }
}
