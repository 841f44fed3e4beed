using System;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Images;
using SourceCode.Workflow.Design;

namespace SourceCode.Workflow.Authoring
{
    /// <summary>
    /// A client event
    /// </summary>
    [K2Image(typeof(DefaultClientEventImage))]
    public class ClientEvent : Event
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ClientEvent"/> class.
        /// </summary>
        public ClientEvent()
        {
            // The base EventItem is set to a ClientEventItem, so the typed EventItem property
            // below returns it instead of null.
            base.EventItem = new ClientEventItem();

            Type = EventTypes.Client;

            // The default succeeding rule is created with Code as the extender output type.
            this.SucceedingRule = new DefaultEventSucceedingRule(ExtenderOutputType.Code);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the event item.
        /// </summary>
        /// <value>The event item.</value>
        public ClientEventItem EventItem
        {
            get { return base.EventItem as ClientEventItem; }
            set { base.EventItem = value; }
        }

        #endregion
    }
}
