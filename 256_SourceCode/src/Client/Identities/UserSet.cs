/*
 * Provides the user query set over a native user role manager connection, plus a helper that
 * compiles queries built against such a set. UserSet passes LocalItems and FormatUsername through
 * to the connection, and Changes flattens its two-level change table into one sequence. Compile
 * runs a lambda's own Compile as is. Any other tree has the root set constant swapped for an
 * IQueryable<IUser> parameter, giving a delegate that takes the queryable to run against.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace SourceCode.Client.Identities
{
    internal class UserSet: IdentityQueryContext<IUser>, IUserSet
    {
        private readonly Dictionary<string,Dictionary<Expression, IRepositoryChange<IUser>>> _changes = new Dictionary<string, Dictionary<Expression, IRepositoryChange<IUser>>>();
        public IEnumerable<IRepositoryChange<IUser>> Changes
        {
            get { return _changes.Values.SelectMany(x => x.Values); }
        }

        public UserSet(INativeUserRoleManagerConnection nativeConnection) : base(nativeConnection, null, null)
        {
        }

        public IEnumerable<IUser> LocalItems
        {
            get { return NativeConnection.LocalItems; }
        }

        public void Refresh(IUser item)
        {
        }

        public string FormatUsername(string username)
        {
            return NativeConnection.FormatUsername(username);
        }
    }

    public sealed class UserSetParameterExpressionVisitor : ExpressionVisitor
    {
        private readonly IUserSet _constant;
        private readonly ParameterExpression _replacement;

        private UserSetParameterExpressionVisitor(IUserSet set, ParameterExpression replacement)
        {
            _replacement = replacement;
            _constant = set;
        }

        protected override Expression VisitConstant(ConstantExpression node)
        {
            // ReferenceEquals matches only that exact set instance, not an equal or different set.
            if (object.ReferenceEquals(node.Value, _constant))
                return _replacement;
            return base.VisitConstant(node);
        }

        public static Delegate Compile(Expression expression, IUserSet root)
        {
            if (expression.NodeType == ExpressionType.Lambda) return ((LambdaExpression)expression).Compile();
            var param = Expression.Parameter(typeof(IQueryable<IUser>), "ServerItems");
            return Expression.Lambda(new UserSetParameterExpressionVisitor(root, param).Visit(expression), param).Compile();
        }
    }
}
