namespace Resources
{
    /// <summary>
    /// The site's global resources (WebWorkflow.resx beside this file): the texts of the start page and the download
    /// page.
    /// </summary>
    internal class WebWorkflow
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("Resources.WebWorkflow", typeof(WebWorkflow).Assembly);
                return resourceMan;
            }
        }

        internal static string msg_Navigate
        {
            get { return ResourceManager.GetString("msg_Navigate"); }
        }

        internal static string Download_Parameter_Exception
        {
            get { return ResourceManager.GetString("Download_Parameter_Exception"); }
        }
    }
}
