/*
 * Runtime result for one activity instance, carrying its instance id and the results of its
 * events.
 */
using System.Collections.Generic;

namespace SourceCode.Workflow.Runtime.ShapesView
{

    public class ActivityResult : RuntimeResult
    {
        #region Fields

        /// <summary>
        /// Set once in the constructor; callers fill this list but never replace it.
        /// </summary>
        private readonly List<EventResult> _eventResults;

        #endregion Fields

        #region Constructors

        public ActivityResult()
        {
            _eventResults = new List<EventResult>();
        }

        #endregion Constructors

        #region Properties

        public int ActivityInstanceId { get; set; }

        public List<EventResult> EventResults => _eventResults;

        #endregion Properties
    }
}
