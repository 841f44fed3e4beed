/*
 * Carries the inputs, return properties, parameters, logger, context, method and service assembly
 * of a list-template call. It only forwards them to ExecutionOperationContext, passing null as the
 * base constructor's final argument, and adds no state of its own.
 */
namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPListTemplate
{
    using System.Collections.Generic;

    using SourceCode.Logging;
    using SourceCode.SharePoint15.Client;
    using SourceCode.SmartObjects.Services.ServiceSDK;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

    internal class ListTemplateOperationContext : ExecutionOperationContext
    {
        public ListTemplateOperationContext(IList<Property> inputProperties, IList<Property> returnProperties, IList<MethodParameter> parameters, ILogger logger, Context context, Method method, ServiceAssemblyBase serviceAssemblyBase)
            : base(inputProperties, returnProperties, parameters, logger, context, method, serviceAssemblyBase, null)
        {
            //// no base initialization needed
        }
    }
}
