/*
 * Walks a form's or view's rules depth-first and passes each item, with the definition's Context,
 * to the matching UpdateDefinition callback. Top-level control expressions come first. Then, for
 * each state, come its events, then their handlers' conditions and actions with the actions'
 * parameter and result mappings, and finally its child states by recursion. Null callbacks are
 * skipped, and mapping XML or expression trees are parsed or traversed only when a callback needs
 * them.
 */
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;

namespace SourceCode.Forms.Design.Upgrading
{
    /// <summary>
    /// Walks the states, events, handlers, conditions, actions, mappings and expressions of a form or view and applies
    /// an UpdateDefinition to each.
    /// </summary>
    internal static class DefinitionUpdater
    {
        internal static void Apply<T>(Form form, UpdateDefinition<T> definition)
        {
            Apply(form.States, form.Expressions, definition);
        }

        internal static void Apply<T>(View view, UpdateDefinition<T> definition)
        {
            Apply(view.States, view.Expressions, definition);
        }

        /// <summary>
        /// Control expressions exist only at the top level; the recursive call for child states
        /// passes null for them.
        /// </summary>
        private static void Apply<T>(StateCollection states, ControlExpressionCollection expressions, UpdateDefinition<T> definition)
        {
            if (expressions != null)
            {
                foreach (ControlExpression expression in expressions)
                {
                    Apply(expression.Expression, definition);
                }
            }

            // A form or view with no states, or a state with no child states, ends the walk here,
            // which is what stops the recursion.
            if (states == null)
            {
                return;
            }

            foreach (State state in states)
            {
                foreach (Event @event in state.Events)
                {
                    // The event is passed before its handlers are enumerated, so handlers it adds
                    // or replaces are walked as well.
                    definition.ForEvent?.Invoke(@event, definition.Context);
                    foreach (Handler handler in @event.Handlers)
                    {
                        foreach (Condition condition in handler.Conditions)
                        {
                            definition.ForCondition?.Invoke(condition, definition.Context);
                            foreach (Expression expression in condition.Expressions)
                            {
                                Apply(expression, definition);
                            }
                        }

                        foreach (Action action in handler.Actions)
                        {
                            definition.ForAction?.Invoke(action, definition.Context);
                            // Parameters and results go through one walker and differ only in
                            // which mapping callback it is given.
                            Apply(action.Parameters, definition.ForParameter, definition);
                            Apply(action.Results, definition.ForResult, definition);
                        }
                    }
                }

                Apply(state.States, null, definition);
            }
        }

        private static void Apply<T>(MappingCollection mappings, System.Action<Mapping, T> forMapping, UpdateDefinition<T> definition)
        {
            foreach (Mapping mapping in mappings)
            {
                forMapping?.Invoke(mapping, definition.Context);
                // forMapping runs for every mapping; the parse below happens only when a
                // source-mapping callback is set and there is text to parse.
                if (definition.ForSourceMapping == null || string.IsNullOrEmpty(mapping.SourceValue))
                {
                    continue;
                }

                // A source value that holds nested source mappings is rewritten from them; a plain value is left alone.
                var sourceMappings = new SourceMappingCollection(mapping);
                sourceMappings.FromXml(mapping.SourceValue);
                if (sourceMappings.Count > 0)
                {
                    foreach (SourceMapping sourceMapping in sourceMappings)
                    {
                        definition.ForSourceMapping(sourceMapping, definition.Context);
                    }

                    // The value is written back only when nested mappings were found, so the
                    // callback's edits to them are kept in the mapping.
                    mapping.SourceValue = sourceMappings.ToXml();
                }
            }
        }

        private static void Apply<T>(Expression expression, UpdateDefinition<T> definition)
        {
            // A null expression, or a definition without a property callback, skips the traversal
            // entirely.
            if (expression != null && definition.ForPropertyExpression != null)
            {
                expression.Traverse(new PropertyExpressionVisitor<T>(definition));
            }
        }

        private sealed class PropertyExpressionVisitor<T> : IExpressionVisitor
        {
            private readonly UpdateDefinition<T> _definition;

            internal PropertyExpressionVisitor(UpdateDefinition<T> definition)
            {
                _definition = definition;
            }

            /// <summary>
            /// Only property expressions reach the definition; the other node kinds return true
            /// without doing anything.
            /// </summary>
            public bool Visit(PropertyExpression expression)
            {
                _definition.ForPropertyExpression(expression, _definition.Context);
                return true;
            }

            public bool Visit(FunctionExpression expression) => true;

            public bool Visit(OperatorExpression expression) => true;

            public bool Visit(ValueExpression expression) => true;

            public bool Visit(LogicalExpression expression) => true;
        }
    }
}
