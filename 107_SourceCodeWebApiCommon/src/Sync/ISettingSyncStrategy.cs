using SourceCode.Web.Api.Common.Caching;

namespace SourceCode.Web.Api.Common.Sync
{
	/// <summary>
	/// Represents a strategy for executing the refresh of settings from CALRELIO Server.
	/// </summary>
	public interface ISettingSyncStrategy
    {
        /// <summary>
        /// Executes the ISettingsSyncStrategy for updating the IApplicationCache
        /// </summary>
        /// <returns>Returns an IApplicationCache with updated values for it's keys.</returns>
        IApplicationCache Execute(object state);
    }
}
