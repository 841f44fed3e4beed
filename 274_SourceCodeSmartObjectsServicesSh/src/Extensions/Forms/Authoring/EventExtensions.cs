/*
 * Walks every action of every handler of an event in order and passes each one to a callback; the
 * callback returns true to stop the whole walk. A null event, a null handler list, a null handler
 * or a null action list is skipped silently. A null callback throws ArgumentNullException.
 */
using System;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Extensions.Forms.Authoring
{
    using SourceCode.Forms.Authoring.Eventing;

    public static class EventExtensions
    {
        public static void ForeachAction(this Event @event, Func<SourceCode.Forms.Authoring.Eventing.Action,bool> actionToPerform)
        {
            if (actionToPerform == null)
            {
                throw new ArgumentNullException("actionToPerform");
            }

            if (@event?.Handlers == null)
            {
                return;
            }

            var stopProcessing = false;
            foreach (Handler eventHandler in @event.Handlers)
            {
                if (eventHandler?.Actions != null)
                {
                    foreach (SourceCode.Forms.Authoring.Eventing.Action eventHandlerAction in eventHandler.Actions)
                    {
                        stopProcessing = actionToPerform(eventHandlerAction);
                        if (stopProcessing)
                        {
                            break;
                        }
                    }
                    // The inner break leaves only the action loop, so this check is what also
                    // skips the remaining handlers. For example, if the first action of handler
                    // one returns true, no action of handler two is visited.
                    if (stopProcessing)
                    {
                        break;
                    }
                }
            }
        }
    }
}
