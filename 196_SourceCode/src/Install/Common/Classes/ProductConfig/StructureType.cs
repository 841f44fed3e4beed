namespace SourceCode.Install.Common.Classes.ProductConfig
{
    /// <summary>
    /// The layout of the product's databases, read from a data structure's type attribute.
    /// </summary>
    public enum StructureType
    {
        Unknown,
        Clean,
        Consolidated,
        Legacy,
        LegacyV2,
        Azure,
        Empty,
        CustomDatabase,
        K2,
        Lite
    }
}
