/*
 * Contract for one filter clause: an attribute path, an operator and a comparison value. Filters
 * can be chained through AdditionalFilter, forming a linked list that Serialize writes out as a
 * query string. DataType is nullable and settable so it can be filled in after the filter is
 * built. ComparisonValueEncoded exposes the value in encoded form.
 */
using System;
using SourceCode.Models.Scim.Enums;

namespace SourceCode.Models.Scim.Interfaces
{
    /// <summary>
    /// AdditionalFilter and DataType are the only settable members, so the path, operator and value
    /// are fixed once an implementation creates them.
    /// </summary>
    public interface IFilter
    {
        /// <summary>
        /// The name of the attribute being filtered upon...
        /// </summary>
        string AttributePath { get; }

        /// <summary>
        /// The <Term>Comparison Operator</Term> whereby the filter will be evaluated.
        /// </summary>
        ComparisonOperator FilterOperator { get; }

        /// <summary>
        /// The value to use when comparing with the <Term>Filter Operator</Term>
        /// </summary>
        string ComparisonValue { get; }

        /// <summary>
        /// If this is an additional filter...
        /// </summary>
        IFilter AdditionalFilter { get; set; }

        /// <summary>
        /// Determines the data type of the attribute...
        /// </summary>
        AttributeDataType? DataType { get; set; }

        /// <summary>
        /// Encoded, if required, to prevent injection attacks...
        /// </summary>
        string ComparisonValueEncoded { get; }

        /// <summary>
        /// Serializes this filter, and its additional filter(s), as a query string...
        /// </summary>
        /// <returns>querystring</returns>
        /// <remarks>
        /// API calls support too much protocol, such as the "filter" qs parameter,
        /// to warant our own implementation of a querystring serializer
        /// </remarks>
        string Serialize();
    }
}
