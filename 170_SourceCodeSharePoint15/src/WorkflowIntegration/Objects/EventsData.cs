namespace SourceCode.SharePoint15.WorkflowIntegration.Objects
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Linq;
    using SourceCode.SharePoint15.Utilities;

    /// <summary>
    /// Workflow details and events
    /// </summary>
    public class EventsData
    {
        private const string ExecutingAssembly = "SourceCode.SharePoint15.WorkflowIntegration";
        private const string ExecutingClass = "SourceCode.SharePoint15.WorkflowIntegration.Objects.EventsData";

        /// <summary>
        /// Initializes a new instance of the <see cref="EventsData"/> class.
        /// </summary>
        public EventsData()
        {
            // Starts empty rather than null, so ToXml can iterate without a null check when
            // nothing was added.
            this.EventDataCollection = new List<EventData>();
        }

        /// <summary>
        /// Gets or sets the event data collection.
        /// </summary>
        /// <value>The SmartObject event data collection.</value>
        public ICollection<EventData> EventDataCollection { get; set; }

        /// <summary>
        /// To the state of the xml.
        /// </summary>
        /// <returns>xml string</returns>
        public string ToXml()
        {
            // The root is created outside the try so it exists even if building a child element
            // fails; any failure is still rethrown.
            XElement root = new XElement("EventsData");

            try
            {
                XElement eventsDataCollectionNode = new XElement("EventDataCollection");

                // An empty collection still yields an empty EventDataCollection element under the
                // root.
                foreach (EventData eventData in this.EventDataCollection)
                {
                    eventsDataCollectionNode.Add(eventData.ToXElement());
                }

                root.Add(eventsDataCollectionNode);
            }
            catch (Exception ex)
            {
                string actions = "To Xml";
                using (Logger logger = new Logger())
                {
                    logger.LogError(LogSourceTypes.K2SharePointWorkflowIntegration, ExecutingAssembly, ExecutingClass, actions, ex, string.Empty);
                }

                // Rethrow after logging, so callers never get a partial XML string.
                throw;
            }

            return root.ToString();
        }
    }
}
