// Stand-in for PowerShell's data command verbs.
namespace System.Management.Automation
{
    public static class VerbsData
    {
        public const string Update = "Update";
    }
}
