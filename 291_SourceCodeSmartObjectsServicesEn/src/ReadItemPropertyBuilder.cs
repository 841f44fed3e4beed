/*
 * At run time, fills a method's return property from the first element of a sequence returned by a
 * .NET method. It then has the service object populate the method's other return parameters.
 */
using System;
using System.Collections;
using System.Reflection;
using SourceCode.SmartObjects.Services.Endpoints.Common;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest
{
    internal class ReadItemPropertyBuilder
    {
        private readonly MethodInfo _dotNetMethod;
        private readonly IEndpointFormatter _endpointFormatter;
        private readonly ServiceObject _serviceObject;

        public ReadItemPropertyBuilder(ServiceObject serviceObject, IEndpointFormatter endpointFormatter, MethodInfo dotNetMethod)
        {            
            _serviceObject = serviceObject;
            _endpointFormatter = endpointFormatter;
            _dotNetMethod = dotNetMethod;
        }

        public void PopulateReturns(object dotNetReturnValue, Property methodReturnProperty, object[] dotNetMethodParameters)
        {
            // When the call returned null, the first return value is taken from the method's
            // parameters instead.
            object returnValue = dotNetReturnValue ?? _dotNetMethod.GetFirstReturnValue(dotNetMethodParameters);

            var collection = returnValue as IEnumerable;
            // A value that is not enumerable, an empty sequence, or a null first element all
            // return early. In those cases the property is left unset and the other return
            // parameters are not populated.
            if (collection == null)
            {
                return;
            }

            var firstItem = collection.GetFirstElement();
            if (firstItem == null)
            {
                return;
            }
            
            Type dotNetType = firstItem.GetType();
            // Simple values are stored as they are. Anything else is serialized using its runtime
            // type rather than the declared element type.
            methodReturnProperty.Value = dotNetType.IsSimpleType() ? firstItem : _endpointFormatter.Serialize(firstItem, dotNetType);
            _serviceObject.PopulateReturnParameters(_endpointFormatter, _dotNetMethod, dotNetMethodParameters, false);
        }
    }
}
