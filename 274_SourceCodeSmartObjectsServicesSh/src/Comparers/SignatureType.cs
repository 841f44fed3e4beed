namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Comparers
{
    /// <summary>
    /// Whether a signature is that of a method or of a property.
    /// </summary>
    public enum SignatureType
    {
        Method,
        Property
    }
}
