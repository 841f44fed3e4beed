using System;
using SourceCode.KO;
using SourceCode.Workflow.Runtime.Extenders;

namespace SourceCode.Workflow.Shapes.Execution.Core
{
    /// <summary>
    /// Concrete Rule for any Line's Rule.
    /// </summary>
    public class ConditionalOutcomeLineRule : IExtenderExecution<LineRuleContext>
    {
        /// <summary>
        /// Executes the concrete Rule.
        /// </summary>
        /// <param name="context">Rule's context to set any needed using resolved values.</param>
        /// <param name="resolver">The data provider to resolve any design time rule parameters.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public void Run(LineRuleContext context, IResolverContext resolver)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            if (resolver == null)
            {
                throw new ArgumentNullException("resolver");
            }

            // A line with no outcome always passes; a line with an outcome passes only when the
            // start instance has that outcome Set.
            bool hasOutcome = context.LineInstance.Line.Outcome != null;
            context.LineRule = !hasOutcome || (hasOutcome && context.LineInstance.StartActivityInstance.Outcomes[context.LineInstance.Line.Outcome.Name] == OutcomeResult.Set);
        }
    }
}
