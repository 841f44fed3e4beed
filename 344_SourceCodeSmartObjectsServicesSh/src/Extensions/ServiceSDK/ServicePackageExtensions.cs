using System.Linq;

using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK
{
    /// <summary>
    /// Extensions used by the <see cref="ServicePackage"/>
    /// </summary>
    public static class ServicePackageExtensions
    {
        /// <summary>
        /// Check if client side paging is enabled
        /// </summary>
        /// <param name="servicePackage"></param>
        /// <returns></returns>
        public static bool PagingEnabled(this ServicePackage servicePackage)
        {
            // Paging counts as enabled only when both page number and page size are positive. A
            // zero or negative value in either one turns it off, so a page size with page number 0
            // does not page.
            return servicePackage.PageNumber > 0 && servicePackage.PageSize > 0;
        }

        /// <summary>
        /// Check if client side sorting is enabled.
        /// </summary>
        /// <param name="servicePackage"></param>
        /// <returns></returns>
        public static bool OrderByEnabled(this ServicePackage servicePackage)
        {
            // This throws if OrderBy is null. An empty collection means no client-side sorting.
            return servicePackage.OrderBy.Any();
        }
    }
}
