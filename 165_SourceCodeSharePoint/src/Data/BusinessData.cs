/*
 * Wraps the farm's Business Data Connectivity service to find external content type entities and
 * the default creator or updater view of an entity. Both constructors resolve the database-backed
 * metadata catalog once and keep it for every later lookup; one uses the current request's site,
 * the other a given site.
 */
using System;
using System.Collections.Generic;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.BusinessData.SharedService;

using Microsoft.BusinessData.MetadataModel;

namespace SourceCode.SharePoint.Data
{
	public class BusinessData
	{
		private BdcService _bdcSvc = null;
        private IMetadataCatalog _catalog = null;

		public BusinessData()
		{
			_bdcSvc = SPFarm.Local.Services.GetValue<BdcService>();
			_catalog = _bdcSvc.GetDatabaseBackedMetadataCatalog(SPServiceContext.GetContext(SPContext.Current.Site));
		}

		public BusinessData(SPSite spSite)
		{
			_bdcSvc = SPFarm.Local.Services.GetValue<BdcService>();
            _catalog = _bdcSvc.GetDatabaseBackedMetadataCatalog(SPServiceContext.GetContext(spSite));
		}

		public IEntity GetEntity(string name, string ns)
		{
			try
			{
                // The catalog takes the namespace first. Any failure, such as an unknown entity,
                // returns null instead of throwing.
                return _catalog.GetEntity(ns, name);
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// The view name comes from the first method instance of this type marked default, and
		/// stays empty if none is. Only Creator and Updater give a view; any other type returns
		/// null.
		/// </summary>
		internal IView GetView(IEntity entity, MethodInstanceType type)
		{
			IView viewMethod = null;
			string viewName = String.Empty;

			foreach (KeyValuePair<string, IMethodInstance> kvp in entity.GetMethodInstances(type))
			{
				if (kvp.Value.IsDefault)
				{
					viewName = kvp.Value.Name;
					break;
				}
			}

			switch (type)
			{
				case MethodInstanceType.Creator:
					viewMethod = entity.GetCreatorView(viewName);
					break;
				case MethodInstanceType.Updater:
					viewMethod = entity.GetUpdaterView(viewName);
					break;
			}
			return viewMethod;
		}
	}
}
