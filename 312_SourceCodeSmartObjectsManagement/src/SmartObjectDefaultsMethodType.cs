namespace SourceCode.SmartObjects.Management
{
    /// <summary>
    /// The role a method plays among a SmartObject's default methods.
    /// </summary>
    public enum SmartObjectDefaultsMethodType
    {
        Default,
        Load
    }
}
