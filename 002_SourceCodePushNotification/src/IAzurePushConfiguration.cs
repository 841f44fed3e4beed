/*
 * Contracts for the push-enabled flag and the Azure hub connection settings.
 */
namespace SourceCode.PushNotification
{
    public interface ICheckPushEnabled
    {
        bool IsPushEnabled { get; }
    }

    public interface IAzurePushConfiguration
    {
        string PushConnectionString { get; }
        string HubName { get; } 		
    }
}
