namespace SourceCode.SmartObjects.Management
{
    /// <summary>
    /// The type of a SmartObject method, as its definition names it.
    /// </summary>
    public enum MethodInfoType
    {
        Read,
        Create,
        Update,
        Delete,
        List,
        Execute
    }
}
