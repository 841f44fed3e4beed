/*
 * Implementers take a ListenerContext and answer with a ContinuationAction value.
 */
namespace SourceCode.MessageBus
{
    public interface IMessageListener
    {
        ContinuationAction MessageReceived(ListenerContext e);
    }
}
