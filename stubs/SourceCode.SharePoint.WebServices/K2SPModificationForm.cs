// Stand-in: a modification form of a workflow feature, as the features web service takes it (none are built yet).
namespace SourceCode.SharePoint.WebServices
{
    public class K2SPModificationForm
    {
        public string ModificationFormName { get; set; }
    }
}
