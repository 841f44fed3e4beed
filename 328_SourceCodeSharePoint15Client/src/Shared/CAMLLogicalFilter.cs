/*
 * Pairs a SmartObject logical filter with the runtime fields of its input properties, so
 * CamlFilters can turn the filter into CAML and look up each property's field type.
 */
using SourceCode.SmartObjects.Client.Filters;
using System.Collections;
using System.Collections.Generic;

namespace SourceCode.SharePoint15.Client.Shared
{
    public class CAMLLogicalFilter
    {
        /// <summary>
        /// CamlFilters matches entries by InternalName, ignoring case, to find a property's
        /// TypeAsString.
        /// </summary>
        public IList<RuntimeField> InputPropertyRuntimeFields { get; set; }
        /// <summary>
        /// Root of the filter tree that CamlFilters walks recursively; only the constructor sets
        /// it.
        /// </summary>
        public LogicalFilter LogicalFilter { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="logicalFilter"></param>
        /// <param name="inputPropretyRuntimeFields"></param>
        public CAMLLogicalFilter(LogicalFilter logicalFilter, IList<RuntimeField> inputPropretyRuntimeFields)
        {
            this.LogicalFilter = logicalFilter;
            this.InputPropertyRuntimeFields = inputPropretyRuntimeFields;
        }
    }
}
