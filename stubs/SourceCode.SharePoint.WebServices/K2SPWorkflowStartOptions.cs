// Stand-in: how a workflow association may be started, as the workflow associations web service takes it.
namespace SourceCode.SharePoint.WebServices
{
    public class K2SPWorkflowStartOptions
    {
        public bool AllowStartManually { get; set; }
        public bool RequireManageListPermission { get; set; }
        public bool AllowStartOnCreate { get; set; }
        public bool AllowStartOnChange { get; set; }
        public bool AllowStartOnMajorCheckIn { get; set; }
    }
}
