// Stand-in for PowerShell's attribute that declares what a command writes.
namespace System.Management.Automation
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class OutputTypeAttribute : Attribute
    {
        public OutputTypeAttribute(params Type[] type)
        {
            Type = type;
        }

        public Type[] Type { get; }
    }
}
