/*
 * Records one publishing problem by pairing a publish action and a severity level with an
 * exception. All three values can be changed after construction.
 */
using System;
namespace SourceCode.Workflow.Design.InfoPath
{
    public class PublishException : IDisposable
    {
        private bool _disposed;

        /// <summary>
        /// Nothing is checked here, so a null exception is stored as given.
        /// </summary>
        public PublishException(PublishAction action, PublishExceptionLevel level, Exception exception)
        {
            PublishAction = action;
            PublishExceptionLevel = level;
            Exception = exception;
        }

        #region public properties

        public PublishAction PublishAction { get; set; }

        public PublishExceptionLevel PublishExceptionLevel { get; set; }

        public Exception Exception { get; set; }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The flag is never set to true, so this test always passes.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed == false)
            {
            }
        }

        #endregion
    }
}
