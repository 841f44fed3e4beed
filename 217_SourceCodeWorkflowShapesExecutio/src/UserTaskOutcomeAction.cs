/*
 * Records the chosen action of a user task in the worklist slot, then finishes or only updates it
 * through the context.
 */
using System;
using SourceCode.KO;
using SourceCode.Workflow.ItemReferences.Base;
using SourceCode.Workflow.Runtime.Extenders;

namespace SourceCode.Workflow.Shapes.Execution.Core
{
    public class UserTaskOutcomeAction : IExtenderExecution<ClientEventActionContext>
    {
        /// <exception cref="ArgumentNullException">Thrown when context is null.</exception>
        /// <exception cref="ArgumentNullException">Thrown when resolver is null.</exception>
        public void Run(ClientEventActionContext context, IResolverContext resolver)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            if (resolver == null)
            {
                throw new ArgumentNullException("resolver");
            }

            // The resolved ActionResult text is written into the slot's 'Action Result' data field
            // before Finish or Update is called.
            context.WorklistSlot.DataFields["Action Result"].Value = resolver.ResolveValue<string>("ActionResult");
            // FinishAction true calls Finish; false calls only Update.
            if (resolver.ResolveValue<bool>("FinishAction"))
            {
                context.Finish();
            }
            else
            {
                context.Update();
            }
        }
    }
}
