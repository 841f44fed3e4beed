namespace SourceCode.Workspace.OOBReports
{
    /// <summary>
    /// What the report viewer shows and where from: the report, the site's folders of its images,
    /// scripts and styles, the host server whose SmartObjects hold the report's data, the workflow
    /// server, and the credentials of a forms user.
    /// </summary>
    public class K2ReportViewerConfiguration
    {
        public string ReportID { get; set; }

        public string ReportLocation { get; set; }

        public string ImagePath { get; set; }

        public string JavaScriptPath { get; set; }

        public string TaskListJavaScriptPath { get; set; }

        public string CSSPath { get; set; }

        public string HostServer { get; set; }

        public int HostServerPort { get; set; }

        public string WorkFlowServer { get; set; }

        public int WorkFlowServerPort { get; set; }

        public string AuthMode { get; set; }

        public string SecurityLabel { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }
    }
}
