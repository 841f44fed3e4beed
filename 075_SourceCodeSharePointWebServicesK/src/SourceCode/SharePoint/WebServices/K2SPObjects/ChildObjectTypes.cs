namespace SourceCode.SharePoint.WebServices.K2SPObjects
{
    /// <summary>
    /// Which child objects a list item is read with; None and False read the item alone.
    /// </summary>
    public enum ChildObjectTypes
    {
        None = 0,
        False = 1,
        True = 2
    }
}
