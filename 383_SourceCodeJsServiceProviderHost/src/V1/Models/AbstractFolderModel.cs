/*
 * Builds folder-style API models from domain data. The IServiceModel constructor converts the
 * service's configuration, objects and inboxes into their model types, and the IMetadataModel
 * constructor converts only the configuration. The first constructor stores already-built lists as
 * given. In every case the metadata is passed on to EntityModel.
 */
using SourceCode.JsServiceProvider.Domain.Models;

namespace SourceCode.JsServiceProvider.Host.V1.Models
{
	public abstract class AbstractFolderModel : EntityModel
	{
		public string SystemName { get; }
		public IReadOnlyList<ServiceConfigurationModel> ServiceConfiguration { get; set; }
		public IReadOnlyList<ServiceObjectModel> Objects { get; set; }

		public IReadOnlyList<ServiceInboxModel> Inboxes { get; set; }



		public AbstractFolderModel(string systemName, MetadataModel metadata, IReadOnlyList<ServiceObjectModel> objects, IReadOnlyList<ServiceConfigurationModel> config, IReadOnlyList<ServiceInboxModel> inboxes) : base(metadata)
		{
			SystemName = systemName;
			Objects = objects;
			ServiceConfiguration = config;
			Inboxes = inboxes;
		}

		public AbstractFolderModel(IServiceModel model) : base(model.Metadata)
		{
			SystemName = model.Metadata.SystemName;
			List < ServiceConfigurationModel > configList = new List<ServiceConfigurationModel>();
			foreach (var item in model.Metadata.Configuration)
			{
				configList.Add(new ServiceConfigurationModel(item));
			}
			this.ServiceConfiguration = configList;

			List<ServiceObjectModel> serviceObjectList = new List<ServiceObjectModel>();
			foreach (var item in model.Objects)
			{
				serviceObjectList.Add(new ServiceObjectModel(item));
			}
			// An empty object list leaves Objects null rather than an empty list, and the same
			// holds for Inboxes below, so readers must handle null.
			if(serviceObjectList.Count > 0)
			{
				Objects = serviceObjectList;
			}

			List<ServiceInboxModel> serviceInboxes = new List<ServiceInboxModel>();
			foreach (var item in model.Inboxes)
			{
				serviceInboxes.Add(new ServiceInboxModel(item));
			}

			if(serviceInboxes.Count > 0)
			{
				Inboxes = serviceInboxes;
			}
		}

		/// <summary>
		/// This path converts only the configuration, so Objects and Inboxes stay null.
		/// </summary>
		public AbstractFolderModel(IMetadataModel model) : base(model)
		{
			SystemName = model.SystemName;
			List<ServiceConfigurationModel> configList = new List<ServiceConfigurationModel>();
			foreach (var item in model.Configuration)
			{
				configList.Add(new ServiceConfigurationModel(item));
			}
			this.ServiceConfiguration = configList;
		}

	}
}
