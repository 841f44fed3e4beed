/*
 * Carries the input properties, return properties, parameters, client context, logger, method and
 * service assembly for one SPEvent call. It adds nothing to ExecutionOperationContext.
 */
using System.Collections.Generic;
using SourceCode.Logging;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.ServiceBroker;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPEvent
{
    /// <summary>
    /// Class used for SPEvent operations which require context of execution.
    /// </summary>
    internal class EventOperationContext : ExecutionOperationContext
    {
        #region Constructors

        /// <summary>
        /// Passes every argument straight to the base; the base takes the logger before the
        /// context, the reverse of this signature's order.
        /// </summary>
        public EventOperationContext(
            IList<Property> inputProperties,
            IList<Property> returnProperties,
            IList<MethodParameter> parameters,
            Context context,
            ILogger logger,
            Method method,
            ServiceAssemblyBase serviceAssemblyBase) : base(inputProperties, returnProperties, parameters, logger, context, method, serviceAssemblyBase)
        {
        }

        #endregion
    }
}
