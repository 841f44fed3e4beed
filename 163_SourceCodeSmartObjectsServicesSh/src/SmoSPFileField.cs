namespace SourceCode.SmartObjects.Services.SharePoint.Content
{
    using Microsoft.SharePoint.Client;
    using SourceCode.SharePoint.Client;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

    /// <summary>
    /// SmartObject Property for a SharePoint File and contains property attributes as individual properties
    /// </summary>
    public class SmoSPFileField : SmoSPField
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SmoSPFileField"/> class.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <param name="context">The SharePoint context.</param>
        /// <param name="list">The list.</param>
        /// <param name="useInternalFieldNames">[true] if internal field names are to be used; otherwise use display names</param>
        public SmoSPFileField(Field field, Context context, List list, bool useInternalFieldNames)
            : base(field, context, useInternalFieldNames)
        {
            // A null list is treated as a document library, so the display title is "Document".
            if (list == null || list.BaseType == BaseType.DocumentLibrary)
            {
                this.Title = this.UseInternalFieldNames ? field.InternalName : "Document";
            }
            else
            {
                this.Title = this.UseInternalFieldNames ? field.InternalName : "File";
            }
        }

        /// <summary>
        /// Creates a file name definition.
        /// </summary>
        public void CreateFileNameDefinition()
        {
            // The instance is renamed to LinkFilename. StaticName and InternalName are set
            // together so the duplicate check in SmoSPFields matches it.
            this.StaticName = this.InternalName = SmoSPFixedFields.LINKFILENAME_INTERNALNAME;
            this.Title = this.UseInternalFieldNames ? SmoSPFixedFields.LINKFILENAME_INTERNALNAME : "Name";

            // Always ReadWrite
            this.ReadOnly = false;
            // The name column is never required by default. Callers for folder content types set
            // Required afterwards.
            this.Required = false;

            // Always a service define field
            this.ServiceDefined = true;

            // Exposed as plain text whatever type the source field has.
            this.TypeAsString = SPFieldType.Text;
        }
    }
}
