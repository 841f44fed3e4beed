/*
 * Holds the inputs of one app method call together with the service object it acts on. All other
 * values pass to the base execution context, which receives null as its last argument.
 */
using System.Collections.Generic;
using SourceCode.Logging;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.K2App
{
    internal class K2AppOperationContext : ExecutionOperationContext
    {
        /// <summary>
        /// Set only by the constructor; the private setter keeps it fixed afterwards.
        /// </summary>
        public ServiceObject ServiceObject { get; private set; }

        /// <summary>
        /// Note that the base constructor takes logger before context, unlike this parameter list.
        /// </summary>
        public K2AppOperationContext(ServiceObject serviceObject, IList<Property> inputProperties, IList<Property> returnProperties, IList<MethodParameter> parameters, Context context, ILogger logger, Method method, ServiceAssemblyBase serviceAssemblyBase)
            : base(inputProperties, returnProperties, parameters, logger, context, method, serviceAssemblyBase, null)
        {
            ServiceObject = serviceObject;
        }
    }
}
