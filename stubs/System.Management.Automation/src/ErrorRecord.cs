// Stand-in for an error a PowerShell command wrote.
namespace System.Management.Automation
{
    public class ErrorRecord
    {
        public ErrorRecord(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }

        public override string ToString()
        {
            return Exception.Message;
        }
    }
}
