// Stand-in for PowerShell's lifecycle command verbs.
namespace System.Management.Automation
{
    /// <summary>
    /// Only four lifecycle verbs exist here; PowerShell's class also defines others, such as Stop
    /// and Uninstall.
    /// </summary>
    public static class VerbsLifecycle
    {
        public const string Confirm = "Confirm";
        public const string Install = "Install";
        public const string Invoke = "Invoke";
        public const string Start = "Start";
    }
}
