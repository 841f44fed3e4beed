/*
 * Defines the two service methods offered for site collections, a create and a delete, each a new
 * Method with its type, display label and input properties. Create returns them in a fresh list
 * with the create method first.
 */
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using ServiceSDK = SourceCode.SmartObjects.Services.ServiceSDK;
using System;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPSiteCollection.Builders
{
    using Common = SourceCode.SmartObjects.Services.SharePoint15.Common;
	internal class SiteCollectionServiceObjectMethodBuilder : IServiceObjectMethodBuilder<IList<Method>>
	{
		public IList<ServiceSDK.Objects.Method> Create()
		{
			return new List<ServiceSDK.Objects.Method>()
			{
				CreateCreateSiteMethod(),
				CreateDeleteSiteMethod()
			};
		}

		private Method CreateCreateSiteMethod()
		{
			var createSiteMethod = new Method("CreateSite")
								{
									Type = ServiceSDK.Types.MethodType.Create,
									MetaData =
									{
										DisplayName = Resources.label_CreateManagedSiteCollection
									}
								};
			// Dynamic parameters are added only to the create method; the delete method takes just
			// the URL.
			createSiteMethod.AddDynamicParameters();
			// Url, Title, WebTemplate and OwnerLoginName are added with true and OwnerEmail with
			// false; Description and OwnerName are not added as inputs here.
			createSiteMethod.AddInputProperty(Common.Models.Definitions.Properties.PropertyDefinitions.Url, true);
			createSiteMethod.AddInputProperty(Common.Models.Definitions.Properties.PropertyDefinitions.Title, true);
			createSiteMethod.AddInputProperty(Common.Models.Definitions.Properties.PropertyDefinitions.WebTemplate, true);
			createSiteMethod.AddInputProperty(Common.Models.Definitions.Properties.PropertyDefinitions.OwnerLoginName, true);
			createSiteMethod.AddInputProperty(Common.Models.Definitions.Properties.PropertyDefinitions.OwnerEmail, false);
			return createSiteMethod;
		}

		private Method CreateDeleteSiteMethod()
		{
			var deleteSiteMethod = new Method("DeleteSite")
			{
				Type = ServiceSDK.Types.MethodType.Delete,
				MetaData =
					{
						DisplayName = Resources.label_DeleteManagedSiteCollection
					}
			};
			// The URL is the only input, which matches SiteCollectionExecutableObject's delete
			// path, since that path reads nothing else.
			deleteSiteMethod.AddInputProperty(Common.Models.Definitions.Properties.PropertyDefinitions.Url, true);
			return deleteSiteMethod;
		}
	}
}
