// The part's strings class, in no part: written from the names its pages read, over src/Resources.resx.
namespace SourceCode.WebDesigner.Designer.Events.WDE
{
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("SourceCode.WebDesigner.Designer.Events.WDE.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static string ContentControlName { get { return ResourceManager.GetString("ContentControlName"); } }
        internal static string ContentFieldExists { get { return ResourceManager.GetString("ContentFieldExists"); } }
        internal static string ContentTypeLabel { get { return ResourceManager.GetString("ContentTypeLabel"); } }
        internal static string ConvertDocumentPage1HelperText { get { return ResourceManager.GetString("ConvertDocumentPage1HelperText"); } }
        internal static string ConvertMultipleDocumentsPage1HelperText { get { return ResourceManager.GetString("ConvertMultipleDocumentsPage1HelperText"); } }
        internal static string ConvertMultipleDocumentsPage1HelperText1 { get { return ResourceManager.GetString("ConvertMultipleDocumentsPage1HelperText1"); } }
        internal static string CreateDocumentPage1HelperText { get { return ResourceManager.GetString("CreateDocumentPage1HelperText"); } }
        internal static string CreateFileInvalidCharsNameMessage { get { return ResourceManager.GetString("CreateFileInvalidCharsNameMessage"); } }
        internal static string Document { get { return ResourceManager.GetString("Document"); } }
        internal static string DocumentContentTypeInvalidChar { get { return ResourceManager.GetString("DocumentContentTypeInvalidChar"); } }
        internal static string DocumentReferenceName { get { return ResourceManager.GetString("DocumentReferenceName"); } }
        internal static string DocumentsHeading { get { return ResourceManager.GetString("DocumentsHeading"); } }
        internal static string DuplicateStepNamesNotAllowed { get { return ResourceManager.GetString("DuplicateStepNamesNotAllowed"); } }
        internal static string FileName { get { return ResourceManager.GetString("FileName"); } }
        internal static string From { get { return ResourceManager.GetString("From"); } }
        internal static string Into { get { return ResourceManager.GetString("Into"); } }
        internal static string List { get { return ResourceManager.GetString("List"); } }
        internal static string ListItem { get { return ResourceManager.GetString("ListItem"); } }
        internal static string MessageRequiredField { get { return ResourceManager.GetString("MessageRequiredField"); } }
        internal static string No { get { return ResourceManager.GetString("No"); } }
        internal static string OutputLocation { get { return ResourceManager.GetString("OutputLocation"); } }
        internal static string OutputLocationError { get { return ResourceManager.GetString("OutputLocationError"); } }
        internal static string PleaseSelect { get { return ResourceManager.GetString("PleaseSelect"); } }
        internal static string ReferencedDocument { get { return ResourceManager.GetString("ReferencedDocument"); } }
        internal static string SaveAs { get { return ResourceManager.GetString("SaveAs"); } }
        internal static string SelectCurrentDocumentContentField { get { return ResourceManager.GetString("SelectCurrentDocumentContentField"); } }
        internal static string SelectListMessage { get { return ResourceManager.GetString("SelectListMessage"); } }
        internal static string SelectSharePointLibrary { get { return ResourceManager.GetString("SelectSharePointLibrary"); } }
        internal static string SelectSharePointSite { get { return ResourceManager.GetString("SelectSharePointSite"); } }
        internal static string SharePointSiteUrl { get { return ResourceManager.GetString("SharePointSiteUrl"); } }
        internal static string SitesHeading { get { return ResourceManager.GetString("SitesHeading"); } }
        internal static string SpecifySharePointUrl { get { return ResourceManager.GetString("SpecifySharePointUrl"); } }
        internal static string Text { get { return ResourceManager.GetString("Text"); } }
        internal static string UpdateDocumentContentControlPage1HelperText { get { return ResourceManager.GetString("UpdateDocumentContentControlPage1HelperText"); } }
        internal static string UpdateDocumentnoItemsToUpdate { get { return ResourceManager.GetString("UpdateDocumentnoItemsToUpdate"); } }
        internal static string UpdateFields { get { return ResourceManager.GetString("UpdateFields"); } }
        internal static string WizardHeadingInputLocation { get { return ResourceManager.GetString("WizardHeadingInputLocation"); } }
        internal static string WizardHeadingOutputLocation { get { return ResourceManager.GetString("WizardHeadingOutputLocation"); } }
        internal static string WizardStepHeading { get { return ResourceManager.GetString("WizardStepHeading"); } }
        internal static string Yes { get { return ResourceManager.GetString("Yes"); } }
    }
}
