using Newtonsoft.Json;



namespace SourceCode.BeltaTia.TemplateCaching
{
    /// <summary>
    /// Class that keeps track of Aspx page content and it's md5 hash.
    /// </summary>
    public class TemplateFileItem
    {
        /// <summary>
        /// Gets or sets the content (full html of the rendered aspx page)
        /// </summary>
        
        public string Content { get; set; }

        /// <summary>
        /// Gets or sets the md5 hash of the aspx file, which will help us re-render the aspx. 
        /// This is necessary, because the content of an aspx may include culturized rendered files (As in Control Data Source Wizard, where there are configurations based on selected Environment Fields)
        /// </summary>

        public string Md5Hash { get; set; }

       
    }

}
