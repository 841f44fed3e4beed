using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using SourceCode.SmartObjects.Client.Filters;

namespace SourceCode.SharePoint.Client
{
    /// <summary>
    /// Holds the operator and values to be built in to a CAML filter
    /// </summary>
    public class CAMLLogicalFilter
    {
        /// <summary>
        /// Gets the input property runtime fields.
        /// </summary>
        /// <value>
        /// The input property runtime fields.
        /// </value>
        public IEnumerable<RuntimeField> InputPropertyRuntimeFields { get; set; }
        /// <summary>
        /// Gets the logical filter.
        /// </summary>
        /// <value>
        /// The logical filter.
        /// </value>
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes", Justification = "This is a supplied by the client as a filter")]
        public LogicalFilter LogicalFilter { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CAMLLogicalFilter"/> class.
        /// </summary>
        /// <param name="logicalFilter">The logical operators.</param>
        /// <param name="inputPropretyRuntimeFields">The input propert runtime fields.</param>
        public CAMLLogicalFilter(LogicalFilter logicalFilter, IEnumerable<RuntimeField> inputPropretyRuntimeFields )
        {
            // The filter tree is kept as given and may be changed during conversion, because value
            // rewriting writes back into it.
            LogicalFilter = logicalFilter;
            InputPropertyRuntimeFields = inputPropretyRuntimeFields;
        }
    }
}
