// Stand-in for whether a progress record reports work going on or done.
namespace System.Management.Automation
{
    public enum ProgressRecordType
    {
        Processing,
        Completed
    }
}
