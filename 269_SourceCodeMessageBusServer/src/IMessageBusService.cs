/*
 * Contract for sending a message and exposing the bus's primary destination.
 */
namespace SourceCode.MessageBus.Server
{
    public interface IMessageBusService
    {
        IMessageDestination PrimaryDestination { get; }
        void Send(IMessage message);
    }
}
