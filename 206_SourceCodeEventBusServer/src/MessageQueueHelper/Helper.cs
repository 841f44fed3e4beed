using SourceCode.EventBus.Common;
using SourceCode.EventBus.Interfaces.Utils;

namespace SourceCode.EventBus.Server.MessageQueueHelper
{
    /// <summary>
    /// What a message source does with an event it receives: save it as a custom event instance,
    /// then hand the instance to the event bus server.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// The new instance id, or 0 when it was not saved.
        /// </summary>
        public static int SaveQueueMessage(ResolvedCustomEvent resolvedCustomEvent)
        {
            return ServerDAL.SaveEventInstance(resolvedCustomEvent);
        }

        public static bool ProcessEvent(int customEventInstanceID)
        {
            return Message.Send(typeof(Helper), customEventInstanceID);
        }
    }
}
