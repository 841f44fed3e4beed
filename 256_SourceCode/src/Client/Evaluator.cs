/*
 * Works in two passes over the same tree: a Nominator walks it bottom-up and collects every
 * subtree that reaches no parameter, lambda or quote, then a SubtreeEvaluator walks it top-down
 * and swaps the first collected node it meets for a constant. For x => x.Id == id with id a
 * captured local, x.Id and the comparison are blocked by x, while the closure read of id is
 * collected and becomes a constant.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace SourceCode.Client
{
    /// <summary>
    /// Folds the parts of a query tree that do not depend on its parameters (captured locals,
    /// member reads of closures) into constants, so the query builders see plain constants.
    /// </summary>
    internal static class Evaluator
    {
        public static Expression PartialEval(Expression expression)
        {
            var candidates = new Nominator().Nominate(expression);
            return new SubtreeEvaluator(candidates).Visit(expression);
        }

        /// <summary>Replaces each nominated subtree by the constant it evaluates to.</summary>
        private sealed class SubtreeEvaluator : ExpressionVisitor
        {
            private readonly HashSet<Expression> _candidates;

            public SubtreeEvaluator(HashSet<Expression> candidates)
            {
                _candidates = candidates;
            }

            public override Expression Visit(Expression node)
            {
                if (node == null)
                    return null;
                // Not descending into a candidate means only the largest evaluable subtree is
                // compiled, never its nested candidates.
                if (_candidates.Contains(node))
                    return Evaluate(node);
                return base.Visit(node);
            }

            private static Expression Evaluate(Expression node)
            {
                if (node.NodeType == ExpressionType.Constant)
                    return node;
                // Compiles a parameterless lambda around the subtree and runs it once; the
                // constant keeps the node's static type.
                object value = Expression.Lambda(node).Compile().DynamicInvoke(null);
                return Expression.Constant(value, node.Type);
            }
        }

        /// <summary>Finds the largest subtrees that use no parameter.</summary>
        private sealed class Nominator : ExpressionVisitor
        {
            private readonly HashSet<Expression> _candidates = new HashSet<Expression>();
            private bool _cannotBeEvaluated;

            public HashSet<Expression> Nominate(Expression expression)
            {
                Visit(expression);
                return _candidates;
            }

            public override Expression Visit(Expression node)
            {
                if (node == null)
                    return null;
                // Each node starts as evaluable, and the parent's flag is merged back afterwards,
                // so one blocked child blocks every ancestor.
                bool saved = _cannotBeEvaluated;
                _cannotBeEvaluated = false;
                base.Visit(node);
                if (!_cannotBeEvaluated)
                {
                    // Parameters, lambdas and quotes are never folded themselves and also block
                    // their ancestors.
                    if (node.NodeType == ExpressionType.Parameter || node.NodeType == ExpressionType.Lambda || node.NodeType == ExpressionType.Quote)
                        _cannotBeEvaluated = true;
                    else
                        _candidates.Add(node);
                }
                _cannotBeEvaluated |= saved;
                return node;
            }
        }
    }
}
