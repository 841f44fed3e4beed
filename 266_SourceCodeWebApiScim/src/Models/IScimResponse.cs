/*
 * Internal contract for SCIM responses carrying a resource id and its metadata.
 */
using SourceCode.Models.Scim;
namespace SourceCode.Web.Api.Scim.Models
{
    internal interface IScimResponse
    { 
        string Id { get; set; }
        ScimMetadata Metadata { get; set; }

    }
}
