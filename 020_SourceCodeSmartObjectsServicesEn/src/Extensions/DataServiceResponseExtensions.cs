/*
 * Pulls the entity from the first operation response of a save response, returning null when the
 * response is null or empty, is not a change operation, or does not describe an entity.
 */
using System.Data.Services.Client;
using System.Linq;

namespace SourceCode.SmartObjects.Services.Endpoints.OData.Extensions
{
    internal static class DataServiceResponseExtensions
    {
        internal static object GetEntity(this DataServiceResponse dataServiceResponse)
        {
            if (dataServiceResponse is null)
            {
                return null;
            }

            var firstResponse = dataServiceResponse.FirstOrDefault() as ChangeOperationResponse;

            // descriptor is null normally when a Create has a HasStream function attribute.
            if (firstResponse?.Descriptor is null)
            {
                return null;
            }

            // A descriptor of another kind, such as a link descriptor, also yields null.
            if (!(firstResponse.Descriptor is EntityDescriptor descriptor))
            {
                return null;
            }

            return descriptor.Entity;
        }
    }
}
