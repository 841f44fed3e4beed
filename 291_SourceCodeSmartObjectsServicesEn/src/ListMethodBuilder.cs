/*
 * Builds the SmartObject List method for a REST method that returns a sequence. Its return
 * properties describe a single element of the sequence rather than the collection. Create sets the
 * endpoint type to Method.
 */
using System;
using System.Reflection;
using SourceCode.SmartObjects.Services.Endpoints.Common;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.Common.Properties;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Generator;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest
{
    internal class ListMethodBuilder : SmartObjectMethodBuilderBase
    {
        private ListMethodBuilder(MethodInfo methodInfo, IEndpointFormatter endpointFormatter) :
            base(methodInfo, endpointFormatter)
        {
        }

        public override SmartObjectMethodBuilderBase AddReturnProperties()
        {
            // If our method returns a enumerable sequence ...
            Type elementType = DotNetMethod.ReturnType.GetArrayOrEnumerableElementType();
            // The element type reported for the array or enumerable return type is used. For
            // example, a method returning Order[] gets properties for Order.
            AddReturnProperties(elementType);

            return this;
        }

        /// <summary>
        /// Takes the concrete JSON formatter, while the private constructor accepts any
        /// IEndpointFormatter.
        /// </summary>
        public static ListMethodBuilder Create(MethodInfo methodInfo, JsonSerializerEndpointFormatter endpointFormatter)
        {
            var builder = new ListMethodBuilder(methodInfo, endpointFormatter);
            builder.SetEndpointType(RestEndpointMethodType.Method);

            return builder;
        }
    }
}
