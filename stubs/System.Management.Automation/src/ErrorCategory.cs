// Stand-in for the kinds of error a PowerShell command reports.
namespace System.Management.Automation
{
    public enum ErrorCategory
    {
        NotSpecified,
        OpenError,
        CloseError,
        InvalidArgument,
        InvalidResult,
        OperationStopped,
        WriteError,
        ConnectionError,
        InvalidData,
        InvalidOperation
    }
}
