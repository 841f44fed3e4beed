namespace SourceCode.Forms.Controls.Web.Shared.Configuration.manifest
{
    /// <summary>
    /// The code section of a control manifest; IPropertyConfiguration names its folder entry.
    /// </summary>
    public class code
    {
        /// <summary>
        /// A folder of code files in the manifest's code section.
        /// </summary>
        public class folder
        {
            public string name { get; set; }
        }
    }
}
