/*
 * Keeps type information in a service-SDK metadata property bag. AddResolvedType writes the type's
 * qualified name under "typeFullName", and GetResolvedType reads it back through the endpoint
 * formatter. AddLinkedServiceObject uses that resolved type to link the metadata to a service
 * object with the same display name. AddResolvedType must therefore run on a metadata before
 * either of the other two.
 */
namespace SourceCode.SmartObjects.Services.Endpoints.Common.Extensions
{
    using System;
    using GatewayTypes = SourceCode.SmartObjects.Services.ServiceSDK.Types;
    using GatewayObjects = SourceCode.SmartObjects.Services.ServiceSDK.Objects;

    public static class MetaDataExtensions
    {
        public static void AddLinkedServiceObject(this GatewayObjects.MetaData metadata,
            GatewayObjects.ServiceInstance serviceInstance,
            IEndpointFormatter endpointFormatter)
        {
            Type type = metadata.GetResolvedType(endpointFormatter);
            Type underlying = type.GetComplexType();
            bool isArray = type.IsArrayOrEnumerable();

            // The test short-circuits, so AddSerializationObject runs only when the type is not an
            // array or enumerable of a simple type.
            if ((underlying.IsSimpleType() && isArray) || underlying.AddSerializationObject(endpointFormatter))
            {
                GatewayObjects.ServiceObject serviceObject =
                    serviceInstance.ServiceObjects.GetOnDisplayName(underlying.GetDisplayName());

                // Nothing is recorded when no service object has the matching display name.
                if (serviceObject != null)
                {
                    metadata.ServiceProperties.Add("serviceobject", serviceObject.Name);
                    // The flag is stored as lowercase "true" or "false".
                    metadata.ServiceProperties.Add("isarray", isArray.ToString().ToLower());
                }
            }
        }

        public static void AddResolvedType(
            this GatewayObjects.MetaData metaData,
            IEndpointFormatter endpointFormatter,
            Type type)
        {
            metaData.ServiceProperties.Add("typeFullName", type.GetQualifiedName(endpointFormatter));
        }

        public static Type GetResolvedType(this GatewayObjects.MetaData metaData, IEndpointFormatter endpointFormatter)
        {
            string typeFullName = metaData.ServiceProperties["typeFullName"] as string;
            return endpointFormatter.GetResolvedType(typeFullName);
        }
    }
}
