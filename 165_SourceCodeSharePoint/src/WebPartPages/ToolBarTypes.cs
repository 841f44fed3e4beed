namespace SourceCode.SharePoint.WebPartPages
{
    /// <summary>
    /// How much of the tool bar a list view shows.
    /// </summary>
    public enum ToolBarTypes
    {
        None,
        Full
    }
}
