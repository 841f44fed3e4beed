/*
 * Builds a Read method named "ReadToSerializedItem" from a REST method. Its returns are the common
 * return properties plus one property for the array form of the return type's complex type. Create
 * sets the display name and sets the endpoint type to Method.
 */
using System.Reflection;
using SourceCode.SmartObjects.Services.Endpoints.Common;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.Common.Properties;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Generator;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest
{
    internal class ReadToSerializedItemMethodBuilder : SmartObjectMethodBuilderBase
    {
        private ReadToSerializedItemMethodBuilder(MethodInfo methodInfo, IEndpointFormatter endpointFormatter) :
            base(methodInfo, endpointFormatter)
        {
        }

        public override SmartObjectMethodBuilderBase AddReturnProperties()
        {
            AddCommonReturnProperties();
            // The property's type is the array of the complex type, not the element type itself.
            AddReturnProperty(DotNetMethod.ReturnType.GetComplexType().GetArrayType());

            return this;
        }

        public static ReadToSerializedItemMethodBuilder Create(MethodInfo methodInfo, IEndpointFormatter endpointFormatter)
        {
            var builder = new ReadToSerializedItemMethodBuilder(methodInfo, endpointFormatter);
            builder
                .SetFrameworkName("ReadToSerializedItem", Common.Properties.Resources.ReadToSerializedItem_Method_DisplayName, MethodType.Read)
                .SetEndpointType(RestEndpointMethodType.Method);

            return builder;
        }
    }
}
