namespace SourceCode.Models.Scim.Interfaces
{
    // Core schema is comprised of the below three schemas:
    // 1. https://tools.ietf.org/html/rfc7643#section-3
    // 2. https://tools.ietf.org/html/rfc7643#section-4.1
    // 3. ** Implicit **: https://tools.ietf.org/html/rfc7643#section-8.1
    public interface IScimCoreSchema : IScimSchematized
    {
        /// <summary>
        /// REQUIRED --- A unique identifier for a SCIM resource as defined by the service provider. 
        /// </summary>
        string Id { get; set; }

        /// <summary>
        /// OPTIONAL --- A service provider's unique identifier for the user
        /// </summary>
        string ExternalId { get; set; }

        /// <summary>
        /// OPTIONAL --- A complex attribute containing resource metadata.
        /// </summary>
        ScimMetadata Metadata { get; set; }
    }
}
