/*
 * Operation context for site collection operations that adds nothing of its own: every constructor
 * argument is passed unchanged to ExecutionOperationContext, so all state and behaviour come from
 * that base class.
 */
using System.Collections.Generic;
using SourceCode.Logging;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPSiteCollection
{
    internal class SiteCollectionOperationContext : ExecutionOperationContext
    {
        public SiteCollectionOperationContext(IList<Property> inputProperties,
            IList<Property> returnProperties,
            IList<MethodParameter> parameters,
            ILogger logger,
            Context context,
            Method method,
            ServiceAssemblyBase serviceAssemblyBase)
            : base(inputProperties, returnProperties, parameters, logger, context, method, serviceAssemblyBase)
        {
        }
    }
}
