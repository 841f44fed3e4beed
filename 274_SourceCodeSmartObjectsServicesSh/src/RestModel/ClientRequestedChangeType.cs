namespace SourceCode.SmartObjects.Services.SharePoint.Integration.RestModel
{
    /// <summary>
    /// The item changes a change query asks SharePoint for.
    /// </summary>
    public enum ClientRequestedChangeType
    {
        Add,
        Updated,
        AddedOrUpdated
    }
}
