using System;
using SourceCode.KO;
using SourceCode.Workflow.ItemReferences.Base;
using SourceCode.Workflow.Runtime.Extenders;

namespace SourceCode.Workflow.Shapes.Execution.Core
{
    /// <summary>
    /// To log basic exceptions as prescribed in configuration.
    /// </summary>
    public class BasicExceptionRule : IExtenderExecution<ExceptionContext>
    {
        /// <summary>
        /// Holds only the context of the latest call; the rule keeps no other state between runs.
        /// </summary>
        private ExceptionContext _context;

        /// <summary>
        /// Execute the exception rule.
        /// </summary>
        /// <param name="context">Context receiving the log settings.</param>
        /// <param name="resolver">Resolver containing the resolved log settings.</param>
        /// <exception cref="System.ArgumentNullException" />
        public void Run(ExceptionContext context, IResolverContext resolver)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            if (resolver == null)
            {
                throw new ArgumentNullException("resolver");
            }

            _context = context;
            // Both flags are overwritten on every run, so a false resolved value turns off logging
            // that an earlier setting might have turned on.
            _context.AddToErrorLog = resolver.ResolveValue<bool>("IsErrorLog");
            _context.AddToServerLog = resolver.ResolveValue<bool>("IsServerLog");
        }
    }
}
