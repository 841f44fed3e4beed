using SourceCode.Logging;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPSite
{
    /// <summary>
    /// Holds the context needed for site operation requests.
    /// </summary>
    internal class SiteOperationContext : ExecutionOperationContext
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SiteOperationContext"/> class.
        /// </summary>
        /// <param name="inputProperties">The input properties.</param>
        /// <param name="returnProperties">The return properties.</param>
        /// <param name="parameters">The parameters.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="context">The context.</param>
        /// <param name="method">The method.</param>
        /// <param name="serviceAssemblyBase">The service assembly base.</param>
        public SiteOperationContext(IList<Property> inputProperties, IList<Property> returnProperties, IList<MethodParameter> parameters, ILogger logger, Context context, Method method, ServiceAssemblyBase serviceAssemblyBase) : base(inputProperties, returnProperties, parameters, logger, context, method, serviceAssemblyBase, null)
        {
            // The value is read once, when the context is built, and Title has no other setter, so
            // later changes to InputProperties do not reach it. The name must match the input
            // property name exactly.
            Title = ServiceObjectHelper.GetPropertyValue("Title", InputProperties);
        }

        /// <summary>
        /// Gets the Title.
        /// </summary>
        /// <value>The title.</value>
        public string Title { get; private set; }
    }
}
