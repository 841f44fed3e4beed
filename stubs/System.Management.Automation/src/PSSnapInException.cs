// Stand-in for the warning or failure of loading a PowerShell snap-in.
namespace System.Management.Automation
{
    public class PSSnapInException : Exception
    {
        public PSSnapInException(string message) : base(message)
        {
        }
    }
}
