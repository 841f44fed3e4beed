/*
 * Answers help requests on the message bus. When the configured help message is enabled and the
 * received message matches its keyword, the listener formats a reply from that configuration. It
 * sends the reply through the primary destination, commits the received message and stops further
 * listeners from handling it.
 */
using System.ComponentModel.Composition;

namespace SourceCode.SmartActions.DefaultServices
{
    using SourceCode.MessageBus;
    using SourceCode.MessageBus.Configuration;

    [MessageListenerExport(Priority = 9000)]
    public class HelpMessageBusListener : IMessageListener, IPartImportsSatisfiedNotification
    {
        [Import(typeof(MessageParameterFormatter))]
        private MessageParameterFormatter _formatter;

        [PrimaryMessageDestinationImport()]
        private IMessageDestination _destination;

        [Import("SourceCode.Server.Directory", typeof(string))]
        private string _rootDirectory;

        private MessageConfigurationElement _helpElement;

        public ContinuationAction MessageReceived(ListenerContext e)
        {
            if (_helpElement.IsEnabled)
            {
                // If no keyword is configured, HELP is searched for among the standard action
                // synonyms.
                if (e.Search(MessageBusConfigurationSectionGroup.Instance.SmartActions.Synonyms.StandardActions, _helpElement.Keyword ?? "HELP"))
                {
                    var information = e.ReceivedInformation.Message.GetExtendedInformation<MessageExtendedInformation>().Invert();

                    var reply = _formatter.Format(e, _helpElement);
                    _destination.ReplyTo(e.ReceivedInformation.Message, reply, information);
                    e.ReceivedInformation.Commit();
                    return ContinuationAction.Stop;
                }
            }
            return ContinuationAction.Continue;
        }

        void IPartImportsSatisfiedNotification.OnImportsSatisfied()
        {
            // The help element is read only once, after composition, and MessageReceived
            // dereferences it. It is therefore null until this has run, and later configuration
            // changes are not picked up.
            _helpElement = MessageBusConfigurationSectionGroup.Instance.Messages.Help;
        }
    }
}
