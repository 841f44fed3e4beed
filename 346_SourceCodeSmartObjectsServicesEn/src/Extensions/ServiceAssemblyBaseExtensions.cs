using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.Endpoints.Common.Extensions
{
    /// <summary>
    /// Provides the class ServiceAssemblyBaseExtensions with some useful extension methods.
    /// </summary>
    public static class ServiceAssemblyBaseExtensions
    {
        /// <summary> 
        /// Routes an exception into the service error message, because messages are not sent to the server when the exception is thrown. Use to properly notify the server of errors. 
        /// </summary> 
        /// <param name="exception">An Exception instance that represents the raised exception.</param> 
        public static void ErrorHandling(this ServiceAssemblyBase serviceAssembly, Exception exception)
        {
            // The exception message goes first and the earlier messages are added back after it,
            // so the error comes first in the list.
            var exceptionMessage = serviceAssembly.Service.GenerateExceptionMessage(exception);
            var existingMessages = new List<ServiceMessage>(serviceAssembly.ServicePackage.ServiceMessages);
            serviceAssembly.ServicePackage.ServiceMessages.Clear();
            serviceAssembly.ServicePackage.ServiceMessages.Add(exceptionMessage, MessageSeverity.Error, exception.ToString());
            foreach (var message in existingMessages)
                serviceAssembly.ServicePackage.ServiceMessages.Add(message);
            // Reporting failure through IsSuccessful lets the server see the error without the
            // exception being thrown.
            serviceAssembly.ServicePackage.IsSuccessful = false;
        }

        /// <summary>
        /// Sets the HTTP header response property value for the specified service assembly.
        /// </summary>
        /// <param name="serviceAssemblyBase">The service assembly base.</param>
        /// <param name="endpointFormatter">The endpoint formatter.</param>
        /// <param name="httpHeaders">The HTTP headers.</param>
        public static void SetHttpHeaderResponsePropertyValue(this ServiceAssemblyBase serviceAssemblyBase, IEndpointFormatter endpointFormatter, IEnumerable<HttpHeader> httpHeaders)
        {
            // Every missing input is a silent no-op, since headers are optional output.
            if (httpHeaders == null || serviceAssemblyBase == null || endpointFormatter == null)
                return;

            var serviceObject = serviceAssemblyBase.Service.ServiceObjects[0];
            if (serviceObject == null)
                return;

            var httpHeadersProperty = serviceObject.GetProperty(EndpointPropertyType.HttpHeaders);
            if (httpHeadersProperty == null)
                return;

            // The service object and method are taken from index zero only; other objects and
            // methods are never updated.
            var method = serviceAssemblyBase.Service.ServiceObjects[0].Methods[0];
            if (method == null || !method.ReturnProperties.Contains(httpHeadersProperty.Name))
                return;

            var headers = httpHeaders.ToArray();
            // An empty header list leaves the table unchanged rather than writing an empty
            // serialized array.
            if (headers.Length == 0)
                return;

            var serializedHeaders = endpointFormatter.Serialize(headers, headers.GetType());

            // The headers are written only into the first row of an existing column; no row or
            // column is ever created here.
            if (serviceAssemblyBase.ServicePackage.ResultTable != null
                && serviceAssemblyBase.ServicePackage.ResultTable.Rows.Count > 0
                && serviceAssemblyBase.ServicePackage.ResultTable.Columns.Contains(httpHeadersProperty.Name))
            {
                serviceAssemblyBase.ServicePackage.ResultTable.Rows[0][httpHeadersProperty.Name] = serializedHeaders;
            }
        }
    }
}
