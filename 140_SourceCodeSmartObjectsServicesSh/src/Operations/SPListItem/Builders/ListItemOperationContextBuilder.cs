/*
 * Builds a list-item operation context for a SmartObject method call and attaches an execution
 * plan to it. Create makes the context from the builder's inherited input properties, return
 * properties, parameters, logger, client context, method and service assembly, then copies its
 * paging, filter, field, ordering, site and list values into a dynamic bag. That bag, with the
 * service's Dynamic setting and a folder-expression check on the filter, feeds an execution plan
 * locator keyed by method name. The finished context becomes the only entry of Result and is
 * returned.
 */
using System;
using System.Collections.Generic;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SharePoint15.Client;
using SourceCode.Logging;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint.Locators;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using RuntimeMethod = SourceCode.SmartObjects.Services.ServiceSDK.Objects.Method;
using Property = SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Executors;
using System.Dynamic;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Builders
{
	#region Class

	/// <summary>
	///     List Item Operation Context Builder
	/// </summary>
	public class ListItemOperationContextBuilder
		: ExecutionContextBuilderBase, IOperationContextBuilder<IOperationContext>
	{
		#region Properties

		/// <summary>
		///     Result
		/// </summary>
		public IList<IOperationContext> Result { get; private set; }

		#endregion Properties

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ListItemOperationContextBuilder"/> class.
		/// </summary>
		/// <param name="logger">Logger</param>
		/// <param name="serviceMarshalling">Service Marshalling</param>
		/// <param name="securityManager">Security Manager</param>
		/// <param name="serviceAssemblyBase">Service Assembly Base</param>
		public ListItemOperationContextBuilder(
			ILogger logger,
			IServiceMarshalling serviceMarshalling,
			ISecurityManager securityManager,
			ServiceAssemblyBase serviceAssemblyBase)
			: base(logger, serviceMarshalling, securityManager, serviceAssemblyBase)
		{
			// The check runs after the base constructor, so ServiceObject must already be set by
			// then; otherwise construction fails with a NullReferenceException.
			if (ServiceObject == null)
				throw new NullReferenceException("ServiceObject is null");
		}

		#endregion Constructors

		#region Methods

		/// <summary>
		///     Create Operation Context
		/// </summary>
		/// <returns>Instance of <see cref="IOperationContext" />.</returns>
		public IOperationContext Create()
		{
			var context = new ListItemOperationContext(InputProperties, ReturnProperties, Parameters, Logger, Context, Method, ServiceAssemblyBase);

			// Additional Context Properties
			dynamic additionalContext = new ExpandoObject();
			// The ExpandoObject only gets the members assigned here, so the plan context can read
			// just these values.
			additionalContext.PageNumber = context.PageNumber;
			additionalContext.PageSize = context.PageSize;
			additionalContext.MethodFilter = context.MethodFilter;
			additionalContext.QueryFields = context.QueryFields;
			additionalContext.OrderBy = context.OrderBy;
			additionalContext.RelativeSiteUrl = context.RelativeSiteUrl;
			additionalContext.ListName = context.ListName;
			// IsLibrary is true only when BaseTemplate equals 101; any other value gives false.
			additionalContext.IsLibrary = context.BaseTemplate == 101;
			additionalContext.ReturnProperties = ReturnProperties;
			additionalContext.Parameters = Parameters;

			// Check Dynamic Service Configuration
			var isDynamic = bool.Parse(ServiceAssemblyBase.Service.ServiceConfiguration[Resources.Dynamic].ToString());
			// bool.Parse throws a FormatException for any value other than "true" or "false" (case
			// ignored), so Create fails before a plan is located.
			additionalContext.Dynamic = isDynamic;
			if (!string.IsNullOrEmpty(context.MethodFilter))
			{
				// ContainsFolderExpression is added only for a non-empty filter; reading it from
				// the ExpandoObject when it was never set throws a binder exception.
				additionalContext.ContainsFolderExpression = RuntimeHelper.ContainsFolderExpression(context.MethodFilter);
			}

			// Create Execution Plan based on Method Name (LOB Method Name)
			var locator = new ExecutionPlanLocator(new ClientExecutionPlanContext(Context, Logger, additionalContext), context.Method.Name, InputProperties, Parameters, ServiceAssemblyBase);
			// Plan selection combines the ListItem plan type with the method name passed to the
			// locator.
			var executionPlan = locator.Locate<IExecutionPlan>(ExecutionPlanType.ListItem);
			context.ExecutionPlan = executionPlan;

			// Each Create call replaces Result with a new one-item list rather than adding to it.
			Result = new List<IOperationContext>
			{
				context
			};

			return context;
		}

		#endregion Methods
	}

	#endregion Class
}
