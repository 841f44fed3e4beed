/*
 * Turns OData query options for one SmartObject into a SQL SELECT statement plus a list of
 * DbParameter values, returned as a SqlFilter. The static Create overloads build a mapper, may set
 * a default sort key, and call GetFilter, which runs GenerateFilter. GenerateFilter writes the
 * select list, then the FROM target (the SmartObject, or its list method), then a WHERE clause, a
 * HAVING clause and an ORDER BY clause. The WHERE clause joins an optional foreign-key test with a
 * recursive walk of the $filter tree, whose BuildWhereClause overloads each handle one node kind
 * and write into one shared StringBuilder and one shared parameter list. Some equality tests on
 * properties that are both input and required go into the instance's HAVING buffer as literals
 * instead of the WHERE text. $skip is not written into the SQL but is stored on
 * SqlFilter.SkippedRecords.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web.Http.OData.Query;
using Microsoft.Data.Edm;
using Microsoft.Data.Edm.Library;
using Microsoft.Data.OData.Query;
using Microsoft.Data.OData.Query.SemanticAst;
using SmartObjectService.Web.Exceptions;
using SmartObjectService.Web.Extensions;
using SmartObjectService.Web.Properties;
using SourceCode.SmartObjects.Client;
using SourceCode.Web.Api.Common.Extensions;
using ConstantNode = Microsoft.Data.OData.Query.SemanticAst.ConstantNode;
using SingleValuePropertyAccessNode = Microsoft.Data.OData.Query.SemanticAst.SingleValuePropertyAccessNode;
using SingleValueFunctionCallNode = Microsoft.Data.OData.Query.SingleValueFunctionCallNode;

namespace SmartObjectService.Web.OData
{
    /// <summary>
    /// Reads _queryOptions from QueryOptionsMapper. Each Create call builds a new instance, and the
    /// instance's fields carry state from construction into GenerateFilter.
    /// </summary>
    public class SmartObjectSqlQueryMapper : QueryOptionsMapper
    {
        #region Fields

        /// <summary>
        /// Filled by BuildHavingClause while the $filter tree is walked, with terms joined by AND.
        /// GenerateFilter reads it after the walk, so it must come after BuildWhereClause in that
        /// method.
        /// </summary>
        private readonly StringBuilder _havingClause = new StringBuilder();

        private readonly string _smartObjectName;
        /// <summary>
        /// Passed through AsSmartObjectField in the constructor. When not blank,
        /// AddForeignKeyWhereClause writes an equality test on this column, bound to
        /// _filterKeyValue as a parameter.
        /// </summary>
        private readonly string _filterKeyName;
        private readonly object _filterKeyValue;

        /// <summary>
        /// When set, the FROM target becomes [SmartObject].[Method] and the name is copied to
        /// SqlFilter.ListMethodName.
        /// </summary>
        private string _configuredListMethod;

        /// <summary>
        /// The foreign-key test becomes a subquery against the associated SmartObject only when all
        /// three association names are non-blank.
        /// </summary>
        private string _associatedSmartObjectName;
        private string _associatedSelectorKeyName;
        private string _associatedFilterKeyName;

        /// <summary>
        /// Used only when the request has no $orderby; Create sets it to the entity key or to
        /// empty.
        /// </summary>
        protected string _defaultOrderBy = string.Empty;

        private IEnumerable<string> _properties;
        /// <summary>
        /// BuildHavingClause does nothing unless both collections are non-null and non-empty.
        /// </summary>
        private PropertyReferenceCollection _inputProperties;
        private PropertyReferenceCollection _requiredProperties;

        /// <summary>
        /// Base parameter name. GetUniqueDbParameterName adds a counter on a clash, giving Param,
        /// Param1, Param2 and so on within one query.
        /// </summary>
        private const string DbParamName = "Param";
        /// <summary>
        /// A selected column equal to this passes the $select check whatever the return properties
        /// are.
        /// </summary>
        private const string WildcardAll = "*";

        /// <summary>
        /// Each character is wrapped in brackets so LIKE matches it literally. '[' comes first so
        /// that brackets added for '%' and '_' are not escaped again; for example "5%_a" becomes
        /// "5[%][_]a".
        /// </summary>
        public static readonly char[] SqlLikeClauseWildcardCharacters = { '[', '%', '_' };

        /// <summary>
        /// Functions that compile to LIKE. A comparison of one of these with true or false is
        /// folded into a plain or negated LIKE test rather than compared as a value.
        /// </summary>
        private static readonly string[] ODataFunctionsThatUseSqlLikeOperator =
        {
            "STARTSWITH",
            "ENDSWITH",
            "SUBSTRINGOF"
        };

        #endregion

        #region Properties

        public string DefaultOrderBy
        {
            get => _defaultOrderBy;
            set => _defaultOrderBy = value;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Builds a mapper with no foreign-key filter.
        /// </summary>
        private SmartObjectSqlQueryMapper(ODataQueryOptions queryOptions, SmartObject smartObject)
            : this(queryOptions, smartObject, null, null)
        {
        }

        /// <summary>
        /// Resolves the select list and list-method state from the SmartObject after the protected
        /// constructor has stored the name and filter key.
        /// </summary>
        private SmartObjectSqlQueryMapper(ODataQueryOptions queryOptions, SmartObject smartObject, string filterKeyName, object filterKeyValue)
            : this(queryOptions, smartObject?.Name, filterKeyName, filterKeyValue)
        {
            if (smartObject == null)
            {
                throw new ArgumentNullException("smartObject");
            }

            // If no SmartList or List Method is specified, get all SmartObject Properties
            var listMethod = smartObject.GetListMethod();
            // With a list method, only its return properties can be selected, and its input and
            // required properties become the HAVING candidates.
            if (listMethod != null)
            {
                _properties = listMethod.ReturnProperties.Cast<SmartProperty>().Select(p => p.Name).ToArray();
                InitializeListMethod(listMethod.Name, listMethod.InputProperties, listMethod.RequiredProperties, _properties);
            }
            else
            {
                // With no list method, every SmartObject property is selected, and
                // _configuredListMethod, _inputProperties and _requiredProperties stay null, so no
                // HAVING terms are built.
                _properties = smartObject.Properties.Cast<SmartProperty>()
                                                    .Select(p => p.Name)
                                                    .ToArray();
            }
        }

        /// <summary>
        /// Rejects a blank SmartObject name. The filter key name is passed through
        /// AsSmartObjectField, and the filter key value is stored as given.
        /// </summary>
        protected SmartObjectSqlQueryMapper(ODataQueryOptions queryOptions, string smartObjectName,
                                            string filterKeyName, object filterKeyValue)
            : base(queryOptions)
        {
            if (string.IsNullOrWhiteSpace(smartObjectName))
            {
                throw new ArgumentNullException("smartObjectName");
            }

            _defaultOrderBy = string.Empty;
            _smartObjectName = smartObjectName;
            _filterKeyName = filterKeyName.AsSmartObjectField();
            _filterKeyValue = filterKeyValue;
        }

        /// <summary>
        /// Adds the association names used by AddForeignKeyWhereClause to build its subquery.
        /// </summary>
        private SmartObjectSqlQueryMapper(ODataQueryOptions queryOptions, SmartObject smartObject,
                                          string filterKeyName, object filterKeyValue,
                                          string associatedSmartObjectName, string associatedSelectorKeyName,
                                          string associatedFilterKeyName)
            : this(queryOptions, smartObject, filterKeyName, filterKeyValue)
        {
            InitializeAssociations(associatedSmartObjectName, associatedSelectorKeyName, associatedFilterKeyName);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sets the state read later by BuildFromClause, BuildHavingClause, BuildSelectClause and
        /// GenerateFilter. It replaces any select list set before.
        /// </summary>
        protected void InitializeListMethod(string methodName,
                                            PropertyReferenceCollection inputProperties,
                                            PropertyReferenceCollection requiredProperties,
                                            IEnumerable<string> properties)
        {
            _configuredListMethod = methodName;
            _inputProperties = inputProperties;
            _requiredProperties = requiredProperties;
            _properties = properties;
        }

        /// <summary>
        /// Each name is passed through AsSmartObjectField. If any of them ends up blank, the plain
        /// foreign-key test is used.
        /// </summary>
        protected void InitializeAssociations(string associatedSmartObjectName,
                                              string associatedSelectorKeyName,
                                              string associatedFilterKeyName)
        {
            _associatedSmartObjectName = associatedSmartObjectName.AsSmartObjectField();
            _associatedSelectorKeyName = associatedSelectorKeyName.AsSmartObjectField();
            _associatedFilterKeyName = associatedFilterKeyName.AsSmartObjectField();
        }

        /// <summary>
        /// Same as passing a null entity type, which leaves no default sort order.
        /// </summary>
        internal static SqlFilter Create(ODataQueryOptions queryOptions, SmartObject smartObject)
        {
            return Create(queryOptions, smartObject, null);
        }

        /// <summary>
        /// Sorts by the entity's first declared key by default, but only when there is no $filter
        /// and a SmartObject property has exactly that name (Equals, case-sensitive). For example,
        /// key "ID" with a property "ID" and no $orderby gives ORDER BY [ID].
        /// </summary>
        internal static SqlFilter Create(ODataQueryOptions queryOptions, SmartObject smartObject, IEdmEntityType entityType)
        {
            var smartObjectSqlQueryMapper = new SmartObjectSqlQueryMapper(queryOptions, smartObject);
            // A null entity type, or one with no key, gives a null key, and Equals(null) never
            // matches, so keyFound stays false.
            string key = entityType?.DeclaredKey?.FirstOrDefault()?.Name;
            bool keyFound = false;

            if (queryOptions?.Filter == null)
            {
                foreach (SmartProperty prop in smartObject.Properties)
                {
                    if (prop.Name.Equals(key))
                    {
                        keyFound = true;
                        break;
                    }
                }
            }

            smartObjectSqlQueryMapper.DefaultOrderBy = keyFound ? key : string.Empty;

            // GetFilter is typed as ISmartObjectExecutionFilter, so the result is cast back to the
            // SqlFilter that GenerateFilter builds.
            return smartObjectSqlQueryMapper.GetFilter() as SqlFilter;
        }

        internal static SqlFilter Create(ODataQueryOptions queryOptions, SmartObject smartObject,
                                         string filterKeyName, object filterKeyValue)
        {
            return Create(queryOptions, smartObject, filterKeyName, filterKeyValue, null, null, null);
        }

        /// <summary>
        /// Used for navigation requests. The filter key limits rows to one parent, and the
        /// association names turn that test into a subquery.
        /// </summary>
        internal static SqlFilter Create(ODataQueryOptions queryOptions, SmartObject smartObject,
                                         string filterKeyName, object filterKeyValue,
                                         string associatedSmartObjectName, string associatedSelectorKeyName,
                                         string associatedFilterKeyName)
        {
            var smartObjectSqlQueryMapper = new SmartObjectSqlQueryMapper(queryOptions, smartObject,
                                                                          filterKeyName, filterKeyValue,
                                                                          associatedSmartObjectName, associatedSelectorKeyName, associatedFilterKeyName);
            return smartObjectSqlQueryMapper.GetFilter() as SqlFilter;
        }

        public override ISmartObjectExecutionFilter GetFilter()
        {
            return GenerateFilter();
        }

        /// <summary>
        /// Writes an optional TOP and the column list after "SELECT ". It is also called with null
        /// options for the single column of the association subquery, and then writes no TOP.
        /// </summary>
        private static void BuildSelectClause(ODataQueryOptions queryOptions, IEnumerable<string> properties, StringBuilder sql)
        {
            // $top=5 with no $skip gives "TOP 5 ". With $skip present no TOP is written, and the
            // skip count is stored on the SqlFilter instead. A negative $top is clamped to TOP 0.
            int topValue;

            // Append TOP if the query contains top and not skip -- not supported with ROW_NUMBER() in Microsoft SQL Server 2008, 2012
            if (queryOptions?.Top != null && queryOptions.Skip == null)
            {
                // Top 0 is valid - so do not set to 50 as default as in the sp
                topValue = queryOptions.Top.Value >= 0 ? queryOptions.Top.Value : 0;
                sql.Append("TOP ").Append(topValue).Append(' ');
            }

            // $select is split on commas; empty entries are dropped and the rest are trimmed and
            // passed through AsSmartObjectField. Each column must equal a return property
            // (case-insensitive, current culture) or be "*", otherwise the request fails with a
            // bad-request error. With an empty property list every column fails, even "*".
            if (!string.IsNullOrEmpty(queryOptions?.SelectExpand?.RawSelect))
            {
                var columns = queryOptions.SelectExpand.RawSelect
                    .Split(',')
                    .Where(c => !string.IsNullOrEmpty(c))
                    .Select(c => c.Trim().AsSmartObjectField())
                    .ToList();

                // validate the list of selected fields is a subset of return properties
                if (!columns.All(c => properties.Any(p => c == WildcardAll || string.Equals(p, c, StringComparison.CurrentCultureIgnoreCase))))
                {
                    throw ExceptionHelper.BadRequest(Resources.Error_SelectNotInReturnProperties);
                }

                // WildcardAll is passed to EncloseWithBrackets so the wildcard is handled apart
                // from real column names.
                string selectedColumns = string.Join(",", columns.Select(c => c.EncloseWithBrackets(WildcardAll)));

                sql.Append(selectedColumns);
            }
            else
            {
                // Without $select, every property resolved by the constructor is listed in its
                // stored order.
                string selectedColumns = string.Join(",", properties.Select(p => p.EncloseWithBrackets()));
                sql.Append(selectedColumns);
            }
        }

        /// <summary>
        /// An explicit $orderby always takes priority. The default key is used only when $orderby
        /// is absent and the key is not blank.
        /// </summary>
        private static void BuildOrderClause(OrderByQueryOption orderByQueryOption, StringBuilder sql, string defaultOrderBy)
        {
            if (orderByQueryOption != null)
            {
                // Each comma-separated entry is trimmed and passed through AsSmartObjectField
                // before GetOrderByFields splits off any direction.
                StringBuilder columns = GetOrderByFields(
                    orderByQueryOption.RawValue
                                      .Split(',')
                                      .Where(c => !string.IsNullOrEmpty(c))
                                      .Select(c => c.Trim().AsSmartObjectField()));

                sql.Append(" ORDER BY ").Append(columns);
            }
            else if (!string.IsNullOrEmpty(defaultOrderBy) && !string.IsNullOrWhiteSpace(defaultOrderBy))
            {
                StringBuilder columns = GetOrderByFields(new List<string> { defaultOrderBy });

                if (columns.Length > 0)
                {
                    sql.Append(" ORDER BY ").Append(columns);
                }
            }
        }

        /// <summary>
        /// Builds a comma-separated ORDER BY list. An entry with a space or tab is split into
        /// tokens: the first is the column and the last is kept as the direction only if it is asc
        /// or desc, in any case. For example "Name desc" gives "[Name] desc", while "Name foo"
        /// gives "[Name]".
        /// </summary>
        private static StringBuilder GetOrderByFields(IEnumerable<string> columns)
        {
            var columnBuilder = new StringBuilder();
            string[] spaceSeparators = { " ", "\t" };

            foreach (string colExpression in columns)
            {
                // appending the sort order
                if (spaceSeparators.Any(colExpression.Contains))
                {
                    string[] colAndSortOrder = colExpression.Split(spaceSeparators, StringSplitOptions.RemoveEmptyEntries);
                    columnBuilder.Append(colAndSortOrder.First().EncloseWithBrackets());
                    string sortOrder = colAndSortOrder.Last();
                    if (sortOrder.Equals("asc", StringComparison.OrdinalIgnoreCase) || sortOrder.Equals("desc", StringComparison.OrdinalIgnoreCase))
                    {
                        columnBuilder.Append(' ').Append(sortOrder);
                    }
                    columnBuilder.Append(',');
                }
                else
                {
                    columnBuilder.Append(colExpression.EncloseWithBrackets());
                    columnBuilder.Append(',');
                }
            }

            // Removing last comma
            columnBuilder.Remove(columnBuilder.Length - 1, 1);

            return columnBuilder;
        }

        /// <summary>
        /// Returns null for null, empty or whitespace-only input, so such a LIKE value is bound as
        /// a null parameter value.
        /// </summary>
        private static string EscapeLikeClauseWildcardCharacters(string likeClauseValue)
        {
            if (!string.IsNullOrWhiteSpace(likeClauseValue))
            {
                return SqlLikeClauseWildcardCharacters
                       .Aggregate(likeClauseValue, (current, wildcard) => current.Replace(wildcard.ToString(), $"[{wildcard}]"));
            }

            return null;
        }

        /// <summary>
        /// Builds the statement in the order SQL needs: SELECT, FROM, WHERE, HAVING, ORDER BY.
        /// Parameters are collected in a list that is passed down and becomes the SqlFilter's
        /// parameter array.
        /// </summary>
        private SqlFilter GenerateFilter()
        {
            var whereClause = new StringBuilder();
            var dbParameters = new List<DbParameter>();

            var sql = new StringBuilder();
            sql.Append("SELECT ");

            BuildSelectClause(_queryOptions, _properties, sql);

            sql.Append(" FROM ");

            BuildFromClause(sql);

            SqlFilter sqlFilter;

            // With query options, the foreign-key test and $filter are combined inside
            // BuildWhereClause, and ORDER BY follows HAVING.
            if (_queryOptions != null)
            {
                var filterClauseValue = BuildWhereClause(_queryOptions.Filter, dbParameters);

                if (!string.IsNullOrEmpty(filterClauseValue))
                {
                    whereClause.Append(" WHERE ").Append(filterClauseValue);
                }

                // adding the HAVING clause
                if (_havingClause.Length > 0)
                {
                    whereClause.Append(" HAVING ").Append(_havingClause);
                }

                sql.Append(whereClause);
                BuildOrderClause(_queryOptions.OrderBy, sql, _defaultOrderBy);
            }
            else
            {
                // If no query options are provided then set a WHERE clause to filter based on the filterKeyName/filterKeyValue
                // This situation can arise when we try to fetch records based on the navigation link
                if (!string.IsNullOrWhiteSpace(_filterKeyName))
                {
                    sql.Append(" WHERE ");
                    AddForeignKeyWhereClause(sql, dbParameters);
                }

                // Apply the having clause to the query
                if (_havingClause.Length > 0)
                {
                    sql.Append(" HAVING ").Append(_havingClause);
                }
            }

            // The SQL text and its parameters are packed together; parameter names in the text
            // match the ParameterName of each entry.
            sqlFilter = new SqlFilter(sql.ToString(), dbParameters.ToArray());

            if (!string.IsNullOrWhiteSpace(_configuredListMethod))
            {
                sqlFilter.ListMethodName = _configuredListMethod;
            }

            // $skip is clamped at zero and stored for the caller to apply; it never appears in the
            // SQL text.
            if (_queryOptions?.Skip != null)
            {
                sqlFilter.SkippedRecords = Math.Max(_queryOptions.Skip.Value, 0);
            }

            return sqlFilter;
        }

        /// <summary>
        /// The associated SmartObject name is used only for the foreign-key subquery. The
        /// configured list method suffix is added in both cases.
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

        /// <summary>
        /// Returns an empty string when there is neither a filter key nor a $filter, and
        /// GenerateFilter then writes no WHERE.
        /// </summary>
        private string BuildWhereClause(FilterQueryOption filterQueryOption, ICollection<DbParameter> dbParameters)
        {
            var whereClause = new StringBuilder();

            // Add a where clause for the filter key (foreign key for associated SmartObject) if present
            AddForeignKeyWhereClause(whereClause, dbParameters);

            if (filterQueryOption == null)
            {
                return whereClause.ToString();
            }

            // Joins the foreign-key test and the $filter expression with AND only when both are
            // present.
            if (whereClause.Length > 0)
            {
                whereClause.Append(" AND ");
            }

            // Starts the recursive walk at the root of the parsed $filter expression.
            BuildWhereClause(filterQueryOption.FilterClause.Expression, whereClause, dbParameters);

            return whereClause.ToString();
        }

        private void AddForeignKeyWhereClause(StringBuilder whereClause, ICollection<DbParameter> dbParameters)
        {
            if (!string.IsNullOrWhiteSpace(_filterKeyName))
            {
                // Filter key may not present for some queries/calls, e.g., GET /Accounts
                whereClause.Append(_filterKeyName.EncloseWithBrackets()).Append(" = ");

                bool isAssociation = !string.IsNullOrWhiteSpace(_associatedSmartObjectName) &&
                                     !string.IsNullOrWhiteSpace(_associatedSelectorKeyName) &&
                                     !string.IsNullOrWhiteSpace(_associatedFilterKeyName);

                // Adding a subquery to filter on the external SmartObject foreign key 
                if (isAssociation)
                {
                    whereClause.Append("(SELECT ");
                    // Null options give no TOP and no $select check, so the subquery selects only
                    // the selector key column.
                    BuildSelectClause(null, new[] { _associatedSelectorKeyName }, whereClause);
                    whereClause.Append(" FROM ");
                    BuildFromClause(whereClause, true);
                    whereClause.Append(" WHERE ").Append(_associatedFilterKeyName.EncloseWithBrackets()).Append(" = ");
                }

                // Parameters from $filter constants may already be in the list, so the name is
                // made unique against it.
                string paramName = GetUniqueDbParameterName(dbParameters, DbParamName);
                whereClause.AppendFormat("@{0}", paramName);

                // Add the foreign key value to the parameter
                dbParameters.Add(new SqlParameter
                {
                    ParameterName = paramName,
                    Value = _filterKeyValue
                });

                // Closes the subquery after the parameter reference, so the bracket pairs with the
                // "(SELECT " written above.
                if (isAssociation)
                {
                    whereClause.Append(')');
                }
            }
        }

        /// <summary>
        /// Dispatches on node kind to the typed overloads, which call back here for child nodes.
        /// Any other node kind throws QueryFilterNotSupportedException.
        /// </summary>
        private void BuildWhereClause
        (
            QueryNode queryNode,
            StringBuilder whereClause,
            ICollection<DbParameter> dbParameters
        )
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
        /// Writes NOT before the operand for every unary operator node.
        /// </summary>
        private void BuildWhereClause(UnaryOperatorNode unaryOperatorNode, StringBuilder whereClause, ICollection<DbParameter> dbParameters)
        {
            BuildWhereClause(unaryOperatorNode.Operand, whereClause.Append(" NOT "), dbParameters);
        }

        /// <summary>
        /// Writes a parenthesized binary expression. A diverted HAVING term or a folded LIKE
        /// comparison is handled first and returns early.
        /// </summary>
        private void BuildWhereClause(BinaryOperatorNode binaryOperatorNode, StringBuilder whereClause,
                                      ICollection<DbParameter> dbParameters)
        {
            // When the comparison is moved into the HAVING buffer, nothing is written to the WHERE
            // text for this node.
            if (BuildHavingClause(binaryOperatorNode))
            {
                return;
            }

            // Called before any SQL text is written, so an unsupported operator throws without
            // leaving part of the node behind.
            string opStr = GetOperator(binaryOperatorNode);

            // Finds a function call on either side, for example the startswith call in
            // "startswith(Name,'Ab') eq true".
            var special = binaryOperatorNode.Left as SingleValueFunctionCallNode ?? binaryOperatorNode.Right as SingleValueFunctionCallNode;

            // Check for queries like 'endswith(Property, 'string') eq true' or 'endswith(Property,string) eq false'
            if (special != null && ODataFunctionsThatUseSqlLikeOperator.Contains(special.Name.ToUpper()) && (opStr == "=" || opStr == "!="))
            {
                var constantNode = binaryOperatorNode.Right as ConstantNode ?? binaryOperatorNode.Left as ConstantNode;

                // A false constant with eq, or a true constant with ne, negates. No constant at all
                // gives the plain LIKE test.
                if (constantNode != null && (constantNode.Value.Equals(false) != (opStr == "!=")))
                {
                    whereClause.Append(" NOT ");
                }

                whereClause.Append('(');
                BuildWhereClause(special, whereClause, dbParameters);
                whereClause.Append(')');
                return;
            }

            // General case: "Price gt 5" gives "([Price]>@Param)", with 5 bound to Param. The
            // operator is written between the two children, so the order of these calls must not
            // change.
            whereClause.Append('(');
            BuildWhereClause(binaryOperatorNode.Left, whereClause, dbParameters);
            whereClause.Append(opStr);
            BuildWhereClause(binaryOperatorNode.Right, whereClause, dbParameters);
            whereClause.Append(')');
        }

        /// <summary>
        /// Returns true only when the equality was written into _havingClause. The caller then
        /// skips the WHERE text for this node.
        /// </summary>
        private bool BuildHavingClause(BinaryOperatorNode binaryOperatorNode)
        {
            if (_inputProperties == null || _inputProperties.Count <= 0 || _requiredProperties == null || _requiredProperties.Count <= 0)
            {
                return false;
            }

            // Only eq comparisons can be moved. Other operators stay in WHERE.
            if (binaryOperatorNode == null || binaryOperatorNode.OperatorKind != BinaryOperatorKind.Equal)
            {
                return false;
            }

            var propertyAccessNode = binaryOperatorNode.Left as SingleValuePropertyAccessNode ?? binaryOperatorNode.Right as SingleValuePropertyAccessNode;

            if (propertyAccessNode == null)
            {
                return false;
            }

            // The name is passed through AsSmartObjectField so it can be compared with
            // SmartProperty names and used as a column.
            string propertyNodeName = propertyAccessNode.Property?.Name.AsSmartObjectField();

            // make sure others input properties are required -- shortcut
            if (_inputProperties.Cast<SmartProperty>().Intersect(_requiredProperties.Cast<SmartProperty>()).ToList()
                                 .All(p => p.Name != propertyNodeName))
            {
                return false;
            }

            // getting the node that has the value
            var valueNode = binaryOperatorNode.Right.AsConstantNode() ?? binaryOperatorNode.Left.AsConstantNode();

            // A null value or an empty literal, as in "Prop eq null", is left to the WHERE path
            // and its IS NULL handling.
            if (valueNode?.Value == null || string.IsNullOrWhiteSpace(valueNode.LiteralText))
            {
                return false;
            }

            // Several moved equalities are joined with AND inside the one HAVING clause.
            if (_havingClause.Length > 0)
            {
                _havingClause.Append(" AND ");
            }

            _havingClause.Append(propertyNodeName.EncloseWithBrackets());

            string val;
            if (valueNode.TypeReference is EdmStringTypeReference)
            {
                // The HAVING value is inlined as a literal, not a parameter. Single quotes are
                // doubled for string values. Dates, times and guids are quoted in an invariant
                // form, and other types use their ToString form.
                val = " '" + (valueNode.Value as string)?.Replace("'", "''") + "' ";
            }
            else if (valueNode.Value is DateTime dateValue)
            {
                val = " '" + dateValue.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture) + "' ";
            }
            else if (valueNode.Value is DateTimeOffset dateOffsetValue)
            {
                val = " '" + dateOffsetValue.ToString("yyyy-MM-ddTHH:mm:ss.fffzzz", CultureInfo.InvariantCulture) + "' ";
            }
            else if (valueNode.Value is TimeSpan || valueNode.Value is Guid)
            {
                val = " '" + string.Format(CultureInfo.InvariantCulture, "{0}", valueNode.Value) + "' ";
            }
            else
            {
                // Numbers and other types use ToString with no culture argument, so the current
                // culture formats them.
                val = valueNode.Value.ToString();
            }

            // Each term has the form "[Prop]= 'value' " for quoted types, or "[Prop]=value"
            // otherwise.
            _havingClause.Append('=').Append(val);

            return true;
        }

        /// <summary>
        /// Maps an OData binary operator to SQL text. AND and OR carry their own spaces, while
        /// comparison and arithmetic operators are written without spaces. Any other kind throws
        /// QueryFilterNotSupportedException.
        /// </summary>
        private string GetOperator(BinaryOperatorNode node)
        {
            string opStr;
            switch (node.OperatorKind)
            {
                case BinaryOperatorKind.Equal:
                    opStr = "=";
                    break;
                case BinaryOperatorKind.NotEqual:
                    opStr = "!=";
                    break;
                case BinaryOperatorKind.GreaterThan:
                    opStr = ">";
                    break;
                case BinaryOperatorKind.GreaterThanOrEqual:
                    opStr = ">=";
                    break;
                case BinaryOperatorKind.LessThan:
                    opStr = "<";
                    break;
                case BinaryOperatorKind.And:
                    opStr = " AND ";
                    break;
                case BinaryOperatorKind.Or:
                    opStr = " OR ";
                    break;
                case BinaryOperatorKind.LessThanOrEqual:
                    opStr = "<=";
                    break;
                case BinaryOperatorKind.Add:
                    opStr = "+";
                    break;
                case BinaryOperatorKind.Subtract:
                    opStr = "-";
                    break;
                case BinaryOperatorKind.Multiply:
                    opStr = "*";
                    break;
                case BinaryOperatorKind.Divide:
                    opStr = "/";
                    break;
                case BinaryOperatorKind.Modulo:
                    opStr = "%";
                    break;
                default:
                    throw new QueryFilterNotSupportedException(QueryNodeType.Operator, node.OperatorKind.ToString("G"));
            }
            return opStr;
        }

        /// <summary>
        /// Conversion nodes add no SQL; only their source expression is written, so no CAST is
        /// produced here.
        /// </summary>
        private void BuildWhereClause(ConvertNode convertNode, StringBuilder whereClause, ICollection<DbParameter> dbParameters)
        {
            BuildWhereClause(convertNode.Source, whereClause, dbParameters);
        }

        /// <summary>
        /// Writes the property name, passed through AsSmartObjectField and EncloseWithBrackets, as
        /// a column reference.
        /// </summary>
        private void BuildWhereClause(SingleValuePropertyAccessNode propertyAccessNode, StringBuilder whereClause)
        {
            if (propertyAccessNode == null)
            {
                return;
            }

            whereClause.Append(propertyAccessNode.Property.Name.AsSmartObjectField().EncloseWithBrackets());
        }

        private void BuildWhereClause
        (
            ConstantNode constantNode,
            StringBuilder whereClause,
            ICollection<DbParameter> dbParameters
        )
        {
            // The check looks only at the end of the text written so far. "([Name]!=" ends with
            // "!=" and becomes "([Name] IS NOT NULL", and "([Name]=" becomes "([Name] IS NULL". No
            // parameter is added for a null literal.
            if ((constantNode.TypeReference == null) && constantNode.LiteralText.Equals("null", StringComparison.OrdinalIgnoreCase))
            {
                // while no TypeReference and a value of null implies this constant value is meant to be null (allowing for usage like "propName Eq null" and "Null Eq propName")
                // my finding is that for IQueryable data sources this does not seem to be the case...the FilterQueryOption.ApplyTo method will see the literal and throw a NULL exception
                // To avoid this exception, it seems that with a "null" literal text you cannot use the OData syntax of "add param1" with the null value and the Eq operator, instead we must pass "null"
                // since LINQ will then properly evaluate is as SQL. Since "Eq" was the only way to get here a "Is" statement should replace the "Eq" statement as the query is built.
                if (whereClause.LastIndexOf('!') == (whereClause.Length - 2))
                {
                    // found a NOT Equals corresponding to "ne"
                    whereClause.Replace("!=", " IS NOT ", whereClause.LastIndexOf('!'), 2);
                }
                else if (whereClause.LastIndexOf('=') == (whereClause.Length - 1))
                {
                    // found an Equals corresponding to "eq"
                    whereClause.Replace("=", " IS ", whereClause.LastIndexOf('='), 1);
                }

                // now just add the null expression for "IS NULL" or "IS NOT NULL"
                whereClause.Append("NULL");
            }
            else
            {
                // Every other constant is bound as a parameter, with its name made unique against
                // the list.
                string paramName = GetUniqueDbParameterName(dbParameters, DbParamName);
                whereClause.AppendFormat("@{0}", paramName);

                // Add the constant value as a parameter value for the following cases:
                // 1) Constant value doesn't have a type - as is the case for filtering a TypeProperty, e.g., $filter=Address/City eq 'Redmond'
                // 2) Constant value type is String
                var sql = constantNode.TypeReference is EdmStringTypeReference ? whereClause.ToString() : string.Empty;
                dbParameters.Add(new SqlParameter
                {
                    ParameterName = paramName,
                    Value = (sql.EndsWith(" LIKE @" + paramName, StringComparison.Ordinal) ||
                             sql.EndsWith(" LIKE '%'+@" + paramName, StringComparison.Ordinal))
                        ? EscapeLikeClauseWildcardCharacters(constantNode.Value as string)
                        : constantNode.Value
                });
            }
        }

        /// <summary>
        /// Writes SQL Server equivalents of OData functions. Each case checks the argument count
        /// with AssertSyntax before writing anything, and an unknown name throws
        /// QueryFilterNotSupportedException.
        /// </summary>
        private void BuildWhereClause
        (
            SingleValueFunctionCallNode singleValueFunctionCallNode,
            StringBuilder whereClause,
            ICollection<DbParameter> dbParameters
        )
        {
            var argumentNodes = singleValueFunctionCallNode.Arguments.ToList();

            // Function names are compared in upper case, so startswith and StartsWith map the same
            // way.
            switch (singleValueFunctionCallNode.Name.ToUpper())
            {
                // startswith(Name,'Ab') gives "[Name] LIKE @Param+'%'", with Ab escaped for LIKE.
                case "STARTSWITH":
                    AssertSyntax(argumentNodes.Count == 2, Resources.Error_StartsWithParameterRequirements);
                    BuildWhereClause(argumentNodes[0], whereClause, dbParameters);
                    BuildWhereClause(argumentNodes[1], whereClause.Append(" LIKE "), dbParameters);
                    whereClause.Append("+'%'");
                    break;
                case "ENDSWITH":
                    AssertSyntax(argumentNodes.Count == 2, Resources.Error_EndsWithParameterRequirements);
                    BuildWhereClause(argumentNodes[0], whereClause, dbParameters);
                    BuildWhereClause(argumentNodes[1], whereClause.Append(" LIKE '%'+"), dbParameters);
                    break;
                case "SUBSTRINGOF":
                    AssertSyntax(argumentNodes.Count == 2, Resources.Error_SubstringOfParameterRequirements);
                    // substringof takes the search text first, so the arguments are written in
                    // reverse: substringof('ab',Name) gives "[Name] LIKE '%'+@Param+'%'".
                    BuildWhereClause(argumentNodes[1], whereClause, dbParameters);
                    BuildWhereClause(argumentNodes[0], whereClause.Append(" LIKE '%'+"), dbParameters);
                    whereClause.Append("+'%'");
                    break;
                case "LENGTH":
                    AssertSyntax(argumentNodes.Count == 1, Resources.Error_LengthParameterRequirements);
                    BuildWhereClause(argumentNodes[0], whereClause.Append("LEN("), dbParameters);
                    whereClause.Append(')');
                    break;
                case "INDEXOF":
                    AssertSyntax(argumentNodes.Count == 2, Resources.Error_IndexOfParameterRequirements);
                    // CHARINDEX takes the search text first and is 1-based, returning 0 when there
                    // is no match. Subtracting one gives zero-based results and -1 when not found.
                    BuildWhereClause(argumentNodes[1], whereClause.Append("CHARINDEX("), dbParameters);
                    BuildWhereClause(argumentNodes[0], whereClause.Append(','), dbParameters);
                    //-1 is for CHARINDEX to be consistent with IndexOf()
                    whereClause.Append(")-1");
                    break;
                case "REPLACE":
                    AssertSyntax(argumentNodes.Count == 3, Resources.Error_ReplaceParameterRequirements);
                    BuildWhereClause(argumentNodes[0], whereClause.Append("REPLACE("), dbParameters);
                    BuildWhereClause(argumentNodes[1], whereClause.Append(','), dbParameters);
                    BuildWhereClause(argumentNodes[2], whereClause.Append(','), dbParameters);
                    whereClause.Append(')');
                    break;
                // OData substring start is zero-based and SQL SUBSTRING is one-based, so each
                // start expression has "+1" appended.
                case "SUBSTRING":
                    AssertSyntax(argumentNodes.Count == 2 || argumentNodes.Count == 3, Resources.Error_SubstringParameterRequirements);
                    BuildWhereClause(argumentNodes[0], whereClause.Append("SUBSTRING("), dbParameters);

                    // NO LENGTH PARAMETER
                    if (argumentNodes.Count == 2)
                    {
                        // We need access to the 1st param in here to allow the proper function behavior without the length parameter
                        int startIndex = whereClause.LastIndexOf('(') + 1;
                        var sb1 = new char[whereClause.Length - startIndex];
                        whereClause.CopyTo(startIndex, sb1, 0, whereClause.Length - startIndex);
                        BuildWhereClause(argumentNodes[1], whereClause.Append(','), dbParameters);

                        // store all chars after last occurance of , into the char array
                        int startingIndex = whereClause.LastIndexOf(',') + 1;
                        var sb2 = new char[whereClause.Length - startingIndex];
                        whereClause.CopyTo(startingIndex, sb2, 0, whereClause.Length - startingIndex);
                        whereClause.Append("+1");

                        // From to length  /   1st Param length - Start + 1
                        whereClause.Append(",LEN(").Append(sb1).Append(")-").Append(sb2).Append(')');
                    }

                    // LENGTH PARAM - Easy Case
                    if (argumentNodes.Count == 3)
                    {
                        // With a length, substring(Name,2,3) gives
                        // "SUBSTRING([Name],@Param+1,@Param1)", with the length passed through
                        // unchanged.
                        BuildWhereClause(argumentNodes[1], whereClause.Append(','), dbParameters);
                        whereClause.Append("+1");
                        BuildWhereClause(argumentNodes[2], whereClause.Append(','), dbParameters);
                        whereClause.Append(')');
                    }
                    break;
                case "TRIM":
                    AssertSyntax(argumentNodes.Count == 1, Resources.Error_TrimParameterRequirements);
                    // trim(Name) gives "LTrim(RTrim([Name]))", removing spaces at both ends.
                    BuildWhereClause(argumentNodes[0], whereClause.Append("LTrim(RTrim("), dbParameters);
                    whereClause.Append(')').Append(')');
                    break;
                case "CONCAT":
                    AssertSyntax(argumentNodes.Count == 2, Resources.Error_ConcatParameterRequirements);
                    BuildWhereClause(argumentNodes[0], whereClause, dbParameters);
                    // Strings are joined with SQL '+', so concat(A,B) gives "[A]+[B]".
                    BuildWhereClause(argumentNodes[1], whereClause.Append('+'), dbParameters);
                    break;
                case "ROUND":
                    AssertSyntax(argumentNodes.Count == 1, Resources.Error_RoundParameterRequirements);
                    // The second argument 0 rounds to a whole number.
                    BuildWhereClause(argumentNodes[0], whereClause.Append("ROUND("), dbParameters);
                    whereClause.Append(",0)");
                    break;
                case "FLOOR":
                    AssertSyntax(argumentNodes.Count == 1, Resources.Error_FloorParameterRequirements);
                    BuildWhereClause(argumentNodes[0], whereClause.Append("FLOOR("), dbParameters);
                    whereClause.Append(')');
                    break;
                case "CEILING":
                    AssertSyntax(argumentNodes.Count == 1, Resources.Error_CeilingParameterRequirements);
                    BuildWhereClause(argumentNodes[0], whereClause.Append("CEILING("), dbParameters);
                    whereClause.Append(')');
                    break;
                case "YEAR":
                    AssertSyntax(argumentNodes.Count == 1, Resources.Error_YearParameterRequirements);
                    BuildWhereClause(argumentNodes[0], whereClause.Append("YEAR("), dbParameters);
                    whereClause.Append(')');
                    break;
                case "MONTH":
                    AssertSyntax(argumentNodes.Count == 1, Resources.Error_MonthParameterRequirements);
                    BuildWhereClause(argumentNodes[0], whereClause.Append("MONTH("), dbParameters);
                    whereClause.Append(')');
                    break;
                case "DAY":
                    AssertSyntax(argumentNodes.Count == 1, Resources.Error_DayParameterRequirements);
                    BuildWhereClause(argumentNodes[0], whereClause.Append("DAY("), dbParameters);
                    whereClause.Append(')');
                    break;
                case "HOUR":
                case "HOURS":
                    AssertSyntax(argumentNodes.Count == 1, Resources.Error_HourParameterRequirements);
                    // The singular and plural names give the same DATEPART call.
                    BuildWhereClause(argumentNodes[0], whereClause.Append("DATEPART(HOUR,"), dbParameters);
                    whereClause.Append(')');
                    break;
                case "MINUTE":
                case "MINUTES":
                    AssertSyntax(argumentNodes.Count == 1, Resources.Error_MinuteParameterRequirements);
                    BuildWhereClause(argumentNodes[0], whereClause.Append("DATEPART(MINUTE,"), dbParameters);
                    whereClause.Append(')');
                    break;
                case "SECOND":
                case "SECONDS":
                    AssertSyntax(argumentNodes.Count() == 1, Resources.Error_SecondParameterRequirements);
                    BuildWhereClause(argumentNodes[0], whereClause.Append("DATEPART(SECOND,"), dbParameters);
                    whereClause.Append(')');
                    break;
                case "CAST":
                    // The second argument must be a constant holding an OData type name.
                    // GetSQLType turns it into a SQL type, so cast(Price,'Edm.Int32') gives
                    // "CAST([Price] AS int)".
                    AssertSyntax(argumentNodes.Count == 2, Resources.Error_CastParameterRequirements);
                    BuildWhereClause(argumentNodes[0], whereClause.Append("CAST("), dbParameters);
                    whereClause.Append(" AS ");
                    GetSQLType(argumentNodes[1] as ConstantNode, whereClause);
                    whereClause.Append(')');
                    break;
                default:
                    throw new QueryFilterNotSupportedException(QueryNodeType.Function, singleValueFunctionCallNode.Name);
            }
        }

        /// <summary>
        /// Maps an OData type name to a SQL Server type. Decimal always becomes decimal(18,2), and
        /// a null value or an unknown name falls back to nvarchar with no length.
        /// </summary>
        private void GetSQLType(ConstantNode node, StringBuilder whereClause)
        {
            // A null value becomes an empty string, which matches no case and falls through to
            // nvarchar.
            string type = (node.Value ?? string.Empty).ToString();

            if (type == "Edm.Decimal")
            {
                whereClause.Append("decimal(18,2)");
                return;
            }

            if (type == "Edm.Int64")
            {
                whereClause.Append("bigint");
                return;
            }

            if (type == "Edm.Int32")
            {
                whereClause.Append("int");
                return;
            }

            if (type == "Edm.Int16")
            {
                whereClause.Append("smallint");
                return;
            }

            if (type == "Edm.Boolean")
            {
                whereClause.Append("bit");
                return;
            }

            if (type == "Edm.DateTime")
            {
                whereClause.Append("datetime");
                return;
            }

            if (type == "Edm.Time")
            {
                whereClause.Append("time");
                return;
            }

            if (type == "Edm.String")
            {
                whereClause.Append("nvarchar");
                return;
            }

            if (type == "Edm.Guid")
            {
                whereClause.Append("uniqueidentifier");
                return;
            }

            whereClause.Append("nvarchar");
        }

        /// <summary>
        /// Returns the suggested name if it is free, or else the suggested name with the first free
        /// counter appended. For example, with Param and Param1 already used, the result is Param2.
        /// </summary>
        private string GetUniqueDbParameterName(ICollection<DbParameter> dbParameters, string suggestedName)
        {
            if (dbParameters == null || dbParameters.Count <= 0)
            {
                return suggestedName;
            }

            IList<string> paramNames = dbParameters.Select(p => p.ParameterName).ToList();

            if (!paramNames.Contains(suggestedName))
            {
                return suggestedName;
            }

            int counter = 1;
            string uniqueName;

            do
            {
                uniqueName = suggestedName + counter.ToString();
                counter++;
            } while (paramNames.Contains(uniqueName));

            return uniqueName;
        }

        #endregion

    }
}
