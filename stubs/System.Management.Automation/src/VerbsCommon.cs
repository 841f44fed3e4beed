// Stand-in for PowerShell's common command verbs.
namespace System.Management.Automation
{
    public static class VerbsCommon
    {
        public const string Add = "Add";
        public const string Clear = "Clear";
        public const string Get = "Get";
        public const string New = "New";
        public const string Remove = "Remove";
        public const string Set = "Set";
        public const string Show = "Show";
        public const string Write = "Write";
    }
}
