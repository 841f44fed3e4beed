// Stand-in for PowerShell's attribute that limits a parameter to a set of values.
namespace System.Management.Automation
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class ValidateSetAttribute : Attribute
    {
        public ValidateSetAttribute(params string[] validValues)
        {
            ValidValues = validValues;
        }

        public string[] ValidValues { get; }
    }
}
