namespace SourceCode.SharePoint.WebServices.K2SPObjects
{
    /// <summary>
    /// The base type of a list, named and numbered as SharePoint's own.
    /// </summary>
    public enum K2SPBaseType
    {
        None = -1,
        GenericList = 0,
        DocumentLibrary = 1,
        DiscussionBoard = 3,
        Survey = 4,
        Issue = 5
    }
}
