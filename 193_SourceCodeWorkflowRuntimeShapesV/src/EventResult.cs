/*
 * Runtime result for a single event, adding only its event instance id.
 */
namespace SourceCode.Workflow.Runtime.ShapesView
{

    public class EventResult : RuntimeResult, IRuntimeResult
    {
        #region Properties

        public int EventInstanceId { get; set; }

        #endregion Properties
    }
}
