// Stand-in for PowerShell's communication command verbs.
namespace System.Management.Automation
{
    public static class VerbsCommunications
    {
        public const string Send = "Send";
        public const string Write = "Write";
    }
}
