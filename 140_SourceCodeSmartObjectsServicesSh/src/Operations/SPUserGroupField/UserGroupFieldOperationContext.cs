/*
 * Holds the per-call state for user and group field operations. It passes the property lists,
 * parameters, logger, context, method and service assembly to ExecutionOperationContext with null
 * as the last argument, and also keeps the method's filter and a service marshalling instance.
 */
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPUserGroupField
{
    internal class UserGroupFieldOperationContext : ExecutionOperationContext
    {
        /// <summary>
        /// Copied from method.Filter when the object is built; later changes to the method are not
        /// reflected here.
        /// </summary>
        public string MethodFilter { get; set; }

        /// <summary>
        /// The private setter means only the constructor assigns this value.
        /// </summary>
        public IServiceMarshalling ServiceMarshalling { get; private set; }

        public UserGroupFieldOperationContext(IList<Property> inputProperties,
                                            IList<Property> returnProperties,
                                            IList<MethodParameter> parameters,
                                            ILogger logger,
                                            Context context,
                                            Method method,
                                            ServiceAssemblyBase serviceAssemblyBase,
                                            IServiceMarshalling serviceMarshalling)
            : base(inputProperties,
                   returnProperties,
                   parameters,
                   logger,
                   context,
                   method,
                   serviceAssemblyBase,
                   null)
        {
            // The method's Filter is read here, so method must not be null.
            MethodFilter = method.Filter;
            ServiceMarshalling = serviceMarshalling;
        }
    }
}
