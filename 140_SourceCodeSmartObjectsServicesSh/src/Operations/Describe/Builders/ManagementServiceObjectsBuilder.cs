/*
 * Builds the fixed set of management service objects for a site or root web describe. It creates a
 * Management folder and a Taxonomy folder and registers both with the service. It then calls one
 * sub-builder per object type, each with the same describe context, settings and logger, and takes
 * the first object each returns. Every object is added both to its folder and to the returned
 * list. A site collection object is included only when an admin site URL is set.
 */
using SourceCode.HostServerInterfaces;
using SourceCode.Logging;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Extensions;
using SourceCode.SmartObjects.Services.SharePoint.Locators;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPGroup.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.K2App.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPListTemplate.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPSite.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPSiteTemplate.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPTaxonomy.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPUser.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using SourceCode.SmartObjects.Services.SharePoint.SPUtilities;
using SourceCode.SmartObjects.Services.SharePoint.Utilities;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Providers;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPRole.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPGroup;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPRecycleBin.Builders;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.Describe.Builders
{
	/// <summary>
	/// Class to create instance of smart object for describe execution plan
	/// </summary>
	internal class ManagementServiceObjectsBuilder : ServiceObjectsBuilderBase
	{
		/// <summary>
		/// The constructor casts the context to DescribeOperationContext, so a different
		/// IOperationContext throws InvalidCastException when the builder is created, not when
		/// CreateServiceObjects runs.
		/// </summary>
		private DescribeOperationContext _describeOperationContext;
		private Configuration _serviceSettings;
		private ILogger _logger;

		/// <summary>
		/// Sets the _describeOperationContext, _serviceSettings and _logger fields.
		/// </summary>
		/// <param name="operationContext">The operation context.</param>
		/// <param name="serviceSettings">The service settings.</param>
		/// <param name="logger">The ILogger Implementation.</param>
		internal ManagementServiceObjectsBuilder(IOperationContext operationContext, Configuration serviceSettings, ILogger logger)
		{
			_describeOperationContext = (DescribeOperationContext)operationContext;
			_serviceSettings = serviceSettings;
			_logger = logger;
		}

		#region Overridden Methods

		/// <summary>
		/// Creates the service objects.
		/// </summary>
		/// <returns>Returns the IList of ServiceObject type</returns>
		public override IList<ServiceObject> CreateServiceObjects()
		{
			// Collects every object created below in creation order. The caller gets the objects
			// from both folders in this one flat list.
			List<ServiceObject> serviceObjects = new List<ServiceObject>();

			//// Create Management Service Folder
			ServiceFolder serviceFolder = new ServiceFolder("Management", new MetaData(Resources.label_ManagementServiceFolder, string.Empty));
			// The folder is registered with the service before any object is added to it. Each
			// sub-builder then adds its object to this same folder.
			_describeOperationContext.ServiceAssemblyBase.Service.ServiceFolders.Create(serviceFolder);
			
			//// Create Site ServiceObject
			ServiceObject siteServiceObject = new SiteServiceObjectBuilder(_describeOperationContext, _serviceSettings, _logger).CreateServiceObjects().FirstOrDefault();
			serviceFolder.Add(siteServiceObject);
			// Each object is added both to the folder and to the returned list, so removing either
			// call hides the object from that view only.
			serviceObjects.Add(siteServiceObject);

			//// Create Site Template ServiceObject
			ServiceObject siteTemplateServiceObject = new SiteTemplateServiceObjectBuilder(_describeOperationContext, _serviceSettings, _logger).CreateServiceObjects().FirstOrDefault();
			serviceFolder.Add(siteTemplateServiceObject);
			serviceObjects.Add(siteTemplateServiceObject);

			//// Create List ServiceObject
			ServiceObject listServiceObject = new ListServiceObjectBuilder(_describeOperationContext, _serviceSettings, _logger).CreateServiceObjects().FirstOrDefault();
			serviceFolder.Add(listServiceObject);
			serviceObjects.Add(listServiceObject);

			//// Create List Template ServiceObject
			ServiceObject listTemplateServiceObject = new ListTemplateServiceObjectBuilder(_describeOperationContext, _serviceSettings, _logger).CreateServiceObjects().FirstOrDefault();
			serviceFolder.Add(listTemplateServiceObject);
			serviceObjects.Add(listTemplateServiceObject);

			//// Create Group ServiceObject
			ServiceObject groupServiceObject = new GroupServiceObjectBuilder(_describeOperationContext, _serviceSettings, _logger).CreateServiceObjects().FirstOrDefault();
			serviceFolder.Add(groupServiceObject);
			serviceObjects.Add(groupServiceObject);

			//// Create CALRELIO App ServiceObject
			ServiceObject k2AppServiceObject = new K2AppServiceObjectBuilder(_describeOperationContext, _serviceSettings, _logger).CreateServiceObjects().FirstOrDefault();
			serviceFolder.Add(k2AppServiceObject);
			serviceObjects.Add(k2AppServiceObject);

			//// Create Event ServiceObject
			ServiceObject eventServiceObject = new SPEvent.Builders.EventServiceObjectBuilder(_describeOperationContext, _serviceSettings, _logger).CreateServiceObjects().FirstOrDefault();
			serviceFolder.Add(eventServiceObject);
			serviceObjects.Add(eventServiceObject);

			//// Create User ServiceObject
			ServiceObject userServiceObject = new UserServiceObjectBuilder(_describeOperationContext, _serviceSettings, _logger).CreateServiceObjects().FirstOrDefault();
			serviceFolder.Add(userServiceObject);
			serviceObjects.Add(userServiceObject);

			//// Create Library ServiceObject
			ServiceObject libraryServiceObject = new SPLibrary.Builders.LibraryServiceObjectBuilder(_describeOperationContext, _serviceSettings, _logger).CreateServiceObjects().FirstOrDefault();
			serviceFolder.Add(libraryServiceObject);
			serviceObjects.Add(libraryServiceObject);

			//// Create Recycle Bin ServiceObject
			ServiceObject recycleBinServiceObject = new RecycleBinServiceObjectBuilder(_describeOperationContext, _serviceSettings, _logger).CreateServiceObjects().FirstOrDefault();
			serviceFolder.Add(recycleBinServiceObject);
			serviceObjects.Add(recycleBinServiceObject);

			//// Create Role ServiceObject			
			ServiceObject roleServiceObject = new RoleServiceObjectBuilder(_describeOperationContext, _serviceSettings, _logger).CreateServiceObjects().FirstOrDefault();
			serviceFolder.Add(roleServiceObject);
			serviceObjects.Add(roleServiceObject);

			//// Create Site Collection ServiceObject if AdminSiteUrl is available		
			if (!string.IsNullOrEmpty(_serviceSettings.AdminSiteUrl))
			{
				ServiceObject siteCollectionServiceObject = new SPSiteCollection.Builders.SiteCollectionServiceObjectBuilder(_describeOperationContext, _serviceSettings, _logger).CreateServiceObjects().FirstOrDefault();
				serviceFolder.Add(siteCollectionServiceObject);
				serviceObjects.Add(siteCollectionServiceObject);
			}

			// Create Taxonomy Service Folder
			ServiceFolder taxonomyServiceFolder = new ServiceFolder("Taxonomy", new MetaData(Resources.label_Taxonomy, string.Empty));
			// The second folder is registered the same way as the first, separately from
			// Management, so taxonomy objects appear under their own folder.
			_describeOperationContext.ServiceAssemblyBase.Service.ServiceFolders.Create(taxonomyServiceFolder);

			//// Create Term Store ServiceObject
			ServiceObject termStoreServiceObject = new TaxonomyServiceObjectBuilder(_describeOperationContext, _serviceSettings, _logger).CreateServiceObjects().FirstOrDefault();
			// The term store object goes into the Taxonomy folder, not Management, but it is still
			// added to the same returned list.
			taxonomyServiceFolder.Add(termStoreServiceObject);
			serviceObjects.Add(termStoreServiceObject);

			// The list is returned after both folders are filled, so the folders and the list hold
			// the same objects.
			return serviceObjects;
		}

		#endregion Overridden Methods
	}
}
