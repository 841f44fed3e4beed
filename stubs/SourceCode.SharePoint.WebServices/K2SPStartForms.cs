// Stand-in: the association and instantiation forms of a workflow feature, as the features web service takes them.
namespace SourceCode.SharePoint.WebServices
{
    public class K2SPStartForms
    {
        public SPFormTypes FormsType { get; set; }
        public string AssociationFormName { get; set; }
        public string AssociationFormURN { get; set; }
        public string AssociationFormPath { get; set; }
        public string AssociationFormASCXPage { get; set; }
        public string AssociationFormASPXPage { get; set; }
        public string AssociationFormAssembly { get; set; }
        public int AssociationFormDefaultPage { get; set; }
        public PageTypes AssociationFormPageType { get; set; }
        public string InstantiationFormName { get; set; }
        public string InstantiationFormURN { get; set; }
        public string InstantiationFormPath { get; set; }
        public string InstantiationFormASCXPage { get; set; }
        public string InstantiationFormASPXPage { get; set; }
        public string InstantiationFormAssembly { get; set; }
        public int InstantiationFormDefaultPage { get; set; }
        public PageTypes InstantiationFormPageType { get; set; }
    }
}
