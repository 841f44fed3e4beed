using System;
using System.Collections.Generic;
using SourceCode.Web.Api.Common.Caching;
using SourceCode.Web.Api.Common.DataContexts;
using SourceCode.Web.Api.Common.Interfaces;

namespace SmartObjectService.Web
{
	/// <summary>
	/// Settings that decide which SmartObjects are published and how list results are paged.
	/// </summary>
	public interface ISmartObjectSettingsContext : ISettingsContext
	{
		/// <summary>
		/// With Included or Excluded, SmartObjectsFilter supplies the ids to keep or drop.
		/// </summary>
		PublishSmartObjects PublishSmartObjects { get; set; }

		/// <summary>
		/// Gets or sets list of unique Ids for SmartObject
		/// </summary>
		IList<Guid> SmartObjectsFilter { get; set; }

		/// <summary>
		/// Configured SmartObject MethodLists
		/// </summary>
		IDictionary<Guid, string> ConfiguredSmartObjectListMethods { get; }

		/// <summary>
		/// Gets the primary key fields for each published SmartObject
		/// Key = SmartObject GUID
		/// </summary>
		IDictionary<Guid, string> PrimaryKeys { get; }

		/// <summary>
		/// Gets or sets the number of records to return in each chunk
		/// </summary>
		int PageSize { get; set; }

		/// <summary>
		/// Gets or sets whether the results returned are done so in a paged fashion.
		/// </summary>
		bool PagingEnabled { get; set; }

		/// <summary>
		/// Gets all published smart objects and their details.
		/// </summary>
		/// <returns>SmartObject enumeration</returns>
		IDictionary<Guid, ISmartObjectFacade> SmartObjects { get; set; }

		/// <summary>
		/// Reloads settings without cache inputs; Reload instead compares the current cache against
		/// a delta cache.
		/// </summary>
		void ReLoad();

		bool Reload(IApplicationCache currentCache, IApplicationCache deltaCache);
	}

	/// <summary>
	/// All is the default value (0) when no value has been set.
	/// </summary>
	public enum PublishSmartObjects
	{
		All = 0,
		Included = 1,
		Excluded = 2
	}
}
