namespace SourceCode.Workflow.Common.SharePoint.Search
{
    /// <summary>
    /// The searches a SharePoint search event runs; the name is written into the event's settings.
    /// </summary>
    public enum ActionType
    {
        RetrieveListItems,
        Search,
        SearchListNames,
        SearchListType
    }
}
