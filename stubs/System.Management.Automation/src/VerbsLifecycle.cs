// Stand-in for PowerShell's lifecycle command verbs.
namespace System.Management.Automation
{
    public static class VerbsLifecycle
    {
        public const string Start = "Start";
    }
}
