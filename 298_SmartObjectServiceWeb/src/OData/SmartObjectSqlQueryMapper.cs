/*
 * Turns OData query options into the text of a single SQL SELECT statement plus its SqlParameter
 * list, and packs both into a SqlFilter that targets a SmartObject and, optionally, one of its
 * list methods. The static Create methods build an instance through a chain of constructors that
 * records the object name, an optional foreign-key filter, the list method's columns and inputs,
 * and an optional association. GetFilter then runs GenerateFilter, which appends SELECT, FROM,
 * WHERE, HAVING and ORDER BY in that order. The WHERE text comes from a recursive walk over the
 * parsed $filter tree by the BuildWhereClause overloads, which share one StringBuilder and one
 * parameter list. Some equality tests are moved out of that walk into the _havingClause field, so
 * WHERE must be built before HAVING is read.
 */
using Microsoft.AspNet.OData.Query;
using Microsoft.OData.Edm;
using Microsoft.OData.UriParser;
using SmartObjectService.Web.Exceptions;
using SmartObjectService.Web.Extensions;
using SmartObjectService.Web.Properties;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Text;
using SourceCode.Web.Api.Common.Extensions;
using SourceCode.SmartObjects.Client;


namespace SmartObjectService.Web.OData
{
    /// <summary>
    /// Instances are created through the static Create methods, which call the private
    /// constructors, or by derived classes through the protected constructor followed by
    /// InitializeListMethod and InitializeAssociations. Each instance produces one SqlFilter.
    /// </summary>
    public class SmartObjectSqlQueryMapper : QueryOptionsMapper
    {

        #region Fields

        /// <summary>
        /// Goes into the FROM clause in brackets. The protected constructor rejects null or
        /// whitespace values, so this is always set.
        /// </summary>
        private readonly string _smartObjectName;

        private readonly string _filterKeyName;
        private readonly object _filterKeyValue;

        /// <summary>
        /// Collects equality predicates that BuildHavingClause takes out of the WHERE walk, joined
        /// with AND. GenerateFilter appends it after WHERE, so it is filled as a side effect of
        /// building WHERE.
        /// </summary>
        private readonly StringBuilder _havingClause = new StringBuilder();

        /// <summary>
        /// When set, FROM reads from [Object].[Method] and the resulting filter carries this value
        /// as its ListMethodName.
        /// </summary>
        private string _configuredListMethod;

        /// <summary>
        /// The association subquery is used only when all three of these names are non-whitespace.
        /// </summary>
        private string _associatedSmartObjectName;
        private string _associatedSelectorKeyName;
        private string _associatedFilterKeyName;

        /// <summary>
        /// Column names that serve both as the default select list and as the allowed set when
        /// $select is checked.
        /// </summary>
        private IEnumerable<string> _properties;

        /// <summary>
        /// The list method's inputs and required properties. Both must be non-empty for any
        /// predicate to be moved into HAVING.
        /// </summary>
        private PropertyReferenceCollection _inputProperties;
        private PropertyReferenceCollection _requiredProperties;

        /// <summary>
        /// Used only when the request has no $orderby. Create sets it to the entity key name or to
        /// an empty string.
        /// </summary>
        protected string _defaultOrderBy = string.Empty;

        /// <summary>
        /// Each of these characters is escaped by wrapping it in brackets, so it matches literally
        /// inside LIKE. '[' comes first so that the brackets added for the other two are not
        /// escaped again.
        /// </summary>
        public static readonly char[] SqlLikeClauseWildcardCharacters = { '[', '%', '_' };
        /// <summary>
        /// Base name for SQL parameters. Later ones get a numeric suffix from
        /// GetUniqueDbParameterName (Param, Param1, Param2 and so on).
        /// </summary>
        private const string DbParamName = "Param";
        /// <summary>
        /// A $select entry equal to this passes the column check whenever the property list has at
        /// least one entry. It is also passed to EncloseWithBrackets.
        /// </summary>
        private const string WildcardAll = "*";

        /// <summary>
        /// Function names are matched against this list after ToUpper. These functions become LIKE
        /// predicates, and comparing one of them to true or false is written as a bare LIKE.
        /// </summary>
        private static readonly string[] ODataFunctionsThatUseSqlLikeOperator =
        {
            "STARTSWITH",
            "ENDSWITH",
            "CONTAINS"
        };


        #endregion Fields


        #region Constructors and Parsers

        public string DefaultOrderBy
        {
            get => _defaultOrderBy;
            set => _defaultOrderBy = value;
        }

        private SmartObjectSqlQueryMapper(ODataQueryOptions queryOptions, SmartObject smartObject)
            : this(queryOptions, smartObject, null, null)
        { }

        /// <summary>
        /// A null smartObject already fails in the chained constructor, because its null name trips
        /// the whitespace check there. When GetListMethod returns a method, its return properties
        /// become the column list and its name, inputs and required properties are recorded.
        /// Otherwise every smart object property is a column and no list method is set, which also
        /// turns off HAVING diversion.
        /// </summary>
        private SmartObjectSqlQueryMapper(ODataQueryOptions queryOptions, SmartObject smartObject, string filterKeyName, object filterKeyValue)
            : this(queryOptions, smartObject?.Name, filterKeyName, filterKeyValue)
        {
            if (smartObject == null)
            {
                throw new ArgumentNullException(nameof(smartObject));
            }

            var defaultListMethod = smartObject.GetListMethod();

            if (defaultListMethod != null)
            {
                _properties = defaultListMethod.ReturnProperties.Cast<SmartProperty>().Select(p => p.Name).ToArray();
                InitializeListMethod(defaultListMethod.Name, defaultListMethod.InputProperties, defaultListMethod.RequiredProperties, _properties);

                return;
            }

            _properties = smartObject.Properties.Cast<SmartProperty>()
                                     .Select(p => p.Name)
                                     .ToArray();
        }

        /// <summary>
        /// Assumed to run first in every constructor chain. It validates the object name and
        /// normalises the filter key name, so later steps can rely on _smartObjectName being
        /// present.
        /// </summary>
        protected SmartObjectSqlQueryMapper(ODataQueryOptions queryOptions, string smartObjectName, string filterKeyName, object filterKeyValue)
            : base(queryOptions)
        {
            if (string.IsNullOrWhiteSpace(smartObjectName))
            {
                throw new ArgumentNullException(nameof(smartObjectName));
            }

            _defaultOrderBy = string.Empty;
            _smartObjectName = smartObjectName;
            _filterKeyName = filterKeyName.AsSmartObjectField();
            _filterKeyValue = filterKeyValue;
        }

        /// <summary>
        /// Runs the full list-method setup first, then records the association names used by the
        /// foreign-key subquery.
        /// </summary>
        private SmartObjectSqlQueryMapper(ODataQueryOptions queryOptions, SmartObject smartObject, string filterKeyName, object filterKeyValue, string associatedSmartObjectName, string associatedSelectorKeyName, string associatedFilterKeyName)
            : this(queryOptions, smartObject, filterKeyName, filterKeyValue)
        {
            InitializeAssociations(associatedSmartObjectName, associatedSelectorKeyName, associatedFilterKeyName);
        }

        /// <summary>
        /// Overwrites _properties along with the method details, so a derived class can swap in a
        /// different column list after construction.
        /// </summary>
        protected void InitializeListMethod(string methodName, PropertyReferenceCollection inputProperties, PropertyReferenceCollection requiredProperties, IEnumerable<string> properties)
        {
            _configuredListMethod = methodName;
            _inputProperties = inputProperties;
            _requiredProperties = requiredProperties;
            _properties = properties;
        }

        protected void InitializeAssociations(string associatedSmartObjectName, string associatedSelectorKeyName, string associatedFilterKeyName)
        {
            // Each name is normalised with AsSmartObjectField so it matches how the other field
            // names are formed before bracketing.
            _associatedSmartObjectName = associatedSmartObjectName.AsSmartObjectField();
            _associatedSelectorKeyName = associatedSelectorKeyName.AsSmartObjectField();
            _associatedFilterKeyName = associatedFilterKeyName.AsSmartObjectField();
        }

        internal static SqlFilter Create(ODataQueryOptions queryOptions, SmartObject smartObject)
        {
            return Create(queryOptions, smartObject, null);
        }

        /// <summary>
        /// Without a $filter, the first declared key of the entity type becomes the default sort,
        /// but only if a smart object property has exactly that name (case-sensitive Equals). For
        /// example, key "Id" and property "Id" give ORDER BY [Id], while key "ID" with property
        /// "Id" gives no default order. With a $filter present, or with no entity type, the default
        /// order stays empty.
        /// </summary>
        internal static SqlFilter Create(ODataQueryOptions queryOptions, SmartObject smartObject, IEdmEntityType entityType)
        {
            var builder = new SmartObjectSqlQueryMapper(queryOptions, smartObject);
            var primaryKeyName = entityType?.DeclaredKey?.FirstOrDefault()?.Name;

            var primaryKeyExists = false;

            if (queryOptions?.Filter == null)
            {
                // Check whether the primary key exists.
                foreach (SmartProperty property in smartObject.Properties)
                {
                    if (property.Name.Equals(primaryKeyName))
                    {
                        primaryKeyExists = true;

                        break;
                    }
                }
            }

            builder.DefaultOrderBy = primaryKeyExists ? primaryKeyName : string.Empty;

            // GenerateFilter always returns a SqlFilter, so this cast does not yield null.
            return builder.GetFilter() as SqlFilter;
        }

        internal static SqlFilter Create(ODataQueryOptions queryOptions, SmartObject smartObject, string filterKeyName, object filterKeyValue)
        {
            return Create(queryOptions, smartObject, filterKeyName, filterKeyValue, null, null, null);
        }

        /// <summary>
        /// The most general factory. All key and association arguments may be null, in which case
        /// the WHERE clause carries only the translated $filter.
        /// </summary>
        internal static SqlFilter Create(ODataQueryOptions queryOptions, SmartObject smartObject, string filterKeyName, object filterKeyValue, string associatedSmartObjectName, string associatedSelectorKeyName, string associatedFilterKeyName)
        {
            var builder = new SmartObjectSqlQueryMapper(queryOptions, smartObject, filterKeyName, filterKeyValue, associatedSmartObjectName, associatedSelectorKeyName, associatedFilterKeyName);

            return builder.GetFilter() as SqlFilter;
        }

        public override ISmartObjectExecutionFilter GetFilter()
        {
            return GenerateFilter();
        }

        #endregion Constructors and Parsers

        #region Helpers


        /// <summary>
        /// TOP is written only when $top is present and $skip is absent. Skipping is handled
        /// outside the SQL through SkippedRecords, so a TOP here would cut rows before the skip is
        /// applied. Negative $top is clamped to 0, so $top=10 gives "TOP 10 ".
        /// </summary>
        private static void BuildSelectClause(ODataQueryOptions queryOptions, IEnumerable<string> properties, StringBuilder sql)
        {
            if (queryOptions?.Top != null && queryOptions.Skip == null)
            {
                var topCount = queryOptions.Top.Value >= 0 ? queryOptions.Top.Value : 0;
                sql.Append($"TOP {topCount} ");
            }

            if (!string.IsNullOrEmpty(queryOptions?.SelectExpand?.RawSelect))
            {
                // $select is read from its raw text: split on commas, empty entries dropped, each
                // entry trimmed and normalised. Nested select syntax is not parsed here.
                var userSelectedProperties = queryOptions.SelectExpand.RawSelect.Split(',')
                                                                                .Where(c => !string.IsNullOrEmpty(c))
                                                                                .Select(c => c.Trim().AsSmartObjectField())
                                                                                .ToList();

                // Ensure Select parameters are in ReturnProperties
                // Any user selected properties that don't appear in ReturnProperties indicates
                // malformed OData query
                if (!userSelectedProperties.All(c => properties.Any(p => c == WildcardAll || p.Equals(c, StringComparison.CurrentCultureIgnoreCase))))
                {
                    throw ExceptionHelper.BadRequest(Resources.Error_SelectNotInReturnProperties);
                }

                // Columns are written as the caller spelled them, not in the casing of the
                // property list, because the check above ignores case.
                var commaSeparatedProperties = string.Join(",", userSelectedProperties.Select(c => c.EncloseWithBrackets(WildcardAll)));

                sql.Append(commaSeparatedProperties);
            }
            else
            {
                // With no $select, including the subquery call that passes null options, every
                // known column is listed in order. A single column gives just "[Column]".
                var commaSeparatedProperties = string.Join(",", properties.Select(p => p.EncloseWithBrackets()));

                sql.Append(commaSeparatedProperties);
            }
        }

        /// <summary>
        /// An explicit $orderby always replaces the default order. The default applies only when
        /// $orderby is absent and the default is not blank.
        /// </summary>
        private static void BuildOrderClause(OrderByQueryOption orderByQueryOption, StringBuilder sql, string defaultOrderBy)
        {
            if (orderByQueryOption != null)
            {
                // Each comma-separated $orderby entry is trimmed and normalised, then handed to
                // GetOrderByFields, which reads any asc or desc suffix.
                var orderBy = GetOrderByFields(orderByQueryOption.RawValue.Split(',')
                                                                  .Where(c => !string.IsNullOrEmpty(c))
                                                                  .Select(c => c.Trim().AsSmartObjectField()));

                sql.Append(" ORDER BY ").Append(orderBy);
            }
            else if (!string.IsNullOrEmpty(defaultOrderBy) && !string.IsNullOrWhiteSpace(defaultOrderBy))
            {
                var orderBy = GetOrderByFields(new List<string> { defaultOrderBy });

                if (orderBy.Length > 0)
                {
                    sql.Append(" ORDER BY ").Append(orderBy);
                }
            }
        }

        /// <summary>
        /// Builds the ORDER BY column list. An entry containing a space or tab is split: its first
        /// part is the column and its last part sets the direction. For example, "Name desc" gives
        /// "[Name] DESC", "Name asc" or "Name foo" gives "[Name] ASC", and plain "Name" gives
        /// "[Name]" with no direction.
        /// </summary>
        private static StringBuilder GetOrderByFields(IEnumerable<string> columns)
        {
            var fields = new StringBuilder();
            var separatorCharacter = new[] { " ", "\t" };

            foreach (var column in columns)
            {
                if (separatorCharacter.Any(column.Contains))
                {
                    var columnParts = column.Split(separatorCharacter, StringSplitOptions.RemoveEmptyEntries);

                    // Attribute ASC/DESC
                    fields.Append(columnParts.First().EncloseWithBrackets());
                    fields.Append(' ').Append(columnParts.Last().Equals("DESC", StringComparison.OrdinalIgnoreCase) ? "DESC" : "ASC");
                    fields.Append(',');
                }
                else
                {
                    fields.Append(column.EncloseWithBrackets());
                    fields.Append(',');
                }
            }

            // Removes the trailing comma. This relies on at least one column having been appended,
            // because the last character is removed unconditionally.
            fields.Remove(fields.Length - 1, 1);

            return fields;
        }

        /// <summary>
        /// Makes LIKE wildcards in a value literal. For example, "50%_off" becomes "50[%][_]off"
        /// and "a[b" becomes "a[[]b". Null or whitespace-only input returns null, so that parameter
        /// is sent with a null value.
        /// </summary>
        private static string EscapeLikeClauseWildcardCharacters(string likeClauseValue)
        {
            if (!string.IsNullOrWhiteSpace(likeClauseValue))
            {
                return SqlLikeClauseWildcardCharacters.Aggregate(likeClauseValue, (current, wildcard) => current.Replace(wildcard.ToString(), string.Format("[{0}]", wildcard)));
            }

            return null;
        }

        #endregion Helpers

        #region Logic

        /// <summary>
        /// The order of steps matters. The WHERE walk fills _havingClause, so HAVING can only be
        /// appended after it. ORDER BY must come last to be valid SQL.
        /// </summary>
        private SqlFilter GenerateFilter()
        {
            var sql = new StringBuilder();
            var dbParameters = new List<DbParameter>();

            sql.Append("SELECT ");

            BuildSelectClause(_queryOptions, _properties, sql);

            sql.Append(" FROM ");

            BuildFromClause(sql);

            if (_queryOptions != null)
            {
                // The foreign-key predicate and the translated $filter are combined inside
                // BuildWhereClause, so both share the single parameter list.
                var whereClause = BuildWhereClause(_queryOptions.Filter, dbParameters);

                if (!string.IsNullOrEmpty(whereClause))
                {
                    sql.Append(" WHERE ").Append(whereClause);
                }

                if (_havingClause.Length > 0)
                {
                    sql.Append(" HAVING ").Append(_havingClause);
                }

                BuildOrderClause(_queryOptions.OrderBy, sql, _defaultOrderBy);
            }
            else
            {
                // Without query options, the foreign-key predicate is written straight into the
                // main statement and no ordering or TOP is applied.
                if (!string.IsNullOrWhiteSpace(_filterKeyName))
                {
                    sql.Append(" WHERE ");
                    AddForeignKeyWhereClause(sql, dbParameters);
                }

                if (_havingClause.Length > 0)
                {
                    sql.Append(" HAVING ").Append(_havingClause);
                }
            }

            // The SQL text and the parameter array travel together. Every @name in the text has a
            // matching entry in dbParameters.
            var filter = new SqlFilter(sql.ToString(), dbParameters.ToArray());            

            if (!string.IsNullOrWhiteSpace(_configuredListMethod))
            {
                filter.ListMethodName = _configuredListMethod;
            }

            if (_queryOptions?.Skip != null)
            {
                // Negative $skip is clamped to 0. This value stands in for the TOP that
                // BuildSelectClause leaves out whenever $skip is present.
                filter.SkippedRecords = Math.Max(_queryOptions.Skip.Value, 0);
            }

            return filter;
        }

        /// <summary>
        /// useAssociation switches the table to the associated object for the subquery. The
        /// configured list method is appended in both cases, so the subquery reads the associated
        /// object through the same method name.
        /// </summary>
        private void BuildFromClause(StringBuilder sql, bool useAssociation = false)
        {
            if (useAssociation)
            {
                sql.Append(_associatedSmartObjectName.EncloseWithBrackets());
            }
            else
            {
                sql.Append(_smartObjectName.EncloseWithBrackets());
            }

            if (!string.IsNullOrWhiteSpace(_configuredListMethod))
            {
                sql.Append('.').Append(_configuredListMethod.EncloseWithBrackets());
            }
        }

        private string BuildWhereClause(FilterQueryOption filterQueryOption, ICollection<DbParameter> dbParameters)
        {
            var sql = new StringBuilder();

            AddForeignKeyWhereClause(sql, dbParameters);

            if (filterQueryOption == null)
            {
                return sql.ToString();
            }

            if (sql.Length > 0)
            {
                sql.Append(" AND ");
            }

            BuildWhereClause(filterQueryOption.FilterClause.Expression, sql, dbParameters);

            return sql.ToString();
        }

        private void AddForeignKeyWhereClause(StringBuilder whereClause, ICollection<DbParameter> dbParameters)
        {
            if (!string.IsNullOrWhiteSpace(_filterKeyName))
            {
                whereClause.Append(_filterKeyName.EncloseWithBrackets()).Append(" = ");// EQ operator

                var useAssociation = !string.IsNullOrWhiteSpace(_associatedSmartObjectName) && !string.IsNullOrWhiteSpace(_associatedSelectorKeyName) && !string.IsNullOrWhiteSpace(_associatedFilterKeyName);

                if (useAssociation)
                {
                    // Begin Subquery
                    whereClause.Append("(SELECT ");
                    // Passing null options means no TOP and no $select, so the subquery selects
                    // only the one selector column.
                    BuildSelectClause(null, new List<string> { _associatedSelectorKeyName }, whereClause);                    
                    whereClause.Append(" FROM ");
                    BuildFromClause(whereClause, true);
                    whereClause.Append(" WHERE ").Append(_associatedFilterKeyName.EncloseWithBrackets()).Append(" = ");
                }

                var filterDbParameterName = GetUniqueDbParameterName(dbParameters, DbParamName);
                whereClause.AppendFormat("@{0}", filterDbParameterName);

                dbParameters.Add(new SqlParameter
                {
                    ParameterName = filterDbParameterName,
                    Value = _filterKeyValue
                });

                if (useAssociation)
                {
                    // Close sub-query
                    whereClause.Append(')');
                }
            }
        }

        /// <summary>
        /// Entry point of the recursive walk over the $filter tree. Each node kind has its own
        /// overload, and all of them append to the same builder. Any other node kind throws
        /// QueryFilterNotSupportedException with the kind's enum name.
        /// </summary>
        private void BuildWhereClause(QueryNode queryNode, StringBuilder whereClause, ICollection<DbParameter> dbParameters)
        {
            switch (queryNode.Kind)
            {
                case QueryNodeKind.UnaryOperator:
                    BuildWhereClause(queryNode as UnaryOperatorNode, whereClause, dbParameters);
                    break;

                case QueryNodeKind.BinaryOperator:
                    BuildWhereClause(queryNode as BinaryOperatorNode, whereClause, dbParameters);
                    break;

                case QueryNodeKind.Convert:
                    BuildWhereClause(queryNode as ConvertNode, whereClause, dbParameters);
                    break;

                case QueryNodeKind.SingleValuePropertyAccess:
                    BuildWhereClause(queryNode as SingleValuePropertyAccessNode, whereClause);
                    break;

                case QueryNodeKind.Constant:
                    BuildWhereClause(queryNode as ConstantNode, whereClause, dbParameters);
                    break;

                case QueryNodeKind.SingleValueFunctionCall:
                    BuildWhereClause(queryNode as SingleValueFunctionCallNode, whereClause, dbParameters);
                    break;

                default:
                    throw new QueryFilterNotSupportedException(QueryNodeType.Node, queryNode.Kind.ToString("G"));
            }
        }

        /// <summary>
        /// Writes NOT in front of the operand, whatever the unary operator kind.
        /// </summary>
        private void BuildWhereClause(UnaryOperatorNode unaryOperatorNode, StringBuilder whereClause, ICollection<DbParameter> dbParameters)
        {
            BuildWhereClause(unaryOperatorNode.Operand, whereClause.Append(" NOT "), dbParameters);
        }

        private void BuildWhereClause(BinaryOperatorNode binaryOperatorNode, StringBuilder whereClause, ICollection<DbParameter> dbParameters)
        {
            if (BuildHavingClause(binaryOperatorNode))
            {
                return;
            }

            var @operator = GetOperator(binaryOperatorNode);

            var functionCallNode = binaryOperatorNode.Left as SingleValueFunctionCallNode ?? binaryOperatorNode.Right as SingleValueFunctionCallNode;

            // A text-matching function compared with = or != is written as a bare LIKE predicate.
            // The comparison constant is dropped, and NOT is added when it is false with = or true
            // with !=. Both operand orders are accepted.
            if (functionCallNode != null && ODataFunctionsThatUseSqlLikeOperator.Contains(functionCallNode.Name.ToUpper()))
            {
                // Looking for only the false condition e.g. 560!=startswith(SomeProperty,'SomeValueToCheck')
                if (@operator == "=" || @operator == "!=")
                {
                    var constantNode = binaryOperatorNode.Right as ConstantNode ?? binaryOperatorNode.Left as ConstantNode;

                    // For example, "startswith(Name,'a') eq false" gives " NOT ([Name] LIKE
                    // @Param+'%')", while "eq true" or "ne false" gives the LIKE without NOT. When
                    // neither side is a constant, no NOT is written.
                    if (constantNode != null && (constantNode.Value.Equals(false) != (@operator == "!=")))
                    {
                        whereClause.Append(" NOT ");
                    }

                    whereClause.Append('(');
                    BuildWhereClause(functionCallNode, whereClause, dbParameters);
                    whereClause.Append(')');

                    return;
                }
            }

            whereClause.Append('(');

            BuildWhereClause(binaryOperatorNode.Left, whereClause, dbParameters);
            whereClause.Append(@operator);
            BuildWhereClause(binaryOperatorNode.Right, whereClause, dbParameters);

            whereClause.Append(')');
        }

        /// <summary>
        /// Returns true when the equality has been written into _havingClause instead of WHERE.
        /// This needs a list method with inputs and required properties, an Equal operator, a
        /// property on one side and a non-null constant with non-blank literal text on the other.
        /// </summary>
        private bool BuildHavingClause(BinaryOperatorNode binaryOperatorNode)
        {
            if (_inputProperties == null || _inputProperties.Count <= 0 || _requiredProperties == null || _requiredProperties.Count <= 0)
            {
                return false;
            }

            if (binaryOperatorNode == null)
            {
                return false;
            }

            if (binaryOperatorNode.OperatorKind != BinaryOperatorKind.Equal)
            {
                return false;
            }

            var propertyAccessNode = binaryOperatorNode.Left as SingleValuePropertyAccessNode ?? binaryOperatorNode.Right as SingleValuePropertyAccessNode;

            if (propertyAccessNode == null)
            {
                return false;
            }

            var propertyNodeName = propertyAccessNode.Property?.Name.AsSmartObjectField();

            // Ensure that all input parameters are required for this filter to become part of the having clause
            var allInputPropertiesAreRequired = _inputProperties.Cast<SmartProperty>()
                                                                .Intersect(_requiredProperties.Cast<SmartProperty>())
                                                                .ToList()
                                                                .All(p => p.Name != propertyNodeName);

            if (allInputPropertiesAreRequired)
            {
                return false;
            }

            var constantNode = binaryOperatorNode.Right.AsConstantNode() ?? binaryOperatorNode.Left.AsConstantNode();

            if (constantNode?.Value == null || string.IsNullOrWhiteSpace(constantNode.LiteralText))
            {
                return false;
            }

            // Several diverted predicates are joined with AND. For example, Region eq 'West' then
            // Year eq 2020 gives "[Region]= 'West'  AND [Year]=2020".
            if (_havingClause.Length > 0)
            {
                _havingClause.Append(" AND ");
            }

            _havingClause.Append(propertyNodeName.EncloseWithBrackets());

            // HAVING values are written into the SQL as literals, not as parameters. String values
            // are quoted and embedded single quotes are doubled, so O'Neil becomes 'O''Neil'.
            // Dates, times and guids are quoted in an invariant form. Other values use ToString().
            var valueString = constantNode.TypeReference is EdmStringTypeReference ? $" '{(constantNode.Value as string)?.Replace("'", "''")}' "
                : constantNode.Value is DateTimeOffset dateTimeOffset ? $" '{dateTimeOffset.ToString("yyyy-MM-ddTHH:mm:ss.fffzzz", CultureInfo.InvariantCulture)}' "
                : constantNode.Value is Date || constantNode.Value is TimeOfDay || constantNode.Value is TimeSpan || constantNode.Value is Guid ? string.Format(CultureInfo.InvariantCulture, " '{0}' ", constantNode.Value)
                : constantNode.Value.ToString();

            _havingClause.Append('=').Append(valueString);

            return true;
        }

        private string GetOperator(BinaryOperatorNode node)
        {
            switch (node.OperatorKind)
            {
                case BinaryOperatorKind.Equal:
                    return "=";

                case BinaryOperatorKind.NotEqual:
                    return "!=";

                case BinaryOperatorKind.GreaterThan:
                    return ">";

                case BinaryOperatorKind.GreaterThanOrEqual:
                    return ">=";

                case BinaryOperatorKind.LessThan:
                    return "<";

                case BinaryOperatorKind.And:
                    return " AND ";

                case BinaryOperatorKind.Or:
                    return " OR ";

                case BinaryOperatorKind.LessThanOrEqual:
                    return "<=";

                case BinaryOperatorKind.Add:
                    return "+";

                case BinaryOperatorKind.Subtract:
                    return "-";

                case BinaryOperatorKind.Multiply:
                    return "*";

                case BinaryOperatorKind.Divide:
                    return "/";

                case BinaryOperatorKind.Modulo:
                    return "%";

                default:
                    throw new QueryFilterNotSupportedException(QueryNodeType.Operator, node.OperatorKind.ToString("G"));
            }
        }

        /// <summary>
        /// Type conversions in the tree are dropped and only the source expression is written, so
        /// SQL applies its own implicit conversion.
        /// </summary>
        private void BuildWhereClause(ConvertNode convertNode, StringBuilder whereClause, ICollection<DbParameter> dbParameters)
        {
            BuildWhereClause(convertNode.Source, whereClause, dbParameters);
        }

        /// <summary>
        /// A null node writes nothing. The property name is normalised and bracketed the same way
        /// as select and order columns.
        /// </summary>
        private void BuildWhereClause(SingleValuePropertyAccessNode propertyAccessNode, StringBuilder whereClause)
        {
            if (propertyAccessNode == null)
            {
                return;
            }

            whereClause.Append(propertyAccessNode.Property.Name.AsSmartObjectField().EncloseWithBrackets());
        }

        private void BuildWhereClause(ConstantNode constantNode, StringBuilder whereClause, ICollection<DbParameter> dbParameters)
        {
            // A null literal rewrites the operator just written. For example, "([Name]!=" becomes
            // "([Name] IS NOT NULL" and "([Name]=" becomes "([Name] IS NULL". With any other
            // preceding text, NULL is appended as is.
            if (constantNode.TypeReference == null && constantNode.LiteralText.Equals("null", StringComparison.OrdinalIgnoreCase))
            {
                if (whereClause.LastIndexOf('!') == whereClause.Length - 2)
                {
                    whereClause.Replace("!=", " IS NOT ", whereClause.LastIndexOf('!'), 2);
                }
                else if (whereClause.LastIndexOf('=') == whereClause.Length - 1)
                {
                    whereClause.Replace("=", " IS ", whereClause.LastIndexOf('='), 1);
                }

                whereClause.Append("NULL");

                return;
            }

            var dbParamName = GetUniqueDbParameterName(dbParameters, DbParamName);
            whereClause.AppendFormat("@{0}", dbParamName);

            // TimeOfDay constants are sent as their string form instead of as the TimeOfDay
            // object.
            if (constantNode.TypeReference != null && EdmTypeSemantics.IsTimeOfDay(constantNode.TypeReference))
            {
                dbParameters.Add(new SqlParameter
                {
                    ParameterName = dbParamName,
                    Value = constantNode.Value?.ToString()
                });

                return;
            }

            // Escape the Like clause wildcards for string params of a LIKE
            var sql = constantNode.TypeReference is EdmStringTypeReference ? whereClause.ToString() : string.Empty;
            dbParameters.Add(new SqlParameter
            {
                ParameterName = dbParamName,
                Value = sql.EndsWith(" LIKE @" + dbParamName, StringComparison.Ordinal) ||
                        sql.EndsWith(" LIKE '%'+@" + dbParamName, StringComparison.Ordinal)
                    ? EscapeLikeClauseWildcardCharacters(constantNode.Value as string)
                    : constantNode.Value
            });
        }

        /// <summary>
        /// Maps OData string, math and date functions to T-SQL, writing argument nodes recursively
        /// between fixed text. The argument count is checked with AssertSyntax before any text is
        /// written, and unknown function names throw QueryFilterNotSupportedException.
        /// </summary>
        private void BuildWhereClause(SingleValueFunctionCallNode singleValueFunctionCallNode, StringBuilder whereClause,
            ICollection<DbParameter> dbParameters)
        {
            var queryNodes = singleValueFunctionCallNode.Parameters.ToList();

            switch (singleValueFunctionCallNode.Name.ToUpper())
            {
                // The value parameter is appended right after " LIKE ", which lets the constant
                // handler see the LIKE and escape wildcards. The trailing "+'%'" makes it a prefix
                // match.
                case "STARTSWITH":
                    AssertSyntax(queryNodes.Count() == 2, Resources.Error_StartsWithParameterRequirements);

                    BuildWhereClause(queryNodes[0], whereClause, dbParameters);

                    BuildWhereClause(queryNodes[1], whereClause.Append(" LIKE "), dbParameters);

                    whereClause.Append("+'%'");

                    break;

                case "ENDSWITH":
                    AssertSyntax(queryNodes.Count() == 2, Resources.Error_EndsWithParameterRequirements);

                    BuildWhereClause(queryNodes[0], whereClause, dbParameters);

                    BuildWhereClause(queryNodes[1], whereClause.Append(" LIKE '%'+"), dbParameters);

                    break;

                case "CONTAINS":
                    AssertSyntax(queryNodes.Count() == 2, Resources.Error_SubstringOfParameterRequirements);

                    BuildWhereClause(queryNodes[0], whereClause, dbParameters);

                    BuildWhereClause(queryNodes[1], whereClause.Append(" LIKE '%'+"), dbParameters);

                    whereClause.Append("+'%'");

                    break;

                case "LENGTH":

                    AssertSyntax(queryNodes.Count() == 1, Resources.Error_LengthParameterRequirements);

                    BuildWhereClause(queryNodes[0], whereClause.Append("LEN("), dbParameters);

                    whereClause.Append(')');

                    break;

                case "INDEXOF":
                    AssertSyntax(queryNodes.Count() == 2, Resources.Error_IndexOfParameterRequirements);

                    // OData indexof is zero-based and takes (text, search), while CHARINDEX is
                    // one-based and takes (search, text). The arguments are therefore swapped and
                    // 1 is subtracted: indexof(Name,'b') becomes "CHARINDEX(@Param,[Name])-1".
                    BuildWhereClause(queryNodes[1], whereClause.Append("CHARINDEX("), dbParameters);

                    BuildWhereClause(queryNodes[0], whereClause.Append(','), dbParameters);

                    whereClause.Append(")-1");

                    break;

                case "REPLACE":
                    AssertSyntax(queryNodes.Count() == 3, Resources.Error_ReplaceParameterRequirements);

                    BuildWhereClause(queryNodes[0], whereClause.Append("REPLACE("), dbParameters);

                    BuildWhereClause(queryNodes[1], whereClause.Append(','), dbParameters);

                    BuildWhereClause(queryNodes[2], whereClause.Append(','), dbParameters);

                    whereClause.Append(')');

                    break;

                case "SUBSTRING":
                    // OData substring positions are zero-based and SUBSTRING is one-based, so 1 is
                    // added to the start. In the two-argument form, SQL needs an explicit length,
                    // built as LEN(text) minus the start.
                    AssertSyntax(queryNodes.Count() == 2 || queryNodes.Count() == 3, Resources.Error_SubstringParameterRequirements);

                    BuildWhereClause(queryNodes[0], whereClause.Append("SUBSTRING("), dbParameters);

                    // Assign start position.
                    if (queryNodes.Count() == 2)
                    {
                        // Find the length of the tokens and include them. Ex SUBSTRING(Value,1,LEN(Value)-1);
                        var tokenPosition = whereClause.LastIndexOf('(') + 1;

                        var tokens = new char[whereClause.Length - tokenPosition];
                        whereClause.CopyTo(tokenPosition, tokens, 0, whereClause.Length - tokenPosition);

                        BuildWhereClause(queryNodes[1], whereClause.Append(','), dbParameters);

                        var lenPosition = whereClause.LastIndexOf(',') + 1;

                        var lenTokens = new char[whereClause.Length - lenPosition];
                        whereClause.CopyTo(lenPosition, lenTokens, 0, whereClause.Length - lenPosition);

                        whereClause.Append("+1");

                        // Assign length to end of string.
                        whereClause.Append(',').Append("LEN").Append('(').Append(tokens).Append(")-").Append(lenTokens).Append(')');
                    }

                    // Assign a range within the string
                    if (queryNodes.Count() == 3)
                    {
                        // The three-argument form passes the OData length straight through. For
                        // example, substring(Name,1,3) becomes
                        // "SUBSTRING([Name],@Param+1,@Param1)".
                        BuildWhereClause(queryNodes[1], whereClause.Append(","), dbParameters);
                        whereClause.Append("+1");

                        // Assign length to end of string.
                        BuildWhereClause(queryNodes[2], whereClause.Append(","), dbParameters);

                        whereClause.Append(')');
                    }

                    break;

                case "TRIM":
                    AssertSyntax(queryNodes.Count() == 1, Resources.Error_TrimParameterRequirements);

                    // Trims both ends by nesting LTrim around RTrim.
                    BuildWhereClause(queryNodes[0], whereClause.Append("LTrim(RTrim("), dbParameters);

                    whereClause.Append(')').Append(')');

                    break;

                case "CONCAT":
                    AssertSyntax(queryNodes.Count() == 2, Resources.Error_ConcatParameterRequirements);

                    // Concatenation uses the + operator, which SQL applies to string operands.
                    BuildWhereClause(queryNodes[0], whereClause, dbParameters);

                    BuildWhereClause(queryNodes[1], whereClause.Append('+'), dbParameters);

                    break;

                case "ROUND":
                    AssertSyntax(queryNodes.Count() == 1, Resources.Error_RoundParameterRequirements);

                    // Round is given 0 decimal places, matching OData's round to the nearest whole
                    // number.
                    BuildWhereClause(queryNodes[0], whereClause.Append("ROUND("), dbParameters);

                    whereClause.Append(",0)");

                    break;

                case "FLOOR":
                    AssertSyntax(queryNodes.Count() == 1, Resources.Error_FloorParameterRequirements);

                    BuildWhereClause(queryNodes[0], whereClause.Append("FLOOR("), dbParameters);

                    whereClause.Append(')');

                    break;

                case "CEILING":
                    AssertSyntax(queryNodes.Count() == 1, Resources.Error_CeilingParameterRequirements);

                    BuildWhereClause(queryNodes[0], whereClause.Append("CEILING("), dbParameters);

                    whereClause.Append(')');

                    break;

                case "YEAR":
                    AssertSyntax(queryNodes.Count() == 1, Resources.Error_YearParameterRequirements);

                    BuildWhereClause(queryNodes[0], whereClause.Append("YEAR("), dbParameters);

                    whereClause.Append(')');

                    break;

                case "MONTH":
                    AssertSyntax(queryNodes.Count() == 1, Resources.Error_MonthParameterRequirements);

                    BuildWhereClause(queryNodes[0], whereClause.Append("MONTH("), dbParameters);

                    whereClause.Append(')');

                    break;

                case "DAY":
                    AssertSyntax(queryNodes.Count() == 1, Resources.Error_DayParameterRequirements);

                    BuildWhereClause(queryNodes[0], whereClause.Append("DAY("), dbParameters);

                    whereClause.Append(')');

                    break;

                case "HOUR":
                case "HOURS":
                    AssertSyntax(queryNodes.Count() == 1, Resources.Error_HourParameterRequirements);

                    // The singular and plural OData names share one DATEPART mapping. The same
                    // holds for minute and second below.
                    BuildWhereClause(queryNodes[0], whereClause.Append("DATEPART(HOUR,"), dbParameters);

                    whereClause.Append(')');

                    break;

                case "MINUTE":
                case "MINUTES":
                    AssertSyntax(queryNodes.Count() == 1, Resources.Error_MinuteParameterRequirements);

                    BuildWhereClause(queryNodes[0], whereClause.Append("DATEPART(MINUTE,"), dbParameters);

                    whereClause.Append(')');

                    break;

                case "SECOND":
                case "SECONDS":
                    AssertSyntax(queryNodes.Count() == 1, Resources.Error_SecondParameterRequirements);

                    BuildWhereClause(queryNodes[0], whereClause.Append("DATEPART(SECOND,"), dbParameters);

                    whereClause.Append(')');

                    break;

                case "CAST":
                    AssertSyntax(queryNodes.Count() == 2, Resources.Error_CastParameterRequirements);
                    // The second argument must be a constant naming an Edm type. GetSQLType turns
                    // that name into the SQL type after AS.
                    BuildWhereClause(queryNodes[0], whereClause.Append("CAST("), dbParameters);

                    whereClause.Append(" AS ");
                    GetSQLType(queryNodes[1] as ConstantNode, whereClause);

                    whereClause.Append(')');

                    break;

                default:
                    throw new QueryFilterNotSupportedException(QueryNodeType.Function, singleValueFunctionCallNode.Name);
            }
        }

        /// <summary>
        /// Converts an Edm type name to a T-SQL type name. Null, unknown names and Edm.String all
        /// give nvarchar, which in a T-SQL CAST without a length is limited to 30 characters.
        /// Decimal casts round to two places.
        /// </summary>
        private void GetSQLType(ConstantNode node, StringBuilder whereClause)
        {
            var value = (node.Value ?? string.Empty).ToString();

            if (value == "Edm.Decimal")
            {
                whereClause.Append("decimal(18,2)");
            }
            else if (value == "Edm.Int64")
            {
                whereClause.Append("bigint");
            }
            else if (value == "Edm.Int32")
            {
                whereClause.Append("int");
            }
            else if (value == "Edm.Int16")
            {
                whereClause.Append("smallint");
            }
            else if (value == "Edm.Boolean")
            {
                whereClause.Append("bit");
            }
            else if (value == "Edm.DateTime")
            {
                whereClause.Append("datetime");
            }
            else if (value == "Edm.Time")
            {
                whereClause.Append("time");
            }
            else if (value == "Edm.String")
            {
                whereClause.Append("nvarchar");
            }
            else if (value == "Edm.Guid")
            {
                whereClause.Append("uniqueidentifier");
            }
            else
            {
                whereClause.Append("nvarchar");
            }
        }

        private string GetUniqueDbParameterName(ICollection<DbParameter> dbParameters, string suggestedName)
        {
            if (dbParameters == null || dbParameters.Count <= 0)
            {
                return suggestedName;
            }

            var uniqueName = suggestedName;
            var dbParameterNames = dbParameters.Select(p => p.ParameterName).ToList();

            if (!dbParameterNames.Contains(uniqueName))
            {
                return uniqueName;
            }

            var i = 1;

            do
            {
                uniqueName = suggestedName + i;
                i++;
            }
            while (dbParameterNames.Contains(uniqueName));

            return uniqueName;
        }
        #endregion Logic
    }
}
