using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPTaxonomy.Builders
{
    /// <summary>
    /// Creates an instance of an TaxonomyOperationContext.
    /// </summary>
    public class TaxonomyOperationContextBuilder : ExecutionContextBuilderBase, IOperationContextBuilder<IOperationContext>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TaxonomyOperationContextBuilder" /> class.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="serviceMarshalling">The service marshalling.</param>
        /// <param name="securityManager">The security manager.</param>
        /// <param name="serviceAssemblyBase">The service assembly base.</param>
        public TaxonomyOperationContextBuilder(ILogger logger, IServiceMarshalling serviceMarshalling, ISecurityManager securityManager, ServiceAssemblyBase serviceAssemblyBase)
            : base(logger, serviceMarshalling, securityManager, serviceAssemblyBase)
        {
        }

        /// <summary>
        /// Creates an instance of an IOperationContext.
        /// </summary>
        /// <returns>
        /// A TaxonomyOperationContext instance.
        /// </returns>
        public IOperationContext Create()
        {
            // All seven values come from the base builder and are passed in the order the
            // constructor expects them.
            IOperationContext opCtx = new TaxonomyOperationContext(InputProperties, ReturnProperties, Parameters, Logger, Context, Method, ServiceAssemblyBase);
            // Each call replaces Result with a new one-item list; an earlier context is no longer
            // listed after a second call.
            Result = new List<IOperationContext>() { opCtx };

            // The same instance is returned and stored in Result, so a change made through one is
            // seen through the other.
            return opCtx;
        }

        /// <summary>
        /// The result
        /// </summary>
        public IList<IOperationContext> Result { get; private set; }
    }
}
