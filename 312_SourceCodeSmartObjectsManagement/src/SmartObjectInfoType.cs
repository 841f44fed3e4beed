namespace SourceCode.SmartObjects.Management
{
    /// <summary>
    /// A kind a SmartObject is marked with, as listed in the types of its definition.
    /// </summary>
    public enum SmartObjectInfoType
    {
        User,
        System,
        Composite,
        InlineLookup,
        LookupDynamic,
        // Asked for by the web designer's forms framework when it lists the SmartObjects with their metadata.
        IncludeMetadata
    }
}
