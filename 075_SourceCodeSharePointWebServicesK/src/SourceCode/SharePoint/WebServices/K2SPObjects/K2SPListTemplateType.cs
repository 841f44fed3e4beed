namespace SourceCode.SharePoint.WebServices.K2SPObjects
{
    /// <summary>
    /// The template a list is made from, named and numbered as SharePoint's own.
    /// </summary>
    public enum K2SPListTemplateType
    {
        none = -1,
        GenericList = 100,
        DocumentLibrary = 101,
        PageLibrary = 850
    }
}
