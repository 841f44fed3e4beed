/*
 * Adds a property to a service object and returns that same object, so calls can be chained, as
 * DescribeSchema in ServiceServiceObject does.
 */
using SourceCode.SmartObjects.Services.Common.Extensions;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Extensions;

namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Extensions
{
    internal static class ServiceObjectExtensions
    {
        public static ServiceObject AddSoProperty(this ServiceObject serviceObject, string name, string displayName = null, string description = null, SoType type = SoType.Text)
        {
            serviceObject.CheckNull(nameof(serviceObject));
            name.CheckString(nameof(name));

            // Fallbacks cascade: AddSoProperty("X") uses "X" as the name, display name and
            // description, with the Text type.
            displayName = displayName ?? name;
            description = description ?? displayName;

            serviceObject.AddProperty(name, displayName, type, description);

            return serviceObject;
        }
    }
}
