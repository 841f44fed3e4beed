using System.Collections.Generic;
using SourceCode.Logging;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using  SourceCode.SharePoint15.Client;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPRole
{
    internal class RoleOperationContext : ExecutionOperationContext
    {
        /// <summary>
        /// Constructor of object context class.
        /// </summary>
        /// <param name="inputProperties">Input properties of the parent smartobject method.</param>
        /// <param name="returnProperties">Return properties of the parent smartobject method.</param>
        /// <param name="parameters">Input Parameters</param>
        /// <param name="logger">Logger instance to be used for logging.</param>
        /// <param name="context">SharePoint Client Context</param>
        /// <param name="method">SharePoint Reader method</param>
        /// <param name="serviceAssemblyBase">Service Assembly Base method</param>
        public RoleOperationContext(IList<Property> inputProperties, IList<Property> returnProperties, IList<MethodParameter> parameters, ILogger logger, Context context, Method method, ServiceAssemblyBase serviceAssemblyBase)
            : base(inputProperties, returnProperties, parameters, logger, context, method, serviceAssemblyBase, null)
        {
        }

	}
}
