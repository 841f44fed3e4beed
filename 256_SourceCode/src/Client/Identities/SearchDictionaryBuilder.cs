/*
 * Turns a LINQ query over user identities into a flat dictionary of search fields and values, and
 * rewrites the query so string comparisons ignore case. GetSearchDictionary reduces the tree, runs
 * Evaluator.PartialEval, reduces again, then passes it through CriteriaVistor. The visitor fills
 * the dictionary as a side effect and returns the rewritten tree through the ref parameter. It
 * records criteria only inside a Where predicate, and it tracks enclosing Not operators so negated
 * comparisons are not treated as equality. Keys come from GetTaskAccessor, and '*' marks wildcard
 * patterns.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using SourceCode.Services.WebApi;

namespace SourceCode.Client.Identities
{
    public sealed class SearchDictionaryBuilder
    {
        /// <summary>
        /// The caller's expression is replaced with the rewritten tree. Dictionary keys compare
        /// ordinally, and when a field is matched more than once, the last match visited wins.
        /// </summary>
        public static IDictionary<string, object> GetSearchDictionary(ref Expression expression)
        {
            // Only values that reach the visitor as ConstantExpression nodes are recorded, so
            // reduction runs both before and after the partial evaluation.
            while (expression.CanReduce)
                expression = expression.ReduceAndCheck();
            expression = Evaluator.PartialEval(expression);
            while (expression.CanReduce)
                expression = expression.ReduceAndCheck();
            var result = new Dictionary<string, object>(StringComparer.Ordinal);
            var visitor = new CriteriaVistor(result);
            expression = visitor.Visit(expression);
            return result;
        }

        /// <summary>
        /// Walks the tree once, writing into the shared dictionary. _inWhere is saved and restored
        /// around each Where predicate, and _notness is flipped back after each Not, so neither
        /// leaks into sibling subtrees.
        /// </summary>
        private sealed class CriteriaVistor : ExpressionVisitor
        {
            /// <summary>
            /// The static string.Equals(string, string, StringComparison) overload, resolved once
            /// and used by VisitBinary to build case-insensitive equality.
            /// </summary>
            private static readonly MethodInfo StringEquals = typeof(string).GetMethods(BindingFlags.Static | BindingFlags.Public).Where(x => x.Name == "Equals").First(x =>
                                                                                                                                                          {
                                                                                                                                                              var parameters = x.GetParameters();
                                                                                                                                                              if (parameters.Length != 3)
                                                                                                                                                                  return false;
                                                                                                                                                              return (parameters[0].ParameterType == typeof (string) && parameters[1].ParameterType == typeof (string) && parameters[2].ParameterType == typeof (StringComparison));
                                                                                                                                                          });
            /// <summary>
            /// True when the current node sits under an odd number of Not operators.
            /// </summary>
            private bool _notness;
            private bool _inWhere;
            private IDictionary<string, object> _dictionary;

            public CriteriaVistor(IDictionary<string, object> dictionary)
            {
                _dictionary = dictionary;
            }

            /// <summary>
            /// Where calls get _inWhere set only while their predicate is visited. Outside a
            /// negation, string or StringEx calls may add a criterion. Any call that matches no
            /// branch falls through to the base visitor, which visits its children.
            /// </summary>
            protected override Expression VisitMethodCall(MethodCallExpression node)
            {
                if (node.Method.DeclaringType == typeof (Expression) || node.Method.DeclaringType == typeof (Queryable))
                {
                    if (node.Method.Name == "Where")
                    {
                        var newArgs = new List<Expression>(node.Arguments);
                        // The saved value lets a Where nested in another predicate restore the
                        // outer state when it finishes.
                        var wasInWhere = _inWhere;
                        _inWhere = false;
                        newArgs[0] = Visit(newArgs[0]);
                        _inWhere = true;
                        newArgs[1] = Visit(newArgs[1]);
                        _inWhere = wasInWhere;
                        return Expression.Call(node.Object, node.Method, newArgs);
                    }
                }

                if (node.Method.DeclaringType == typeof (string) || node.Method.DeclaringType == typeof (StringEx))
                {
                    // Negated calls record nothing; for example, !u.Email.StartsWith("a") adds no
                    // Email entry.
                    if (!_notness)
                    {
                        // Only calls with two or more arguments, such as the static
                        // string.Equals(a, b), are examined. The constant may be on either side,
                        // so both orders are tried.
                        if (node.Method.Name == "Equals" && node.Arguments.Count >= 2)
                        {
                            if (!CheckBinary(node.Arguments[0], node.Arguments[1]))
                                CheckBinary(node.Arguments[1], node.Arguments[0]);
                        }
                        else if (node.Method.Name == "Contains" && node.Arguments.Count == 3)
                        {
                            // Argument 0 is the field and argument 1 the searched value. For
                            // example, Contains(u.Email, "smith", c) stores Email = "*smith*".
                            if (node.Arguments[1].NodeType == ExpressionType.Constant)
                            {
                                var value = ((ConstantExpression)node.Arguments[1]).Value;
                                string input = null;
                                if (value != null)
                                {
                                    // IConvertible values are formatted with the invariant
                                    // culture. A null value leaves input null, so the wildcard
                                    // step below yields "**".
                                    var convertible = value as IConvertible;
                                    if (convertible != null)
                                        input = convertible.ToString(CultureInfo.InvariantCulture);
                                    else
                                        input = value.ToString();
                                }
                                input = "*" + input + "*";
                                string field;
                                if (GetTaskAccessor(node.Arguments[0], out field))
                                {
                                    if (field != "Manager")
                                        _dictionary[field] = input;
                                }
                                // Returned without visiting its children.
                                return node;
                            }
                        }
                        else if (node.Method.Name == "EndsWith" || node.Method.Name == "StartsWith")
                        {
                            if ((node.Arguments.Count == 1 || node.Arguments.Count == 2) && (node.Arguments[0].NodeType == ExpressionType.Constant))
                            {
                                var value = ((ConstantExpression)node.Arguments[0]).Value;
                                string input = null;
                                if (value != null)
                                {
                                    var convertible = value as IConvertible;
                                    if (convertible != null)
                                        input = convertible.ToString(CultureInfo.InvariantCulture);
                                    else
                                        input = value.ToString();
                                }
                                // A null constant stays null rather than becoming a bare wildcard.
                                // For example, u.DisplayName.StartsWith("Jo") stores DisplayName =
                                // "Jo*", and EndsWith("son") stores "*son".
                                if (input != null)
                                {
                                    if (node.Method.Name == "StartsWith")
                                        input = input + "*";
                                    else if (node.Method.Name == "EndsWith")
                                        input = "*" + input;
                                }
                                string field;
                                if (GetTaskAccessor(node.Object, out field))
                                {
                                    if (field != "Manager")
                                        _dictionary[field] = input;
                                }

                                // Rebuilt as the same-named method taking the value plus
                                // CurrentCultureIgnoreCase; any comparison argument the original
                                // call passed is dropped.
                                return Expression.Call(node.Object, node.Method.Name, null, node.Arguments[0], Expression.Constant(StringComparison.CurrentCultureIgnoreCase));
                            }
                        }
                    }
                }
                return base.VisitMethodCall(node);
            }

            /// <summary>
            /// The predicate of Queryable.Where arrives as a Quote node wrapping the lambda. When
            /// that lambda's body is a two-argument call with a constant second argument, the
            /// constant is recorded: Manager keeps the raw value and other fields get "*value*".
            /// Not parity is then toggled around the base visit, so in !(!(x == "a")) the
            /// comparison sees _notness false.
            /// </summary>
            protected override Expression VisitUnary(UnaryExpression node)
            {
                if (_inWhere)
                {
                    if (node.Operand.NodeType == ExpressionType.Lambda)
                    {
                        var lamda = (LambdaExpression)node.Operand;
                        var methodExp = lamda.Body as MethodCallExpression;
                        if (methodExp != null)
                        {
                            if (methodExp.Arguments.Count == 2 && methodExp.Arguments[1] is ConstantExpression)
                            {
                                string field;
                                // The bool result is ignored; field stays null for an unrecognised
                                // argument, and the check below skips it.
                                GetTaskAccessor(methodExp.Arguments[0], out field);
                                if (!string.IsNullOrEmpty(field))
                                {
                                    if (field == "Manager")
                                        _dictionary[field] = ((ConstantExpression)methodExp.Arguments[1]).Value;
                                    else
                                        _dictionary[field] = "*" + (((ConstantExpression)methodExp.Arguments[1]).Value) + "*";
                                }
                            }
                        }
                    }
                }

                _notness = _notness ^ (node.NodeType == ExpressionType.Not);
                var result = base.VisitUnary(node);
                _notness = _notness ^ (node.NodeType == ExpressionType.Not);
                return result;
            }

            /// <summary>
            /// A string comparison that is logically equality records its constant: either == not
            /// negated, or != under an odd number of Nots. Then ==/!= between strings becomes a
            /// case-insensitive string.Equals call, negated for !=. For example, u.Username ==
            /// "jdoe" stores Name = "jdoe".
            /// </summary>
            protected override Expression VisitBinary(BinaryExpression node)
            {
                if (_inWhere)
                {
                    if (node.Right.Type == typeof (string))
                    {
                        if ((node.NodeType == ExpressionType.Equal && !_notness) || (node.NodeType == ExpressionType.NotEqual && _notness))
                        {
                            if (!CheckBinary(node.Left, node.Right))
                                CheckBinary(node.Right, node.Left);
                        }

                        // translate equals into string.Equals(x,y,CurrentCultureIgnoreCase))
                        if (node.Left.Type == typeof(string))
                        {
                            var test = Expression.Call(StringEquals, node.Left, node.Right, Expression.Constant(StringComparison.CurrentCultureIgnoreCase));
                            if (node.NodeType == ExpressionType.Equal)
                                return test;
                            if (node.NodeType == ExpressionType.NotEqual)
                                return Expression.Not(test);
                        }
                    }
                }
                // Other binaries, such as && and ||, reach the base visitor, which visits both
                // sides so nested comparisons are found.
                return base.VisitBinary(node);
            }

            /// <summary>
            /// Returns true whenever rightNode is constant, even if leftNode is no accessor, so the
            /// swapped retry runs only for a non-constant right side. For example, "a" == u.Email
            /// first returns false, then the swap stores Email = "a".
            /// </summary>
            bool CheckBinary(Expression leftNode, Expression rightNode)
            {
                if (rightNode.NodeType == ExpressionType.Constant)
                {
                    string field;
                    if (GetTaskAccessor(leftNode, out field))
                        _dictionary[field] = ((ConstantExpression)rightNode).Value;
                    return true;
                }
                return false;
            }

            bool IsTaskAccessor(Expression expression)
            {
                string propertyName;
                return GetTaskAccessor(expression, out propertyName);
            }

            /// <summary>
            /// Matches a member by name alone, whatever type declares it. Username maps to Name,
            /// while DisplayName, Manager, Email and Fqn map to themselves. A call node follows its
            /// instance object, so u.Email.ToLower() gives Email; other nodes return false.
            /// </summary>
            bool GetTaskAccessor(Expression expression, out string field)
            {
                field = null;
                if (expression.NodeType == ExpressionType.Call)
                    return ((MethodCallExpression)expression).Object != null && GetTaskAccessor(((MethodCallExpression)expression).Object, out field);
                var memberAccess = expression as MemberExpression;
                if (memberAccess != null)
                {
                    switch (memberAccess.Member.Name)
                    {
                        case "DisplayName":
                            field = "DisplayName";
                            return true;
                        case "Manager":
                            field = "Manager";
                            return true;
                        case "Email":
                            field = "Email";
                            return true;
                        case "Fqn":
                            field = "Fqn";
                            return true;
                        case "Username":
                            field = "Name";
                            return true;
                    }
                }
                return false;
            }
        }
    }
}
