/*
 * Assembles a SiteCollectionOperationContext from the logger, input and return properties,
 * parameters, client context, method and service assembly held by ExecutionContextBuilderBase.
 * Each call to Create builds a fresh context and replaces Result with a one-item list holding it,
 * so Result reflects only the latest call.
 */
using System.Collections.Generic;
using SourceCode.Logging;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.Hosting.Server.Interfaces;
using Cnv = SourceCode.SmartObjects.Services.SharePoint.Operations.SPSiteCollection;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPSiteCollection.Builders
{
    using Common = SourceCode.SmartObjects.Services.SharePoint15.Common;
	/// <summary>
	/// Execution Context Builder for Write Context
	/// </summary>
	public class SiteCollectionOperationContextBuilder : ExecutionContextBuilderBase, IOperationContextBuilder<IOperationContext>
	{
		/// <summary>
		/// List of Results
		/// </summary>
		public IList<IOperationContext> Result { get; private set; }
		/// <summary>
		/// Constructor
		/// </summary>
		public SiteCollectionOperationContextBuilder(ILogger logger, IServiceMarshalling serviceMarshalling, ISecurityManager securityManager, ServiceAssemblyBase serviceAssemblyBase)
			: base(logger, serviceMarshalling, securityManager, serviceAssemblyBase)
		{
		}
		/// <summary>
		/// Creates the site collection operation context
		/// </summary>
		public IOperationContext Create()
		{
			// Arguments are passed in the order the SiteCollectionOperationContext constructor
			// takes them, using the base builder's values as they are when Create runs.
			var siteCollectionOperationContext = new SiteCollectionOperationContext(InputProperties, ReturnProperties, Parameters, Logger, Context, Method, ServiceAssemblyBase);
			Result = new List<IOperationContext>() { siteCollectionOperationContext };
			return siteCollectionOperationContext;
		}
	}
}
