// Stand-in for a snap-in's format entry; the snap-ins here list none.
namespace System.Management.Automation.Runspaces
{
    public sealed class FormatConfigurationEntry
    {
    }
}
