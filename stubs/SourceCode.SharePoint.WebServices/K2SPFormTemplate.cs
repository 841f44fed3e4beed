// Stand-in: an InfoPath form template of the site's forms services, as the forms services web
// service (_vti_bin/K2SPFormsServices.asmx) lists it.
namespace SourceCode.SharePoint.WebServices
{
    public class K2SPFormTemplate
    {
        public string Name { get; set; }

        public string DisplayName { get; set; }

        public string Description { get; set; }

        public string FormId { get; set; }

        public bool WorkflowEnabled { get; set; }
    }
}
