using System;
using System.Diagnostics.CodeAnalysis;

namespace SourceCode.SmartObjects.Services.K2Management.Workflow.Management
{
    /// <summary>
    /// Where-clause filter with every value given as a string. The caller converts ParameterValue
    /// to the column's type.
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class RegularFilter
    {
        /// <summary>
        /// Defines the name of the column for the where clause of the object
        /// </summary>
        public String ColumnName { get; set; }

        /// <summary>
        /// Defines the Equal/And/Or condition operator of the where expression
        /// </summary>
        public String Condition { get; set; }

        /// <summary>
        /// Defines if the where clause of the SQL statement will be following the ( Equal , Not Equal , Like , Not Like ) rules
        /// </summary>
        public String Comparison { get; set; }

        /// <summary>
        /// Defines the Value of the where clause. The currently supported way is to just declare the value as string and convert it to the requested type
        /// </summary>
        public String ParameterValue { get; set; }
    }
}
