// Stand-in for PowerShell's attribute that refuses a null or empty parameter value.
namespace System.Management.Automation
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class ValidateNotNullOrEmptyAttribute : Attribute
    {
    }
}
