/*
 * Declares status and data-kind enumerations for the viewflow controls, plus a contract for
 * handing a caller a sub-process and the currently shown view with its index.
 */
namespace SourceCode.Viewflow.Controls
{
    public enum ProcessStatus
    {
        Error = 0,

        Running = 1,

        /// <summary>
        /// Members after Running take consecutive values, so Active is 2 and Aborted is 6.
        /// </summary>
        Active,

        Completed,

        Stopped,

        Deleted,

        Aborted,
    }

    public enum ActivityStatus
    {
        Empty = 0,

        Waiting = 1,

        Active,

        Expired,

        Completed,

        Debug,

        Error,
    }

    public enum EventStatus
    {
        Empty = 0,

        Active = 1,

        Expired,

        Completed,

        Error,

        Open,
    }

    public enum DataType
    {
        Unknown = 0,

        DataField,

        XmlField,
    }

    public interface ISubProcessCaller
    {
        void SetSubProcess(IPC ipc);
        void SetCurrentView(System.Windows.FrameworkElement view, int index);
    }
}
