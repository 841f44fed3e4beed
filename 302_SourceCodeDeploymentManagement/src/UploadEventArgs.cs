/*
 * Carries one upload progress report and lets a handler stop the upload by setting Cancel.
 */
using System;

namespace SourceCode.Deployment.Management
{
    public class UploadEventArgs : EventArgs
    {
        public long TotalBytesToSend
        {
            get;
            private set;
        }

        public long BytesSent
        {
            get;
            private set;
        }

        public int Progress
        {
            get;
            private set;
        }

        public object State
        {
            get;
            private set;
        }

        public bool IsCompleted
        {
            get;
            private set;
        }

        /// <summary>
        /// The only settable property; the raiser reads it back after invoking handlers.
        /// </summary>
        public bool Cancel
        {
            get;
            set;
        }

        /// <summary>
        /// Completion forces the total to equal bytes. A total of -1 means an unknown length and
        /// gives Progress -1, and a total below bytes throws.
        /// </summary>
        public UploadEventArgs(bool isCompleted, long totalBytes, long bytes, object state)
        {
            if (isCompleted)
                totalBytes = bytes;

            this.State = state;
            this.IsCompleted = isCompleted;
            this.TotalBytesToSend = totalBytes;
            this.BytesSent = bytes;

            if (totalBytes != -1)
            {
                if (totalBytes < bytes)
                    throw new ArgumentOutOfRangeException("totalBytes");

                // Round the figure so that we only ever get to 100% when it is complete
                double percent = 100.0 * ((double)bytes / (double)totalBytes);
                // Below 50 rounds up, otherwise down: 1 of 200 bytes (0.5%) shows 1, and 199 of
                // 200 (99.5%) shows 99.
                if (percent < 50)
                    percent = Math.Ceiling(percent);
                else
                    percent = Math.Floor(percent);

                this.Progress = (int)percent;
            }
            else
            {
                this.Progress = -1;
            }
        }
    }
}
