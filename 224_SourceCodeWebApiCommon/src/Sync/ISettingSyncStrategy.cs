using System.Collections.Concurrent;
using SourceCode.Web.Api.Common.Caching;

namespace SourceCode.Web.Api.Common.Sync
{
    /// <summary>
    /// The application settings refresh strategy interface.
    /// </summary>
    public interface ISettingSyncStrategy
    {
        /// <summary>
        /// Executes a named API refresh strategy with the passed state.
        /// </summary>
        /// <param name="state">The state passed to the strategy.</param>
        /// <returns>An <see cref="IApplicationCache"/> to refresh to.</returns>
        IApplicationCache Execute(object state);
    }
}
