namespace SourceCode.SharePoint15.WorkflowIntegration.Objects
{
    using System;
    using System.Xml.Linq;
    using ConditionalStartRules;
    using SourceCode.SharePoint15.Utilities;

    /// <summary>
    /// SharePoint field definition
    /// </summary>
    public class SharePointFieldData : SharePointField
    {
        private const string ExecutingAssembly = "SourceCode.SharePoint15";
        private const string ExecutingClass = "SourceCode.SharePoint15.WorkflowIntegration.Objects.SharePointFieldData";

        /// <summary>
        /// Parameterless constructor leaves every base field unset, for callers that fill
        /// properties afterwards.
        /// </summary>
        public SharePointFieldData()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SharePointFieldData"/> class.
        /// </summary>
        /// <param name="fieldTitle">Title of the field.</param>
        /// <param name="fieldTypeAsString">The field type as string.</param>
        /// <param name="fieldInternalName">Name of the field internal.</param>
        /// <param name="entityPropertyName">Name of the entity property.</param>
        public SharePointFieldData(string title, string fieldTitle, string fieldTypeAsString, string fieldInternalName, string entityPropertyName, string fieldSmartObjectPropertyType, bool beforeProperty)
            : base(title, fieldTitle, fieldTypeAsString, fieldInternalName, entityPropertyName, fieldSmartObjectPropertyType, beforeProperty)
        {
        }

        /// <summary>
        /// To the XML.
        /// </summary>
        /// <returns>
        /// XML string
        /// </returns>
        public new XElement ToXElement()
        {
            try
            {
                // Delegates entirely to the base; this wrapper only adds error logging.
                return base.ToXElement();
            }
            catch (Exception ex)
            {
                string actions = "ToXElement";
                using (Logger logger = new Logger())
                {
                    logger.LogError(LogSourceTypes.K2SharePointWorkflowIntegration, ExecutingAssembly, ExecutingClass, actions, ex, string.Empty);
                }

                throw;
            }
        }
    }
}
