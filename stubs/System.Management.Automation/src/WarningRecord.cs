// Stand-in for a warning a PowerShell command wrote.
namespace System.Management.Automation
{
    public class WarningRecord
    {
        public WarningRecord(string message)
        {
            Message = message;
        }

        public string Message { get; }

        public override string ToString()
        {
            return Message;
        }
    }
}
