namespace SourceCode.SmartObjects.Services.SharePoint.Integration.SFGeneration.Interfaces
{
    /// <summary>
    /// A list content type that forms are generated for.
    /// </summary>
    public interface ISFContentType
    {
        string Id { get; set; }

        string Name { get; set; }

        string MethodName { get; set; }

        bool IsDefault { get; set; }
    }
}
