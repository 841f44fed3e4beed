// Stand-in for the description of a loaded PowerShell snap-in.
namespace System.Management.Automation
{
    public class PSSnapInInfo
    {
    }
}
