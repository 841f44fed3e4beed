using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;
using SourceCode.HostServerInterfaces;
using SourceCode.Logging;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Exceptions;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint.Locators;
using SourceCode.SmartObjects.Services.SharePoint.Operations.Describe.Plans;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPDocument;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPDocument.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPTaxonomyField;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using SourceCode.SmartObjects.Services.SharePoint.SPUtilities;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants.DataConstants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.ExecutionPlans.Content;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Providers;
using System.Collections.Generic;
using System.Dynamic;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.Describe.Builders
{
	/// <summary>
	/// Execution plan builder to create the partial describe execution plan instance
	/// </summary>
	internal class PartialDescribeExecutionPlanBuilder : ExecutionPlanBuilderBase, IExecutionPlanBuilder<IExecutionPlan>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PartialDescribeExecutionPlanBuilder"/> class.
		/// </summary>
		/// <param name="clientExecutionPlanContext">The client execution plan context.</param>
		/// <param name="methodName">The name of the method followed by the execution step.</param>
		/// <param name="inputProperties">The input properties of the smartobject.</param>
		/// <param name="parameters">The parameters of the smartobject.</param>
		/// <param name="serviceAssemblyBase">The service assembly base.</param>
		internal PartialDescribeExecutionPlanBuilder(IClientExecutionPlanContext clientExecutionPlanContext,
				string methodName,
				IList<Property> inputProperties,
				IList<MethodParameter> parameters,
				ServiceAssemblyBase serviceAssemblyBase)
				: base(clientExecutionPlanContext, methodName, inputProperties, parameters, serviceAssemblyBase)
		{
		}

		/// <summary>
		/// Each call builds a fresh plan index from this builder's context and service assembly, so
		/// no plan is cached between calls.
		/// </summary>
		public IExecutionPlan Create()
		{
			// Only the execution plan context and service assembly are passed on; the method name,
			// input properties and parameters given to the base constructor are not used by this
			// call.
			return new PartialDescribePlanIndex(this.ClientExecutionPlanContext,
				this.ServiceAssemblyBase).GetListForpartialDescribeExecutionPlan();
		}
	}
}
