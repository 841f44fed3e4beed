/*
 * Status enums with fixed integer values, and a result type that adds a folio, a hash and line and
 * activity result lists to the shared runtime result fields.
 */
using System.Collections.Generic;

namespace SourceCode.Workflow.Runtime.ShapesView
{
    /// <summary>
    /// Values are explicit, so each name keeps its number, e.g. Completed is 3.
    /// </summary>
    public enum ProcessStatus
    {
        Error = 0,
        Running = 1,
        Active = 2,
        Completed = 3,
        Stopped = 4,
        Deleted = 5,
        Terminated = 6
    }

    public enum ActivityStatus
    {
        Empty = 0,
        Waiting = 1,
        Active = 2,
        Expired = 3,
        Completed = 4,
        Debug = 5,
        Error = 6
    }

    public enum EventStatus
    {
        Empty = 0,
        Active = 1,
        Expired = 2,
        Completed = 3,
        Error = 4
    }

    public class ViewflowResult : RuntimeResult, IViewflowResult, IResultHash
    {
        private List<LineResult> _lineResults;
        private List<ActivityResult> _activityResults;

        /// <summary>
        /// Both lists are created here and exposed without setters, so they are never null and are
        /// filled by adding to them.
        /// </summary>
        public ViewflowResult()
        {
            _lineResults = new List<LineResult>();
            _activityResults = new List<ActivityResult>();
        }

        public List<LineResult> LineResults
        {
            get
            {
                return _lineResults;
            }
        }

        public List<ActivityResult> ActivityResults
        {
            get
            {
                return _activityResults;
            }
        }

        public string Folio { get; set; }

        public string Hash { get; set; }
    }
}
