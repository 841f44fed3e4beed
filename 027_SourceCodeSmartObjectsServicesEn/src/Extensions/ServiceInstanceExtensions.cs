namespace SourceCode.SmartObjects.Services.Endpoints.AssemblyService.Extensions
{
    using System;
    using System.Reflection;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
    using SourceCode.SmartObjects.Services.Endpoints.Common;
    using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
    using static SourceCode.SmartObjects.Services.Endpoints.Common.MethodEnums;

    public static class ServiceInstanceExtensions
    {
        /// <summary>
        /// Adds the service object of a library method. An assembly method carries the instance's
        /// decimal max value; a name met before is suffixed by default and refused when blocked.
        /// </summary>
        public static ServiceObject AddServiceObject(this ServiceInstance serviceInstance, IEndpointFormatter endpointFormatter, MethodInfo method, bool isAssemblyMethod, DuplicateNameHandler duplicateNameHandler)
        {
            string name = FormatText.SystemName(method.GetSystemName());
            if (duplicateNameHandler == DuplicateNameHandler.Block && serviceInstance.GetUniqueServiceObjectName(name) != name)
            {
                throw new InvalidOperationException(String.Format(AssemblyService.Properties.Resources.DuplicateMethodNameError, name));
            }

            return EndpointServiceObject.AddServiceObject(serviceInstance, endpointFormatter, method, isAssemblyMethod);
        }
    }
}
