namespace SourceCode.SmartObjects.Services.SharePoint.Content
{
    using Microsoft.SharePoint.Client;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
    using SpClient = SourceCode.SharePoint.Client;

    /// <summary>
    /// Lookup Field type.
    /// </summary>
    internal class SmoSPLookupField : SmoSPField
    {
        /// <summary>
        /// Gets or sets the LookupField.
        /// </summary>
        public string LookupField { get; set; }

        /// <summary>
        /// Gets or sets the LookupList.
        /// </summary>
        public string LookupList { get; set; }

        /// <summary>
        /// Gets or sets the PrimaryFieldId.
        /// </summary>
        public string PrimaryFieldId { get; set; }

        /// <summary>
        /// Gets or sets the IsDependentLookup.
        /// </summary>
        public string IsDependentLookup { get; set; }

        /// <summary>
        /// Indicates if the field is a relationship behavior field.
        /// </summary>
        public bool IsRelationship { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SmoSPLookupField" /> class.
        /// </summary>
        /// <param name="field">Field object.</param>
        /// <param name="context">BCS Client's SP context.</param>
        /// <param name="useInternalFieldNames">Use internal field names.</param>
        public SmoSPLookupField(Field field, SpClient.Context context, bool useInternalFieldNames)
            : base(field, context, useInternalFieldNames)
        {
            this.addExtendedProperties();
        }

        /// <summary>
        /// Create value definition.
        /// </summary>
        public void CreateValueDefinition()
        {
            this.CreateServiceDefinedDefinition(" (Value)", "_Value", "Text");
            // Queries the server again each time this is called, after the constructor has already
            // loaded the settings.
            this.addExtendedProperties();
        }

        /// <summary>
        /// Create a Property object.
        /// </summary>
        /// <returns>Returns a <see cref="Property"/> object.</returns>.
        internal override Property CreateProperty()
        {
            Property prop = base.CreateProperty();
            // Only IsRelationship is added as a service property; the other lookup settings stay
            // on this object.
            prop.MetaData.ServiceProperties.Add("IsRelationship", this.IsRelationship);
            return prop;
        }

        /// <summary>
        /// Loads the lookup settings of the field.
        /// </summary>
        private void addExtendedProperties()
        {
            // The cast yields null if the field is not a FieldLookup, and the Load call would then
            // fail.
            var lookupField = this.SourceField as FieldLookup;

            // All four values are loaded in one round trip; reading them before ExecuteQuery would
            // throw because they are not yet initialized.
            this.SourceField.Context.Load(lookupField, field => field.IsRelationship, field => field.LookupField, field => field.LookupList, field => field.PrimaryFieldId);
            this.SourceField.Context.ExecuteQuery();

            this.IsRelationship = lookupField.IsRelationship;
            this.LookupField = lookupField.LookupField;

            this.LookupList = lookupField.LookupList;

            this.PrimaryFieldId = lookupField.PrimaryFieldId;
        }
    }
}
