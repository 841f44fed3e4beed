/*
 * Turns the paging and sort settings of a ServicePackage into an OData query-string fragment,
 * leaving out any option named in the comma-separated exclude list. The result has no leading '?'
 * and is empty when nothing applies.
 */
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using System;
using System.Linq;
using System.Text;

namespace SourceCode.SmartObjects.Services.Endpoints.ODataV4.Extensions
{
    internal static class ServicePackageExtensions
    {
        internal static string GetPagingQueryOptions(this ServicePackage servicePackage, string excludeParameters)
        {
            // Matching is exact after lowercasing, so entries must not carry spaces.
            var excluded = excludeParameters.ToLower().Split(',');
            var filter = new StringBuilder();
            // Paging is written only when both page number and page size are non-zero. For
            // PageNumber 3 and PageSize 20 this gives $skip=40&$top=20, while page 1 gives just
            // $top=20.
            if (servicePackage.PageNumber != 0 && servicePackage.PageSize != 0)
            {
                if (servicePackage.PageNumber != 1 && !IsExcludeParameter(excluded, "$skip"))
                    filter.Append("$skip=").Append((servicePackage.PageNumber - 1) * servicePackage.PageSize);
                // $top is written only when neither $skip nor $top is excluded, so excluding $skip
                // drops both.
                if(!IsExcludeParameter(excluded, "$skip") && !IsExcludeParameter(excluded, "$top"))
                { 
                    if (filter.Length != 0)
                        filter.Append("&");
                    filter.Append("$top=").Append(servicePackage.PageSize);
                }
            }
            if (servicePackage.OrderBy.Any() && !IsExcludeParameter(excluded, "$orderby"))
            {
                var orderByClause = new StringBuilder();
                foreach (var kvp in servicePackage.OrderBy)
                {
                    if (orderByClause.Length != 0)
                        orderByClause.Append(", ");
                    // Each pair becomes the key, a space and the lowercased direction, so Name/ASC
                    // and Age/desc join as "Name asc, Age desc". A null direction leaves only the
                    // key and a trailing space.
                    orderByClause.Append(kvp.Key).Append(" ").Append(kvp.Value?.ToLowerInvariant());
                }
                if (filter.Length != 0)
                    filter.Append("&");
                filter.Append("$orderby=").Append(orderByClause);
            }
            return filter.ToString();
        }
        private static bool IsExcludeParameter(string[] excluded, string excludeParameter)
        {
            return Array.Exists(excluded, element => element == excludeParameter);
        }
    }
}
