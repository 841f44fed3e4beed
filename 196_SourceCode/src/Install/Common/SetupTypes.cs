namespace SourceCode.Install.Common
{
    /// <summary>
    /// How a component joins an install, read from a product's setupType attribute.
    /// </summary>
    public enum SetupTypes
    {
        Undefined,
        Mandatory,
        Custom
    }
}
