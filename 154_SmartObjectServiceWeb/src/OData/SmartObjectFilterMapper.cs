/*
 * Translates the $skip and $filter parts of OData query options into a SmartObject client filter
 * that list execution consumes. The abstract base keeps the query options and a syntax-check
 * helper. The concrete mapper builds a ClientServerExecutionFilter in its constructor with the
 * clamped skip count. GetFilter later walks the parsed filter expression tree recursively, turning
 * each operator, function call, property access and constant into the matching SmartObject filter
 * node. Unmapped node kinds, operators and functions raise QueryFilterNotSupportedException, and
 * wrong argument counts raise QueryFilterSyntaxException.
 */
using System;
using System.Linq;
using Microsoft.Data.OData.Query;
using Microsoft.Data.OData.Query.SemanticAst;
using SmartObjectService.Web.Exceptions;
using SmartObjectService.Web.Extensions;
using SmartObjectService.Web.Properties;

using System.Web.Http.OData.Query;
using SourceCode.SmartObjects.Client.Filters;

namespace SmartObjectService.Web.OData
{
    /// <summary>
    /// Provides a mapping from a query to a Smart Object metadata model
    /// </summary>
    public abstract class QueryOptionsMapper
    {
        #region Constructors

        protected QueryOptionsMapper(ODataQueryOptions options)
        {
            _queryOptions = options;
        }

        #endregion

        #region Properties

        protected readonly ODataQueryOptions _queryOptions;

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the filter expression
        /// </summary>
        /// <returns>The filter expression</returns>
        public abstract ISmartObjectExecutionFilter GetFilter();

        #endregion

        #region Helpers

        /// <summary>
        /// Throws QueryFilterSyntaxException carrying the given message when the condition is
        /// false, and otherwise does nothing; it is used to check function argument counts before
        /// the arguments are translated.
        /// </summary>
        protected static void AssertSyntax(bool condition, string message)
        {
            if (!condition)
                throw new QueryFilterSyntaxException(message);
        }

        #endregion
    }

    /// <summary>
    /// Smart Object filter Object instance that wraps the SmartObjectClientExecutionFilter object within some convenience functionality
    /// </summary>
    /// <remarks>Meant to be used in conjunction with the OData Model Mapper and provide MetaData <see cref="SmartObjectMetaDataModelBinder"/></remarks>
    public class SmartObjectFilterMapper : QueryOptionsMapper
    {
        #region Constructors

        public SmartObjectFilterMapper(ODataQueryOptions queryOptions)  : base(queryOptions)
        {
            // The filter is created once here and the same instance is returned by every GetFilter
            // call, so anyone holding it sees the same Filter and SkippedRecords.
            _filterOptions = new ClientServerExecutionFilter();
            // When $skip is absent, SkippedRecords keeps its default of 0; for example $skip=-5
            // becomes 0 and $skip=20 stays 20.
            if (queryOptions.Skip != null)
            {
                // Sanitize the skip values to a base of 0 or above - negative offsets should not 
                // be allowed
                _filterOptions.SkippedRecords = Math.Max(_queryOptions.Skip.Value, 0);
            }

        }
        #endregion

        #region Private Data Members

        private readonly ClientServerExecutionFilter _filterOptions;

        #endregion

        #region Public Methods

        /// <summary>
        /// Retrieves the client server execution filter
        /// </summary>
        /// <returns>An object that is capable of filtering.  In this configuration, the
        /// subclass is a ClientServerExecution filter - a convenient class containing
        /// a Smart Object Filter instance and other ancillary methods common to SmartObject
        /// execution</returns>
        public override ISmartObjectExecutionFilter GetFilter() {
            // Filter stays null when the query has no $filter, and the list execution in this
            // document adds ascending ordering by the entity key only in that case; each call
            // re-translates the expression and overwrites Filter.
            if (_queryOptions?.Filter != null)
            {
                _filterOptions.Filter = GetFilter(_queryOptions.Filter.FilterClause.Expression);
            }

            return _filterOptions;
        }

        /// <summary>
        /// Dispatches on the node kind and recurses into children, so a whole expression becomes
        /// one nested filter tree; for example Age ge 18 becomes Or(GreaterThan(Age, 18),
        /// Equals(Age, 18)).
        /// </summary>
        private Filter GetFilter(QueryNode queryNode)
        {
            switch (queryNode.Kind)
            {
                case QueryNodeKind.BinaryOperator:
                    var operatorNode = queryNode as BinaryOperatorNode;
                    switch (operatorNode.OperatorKind)
                    {
                        case BinaryOperatorKind.Equal:
                            return new Equals(GetFilter(operatorNode.Left), GetFilter(operatorNode.Right));
                        case BinaryOperatorKind.NotEqual:
                            // There is no dedicated not-equal node, so ne is built as Not around
                            // Equals.
                            return new Not(new Equals(GetFilter(operatorNode.Left), GetFilter(operatorNode.Right)));
                        case BinaryOperatorKind.GreaterThan:
                            return new GreaterThan(GetFilter(operatorNode.Left), GetFilter(operatorNode.Right));
                        case BinaryOperatorKind.GreaterThanOrEqual:
                            // ge and le are composed as Or of the strict comparison and Equals,
                            // and both operands are translated twice, giving two separate
                            // subtrees.
                            return new Or(new GreaterThan(GetFilter(operatorNode.Left), GetFilter(operatorNode.Right)),
                                          new Equals(GetFilter(operatorNode.Left), GetFilter(operatorNode.Right)));
                        case BinaryOperatorKind.LessThan:
                            return new LessThan(GetFilter(operatorNode.Left), GetFilter(operatorNode.Right));
                        case BinaryOperatorKind.LessThanOrEqual:
                            return new Or(new LessThan(GetFilter(operatorNode.Left), GetFilter(operatorNode.Right)),
                                          new Equals(GetFilter(operatorNode.Left), GetFilter(operatorNode.Right)));
                        case BinaryOperatorKind.And:
                            return new And(GetFilter(operatorNode.Left) as LogicalFilter, GetFilter(operatorNode.Right) as LogicalFilter);
                        case BinaryOperatorKind.Or:
                            return new Or(GetFilter(operatorNode.Left) as LogicalFilter, GetFilter(operatorNode.Right) as LogicalFilter);
                    }
                    // Any binary operator without a case, such as the arithmetic ones, ends here,
                    // reported by its enum name.
                    throw new QueryFilterNotSupportedException(QueryNodeType.Operator, operatorNode.OperatorKind.ToString("G"));
                case QueryNodeKind.Convert:
                    return GetFilter(queryNode as ConvertNode);
                case QueryNodeKind.Constant:
                    return GetFilter(queryNode as ConstantNode);
                case QueryNodeKind.SingleValuePropertyAccess:
                    return GetFilter(queryNode as SingleValuePropertyAccessNode);
                case QueryNodeKind.SingleValueFunctionCall:
                    return GetFilter(queryNode as SingleValueFunctionCallNode);
                case QueryNodeKind.UnaryOperator:
                    // The operand is translated through the UnaryOperatorNode overload and the
                    // result is wrapped in Not.
                    return new Not(GetFilter(queryNode as UnaryOperatorNode) as LogicalFilter);
            }
            // Node kinds not listed above are rejected, with the kind name in the exception.
            throw new QueryFilterNotSupportedException(QueryNodeType.Node, queryNode.Kind.ToString("G"));
        }

        private Filter GetFilter(SingleValueFunctionCallNode singleValueFunctionCallNode) {
            var arguments = singleValueFunctionCallNode.Arguments.ToList();

            // The function name is upper-cased before matching, so startswith, StartsWith and
            // STARTSWITH all select the same case.
            switch (singleValueFunctionCallNode.Name.ToUpper())
            {
                case "STARTSWITH":
                    AssertSyntax(arguments.Count == 2, Resources.Error_StartsWithParameterRequirements);
                    return new StartsWith(GetFilter(arguments[0]), GetFilter(arguments[1]));
                case "ENDSWITH":
                    AssertSyntax(arguments.Count == 2, Resources.Error_EndsWithParameterRequirements);
                    return new EndsWith(GetFilter(arguments[0]), GetFilter(arguments[1]));
                // For example, substringof('abc', Name) becomes Contains(Name, 'abc').
                case "SUBSTRINGOF":
                    AssertSyntax(arguments.Count == 2, Resources.Error_SubstringOfParameterRequirements);
                    return new Contains(GetFilter(arguments[1]), GetFilter(arguments[0])); // This is not a bug, SubstringOf method from OData node has the string and pattern in incorrect order
            }
            throw new QueryFilterNotSupportedException(QueryNodeType.Function, singleValueFunctionCallNode.Name);
        }

        /// <summary>
        /// The raw constant value is paired with its EDM type reference converted to a SmartObject
        /// property type.
        /// </summary>
        private Filter GetFilter(ConstantNode constantNode) {
            return new ValueExpression(constantNode.Value, constantNode.TypeReference.ToSmartPropertyType());
        }

        /// <summary>
        /// The EDM property name goes through AsSmartObjectField and its EDM type is mapped to a
        /// SmartObject property type to build the property reference.
        /// </summary>
        private Filter GetFilter(SingleValuePropertyAccessNode propertyAccessNode) {
            return new PropertyExpression(propertyAccessNode.Property.Name.AsSmartObjectField(), propertyAccessNode.Property.Type.ToSmartPropertyType());
        }

        /// <summary>
        /// The conversion itself is dropped; only the source expression is translated.
        /// </summary>
        private Filter GetFilter(ConvertNode convertNode) {
            return GetFilter(convertNode.Source);
        }

        private Filter GetFilter(UnaryOperatorNode unaryNode) {
            return GetFilter(unaryNode.Operand);
        }

        #endregion
    }
}
