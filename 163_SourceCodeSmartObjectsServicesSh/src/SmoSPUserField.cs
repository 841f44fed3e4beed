namespace SourceCode.SmartObjects.Services.SharePoint.Content
{
    using Microsoft.SharePoint.Client;
    using SourceCode.SharePoint.Client;

    /// <summary>
    /// SmartObject Property for a SharePoint User field.
    /// </summary>
    public class SmoSPUserField : SmoSPField
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SmoSPUserField"/> class.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <param name="context">The SharePoint context.</param>
        /// <param name="useInternalFieldNames">[true] if internal field names are to be used; otherwise use display names</param>
        public SmoSPUserField(Field field, Context context, bool useInternalFieldNames)
            : base(field, context, useInternalFieldNames)
        {
        }

        /// <summary>
        /// Creates a user value definition.
        /// </summary>
        public void CreateValueDefinition()
        {
            // Adds a companion text column whose title gets the suffix " (Value)" and whose name
            // gets the suffix "_Value", for example "AssignedTo" becomes "AssignedTo_Value".
            this.CreateServiceDefinedDefinition(" (Value)", "_Value", SPFieldType.Text);
        }
    }
}
