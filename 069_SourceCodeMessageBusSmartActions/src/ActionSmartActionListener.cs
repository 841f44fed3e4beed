using SourceCode.MessageBus.Configuration;
using SourceCode.Workflow.Client;

namespace SourceCode.MessageBus.SmartActions
{
    /// <summary>
    /// Executes the worklist item's action that the outcome parameter names, directly or by one of
    /// its configured synonyms. Mail that names none of the item's actions goes on.
    /// </summary>
    [MessageListenerExport(typeof(ISmartActionListener), Priority = 100)]
    public class ActionSmartActionListener : ISmartActionListener
    {
        public ContinuationAction MessageReceived(SmartActionEventContext context)
        {
            var outcome = context.OutcomeParameter as string;
            var synonyms = MessageBusConfigurationSectionGroup.Instance.SmartActions.Synonyms.ConfiguredActions;
            foreach (Action action in context.WorklistItem.Actions)
            {
                if (synonyms.Match(action.Name, outcome))
                {
                    action.Execute();
                    return ContinuationAction.Halt;
                }
            }
            return ContinuationAction.Continue;
        }
    }
}
