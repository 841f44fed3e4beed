namespace SourceCode.SmartObjects.Management
{
    /// <summary>
    /// Which name of a SmartObject a search runs against; sent to the server by name.
    /// </summary>
    public enum SearchProperty
    {
        SystemName,
        DisplayName
    }
}
