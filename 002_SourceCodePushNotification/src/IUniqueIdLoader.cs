/*
 * Contract supplying the id that PushNotifications uses as a tag prefix.
 */
namespace SourceCode.PushNotification
{
    public interface IUniqueIdLoader
    {
        string RetrieveUniqueId { get; }
    }
}
