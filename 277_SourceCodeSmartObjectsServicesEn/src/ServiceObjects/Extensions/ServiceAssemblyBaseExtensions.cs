/*
 * Records a failure on the service package. The exception's message goes first among the package's
 * messages, the earlier messages follow it, and the package is marked unsuccessful.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.Endpoints.Salesforce.ServiceObjects.Extensions
{
    internal static class ServiceAssemblyBaseExtensions
    {
        #region Internal Methods

        internal static void ErrorHandling(this ServiceAssemblyBase serviceAssembly, Exception exception)
        {
            if (serviceAssembly == null)
            {
                throw new ArgumentNullException(nameof(serviceAssembly));
            }
            if (exception == null)
            {
                throw new ArgumentNullException(nameof(exception));
            }
            var aggEx = exception as AggregateException;
            var message = exception.Message;
            // For an AggregateException with inner exceptions, only the first inner exception's
            // message is reported; the other inner exceptions are dropped.
            if (aggEx != null && aggEx.InnerExceptions != null && aggEx.InnerExceptions.Count > 0)
            {
                exception = aggEx.InnerExceptions.First();
                message = exception.Message;
            }

            //Clear existing messages and add.
            var lstMessage = new List<ServiceMessage>(serviceAssembly.ServicePackage.ServiceMessages); //copy list
            serviceAssembly.ServicePackage.ServiceMessages.Clear();
            serviceAssembly.ServicePackage.ServiceMessages.Add(message, MessageSeverity.Error);

            foreach (var item in lstMessage)
            {
                serviceAssembly.ServicePackage.ServiceMessages.Add(item);
            }
            
            serviceAssembly.ServicePackage.IsSuccessful = false;
        }
        #endregion
    }
}
