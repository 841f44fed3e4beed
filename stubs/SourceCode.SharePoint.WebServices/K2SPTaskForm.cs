// Stand-in: a task form of a workflow feature, as the features web service takes it.
namespace SourceCode.SharePoint.WebServices
{
    public class K2SPTaskForm
    {
        public SPFormTypes FormType { get; set; }
        public int TaskType { get; set; }
        public string TaskFormName { get; set; }
        public string TaskFormURN { get; set; }
        public string TaskFormPage { get; set; }
        public string TaskFormAssemblyName { get; set; }
        public int TaskFormDefaultPage { get; set; }
        public string TaskContentTypeID { get; set; }
        public PageTypes PageType { get; set; }
    }
}
