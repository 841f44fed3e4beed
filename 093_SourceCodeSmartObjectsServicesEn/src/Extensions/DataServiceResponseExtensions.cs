/*
 * Extracts the entity from a save response. It looks only at the first operation response and
 * returns the entity when that response is a ChangeOperationResponse holding an EntityDescriptor.
 * A null response and any other case return null.
 */
namespace SourceCode.SmartObjects.Services.Endpoints.ODataV4.Extensions
{
    using Microsoft.OData.Client;
    using System.Linq;

    internal static class DataServiceResponseExtensions
    {
        internal static object GetEntity(this DataServiceResponse dataServiceResponse)
        {
            if (dataServiceResponse == null)
            {
                return null;
            }

            var changeOperationResponse = dataServiceResponse.FirstOrDefault() as ChangeOperationResponse;

            if (changeOperationResponse == null || changeOperationResponse.Descriptor == null)
            {
                return null;
            }

            var entityDescriptor = changeOperationResponse.Descriptor as EntityDescriptor;

            if (entityDescriptor == null)
            {
                return null;
            }

            return entityDescriptor.Entity;
        }
    }
}
