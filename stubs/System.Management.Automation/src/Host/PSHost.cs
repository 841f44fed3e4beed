// Stand-in for the program that hosts PowerShell: here the console the command runs in.
namespace System.Management.Automation.Host
{
    public class PSHost
    {
        public PSHostUserInterface UI { get; } = new PSHostUserInterface();
    }
}
