namespace SourceCode.SmartObjects.Services.DocuSign.Data.Templates
{
    /// <summary>
    /// Full template record; adds only the user who last changed it to the shared template fields.
    /// </summary>
    public class TemplateDefinition : Template
    {
        /// <summary>
        /// Gets or sets the user that last modified the template.
        /// </summary>
        public UserBase LastModifiedBy { get; set; }
    }
}
