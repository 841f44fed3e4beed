// Stand-in for the OData client library (see Microsoft.OData.Client.csproj): queries over an
// entity set, and the URL a LINQ expression over one becomes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;

#if ODATA_V3
namespace System.Data.Services.Client
#else
namespace Microsoft.OData.Client
#endif
{
    /// <summary>
    /// A query of the service: an expression over an entity set and the options added to it.
    /// </summary>
    public abstract class DataServiceQuery : IQueryable
    {
        internal DataServiceQuery()
        {
        }

        public abstract Expression Expression { get; }
        public abstract IQueryProvider Provider { get; }
        public abstract Type ElementType { get; }
        public abstract Uri RequestUri { get; }

        public IEnumerable Execute()
        {
            return ExecuteQuery();
        }

        internal abstract QueryOperationResponse ExecuteQuery();

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ExecuteQuery().GetEnumerator();
        }

        public override string ToString()
        {
            return RequestUri.ToString();
        }
    }

    public class DataServiceQuery<TElement> : DataServiceQuery, IOrderedQueryable<TElement>
    {
        private readonly Expression _expression;
        private readonly DataServiceQueryProvider _provider;

        /// <summary>
        /// The root query of an entity set: its expression is itself.
        /// </summary>
        internal DataServiceQuery(DataServiceContext context, string entitySetName)
        {
            EntitySetName = entitySetName;
            _expression = System.Linq.Expressions.Expression.Constant(this);
            _provider = new DataServiceQueryProvider(context, new List<KeyValuePair<string, string>>());
        }

        internal DataServiceQuery(Expression expression, DataServiceQueryProvider provider)
        {
            _expression = expression;
            _provider = provider;
        }

        internal string EntitySetName { get; private set; }
        public override Expression Expression { get { return _expression; } }
        public override IQueryProvider Provider { get { return _provider; } }
        public override Type ElementType { get { return typeof(TElement); } }
        public override Uri RequestUri { get { return _provider.Translate(_expression, false); } }

        /// <summary>
        /// A copy of the query that also sends the option; $expand and $select paths join the
        /// ones already given.
        /// </summary>
        public DataServiceQuery<TElement> AddQueryOption(string name, object value)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");
            var text = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            var options = _provider.Options.ToList();
            int index = options.FindIndex(o => o.Key == name);
            if (index >= 0 && (name == "$expand" || name == "$select"))
                options[index] = new KeyValuePair<string, string>(name, options[index].Value + "," + text);
            else if (index >= 0)
                throw new NotSupportedException("The query option '" + name + "' is given twice.");
            else
                options.Add(new KeyValuePair<string, string>(name, text));
            return new DataServiceQuery<TElement>(_expression, new DataServiceQueryProvider(_provider.Context, options));
        }

        public DataServiceQuery<TElement> Expand(string path)
        {
            return AddQueryOption("$expand", path);
        }

        public new IEnumerable<TElement> Execute()
        {
            return (QueryOperationResponse<TElement>)ExecuteQuery();
        }

        internal override QueryOperationResponse ExecuteQuery()
        {
            return _provider.Context.ExecuteQuery<TElement>(RequestUri, false);
        }

        public IEnumerator<TElement> GetEnumerator()
        {
            return Execute().GetEnumerator();
        }
    }

    /// <summary>
    /// Builds the queries LINQ's operators make over a query, and runs the single-result ones.
    /// </summary>
    internal sealed class DataServiceQueryProvider : IQueryProvider
    {
        internal DataServiceQueryProvider(DataServiceContext context, List<KeyValuePair<string, string>> options)
        {
            Context = context;
            Options = options;
        }

        internal DataServiceContext Context { get; private set; }
        internal List<KeyValuePair<string, string>> Options { get; private set; }

        public IQueryable CreateQuery(Expression expression)
        {
            var elementType = ElementTypeOf(expression.Type);
            return (IQueryable)Activator.CreateInstance(typeof(DataServiceQuery<>).MakeGenericType(elementType),
                BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { expression, this }, null);
        }

        public IQueryable<TElement> CreateQuery<TElement>(Expression expression)
        {
            return new DataServiceQuery<TElement>(expression, this);
        }

        public object Execute(Expression expression)
        {
            return ExecuteSingle(expression, expression.Type);
        }

        public TResult Execute<TResult>(Expression expression)
        {
            return (TResult)ExecuteSingle(expression, typeof(TResult));
        }

        /// <summary>
        /// First, FirstOrDefault, Single and SingleOrDefault ask for one entity: by its key when
        /// the query names it, else the first of the answer ($top=1).
        /// </summary>
        private object ExecuteSingle(Expression expression, Type resultType)
        {
            var call = expression as MethodCallExpression;
            if (call == null || call.Method.DeclaringType != typeof(Queryable) || call.Arguments.Count != 1)
                throw new NotSupportedException("Only First, FirstOrDefault, Single and SingleOrDefault run on a query of the service.");
            string name = call.Method.Name;
            if (name != "First" && name != "FirstOrDefault" && name != "Single" && name != "SingleOrDefault")
                throw new NotSupportedException("The method '" + name + "' does not run on a query of the service.");
            var uri = Translate(call.Arguments[0], name.StartsWith("First", StringComparison.Ordinal));
            var run = typeof(DataServiceContext).GetMethod("ExecuteQuery", BindingFlags.NonPublic | BindingFlags.Instance).MakeGenericMethod(resultType);
            var results = ((IEnumerable)run.Invoke(Context, new object[] { uri, true })).Cast<object>().ToList();
            if (results.Count == 0)
            {
                if (name == "First" || name == "Single")
                    throw new InvalidOperationException("The query has no results.");
                return resultType.IsValueType ? Activator.CreateInstance(resultType) : null;
            }
            if (results.Count > 1 && name.StartsWith("Single", StringComparison.Ordinal))
                throw new InvalidOperationException("The query has more than one result.");
            return results[0];
        }

        internal Uri Translate(Expression expression, bool firstOnly)
        {
            var translator = new UriTranslator(Context);
            translator.Visit(expression);
            return translator.Build(Options, firstOnly);
        }

        internal static Type ElementTypeOf(Type sequenceType)
        {
            if (sequenceType.IsGenericType && sequenceType.GetGenericArguments().Length == 1)
                return sequenceType.GetGenericArguments()[0];
            var enumerable = sequenceType.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            return enumerable != null ? enumerable.GetGenericArguments()[0] : sequenceType;
        }
    }

    /// <summary>
    /// Turns a query expression into its URL: the entity set, key segments, type casts and
    /// navigation properties as path segments, equality conditions that do not name a key as
    /// $filter.
    /// </summary>
    internal sealed class UriTranslator
    {
        private readonly DataServiceContext _context;
        private readonly StringBuilder _path = new StringBuilder();
        private readonly List<KeyValuePair<string, object>> _conditions = new List<KeyValuePair<string, object>>();
        private readonly List<string> _filters = new List<string>();
        private Type _segmentType;
        private bool _keyed;

        internal UriTranslator(DataServiceContext context)
        {
            _context = context;
        }

        internal void Visit(Expression expression)
        {
            var constant = expression as ConstantExpression;
            if (constant != null)
            {
                var root = constant.Value as DataServiceQuery;
                var set = root == null ? null : (string)root.GetType().GetProperty("EntitySetName", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(root);
                if (set == null)
                    throw new NotSupportedException("A query of the service starts at an entity set.");
                _path.Append(set);
                _segmentType = root.ElementType;
                return;
            }
            var call = expression as MethodCallExpression;
            if (call == null || call.Method.DeclaringType != typeof(Queryable))
                throw new NotSupportedException("The expression '" + expression + "' cannot be sent to the service.");
            Visit(call.Arguments[0]);
            switch (call.Method.Name)
            {
                case "Where":
                    ReadConditions(((LambdaExpression)StripQuotes(call.Arguments[1])).Body);
                    break;
                case "OfType":
                case "Cast":
                    var type = call.Method.GetGenericArguments()[0];
                    if (type == _segmentType)
                        break;
                    CloseSegment(false);
                    _path.Append('/').Append(_context.ServerTypeName(type));
                    _segmentType = type;
                    break;
                case "Select":
                case "SelectMany":
                    var member = ((LambdaExpression)StripQuotes(call.Arguments[1])).Body as MemberExpression;
                    if (member == null)
                        throw new NotSupportedException("Only a navigation property can be selected from a query of the service.");
                    CloseSegment(true);
                    _path.Append('/').Append(member.Member.Name);
                    _segmentType = DataServiceQueryProvider.ElementTypeOf(call.Method.ReturnType);
                    _keyed = false;
                    break;
                default:
                    throw new NotSupportedException("The method '" + call.Method.Name + "' cannot be sent to the service.");
            }
        }

        internal Uri Build(IEnumerable<KeyValuePair<string, string>> options, bool firstOnly)
        {
            CloseSegment(false);
            var query = options.Select(o => o.Key + "=" + Uri.EscapeDataString(o.Value)).ToList();
            if (_filters.Count > 0)
            {
                int existing = query.FindIndex(q => q.StartsWith("$filter=", StringComparison.Ordinal));
                var filter = string.Join(" and ", _filters);
                if (existing >= 0)
                    query[existing] = "$filter=" + Uri.EscapeDataString("(" + Uri.UnescapeDataString(query[existing].Substring(8)) + ") and " + filter);
                else
                    query.Add("$filter=" + Uri.EscapeDataString(filter));
            }
            if (firstOnly && !_keyed && !query.Any(q => q.StartsWith("$top=", StringComparison.Ordinal)))
                query.Add("$top=1");
            var text = _context.BaseUriWithSlash + _path + (query.Count > 0 ? "?" + string.Join("&", query) : string.Empty);
            return new Uri(text);
        }

        /// <summary>
        /// The conditions gathered for the current segment become its key when they name exactly
        /// the key properties, and $filter otherwise; a segment navigated from must be keyed.
        /// </summary>
        private void CloseSegment(bool mustBeKeyed)
        {
            if (_conditions.Count == 0)
            {
                if (mustBeKeyed && !_keyed)
                    throw new NotSupportedException("A navigation property is only read from one entity, named by its key.");
                return;
            }
            var keys = DataServiceContext.KeyNamesOf(_segmentType);
            var names = _conditions.Select(c => c.Key).ToList();
            if (!_keyed && _filters.Count == 0 && keys.Count > 0 && keys.Count == names.Count && !keys.Except(names).Any())
            {
                _path.Append('(');
                if (keys.Count == 1)
                    _path.Append(Uri.EscapeDataString(Literal.Format(_conditions[0].Value)));
                else
                    _path.Append(string.Join(",", keys.Select(k => k + "=" + Uri.EscapeDataString(Literal.Format(_conditions.First(c => c.Key == k).Value)))));
                _path.Append(')');
                _keyed = true;
            }
            else if (mustBeKeyed)
                throw new NotSupportedException("A navigation property is only read from one entity, named by its key.");
            else
                _filters.AddRange(_conditions.Select(c => c.Key + " eq " + Literal.Format(c.Value)));
            _conditions.Clear();
        }

        private void ReadConditions(Expression body)
        {
            var binary = body as BinaryExpression;
            if (binary != null && binary.NodeType == ExpressionType.AndAlso)
            {
                ReadConditions(binary.Left);
                ReadConditions(binary.Right);
                return;
            }
            if (binary == null || binary.NodeType != ExpressionType.Equal)
                throw new NotSupportedException("Only equality conditions joined by 'and' are sent to the service.");
            var member = StripConvert(binary.Left) as MemberExpression;
            var value = StripConvert(binary.Right);
            if (member == null)
            {
                member = StripConvert(binary.Right) as MemberExpression;
                value = StripConvert(binary.Left);
            }
            if (member == null || !(member.Expression is ParameterExpression))
                throw new NotSupportedException("A condition compares a property of the entity with a value.");
            var constant = value as ConstantExpression;
            object operand = constant != null ? constant.Value : Expression.Lambda(value).Compile().DynamicInvoke();
            _conditions.Add(new KeyValuePair<string, object>(member.Member.Name, operand));
        }

        private static Expression StripQuotes(Expression expression)
        {
            while (expression.NodeType == ExpressionType.Quote)
                expression = ((UnaryExpression)expression).Operand;
            return expression;
        }

        private static Expression StripConvert(Expression expression)
        {
            while (expression.NodeType == ExpressionType.Convert)
                expression = ((UnaryExpression)expression).Operand;
            return expression;
        }
    }

    /// <summary>
    /// The answer to a query or operation: its results, the count the service gave and the
    /// link to the next page.
    /// </summary>
    public class QueryOperationResponse : OperationResponse, IEnumerable
    {
        private readonly long? _totalCount;

        internal QueryOperationResponse(IDictionary<string, string> headers, int statusCode, IList results, long? totalCount, Uri nextLink)
            : base(headers, statusCode)
        {
            Results = results;
            _totalCount = totalCount;
            NextLink = nextLink;
        }

        internal IList Results { get; private set; }
        internal Uri NextLink { get; private set; }

        /// <summary>
        /// The number of entities of the whole query, which the service sends when it is asked
        /// for it.
        /// </summary>
        public long TotalCount
        {
            get
            {
                if (!_totalCount.HasValue)
                    throw new InvalidOperationException("The service sent no count: the query did not ask for it.");
                return _totalCount.Value;
            }
        }

        public DataServiceQueryContinuation GetContinuation()
        {
            return NextLink == null ? null : CreateContinuation();
        }

        internal virtual DataServiceQueryContinuation CreateContinuation()
        {
            return new DataServiceQueryContinuation<object>(NextLink);
        }

        public IEnumerator GetEnumerator()
        {
            return Results.GetEnumerator();
        }
    }

    public sealed class QueryOperationResponse<T> : QueryOperationResponse, IEnumerable<T>
    {
        internal QueryOperationResponse(IDictionary<string, string> headers, int statusCode, List<T> results, long? totalCount, Uri nextLink)
            : base(headers, statusCode, results, totalCount, nextLink)
        {
        }

        public new DataServiceQueryContinuation<T> GetContinuation()
        {
            return NextLink == null ? null : new DataServiceQueryContinuation<T>(NextLink);
        }

        internal override DataServiceQueryContinuation CreateContinuation()
        {
            return new DataServiceQueryContinuation<T>(NextLink);
        }

        public new IEnumerator<T> GetEnumerator()
        {
            return ((List<T>)Results).GetEnumerator();
        }
    }

    /// <summary>
    /// The next page of a query's answer.
    /// </summary>
    public abstract class DataServiceQueryContinuation
    {
        internal DataServiceQueryContinuation(Uri nextLinkUri)
        {
            NextLinkUri = nextLinkUri;
        }

        public Uri NextLinkUri { get; private set; }

        public override string ToString()
        {
            return NextLinkUri.ToString();
        }
    }

    public sealed class DataServiceQueryContinuation<T> : DataServiceQueryContinuation
    {
        internal DataServiceQueryContinuation(Uri nextLinkUri) : base(nextLinkUri)
        {
        }
    }
}
