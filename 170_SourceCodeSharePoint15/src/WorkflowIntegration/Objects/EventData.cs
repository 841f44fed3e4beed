namespace SourceCode.SharePoint15.WorkflowIntegration.Objects
{
    using System;
    using System.Reflection;
    using System.Xml.Linq;
    using SourceCode.SharePoint15.Utilities;

    /// <summary>
    /// SharePoint event definition
    /// </summary>
    public class EventData
    {
        /// <summary>
        /// Resolved once per type from the loaded assembly, unlike sibling classes that hard-code
        /// these strings.
        /// </summary>
        private static readonly string ExecutingAssembly = Assembly.GetExecutingAssembly().FullName;
        private static readonly string ExecutingClass = typeof(EventData).FullName;

        /// <summary>
        /// Initializes a new instance of the <see cref="EventData"/> class.
        /// </summary>
        /// <param name="id">Event ID.</param>
        /// <param name="name">Parameter name.</param>
        /// <param name="description">event description.</param>
        public EventData(int id, string name, string description)
        {
            this.Id = id;
            this.Name = name;
            this.Description = description;
        }

        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>The parameter id.</value>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The parameter name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The parameter description.</value>
        public string Description { get; set; }

        /// <summary>
        /// Translates current object to XElement.
        /// </summary>
        /// <returns>XML Element</returns>
        public XElement ToXElement()
        {
            XElement eventData = new XElement("Event");

            try
            {
                // Id is written as an attribute while Name and Description are child elements;
                // readers of this XML depend on that shape.
                XAttribute id = new XAttribute("Id", this.Id);
                XElement name = new XElement("Name", this.Name);
                // A null Description yields an empty Description element rather than omitting it.
                XElement description = new XElement("Description", this.Description);

                eventData.Add(id);
                eventData.Add(name);
                eventData.Add(description);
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

            return eventData;
        }

        /// <summary>
        /// To the XML.
        /// </summary>
        /// <returns>Xml string</returns>
        public string ToXml()
        {
            // Any failure is already logged inside ToXElement, so it is not logged again here.
            return this.ToXElement().ToString();
        }
    }
}
