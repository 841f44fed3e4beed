/*
 * Exposes the integer Priority by which listener metadata is ordered.
 */
namespace SourceCode.MessageBus
{
    public interface IMessageListenerMetadata
    {
        int Priority { get; }
    }
}
