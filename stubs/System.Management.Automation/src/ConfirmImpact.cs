// Stand-in for PowerShell's impact levels that decide when a command asks for confirmation.
namespace System.Management.Automation
{
    public enum ConfirmImpact
    {
        None,
        Low,
        Medium,
        High
    }
}
