/*
 * Defines the value sets for an activity's status, an event's kind and an event's status; none of
 * these enums sets explicit numeric values.
 */
using SourceCode.Json;
using SourceCode.Forms.Utilities;

namespace SourceCode.Viewflow.HTML5Viewer.Model
{
    #region Enums

    public enum ActivityStatus
    {
        Empty,
        Waiting,
        Active,
        Expired,
        Completed,
        Debug,
        Error
    }

    public enum EventType
    {
        ClientEvent,
        ServerEvent,
        IPCEvent
    }

    public enum EventStatus
    {
        Empty,
        Active,
        Expired,
        Completed,
        Error,
        Open
    }

    #endregion
}
