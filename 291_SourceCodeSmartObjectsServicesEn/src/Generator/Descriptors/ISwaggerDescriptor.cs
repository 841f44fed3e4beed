namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Generator.Descriptors
{
    /// <summary>
    /// A service descriptor, Swagger 2 or OpenAPI 3, that the assembly builder and the endpoints factory take.
    /// </summary>
    public interface ISwaggerDescriptor
    {
    }
}
