/*
 * Execution context for user operations. It adds no members and always passes null as the
 * execution plan, which can later be set through the inherited public ExecutionPlan setter.
 */
namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPUser
{
    using System.Collections.Generic;
    using SourceCode.Logging;
    using SourceCode.SharePoint15.Client;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

    internal class UserOperationContext : ExecutionOperationContext
    {
        public UserOperationContext(IList<Property> inputProperties, IList<Property> returnProperties, IList<MethodParameter> parameters, ILogger logger, Context context, Method method, ServiceSDK.ServiceAssemblyBase serviceAssemblyBase) : base(inputProperties, returnProperties, parameters, logger, context, method, serviceAssemblyBase, null)
        {
        }
    }
}
