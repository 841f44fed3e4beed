using System;

namespace SourceCode.Deployment.Management
{
    /// <summary>
    /// How far a session's packaging, deployment or upload has come: items processed of the total,
    /// and whether it is busy, completed or failed.
    /// </summary>
    [Serializable]
    public class ProgressResult
    {
        public int TotalItemCount { get; private set; }

        public int ProcessedItemCount { get; private set; }

        public ProgressState State { get; private set; }

        public Exception Error { get; private set; }

        public void Reset()
        {
            TotalItemCount = 0;
            ProcessedItemCount = 0;
            State = ProgressState.NotStarted;
            Error = null;
        }

        public void SetCount(int totalItemCount, int processedItemCount)
        {
            TotalItemCount = totalItemCount;
            ProcessedItemCount = processedItemCount;
            State = ProgressState.Busy;
        }

        public void Increment()
        {
            ProcessedItemCount++;
            State = ProgressState.Busy;
        }

        public void Complete()
        {
            State = ProgressState.Completed;
        }

        public void SetError(Exception e)
        {
            Error = e;
            State = ProgressState.Error;
        }
    }
}
