/*
 * Contract for sending a push to a delimited recipient string.
 */
namespace SourceCode.PushNotification
{
        public interface INotifications{
            void SendPush(string to);
        }
}
