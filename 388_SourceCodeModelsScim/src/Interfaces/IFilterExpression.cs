/*
 * Converts a filter expression into a read-only collection of individual filters.
 */
using System.Collections.Generic;
using SourceCode.Models.Scim.Enums;

namespace SourceCode.Models.Scim.Interfaces
{
    interface IFilterExpression
    {
        IReadOnlyCollection<IFilter> ToFilters();
    }
}
