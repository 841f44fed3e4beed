using SourceCode.Logging;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPTaxonomyField
{
    /// <summary>
    /// Executable operation
    /// </summary>
    internal class TaxonomyFieldOperationContext : ExecutionOperationContext
    {
        /// <summary>
        /// Copied from the method when the context is built and later placed in the plan data by
        /// the context builder.
        /// </summary>
        public string MethodFilter { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TaxonomyFieldOperationContext" /> class.
        /// </summary>
        /// <param name="inputProperties">The input properties.</param>
        /// <param name="returnProperties">The return properties.</param>
        /// <param name="parameters">The parameters.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="context">The context.</param>
        /// <param name="method">The method.</param>
        /// <param name="serviceAssemblyBase">The service assembly base.</param>
        public TaxonomyFieldOperationContext(IList<Property> inputProperties, IList<Property> returnProperties, IList<MethodParameter> parameters, ILogger logger, Context context, Method method, ServiceAssemblyBase serviceAssemblyBase)
            :base(inputProperties, returnProperties, parameters, logger, context, method, serviceAssemblyBase)
        {
            // The method must not be null; it is read here before anything else uses it.
            MethodFilter = method.Filter;
        }
    }
}
