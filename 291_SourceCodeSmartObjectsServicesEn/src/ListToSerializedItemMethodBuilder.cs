/*
 * Builds an extra List-type method named "ListToSerializedItem" from the same REST method. It has
 * one return property built from the complex type of the method's return type. Instances come only
 * from Create, which also sets the display name and sets the endpoint type to Method.
 */
using System.Reflection;
using SourceCode.SmartObjects.Services.Endpoints.Common;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.Common.Properties;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Generator;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest
{
    internal class ListToSerializedItemMethodBuilder : SmartObjectMethodBuilderBase
    {
        private ListToSerializedItemMethodBuilder(MethodInfo methodInfo, IEndpointFormatter endpointFormatter) : base(methodInfo, endpointFormatter)
        {
        }

        public override SmartObjectMethodBuilderBase AddReturnProperties()
        {                        
            // Exactly one return property is added, for the complex type found in the return type.
            // No common return properties are added here, unlike the scalar and
            // ReadToSerializedItem builders.
            AddReturnProperty(DotNetMethod.ReturnType.GetComplexType());
            return this;
        }

        public static ListToSerializedItemMethodBuilder Create(MethodInfo methodInfo, IEndpointFormatter endpointFormatter)
        {
            var builder = new ListToSerializedItemMethodBuilder(methodInfo, endpointFormatter);

            builder.SetFrameworkName("ListToSerializedItem", Common.Properties.Resources.ListToSerializedItem_Method_DisplayName, MethodType.List)
                   .SetEndpointType(RestEndpointMethodType.Method);

            return builder;
        }
    }
}
