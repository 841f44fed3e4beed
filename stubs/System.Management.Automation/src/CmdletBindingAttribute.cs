// Stand-in for PowerShell's attribute that sets how a command binds its parameters.
namespace System.Management.Automation
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CmdletBindingAttribute : Attribute
    {
        public string DefaultParameterSetName { get; set; }
    }
}
