using System.Collections.Generic;
using SourceCode.Hosting.Server.Interfaces;
namespace SourceCode.Hosting.Runtime.IdentityService.Filters
{
    /// <summary>
    /// ResultFilter class does not manipulate the searched identity.
    /// </summary>
    public class NoOpResultFilter : IResultFilter
    {
        /// <summary>
        /// One shared instance is enough because the filter has no state and Initialize stores
        /// nothing.
        /// </summary>
        public static NoOpResultFilter Default { get; } = new NoOpResultFilter();

        /// <summary>
        /// Gets called by InitializeIDFilter; nothing is loaded.
        /// </summary>
        /// <param name="serviceMarshal">Gets created by SystemServiceActivatorWrapper and passed as object to InitializeIDFilter()</param>
        public void Initialize(IServiceMarshalling serviceMarshal)
        {
        }

        /// <summary>
        /// Returns the identity collection unchanged.
        /// </summary>
        /// <param name="result">Collection of ICachedIdentity</param>
        /// <returns>The same collection of ICachedIdentity</returns>
        public ICollection<ICachedIdentity> ApplyFilter(ICollection<ICachedIdentity> result)
        {
            // The same collection instance is returned, so later changes by the caller show
            // through any reference the filter's caller kept.
            return result;
        }

        /// <summary>
        /// Returns the identity unchanged.
        /// </summary>
        /// <param name="result">ICachedIdentity</param>
        /// <returns>The same ICachedIdentity</returns>
        public ICachedIdentity ApplyFilter(ICachedIdentity result)
        {
            // Unlike IdentityAttributeFilter, this never returns null, so every identity is kept.
            return result;
        }
    }
}
