// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// What a Load asks for: all default properties or named ones, nested queries for object
    /// properties, and a query for the items of a collection, read from the retrieval
    /// expressions (x => x.Title, x => x.RegionalSettings.TimeZone.Id, x => x.Include(...)).
    /// Where and Take on the items are applied to the answer.
    /// </summary>
    internal class ClientQueryInfo
    {
        internal bool SelectAll;
        internal bool Scalar;
        internal readonly Dictionary<string, ClientQueryInfo> Properties = new Dictionary<string, ClientQueryInfo>();
        internal ClientQueryInfo ChildItems;
        internal readonly List<Delegate> Filters = new List<Delegate>();
        internal int? Take;

        internal static ClientQueryInfo FromRetrievals(LambdaExpression[] retrievals)
        {
            var query = new ClientQueryInfo();
            if (retrievals == null || retrievals.Length == 0)
                query.SelectAll = true;
            else
                foreach (var retrieval in retrievals)
                    query.Add(retrieval.Body);
            return query;
        }

        private ClientQueryInfo Child(string name)
        {
            ClientQueryInfo child;
            if (!Properties.TryGetValue(name, out child) || child.Scalar)
                Properties[name] = child = new ClientQueryInfo();
            return child;
        }

        /// <summary>Adds one retrieval, given as the body of x => ...</summary>
        internal ClientQueryInfo Add(Expression expression)
        {
            while (expression.NodeType == ExpressionType.Convert || expression.NodeType == ExpressionType.Quote)
                expression = ((UnaryExpression)expression).Operand;
            if (expression is ParameterExpression || expression is ConstantExpression)
                return this;

            var member = expression as MemberExpression;
            if (member != null)
            {
                var owner = Add(member.Expression);
                var name = member.Member.Name;
                if (typeof(ClientObject).IsAssignableFrom(member.Type))
                {
                    var child = owner.Child(name);
                    if (child.Properties.Count == 0 && child.ChildItems == null)
                        child.SelectAll = true;
                    return child;
                }
                if (!owner.Properties.ContainsKey(name))
                    owner.Properties[name] = new ClientQueryInfo { Scalar = true };
                return owner.Properties[name];
            }

            var call = expression as MethodCallExpression;
            if (call != null && call.Object != null && call.Method.Name == "get_Item")
            {
                // An indexed field, as item => item["Title"]: the name is computed here.
                var owner = Add(call.Object);
                var name = Convert.ToString(Expression.Lambda(call.Arguments[0]).Compile().DynamicInvoke(), System.Globalization.CultureInfo.InvariantCulture);
                if (!owner.Properties.ContainsKey(name))
                    owner.Properties[name] = new ClientQueryInfo { Scalar = true };
                return owner.Properties[name];
            }

            if (call != null && call.Arguments.Count > 0)
            {
                var source = Add(call.Arguments[0]);
                // Only the default properties are asked for by a bare collection, so a query on its
                // items stands in their place.
                if (source.SelectAll && source.Properties.Count == 0)
                    source.SelectAll = false;
                var items = source.ChildItems ?? (source.ChildItems = new ClientQueryInfo());
                switch (call.Method.Name)
                {
                    case "Include":
                    case "IncludeWithDefaultProperties":
                        items.SelectAll |= call.Method.Name == "IncludeWithDefaultProperties";
                        foreach (var retrieval in Lambdas(call.Arguments.Skip(1)))
                            items.Add(retrieval.Body);
                        if (items.Properties.Count == 0)
                            items.SelectAll = true;
                        break;
                    // In this stub, Where and Take are kept as a compiled filter and a count that
                    // ToXml never writes, so the server answers with all items and they are
                    // applied to those items on the client; SharePoint's client library sends both
                    // to the server as part of the query.
                    case "Where":
                        items.SelectAll |= items.Properties.Count == 0;
                        var predicate = ClientQueryProvider.Rebind(Lambdas(call.Arguments.Skip(1)).First());
                        // The items must carry what the predicate reads.
                        foreach (var read in PropertyReads.Of(predicate))
                            items.Add(read);
                        items.Filters.Add(predicate.Compile());
                        break;
                    case "Take":
                        items.SelectAll |= items.Properties.Count == 0;
                        items.Take = (int)((ConstantExpression)call.Arguments[1]).Value;
                        break;
                    default:
                        items.SelectAll = true;
                        break;
                }
                return source;
            }

            throw new NotSupportedException("The retrieval expression is not supported: " + expression);
        }

        /// <summary>The property chains a lambda reads from its parameter (x.A.B, not x.M()).</summary>
        private class PropertyReads : ExpressionVisitor
        {
            private readonly List<Expression> _reads = new List<Expression>();

            internal static List<Expression> Of(LambdaExpression lambda)
            {
                var visitor = new PropertyReads();
                visitor.Visit(lambda.Body);
                return visitor._reads;
            }

            protected override Expression VisitMember(MemberExpression node)
            {
                Expression root = node;
                while (root is MemberExpression)
                    root = ((MemberExpression)root).Expression;
                if (root is ParameterExpression)
                {
                    _reads.Add(node);
                    return node;
                }
                return base.VisitMember(node);
            }
        }

        private static IEnumerable<LambdaExpression> Lambdas(IEnumerable<Expression> arguments)
        {
            foreach (var argument in arguments)
            {
                var expression = argument;
                while (expression.NodeType == ExpressionType.Quote)
                    expression = ((UnaryExpression)expression).Operand;
                if (expression is LambdaExpression)
                    yield return (LambdaExpression)expression;
                else if (expression is NewArrayExpression)
                    foreach (var lambda in Lambdas(((NewArrayExpression)expression).Expressions))
                        yield return lambda;
                else if (expression is ConstantExpression && ((ConstantExpression)expression).Value is LambdaExpression[])
                    foreach (var lambda in (LambdaExpression[])((ConstantExpression)expression).Value)
                        yield return lambda;
            }
        }

        internal XElement ToXml(string elementName)
        {
            var properties = new XElement(ClientRuntimeContext.Ns + "Properties");
            foreach (var property in Properties)
            {
                if (property.Value.Scalar)
                    properties.Add(new XElement(ClientRuntimeContext.Ns + "Property", new XAttribute("Name", property.Key), new XAttribute("ScalarProperty", "true")));
                else
                {
                    var element = new XElement(ClientRuntimeContext.Ns + "Property", new XAttribute("Name", property.Key), new XAttribute("SelectAll", property.Value.SelectAll ? "true" : "false"),
                        property.Value.ToXml("Query"));
                    if (property.Value.ChildItems != null)
                        element.Add(property.Value.ChildItems.ToXml("ChildItemQuery"));
                    properties.Add(element);
                }
            }
            return new XElement(ClientRuntimeContext.Ns + elementName, new XAttribute("SelectAllProperties", SelectAll ? "true" : "false"), properties);
        }
    }
}
