/*
 * Supplies a notification context plus the process full name and activity name.
 */
namespace SourceCode.EventBus.Mapping.OutOfOffice
{
    public interface IPolicyMappingsResolver
    {
        NotificationContext CreateNotificationContext(string sharedUser, string recipients);
        string GetProcessFullName();
        string GetActivityName();
    }
}
