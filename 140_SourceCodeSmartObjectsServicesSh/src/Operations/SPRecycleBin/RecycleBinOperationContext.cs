/*
 * Carries the inputs, returns, parameters, logger, client context, method and service assembly of
 * one recycle bin call into ExecutionOperationContext, passing null as its final base argument,
 * and reads the Title input once while being built.
 */
namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPRecycleBin
{
    using System.Collections.Generic;
    using Extensions.ServiceSDK;
    using Logging;
    using SourceCode.SmartObjects.Services.ServiceSDK;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
    using SourceCode.SharePoint15.Client;

    internal class RecycleBinOperationContext : ExecutionOperationContext
    {
        public string Title { get; private set; }

        public RecycleBinOperationContext(IList<Property> inputProperties,
            IList<Property> returnProperties,
            IList<MethodParameter> parameters,
            ILogger logger,
            Context context,
            Method method,
            ServiceAssemblyBase serviceAssemblyBase) : base(inputProperties, returnProperties,
                                                            parameters, logger, context,
                                                            method, serviceAssemblyBase, null)
        {
            // Title is captured as a string at construction, so a later change to a value in
            // InputProperties is not reflected in it.
            Title = SharePoint15.Common.ServiceObjectHelper.GetPropertyValue("Title", InputProperties);
        }
    }
}
