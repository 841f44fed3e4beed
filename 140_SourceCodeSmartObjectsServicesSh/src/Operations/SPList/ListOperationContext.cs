namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPList
{
    using System.Collections.Generic;
    using SourceCode.SmartObjects.Services.ServiceSDK;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
    using SourceCode.Logging;
    using SourceCode.SharePoint15.Client;

    /// <summary>
    /// List Operation Context
    /// </summary>
    internal class ListOperationContext : ExecutionOperationContext
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ListOperationContext" /> class.
        /// </summary>
        /// <param name="inputProperties">The input properties</param>
        /// <param name="returnProperties">The return properties</param>
        /// <param name="parameters">The parameters</param>
        /// <param name="logger">The logger</param>
        /// <param name="context">The context</param>
        /// <param name="method">The method</param>
        /// <param name="serviceAssemblyBase">The service assembly base</param>
        public ListOperationContext(IList<Property> inputProperties, IList<Property> returnProperties, IList<MethodParameter> parameters, ILogger logger, Context context, Method method, ServiceAssemblyBase serviceAssemblyBase)
            : base(inputProperties, returnProperties, parameters, logger, context, method, serviceAssemblyBase, null)
        {
        }
    }
}
