/*
 * Decides the succeeding rule from the statuses of the activity instance's destinations and a
 * resolved wait mode. Run stores the context in a field that the two helper methods read.
 */
using System;
using SourceCode.KO;
using SourceCode.Workflow.ItemReferences.Base;
using SourceCode.Workflow.Runtime.Extenders;

namespace SourceCode.Workflow.Shapes.Execution.Core
{
    /// <summary>
    /// Rule class for the sub process
    /// </summary>
    public class SubProcessSucceedingRule : IExtenderExecution<SucceedingRuleContext>
    {
        private SucceedingRuleContext _context;

        public void Run(SucceedingRuleContext context, IResolverContext resolver)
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
            var currentWaitMode = WaitMode.None;
            // WaitMode arrives as an integer and is converted through its string form. A value
            // that matches no case in the switch leaves SucceedingRule unchanged.
            Enum.TryParse(resolver.ResolveValue<int>("WaitMode").ToString(),out currentWaitMode);
            switch (currentWaitMode)
            {
                case WaitMode.First:
                    WaitForFirst();
                    break;

                case WaitMode.None:
                case WaitMode.All:
                    AllActivityInstanceDestinationsCompleted();
                    break;
            }
        }

        /// <summary>
        /// Passes as soon as one destination is completed. If none is, SucceedingRule is left as it
        /// was rather than set to false.
        /// </summary>
        private void WaitForFirst()
        {
            foreach (ActivityInstanceDestination currentAiDest in _context.ActivityInstance.Destinations)
            {
                if (currentAiDest.Status == ActInstDestStatus.Completed)
                {
                    _context.SucceedingRule = true;
                    break;
                }
            }
        }

        private void AllActivityInstanceDestinationsCompleted()
        {
            // Starts as true, so an instance with no destinations passes; the first destination
            // that is not completed makes it false.
            bool complete = true;
            foreach (ActivityInstanceDestination currentAiDest in _context.ActivityInstance.Destinations)
            {
                if (currentAiDest.Status != ActInstDestStatus.Completed)
                {
                    complete = false;
                    break;
                }
            }

            _context.SucceedingRule = complete;
        }
    }
}
