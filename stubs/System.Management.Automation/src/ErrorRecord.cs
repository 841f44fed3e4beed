// Stand-in for an error a PowerShell command wrote.
namespace System.Management.Automation
{
    public class ErrorRecord
    {
        public ErrorRecord(Exception exception)
        {
            Exception = exception;
        }

        /// <summary>
        /// A null exception is accepted here, while PowerShell's constructor throws
        /// ArgumentNullException.
        /// </summary>
        public ErrorRecord(Exception exception, string errorId, ErrorCategory errorCategory, object targetObject)
            : this(exception)
        {
            FullyQualifiedErrorId = errorId;
            Category = errorCategory;
            TargetObject = targetObject;
        }

        public Exception Exception { get; }

        public string FullyQualifiedErrorId { get; }

        public ErrorCategory Category { get; }

        public object TargetObject { get; }

        public InvocationInfo InvocationInfo { get; }

        public override string ToString()
        {
            return Exception.Message;
        }
    }
}
