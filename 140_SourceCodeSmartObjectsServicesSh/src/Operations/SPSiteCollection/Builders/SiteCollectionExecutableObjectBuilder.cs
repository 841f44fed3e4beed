/*
 * Builds the executable object for site collection operations from the base builder's operation
 * context. It stores that object as the single item of Result and returns it, so Result stays null
 * until Create is called.
 */
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPSiteCollection;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPSiteCollection.Builders
{
	internal class SiteCollectionExecutableObjectBuilder : ExecutableObjectBuilderBase, IExecutableObjectBuilder<IExecutableObject>
	{
		public IList<IExecutableObject> Result { get; private set; }

		public SiteCollectionExecutableObjectBuilder(IOperationContext executionInfo)
			: base(executionInfo)
		{
		}

		public IExecutableObject Create()
		{
			var siteCollectionExecutableObject = new SiteCollectionExecutableObject(OperationContext);

			Result = new List<IExecutableObject>() { siteCollectionExecutableObject };

			return siteCollectionExecutableObject;
		}
	}
}
