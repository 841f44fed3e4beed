// Stand-in for the kinds of members a PowerShell object has.
namespace System.Management.Automation
{
    public enum PSMemberTypes
    {
        Property,
        ScriptProperty,
        ScriptMethod
    }
}
