/*
 * Plain data carriers with no behaviour of their own. WorkflowModel is the argument of
 * CollaborationHub.QueueProcess and is passed unchanged to WorkflowController.Post.
 */
namespace SourceCode.BeltaTia
{
    public class WorkflowModel
    {
        public string host { get; set; }

        public string process { get; set; }

        public int processId { get; set; }

        public string jsonId { get; set; }

        public string processName { get; set; }

        public string processJson { get; set; }

        public int status { get; set; }

        public int designerVersion { get; set; }

        public string owner { get; set; }

        public string functionName { get; set; }

        public string functionJson { get; set; }

        public string categoryId { get; set; }

        public bool cleanupProcessHistory { get; set; }
    }

    /// <summary>
    /// Pairs a success flag with the exception behind a failure, if there was one.
    /// </summary>
    public class ReturnValue
    {
        public bool Success { set; get; }

        public System.Exception Exception { set; get; }
    }
}
