/*
 * Maps a webhook change type to the matching remote event type through one static switch,
 * returning None for NoChange and for any value the switch does not list.
 */
using System;
using SourceCode.Hosting.Server.Services.Enums;

namespace SourceCode.Hosting.Server.Services.Helpers
{
    /// <summary>
    /// Event Bus Map Helper Class
    /// </summary>
    public class EventBusMapHelper
    {
        /// <summary>
        /// Convert Webhook ChangeTypes to Event Bus Remote Event Types
        /// </summary>
        /// <param name="changeType">Webhook Change Type</param>
        /// <returns>Event Bus Enums</returns>
        public static RemoteEventType ConvertWebhookToRemoteEventType(ChangeType changeType)
        {
            // Each listed change type maps to exactly one remote event type; for example,
            // ChangeType.Update yields RemoteEventType.ItemUpdated.
            switch (changeType)
            {
                case ChangeType.NoChange:
                    return RemoteEventType.None;
                case ChangeType.Add:
                    return RemoteEventType.ItemAdded;
                case ChangeType.Update:
                    return RemoteEventType.ItemUpdated;
                case ChangeType.DeleteObject:
                    return RemoteEventType.ItemDeleted;
                case ChangeType.ItemAttachmentAdd:
                    return RemoteEventType.ItemAttachmentAdded;
                case ChangeType.ItemCheckedOut:
                    return RemoteEventType.ItemCheckedOut;
                case ChangeType.ItemCheckedIn:
                    return RemoteEventType.ItemCheckedIn;
                // Any unlisted change type also yields None, so callers cannot tell it apart from
                // NoChange.
                default:
                    return RemoteEventType.None;
            }
        }
    }
}
