/*
 * Builds the operation context for a describe call. The constructor first makes a SharePoint
 * client Context from the service settings. For field describes it may then replace that Context
 * with one for a subsite, based on the RelativeSiteUrl of the service's first service object.
 * Create maps the describe type to an execution plan type, finds the plan through an
 * ExecutionPlanLocator, and uses the plan's Context when there is a plan. The constructor must
 * finish before Create, since Create depends on the _context it prepares.
 */
using Microsoft.SharePoint.Client.Taxonomy;
using SourceCode.HostServerInterfaces;
using SourceCode.Logging;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Exceptions;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint.Locators;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using SourceCode.SmartObjects.Services.SharePoint.SPTypeConverters;
using SourceCode.SmartObjects.Services.SharePoint.Utilities;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.ServiceObject;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Providers;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Wrappers;
using System;
using System.Linq;
using System.Security.Cryptography;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.Describe.Builders
{
	/// <summary>
	/// Represents the Context Required to perform the <see cref="SharePointService.Describe"/> operation as defined in the <see cref="ServiceAssemblyBase"/> class.
	/// </summary>
	public class DescribeOperationContextBuilder : IOperationContextBuilder<IOperationContext>
	{
		/// <summary>
		/// Chosen at construction and used twice: in SetDescribeTypeConfig to decide on subsite
		/// handling, and in ConvertFromDescribeType to pick the plan type.
		/// </summary>
		private ServiceObjectHelper.DescribeType _describeType;
		private ILogger _logger;
		private ServiceAssemblyBase _serviceAssemblyBase;
		/// <summary>
		/// Prepared by SetDescribeTypeConfig and used by Create both to build the plan context and
		/// as the fallback when no plan is found.
		/// </summary>
		private Context _context;
		private Configuration _serviceSettings;

		public DescribeOperationContextBuilder(ILogger logger, ServiceAssemblyBase serviceAssemblyBase, Configuration serviceSettings, ServiceObjectHelper.DescribeType describeType)
		{
			_describeType = describeType;
			_logger = logger;
			_serviceAssemblyBase = serviceAssemblyBase;
			_serviceSettings = serviceSettings;
			// This has to run after the fields above are set, because it reads _serviceSettings,
			// _describeType and _serviceAssemblyBase.
			SetDescribeTypeConfig();

		}

		/// <summary>
		/// Performs all required setup processes.
		/// </summary>
		/// <returns></returns>
		/// <exception cref="InvalidOperationException"></exception>
		public IOperationContext Create()
		{
			// The context starts with null for two constructor arguments. The plan and client
			// Context are set on it below.
			DescribeOperationContext context = new DescribeOperationContext(_logger, null, _serviceAssemblyBase, _describeType, null);
			// The plan locator gets only the client context and the service assembly, with null
			// for the method name, properties and parameters, since a describe call has none.
			var executionPlanLocator = new ExecutionPlanLocator(new ClientExecutionPlanContext(_context,_logger), null, null, null, _serviceAssemblyBase);
			// Throws ArgumentException for a describe type with no mapping, before any plan is
			// looked up.
			var executionPlanType = this.ConvertFromDescribeType();

			var plan = executionPlanLocator.Locate<IExecutionPlan>(executionPlanType);
			
			context.ExecutionPlan = plan;

			// When a plan is found its own client Context is used, so any Context the plan holds
			// wins over _context.
			if (plan != null)
			{
				context.Context = plan.ClientExecutionPlanContext.Context;
			}
			else
			{
				context.Context = _context;
			}

			return context;
		}

		/// <summary>
		/// Converts the Describe Type to the required ExecutionPlanType
		/// </summary>
		/// <returns></returns>
		/// <exception cref="ArgumentException"></exception>
		private ExecutionPlanType ConvertFromDescribeType()
		{
			// Field describes give a partial content plan, site or root web describes give a
			// partial management plan, and list describes give the full content plan.
			switch (_describeType)
			{
				case ServiceObjectHelper.DescribeType.ByField:
					return ExecutionPlanType.PartialContentDescribe;
				case ServiceObjectHelper.DescribeType.BySiteOrRootWeb:
					return ExecutionPlanType.PartialManagementDescribe;
				case ServiceObjectHelper.DescribeType.ByList:
					return ExecutionPlanType.FullContentDescribe;
			}

			throw new ArgumentException("_describeType");
		}


		/// <summary>
		/// perform all pre conditions to calling the Describe method
		/// </summary>
		private void SetDescribeTypeConfig()
		{
			// The default Context is built from the settings' site URL, OAuth token and timeout.
			// It is used as is for every describe type except ByField.
			_context = new Context(_serviceSettings.SiteUrl, _serviceSettings.OAuthToken, _serviceSettings.ServiceTimeOut);

			if (_describeType == ServiceObjectHelper.DescribeType.ByField)
			{
				// Only the first service object of the service is looked at. If the service has
				// none, the default Context stays.
				var serviceObject = _serviceAssemblyBase.Service.ServiceObjects.FirstOrDefault();

				if (serviceObject != null)
				{
					if (serviceObject.MetaData.ServiceProperties["RelativeSiteUrl"] != null)
					{
						string relativeSiteUrl = serviceObject.MetaData.ServiceProperties["RelativeSiteUrl"].ToString();
						// A value of "/" means the site root, so the default Context is kept as it
						// is.
						if (relativeSiteUrl != "/")
						{
							_context = InitializeContextForSubSite(relativeSiteUrl);
						}
					}
					else
					{
						// When the property is missing, the URL comes from the static
						// SharePointService.Configuration, not from _serviceSettings.
						var siteUrl = SharePointService.Configuration.SiteUrl;
						_context = SharePointService.InitializeContext(siteUrl);
					}
				}
			}
		}

		/// <summary>
		/// Initialize the context object for the subsite
		/// </summary>
		/// <param name="subSiteRelativeUrl">Relative Url of the SubSite</param>
		/// <returns>Context object for the sub site</returns>
		private Context InitializeContextForSubSite(string subSiteRelativeUrl)
		{
			//Extract the subsite url from the relative url
			Uri relativeUri = new Uri(subSiteRelativeUrl, UriKind.Relative);
			// Resolving follows URI rules: a relative URL that starts with a slash replaces the
			// whole path of the site URL. For example, a site path /sites/a combined with
			// /sites/a/sub gives /sites/a/sub on the same host, while sub without a slash replaces
			// only the last path segment.
			string subSiteUrl = new Uri(new Uri(_context.SiteUrl), relativeUri).AbsoluteUri;

			// The new Context takes the subsite URL and is built from the current _context, so it
			// must run after the default Context exists.
			return new Context(subSiteUrl, _context);
		}
	}
}
