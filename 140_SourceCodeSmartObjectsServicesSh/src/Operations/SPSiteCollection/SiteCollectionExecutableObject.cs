/*
 * Carries out site collection creation and deletion for the method in the operation context, using
 * SharePoint client site functions bound to the context's client connection. ExecuteObject
 * branches on the method type. Create and delete read their values from the executing method's
 * input properties and pass them to CreateSite or DeleteSite. Execute, List and Update are
 * accepted without doing anything, and any method type ends with a null result. The context is
 * disposed when ExecuteObject ends, whether the call succeeds or throws.
 */
using System;
using System.Data;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using Properties = SourceCode.SmartObjects.Services.SharePoint.Properties;
using CSOM = SourceCode.SharePoint15.Client.CSOMFunctions;
using System.Collections.Generic;
using System.Globalization;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPSiteCollection
{
    using Common = SourceCode.SmartObjects.Services.SharePoint15.Common;
	/// <summary>
	/// Class to create site collection and delete site collection objects
	/// </summary>
	public class SiteCollectionExecutableObject : IExecutableObject
	{
		/// <summary>
		/// Operation Context Property
		/// </summary>
		public IOperationContext OperationContext { get; set; }
		/// <summary>
		/// Constrcutor with executionContextInfo
		/// </summary>
		/// <param name="executionContextInfo">Execution Context Info</param>
		public SiteCollectionExecutableObject(IOperationContext executionContextInfo)
		{
			OperationContext = executionContextInfo;
		}
		/// <summary>
		/// Execute Method
		/// </summary>
		/// <returns>Null, as these operations return no data</returns>
		public DataTable ExecuteObject()
		{
			// The check comes before the try block, so the finally clause, which disposes the
			// context, never runs against null.
			if (OperationContext == null)
			{
				throw new ArgumentException(Properties.Resources.error_ExecutionContextNotInstantiated);
			}
			try
			{
				switch (OperationContext.Method.Type)
				{
					case MethodType.Create:
						CallCreateMethod();
						break;
					case MethodType.Delete:
						CallDeleteMethod();
						break;
					case MethodType.Execute:
						//not needed to implement
						break;
					case MethodType.List:
						//not needed to implement
						break;
					case MethodType.Update:
						//not needed to implement
						break;
				}
				return null;
			}
			catch (Exception e)
			{
				// Adds the broker method name under the "Broker Method" key and rethrows without
				// losing the original stack trace.
				var methodName = OperationContext.Method.Name;
				e.Data.Add("Broker Method", methodName);
				throw;
			}
			finally
			{
				OperationContext.Context.Dispose();
			}
		}
		private void CallCreateMethod()
		{
			var executingMethodInputProperties = OperationContext.ServiceAssemblyBase.GetExecutingMethodInputProperties();
			CallCreateMethod(executingMethodInputProperties);
		}
		private void CallCreateMethod(IList<Property> inputs)
		{
			// Every value is read by property name from the executing method's inputs. Description
			// and OwnerName are read as well, although the create method does not declare them as
			// inputs.
			var siteFunctions = new CSOM.SiteFunctions(OperationContext.Context);
			var url = inputs.GetPropertyStringValue(Common.Models.Definitions.Properties.PropertyDefinitions.Url.Name);
			var title = inputs.GetPropertyStringValue(Common.Models.Definitions.Properties.PropertyDefinitions.Title.Name);
			var description = inputs.GetPropertyStringValue(Common.Models.Definitions.Properties.PropertyDefinitions.Description.Name);
			var webTemplate = inputs.GetPropertyStringValue(Common.Models.Definitions.Properties.PropertyDefinitions.WebTemplate.Name);
			var ownerLoginName = inputs.GetPropertyStringValue(Common.Models.Definitions.Properties.PropertyDefinitions.OwnerLoginName.Name);
			var ownerName = inputs.GetPropertyStringValue(Common.Models.Definitions.Properties.PropertyDefinitions.OwnerName.Name);
			var ownerEmail = inputs.GetPropertyStringValue(Common.Models.Definitions.Properties.PropertyDefinitions.OwnerEmail.Name);

			// The site's locale is the LCID of the current thread's UI culture, and the portal URL
			// and name are always passed empty.
			siteFunctions.CreateSite(
				url: url,
				title: title,
				description: description,
				lcid: CultureInfo.CurrentUICulture.LCID,
				webTemplateIdOrName: webTemplate,
				ownerLogin: ownerLoginName,
				ownerName: ownerName,
				ownerEmail: ownerEmail,
				portalUrl: string.Empty, portalName: string.Empty); ;
		}
		private void CallDeleteMethod()
		{
			var executingMethodInputProperties = OperationContext.ServiceAssemblyBase.GetExecutingMethodInputProperties();
			CallDeleteMethod(executingMethodInputProperties);
		}
		private void CallDeleteMethod(IEnumerable<Property> inputs)
		{
			// The site to delete is identified by URL alone; no other input is read.
			var siteFunctions = new CSOM.SiteFunctions(OperationContext.Context);
			var url = inputs.GetPropertyStringValue(Common.Models.Definitions.Properties.PropertyDefinitions.Url.Name);
			siteFunctions.DeleteSite(url);
		}
	}
}
