namespace SourceCode.SharePoint15.WorkflowIntegration.Objects
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Linq;
    using SourceCode.SharePoint15.Utilities;

    /// <summary>
    /// SharePoint field definition
    /// </summary>
    public class SharePointFields
    {
        private const string ExecutingAssembly = "SourceCode.SharePoint15";
        private const string ExecutingClass = "SourceCode.SharePoint15.WorkflowIntegration.Objects.SharePointFields";

        /// <summary>
        /// Initializes a new instance of the <see cref="SharePointFields"/> class.
        /// </summary>
        public SharePointFields()
        {
            // Starts empty so ToXml always emits a SharePointFieldsCollection element, even when
            // no fields were added.
            this.SharePointFieldsCollection = new List<SharePointFieldData>();
        }

        /// <summary>
        /// Gets or sets the SharePoint fields collection.
        /// </summary>
        /// <value>The SharePoint fields collection.</value>
        public ICollection<SharePointFieldData> SharePointFieldsCollection { get; set; }

        /// <summary>
        /// Translates sharepointfields to XML
        /// </summary>
        /// <returns>xml string of sharepoint fields</returns>
        public string ToXml()
        {
            XElement root = new XElement("SharePointFields");

            try
            {
                XElement spFieldsCollectionNode = new XElement("SharePointFieldsCollection");

                foreach (SharePointFieldData spFieldData in this.SharePointFieldsCollection)
                {
                    spFieldsCollectionNode.Add(spFieldData.ToXElement());
                }

                // The collection node is attached only after every field serialized, so a failure
                // leaves nothing half-built.
                root.Add(spFieldsCollectionNode);
            }
            catch (Exception ex)
            {
                string actions = "ToXml";
                using (Logger logger = new Logger())
                {
                    logger.LogError(LogSourceTypes.K2SharePointWorkflowIntegration, ExecutingAssembly, ExecutingClass, actions, ex, string.Empty);
                }

                // Rethrown after logging so the caller sees the original exception and stack.
                throw;
            }

            return root.ToString();
        }
    }
}
