using Microsoft.AspNet.OData.Query;

namespace SmartObjectService.Web.OData
{
    using System;
    using System.Linq;

    using Microsoft.OData.UriParser;

    using SmartObjectService.Web.Exceptions;
    using SmartObjectService.Web.Extensions;

    using SourceCode.SmartObjects.Client.Filters;

    using ValueExpression = SourceCode.SmartObjects.Client.Filters.ValueExpression;
    using Filter = SourceCode.SmartObjects.Client.Filters.Filter;
    using PropertyExpression = SourceCode.SmartObjects.Client.Filters.PropertyExpression;

    using SmartObjectService.Web.Properties;

    /// <summary>
    /// Maps web API query filters to equivalent SmartObject filters.
    /// </summary>
    public class SmartObjectFilterMapper : QueryOptionsMapper
    {
        private readonly ClientServerExecutionFilter _filterOptions;

        /// <summary>
        /// Creates a new instance of <see cref="SmartObjectFilterMapper"/>
        /// </summary>
        /// <param name="queryOptions">OData query options</param>
        public SmartObjectFilterMapper(ODataQueryOptions queryOptions) : base(queryOptions)
        {
            _filterOptions = new ClientServerExecutionFilter();

            // A negative $skip is clamped to 0.
            if (queryOptions.Skip != null)
            {
                _filterOptions.SkippedRecords = Math.Max(_queryOptions.Skip.Value, 0);
            }
        }

        /// <summary>
        /// Gets the current query filter as a SmartObject filter.
        /// </summary>
        /// <returns>Filter</returns>
        public override ISmartObjectExecutionFilter GetFilter()
        {
            if (_queryOptions?.Filter != null)
            {
                // The parser's filter tree is converted into a server filter; unsupported nodes
                // throw instead of being ignored.
                _filterOptions.Filter = GetFilter(_queryOptions.Filter.FilterClause.Expression);
            }

            return _filterOptions;
        }

        /// <summary>
        /// Iterates through part of the query tree.
        /// </summary>
        /// <param name="queryNode">Current query node</param>
        /// <returns>The node as a SmartObject filter</returns>
        private Filter GetFilter(QueryNode queryNode)
        {
            switch (queryNode.Kind)
            {
                case QueryNodeKind.UnaryOperator:
                    // The operand is converted directly; if it is not a LogicalFilter, the as cast
                    // passes null to Not.
                    return new SourceCode.SmartObjects.Client.Filters.Not(GetFilter(queryNode as UnaryOperatorNode) as LogicalFilter);

                case QueryNodeKind.BinaryOperator:
                    var binaryNode = queryNode as BinaryOperatorNode;
                    switch (binaryNode.OperatorKind)
                    {
                        case BinaryOperatorKind.Equal:
                            return new SourceCode.SmartObjects.Client.Filters.Equals(GetFilter(binaryNode.Left), GetFilter(binaryNode.Right));
                        case BinaryOperatorKind.NotEqual:
                            // Not-equal is expressed as Not(Equals).
                            return new SourceCode.SmartObjects.Client.Filters.Not(new Equals(GetFilter(binaryNode.Left), GetFilter(binaryNode.Right)));
                        case BinaryOperatorKind.GreaterThan:
                            return new GreaterThan(GetFilter(binaryNode.Left), GetFilter(binaryNode.Right));
                        case BinaryOperatorKind.GreaterThanOrEqual:
                            // ">=" is built as GreaterThan OR Equals, so each side is converted
                            // twice. For example, "Age ge 5" becomes "Age > 5 or Age = 5".
                            return new Or(new GreaterThan(GetFilter(binaryNode.Left), GetFilter(binaryNode.Right)), new Equals(GetFilter(binaryNode.Left), GetFilter(binaryNode.Right)));
                        case BinaryOperatorKind.LessThan:
                            return new LessThan(GetFilter(binaryNode.Left), GetFilter(binaryNode.Right));
                        case BinaryOperatorKind.LessThanOrEqual:
                            // "<=" is built as LessThan OR Equals in the same way.
                            return new Or(new LessThan(GetFilter(binaryNode.Left), GetFilter(binaryNode.Right)), new Equals(GetFilter(binaryNode.Left), GetFilter(binaryNode.Right)));
                        case BinaryOperatorKind.And:
                            // Operands that are not logical filters become null through the as
                            // cast.
                            return new And(GetFilter(binaryNode.Left) as LogicalFilter, GetFilter(binaryNode.Right) as LogicalFilter);
                        case BinaryOperatorKind.Or:
                            return new Or(GetFilter(binaryNode.Left) as LogicalFilter, GetFilter(binaryNode.Right) as LogicalFilter);
                        default:
                            // Operators other than comparison and logical ones (for example
                            // arithmetic) are rejected as unsupported.
                            throw new QueryFilterNotSupportedException(QueryNodeType.Operator, binaryNode.OperatorKind.ToString("G"));
                    }
                
                case QueryNodeKind.Convert:
                    // Type conversions from the parser are dropped, and the source expression is
                    // compared as is.
                    return GetFilter(queryNode as ConvertNode);

                case QueryNodeKind.SingleValuePropertyAccess:
                    return GetFilter(queryNode as SingleValuePropertyAccessNode);

                case QueryNodeKind.Constant:
                    return GetFilter(queryNode as ConstantNode);

                case QueryNodeKind.SingleValueFunctionCall:
                    return GetFilter(queryNode as SingleValueFunctionCallNode);
                default:
                    throw new QueryFilterNotSupportedException(QueryNodeType.Node, queryNode.Kind.ToString("G"));
            }
        }

        /// <summary>
        /// Iterates through a function node.
        /// </summary>
        /// <param name="singleValueFunctionCallNode">Current query node</param>
        /// <returns>The node as a SmartObject filter</returns>
        private Filter GetFilter(SingleValueFunctionCallNode singleValueFunctionCallNode)
        {
            var parameters = singleValueFunctionCallNode.Parameters.ToList();
            // Function names are matched case-insensitively.
            switch (singleValueFunctionCallNode.Name.ToUpper())
            {
                case "STARTSWITH":
                    AssertSyntax(parameters.Count == 2, Resources.Error_StartsWithParameterRequirements);
                    return new StartsWith(GetFilter(parameters[0]), GetFilter(parameters[1]));
                case "ENDSWITH":
                    AssertSyntax(parameters.Count == 2, Resources.Error_EndsWithParameterRequirements);
                    return new EndsWith(GetFilter(parameters[0]), GetFilter(parameters[1]));
                case "CONTAINS":
                    AssertSyntax(parameters.Count == 2, Resources.Error_SubstringOfParameterRequirements);
                    // OData contains(haystack, needle) is mapped with its arguments in order. For
                    // example, contains(Name,'ab') becomes Contains(Name, 'ab').
                    return new Contains(GetFilter(parameters[0]), GetFilter(parameters[1]));
                default:
                    throw new QueryFilterNotSupportedException(QueryNodeType.Function, singleValueFunctionCallNode.Name);
            }
        }

        /// <summary>
        /// Converts a constant node to a placeholder for a filter value.
        /// </summary>
        /// <param name="constantNode">Current query node</param>
        /// <returns>The node as a SmartObject filter</returns>
        private Filter GetFilter(ConstantNode constantNode)
        {
            // The OData literal type is mapped to a SmartObject property type.
            return new ValueExpression(constantNode.Value, constantNode.TypeReference.ToSmartPropertyType());
        }

        /// <summary>
        /// Converts a property access node to the name of the SmartObject property.
        /// </summary>
        /// <param name="propertyAccessNode">Current query node</param>
        /// <returns>The node as a SmartObject filter</returns>
        private Filter GetFilter(SingleValuePropertyAccessNode propertyAccessNode)
        {
            // The OData property name is mapped back to its SmartObject field name, matching the
            // key mapping used for reads.
            return new PropertyExpression(propertyAccessNode.Property.Name.AsSmartObjectField(), propertyAccessNode.Property.Type.ToSmartPropertyType());
        }

        /// <summary>
        /// Converts a convert node via its source.
        /// </summary>
        /// <param name="convertNode">Current query node</param>
        /// <returns>The node as a SmartObject filter</returns>
        private Filter GetFilter(ConvertNode convertNode)
        {
            return GetFilter(convertNode.Source);
        }

        /// <summary>
        /// Converts a unary operator node via its operand.
        /// </summary>
        /// <param name="unaryNode">Current query node</param>
        /// <returns>The node as a SmartObject filter</returns>
        private Filter GetFilter(UnaryOperatorNode unaryNode)
        {
            return GetFilter(unaryNode.Operand);
        }
    }
}
