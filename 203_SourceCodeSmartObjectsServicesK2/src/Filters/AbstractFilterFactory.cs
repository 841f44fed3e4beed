/*
 * Builds a workflow-management criteria filter from a broker's service package. Each sort entry
 * becomes an ascending or descending OrderBy on a column whose SQL name comes from the caller's
 * mapper. Paging settings are copied only when the broker pages, and brokers that report filtering
 * are rejected up front.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.SmartObjects.Services.K2Management.Filters
{
    using SourceCode.SmartObjects.Services.K2Management.Extensions;
    using SourceCode.Workflow.Management.Criteria;

    /// <summary>
    /// Factory to return broker specific <see cref="SourceCode.Workflow.Management.Criteria.AbstractFilter"/>
    /// </summary>
    internal static class AbstractFilterFactory
    {
        /// <summary>
        /// Creates the specified broker base.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="brokerBase">The broker base.</param>
        /// <param name="columnNameMapper"></param>
        /// <returns></returns>
        /// <exception cref="System.NotSupportedException">brokerBase.HasFiltering</exception>
        internal static T Create<T>(BrokerBase brokerBase, IDictionary<string, string> columnNameMapper) where T : AbstractFilter, new()
        {
            brokerBase.ThrowIfNull("brokerBase");
            columnNameMapper.ThrowIfNull("columnNameMapper");

            // Filtering is not translated here, so a broker that reports it is refused with
            // NotSupportedException.
            if (brokerBase.HasFiltering)
            {
                throw new NotSupportedException("brokerBase.HasFiltering");
            }

            var oRet1 = new T();

            foreach (var o1 in brokerBase.ServicePackage.OrderBy)
            {
                OrderBy o2;
                var oCriteriaColumn = new CriteriaColumn(o1.Key, o1.Key);

                // The mapper's indexer throws when a sort column has no entry, so every sortable
                // property must be mapped.
                var columnName = columnNameMapper[o1.Key];
                oCriteriaColumn.SQLName = columnName;

                // A blank direction counts as ascending, and anything other than ASC or DESC,
                // compared case-insensitively, throws NotSupportedException.
                if (o1.Value.Equals("ASC", System.StringComparison.OrdinalIgnoreCase) || String.IsNullOrWhiteSpace(o1.Value))
                {
                    o2 = OrderBy.Asc(oCriteriaColumn);
                }
                else if (o1.Value.Equals("DESC", System.StringComparison.OrdinalIgnoreCase))
                {
                    o2 = OrderBy.Desc(oCriteriaColumn);
                }
                else
                {
                    throw new System.NotSupportedException(o1.Value);
                }

                // Every OrderBy after the first has TrimDirective applied before it is added.
                if (oRet1.OrderByCollection.Count > 0)
					o2.TrimDirective();

                oRet1.OrderByCollection.Add(o2);
            }

            // The page index is a zero-based row offset; for example, page 3 with size 20 gives
            // (3-1)*20 = 40.
            if (brokerBase.HasPaging)
            {
                oRet1.PageSize = brokerBase.ServicePackage.PageSize;
                oRet1.PageIndex = brokerBase.ServicePackage.GetPageIndex();
            }

            return oRet1;
        }
    }
}
