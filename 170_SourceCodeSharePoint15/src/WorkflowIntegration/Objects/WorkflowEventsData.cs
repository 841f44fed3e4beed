namespace SourceCode.SharePoint15.WorkflowIntegration.Objects
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Linq;
    using SourceCode.SharePoint15.Utilities;

    /// <summary>
    /// Workflow start events
    /// </summary>
    public class WorkflowEventsData
    {
        private const string ExecutingAssembly = "SourceCode.SharePoint15.WorkflowIntegration";
        private const string ExecutingClass = "SourceCode.SharePoint15.WorkflowIntegration.Objects.WorkflowEventsData";

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkflowEventsData"/> class.
        /// </summary>
        public WorkflowEventsData()
        {
            // Starts empty so ToXml emits an empty WorkflowEventDataCollection element when there
            // are no events.
            this.WorkflowEventDataCollection = new List<WorkflowEventData>();
        }

        /// <summary>
        /// Gets or sets the sharepoint event data collection.
        /// </summary>
        /// <value>The workflow event data collection.</value>
        public ICollection<WorkflowEventData> WorkflowEventDataCollection { get; set; }

        /// <summary>
        /// To the xml.
        /// </summary>
        /// <returns>xml string</returns>
        public string ToXml()
        {
            XElement root = new XElement("WorkflowEventsData");

            try
            {
                XElement workflowEventsDataCollectionNode = new XElement("WorkflowEventDataCollection");

                foreach (WorkflowEventData eventData in this.WorkflowEventDataCollection)
                {
                    workflowEventsDataCollectionNode.Add(eventData.ToXElement());
                }

                root.Add(workflowEventsDataCollectionNode);
            }
            catch (Exception ex)
            {
                string actions = "To Xml";
                using (Logger logger = new Logger())
                {
                    logger.LogError(LogSourceTypes.K2SharePointWorkflowIntegration, ExecutingAssembly, ExecutingClass, actions, ex, string.Empty);
                }

                // Rethrown after logging, so no partial XML is returned.
                throw;
            }

            return root.ToString();
        }
    }
}
