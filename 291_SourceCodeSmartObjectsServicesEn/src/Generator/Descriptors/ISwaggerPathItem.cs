namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Generator.Descriptors
{
    /// <summary>
    /// The operations of one path of a descriptor, Swagger 2 or OpenAPI 3.
    /// </summary>
    public interface ISwaggerPathItem
    {
    }
}
