// Stand-in for the base class of a PowerShell snap-in that lists its own commands.
using System.Collections.ObjectModel;
using System.Management.Automation.Runspaces;

namespace System.Management.Automation
{
    /// <summary>
    /// Derives from nothing here, whereas PowerShell's CustomPSSnapIn derives from
    /// PSSnapInInstaller.
    /// </summary>
    public abstract class CustomPSSnapIn
    {
        public abstract string Name { get; }

        public abstract string Vendor { get; }

        public abstract string Description { get; }

        public virtual Collection<CmdletConfigurationEntry> Cmdlets => new Collection<CmdletConfigurationEntry>();

        public virtual Collection<FormatConfigurationEntry> Formats => new Collection<FormatConfigurationEntry>();

        public virtual Collection<ProviderConfigurationEntry> Providers => new Collection<ProviderConfigurationEntry>();

        public virtual Collection<TypeConfigurationEntry> Types => new Collection<TypeConfigurationEntry>();
    }
}
