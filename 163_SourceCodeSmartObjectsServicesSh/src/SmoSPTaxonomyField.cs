namespace SourceCode.SmartObjects.Services.SharePoint.Content
{
    using System;
    using System.Xml;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
    using SourceCode.SharePoint.Client;

    /// <summary>
    /// Taxonomy Field type.
    /// </summary>
    public class SmoSPTaxonomyField : SmoSPField
    {
        /// <summary>
        /// Gets or sets TermstStoreId.
        /// </summary>
        public Guid TermStoreId { get; set; }

        /// <summary>
        /// Gets or sets TermSetId
        /// </summary>
        public Guid TermSetId { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SmoSPTaxonomyField" /> class.
        /// </summary>
        /// <param name="field">Field object.</param>
        /// <param name="context">BCS Client's SP context.</param>
        /// <param name="useInternalFieldNames">Use internal field names.</param>
        public SmoSPTaxonomyField(Microsoft.SharePoint.Client.Field field,
            Context context, bool useInternalFieldNames) :
                base(field, context, useInternalFieldNames)
        {
            // Reads the schema XML at construction, so a field with no SspId property throws here.
            this.addExtendedProperties();
        }

        public void CreateValueDefinition()
        {
            this.CreateServiceDefinedDefinition(" (Value)", "_Value", "Text");
        }

        private void addExtendedProperties()
        {
            var fieldSchema = new XmlDocument();
            fieldSchema.LoadXml(this.SourceField.SchemaXml);

            // The match is on the Name node's text; the value is read from the node that follows
            // it.
            XmlNode ssIdNode = fieldSchema.SelectSingleNode("//Field/Customization/ArrayOfProperty/Property/Name[text()='SspId']");
            XmlNode termSetIdNode = fieldSchema.SelectSingleNode("//Field/Customization/ArrayOfProperty/Property/Name[text()='TermSetId']");

            // A missing SspId node gives a NullReferenceException; a missing TermSetId falls back
            // to Guid.Empty.
            this.TermStoreId = new Guid(ssIdNode.NextSibling.InnerText);
            this.TermSetId = termSetIdNode != null ? new Guid(termSetIdNode.NextSibling.InnerText) : Guid.Empty;
        }

        internal override Property CreateProperty()
        {
            var prop = base.CreateProperty();

            // The keys are lower case ("termstoreid", "termsetid"); readers of these service
            // properties must use the same case.
            prop.MetaData.ServiceProperties.Add("termstoreid", this.TermStoreId);
            prop.MetaData.ServiceProperties.Add("termsetid", this.TermSetId);

            return prop;
        }
    }
}
