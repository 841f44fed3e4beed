namespace SourceCode.SharePoint15.WorkflowIntegration.Objects
{
    using System;
    using System.Reflection;
    using System.Xml.Linq;
    using SourceCode.SharePoint15.Utilities;

    /// <summary>
    /// Workflow event data
    /// </summary>
    public class WorkflowEventData
    {
        private static readonly string ExecutingAssembly = Assembly.GetExecutingAssembly().FullName;
        private static readonly string ExecutingClass = typeof(WorkflowEventData).FullName;

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkflowEventData"/> class.
        /// </summary>
        /// <param name="eventType">Event ID.</param>
        /// <param name="workflowId">Workflow ID</param>
        /// <param name="conditionalStartRule">Workflow Condititon Start Rule.</param>
        public WorkflowEventData(int eventType, Guid workflowId, string conditionalStartRule)
        {
            this.EventType = eventType;
            this.WorkflowId = workflowId;
            // Null, empty or whitespace rules leave ConditionalStartRule null, and ToXElement then
            // omits it.
            if (!string.IsNullOrWhiteSpace(conditionalStartRule))
            {
                // Invalid XML throws here from the constructor, before the object exists.
                this.ConditionalStartRule = XElement.Parse(conditionalStartRule);
            }
        }

        /// <summary>
        /// Gets or sets the event type.
        /// </summary>
        /// <value>The SharePoint event type.</value>
        public int EventType { get; set; }

        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>The workflow id.</value>
        public Guid WorkflowId { get; set; }

        /// <summary>
        /// Gets or sets the Conditional Start Rule.
        /// </summary>
        /// <value>The Conditional Start Rule.</value>
        public XElement ConditionalStartRule { get; set; }

        /// <summary>
        /// Translates current object to XElement.
        /// </summary>
        /// <returns>XML Element</returns>
        public XElement ToXElement()
        {
            XElement workflowEventData = new XElement("WorkflowEvent");

            try
            {
                XAttribute eventType = new XAttribute("EventType", this.EventType);
                // WorkflowId is written as a child element using the Guid's default string form.
                XElement workflowId = new XElement("WorkflowId", this.WorkflowId);

                workflowEventData.Add(eventType);
                workflowEventData.Add(workflowId);

                if (this.ConditionalStartRule != null)
                {
                    // LINQ to XML clones an element that already has a parent, so serializing
                    // twice never moves the stored rule out of this object.
                    workflowEventData.Add(this.ConditionalStartRule);
                }
            }
            catch (Exception ex)
            {
                string actions = "To XElement";
                using (Logger logger = new Logger())
                {
                    logger.LogError(LogSourceTypes.K2SharePointWorkflowIntegration, ExecutingAssembly, ExecutingClass, actions, ex, string.Empty);
                }

                throw;
            }

            return workflowEventData;
        }

        /// <summary>
        /// To the XML.
        /// </summary>
        /// <returns>Xml string</returns>
        public string ToXml()
        {
            return this.ToXElement().ToString();
        }
    }
}
