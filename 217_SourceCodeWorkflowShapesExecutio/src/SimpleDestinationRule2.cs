using SourceCode.Workflow.Runtime.Extenders;
using SourceCode.KO;

namespace SourceCode.Workflow.Shapes.Execution.Core
{
    /// <summary>
    /// Controls the destination rule a user or queue to which a activity is sent. This class inherits from the base DestinationRule class. 
    /// </summary>
    public class SimpleDestinationRule2 : DestinationRule, IExtenderExecution<DestinationRuleContext>
    {
        /// <summary>
        /// Runs the specified context.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="resolver">The resolver.</param>
        public void Run(DestinationRuleContext context, IResolverContext resolver)
        {
            // All routing logic lives in the DestinationRule base class. This class only adapts it
            // to the extender interface.
            Execute(context, resolver);
        }
    }
}
