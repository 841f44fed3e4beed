namespace SourceCode.Forms.Controls.Web
{
    /// <summary>
    /// This class is passed into the template resolver.
    /// It contains the paths to search, the user theme etc
    /// so this class is the light weight version of a
    /// HTML context
    /// </summary>
    public class TemplateContext
    {        
        /// <summary>
        /// Physical application root. The resolver searches its Styles folder.
        /// </summary>
        public string Path
        {
            get;
            set;
        }

        /// <summary>
        /// Folder name under Styles\Themes that holds the current theme's templates.
        /// </summary>
        public string Theme
        {
            get;
            set;
        }
    }
}
