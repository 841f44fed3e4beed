// Stand-in for a snap-in's provider entry; the snap-ins here list none.
namespace System.Management.Automation.Runspaces
{
    public sealed class ProviderConfigurationEntry
    {
    }
}
