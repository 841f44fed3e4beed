/*
 * Wraps the execution state for a taxonomy search operation by passing the inputs, return
 * properties, parameters, logger, context, method and service assembly unchanged to
 * ExecutionOperationContext, and adds no behaviour of its own.
 */
using SourceCode.Logging;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPTaxonomy
{
    /// <summary>
    /// SP taxonomy search operation context class
    /// </summary>
    class TaxonomyOperationContext : ExecutionOperationContext
    {
        /// <summary>
        /// The last base constructor argument is always null, so this context supplies no value for
        /// that slot.
        /// </summary>
        public TaxonomyOperationContext(IList<Property> inputProperties, IList<Property> returnProperties, IList<MethodParameter> parameters, ILogger logger,
            Context context, Method method, ServiceAssemblyBase serviceAssemblyBase)
            : base(inputProperties, returnProperties, parameters, logger, context, method, serviceAssemblyBase, null)
        {
        }
    }
}
