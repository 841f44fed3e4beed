/*
 * Describes the site collection service object. The base builder is given the site collection
 * definition, and the two overrides fill in its properties and methods. AddProperties registers
 * the URL, title, description, web template and three owner fields. AddMethods takes its method
 * list from a SiteCollectionServiceObjectMethodBuilder that is created once per builder and reused
 * on each call.
 */
using SourceCode.Logging;
using SourceCode.SmartObjects.Services.SharePoint.Operations.Describe.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using SMO = SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPSiteCollection.Builders
{
    using Common = SourceCode.SmartObjects.Services.SharePoint15.Common;
	internal class SiteCollectionServiceObjectBuilder : ServiceObjectBuilderBase
	{
		private readonly SiteCollectionServiceObjectMethodBuilder _siteColleectionServiceObjectMethodBuilder;

		public SiteCollectionServiceObjectBuilder(IOperationContext executionContext, Configuration serviceSettings, ILogger logger) : base(executionContext, serviceSettings, logger, Common.Models.Definitions.ServiceObject.ManagementServiceObjectDefinitions.SiteCollectionServiceObject)
		{
			_siteColleectionServiceObjectMethodBuilder = new SiteCollectionServiceObjectMethodBuilder();
		}

		public override void AddProperties(SMO.ServiceObject serviceObject)
		{
			//Url
			serviceObject.AddProperty(Common.Models.Definitions.Properties.PropertyDefinitions.Url);
			//Title
			serviceObject.AddProperty(Common.Models.Definitions.Properties.PropertyDefinitions.Title);
			//Description
			serviceObject.AddProperty(Common.Models.Definitions.Properties.PropertyDefinitions.Description);
			//WebTemplate
			serviceObject.AddProperty(Common.Models.Definitions.Properties.PropertyDefinitions.WebTemplate);

			//Adding OwnerLoginName, OwnerName and OwnerEmail as these are mandatory to create the site collection
			serviceObject.AddProperty(Common.Models.Definitions.Properties.PropertyDefinitions.OwnerLoginName);
			// Owner name is declared on the object even though the create method does not list it
			// as an input property.
			serviceObject.AddProperty(Common.Models.Definitions.Properties.PropertyDefinitions.OwnerName);
			serviceObject.AddProperty(Common.Models.Definitions.Properties.PropertyDefinitions.OwnerEmail);
		}

		public override void AddMethods(SMO.ServiceObject serviceObject)
		{
			// Create constructs new Method instances on every call, so each service object gets
			// its own list.
			var siteCollectionMethods = _siteColleectionServiceObjectMethodBuilder.Create();
			serviceObject.AddMethods(siteCollectionMethods);
		}
	}
}
