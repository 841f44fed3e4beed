/*
 * Registers this assembly's cmdlets with PowerShell as a snap-in. The RunInstaller attribute lets
 * installer tooling find this class, and PowerShell then reads the Name, Vendor and Description
 * strings and the four configuration collections. Each collection getter builds its collection on
 * first access and caches it in a private field, so every later read returns that same instance.
 * Only the cmdlet collection gets entries. Providers, types and formats are returned empty. A
 * cmdlet class that has no entry in the cmdlet table is not registered through this snap-in,
 * whatever its Cmdlet attribute says.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Management.Automation.Runspaces;

namespace SourceCode.Install.Powershell
{
    /// <summary>
    /// Installer snapin.  This is required to register the cmdlets all at once via a single installutil operation
    /// </summary>
    [RunInstaller(true)]
    public class InstallerSnapin : global::System.Management.Automation.CustomPSSnapIn
    {
        /// <summary>
        /// Backing caches for the four collection properties. Each one stays null until its getter
        /// first runs, and after that it holds the instance that every caller shares.
        /// </summary>
        private Collection<CmdletConfigurationEntry> _cmdlets;
        private Collection<ProviderConfigurationEntry> _Providers;
        private Collection<TypeConfigurationEntry> _types;
        private Collection<FormatConfigurationEntry> _formats;

        /// <summary>
        /// Gets the description of this PowerShell snap-in.
        /// </summary>
        public override string Description
        {
            get
            {
                return "CALRELIO Installer PowerShell SnapIn";
            }
        }

        /// <summary>
        /// Gets the name of this PowerShell snap-in.
        /// </summary>
        public override string Name
        {
            get
            {
                // This is the name users pass to Add-PSSnapin once the snap-in is registered, so
                // changing it breaks existing scripts that load it by name.
                return "SourceCode.Install.PowerShell";
            }
        }

        /// <summary>
        /// Gets the vendor of this PowerShell snap-in.
        /// </summary>
        public override string Vendor
        {
            get
            {
                return "CALRELIO";
            }
        }

        /// <summary>
        /// Gets the cmdlets defined by this snapin
        /// Make a collection with the cmdlets we are implementing.
        /// </summary>
        public override Collection<CmdletConfigurationEntry> Cmdlets
        {
            get
            {
                // The table is built only on the first read. Each entry pairs the command name
                // PowerShell exposes with the class that implements it, and the third argument is
                // the help file name, left empty here. The exposed name comes from the entry, not
                // from the class: "Get-InstallLog" maps to DorveRenLog, and "Get-Machinekey"
                // differs in case from the attribute's "MachineKey". The encryption cmdlets, such
                // as AddK2Certificate, are not listed, so they are not registered through this
                // snap-in.
                if (this._cmdlets == null)
                {
                    // Create the cmdlet table
                    _cmdlets = new Collection<CmdletConfigurationEntry>
                    {
                        // Cmdlets
                        new CmdletConfigurationEntry("Install-Kifx", typeof(InstallKifx), ""),
                        new CmdletConfigurationEntry("New-Installmod", typeof(NewInstallMod), ""),
                        new CmdletConfigurationEntry("Get-Installmod", typeof(GetInstallMod), ""),
                        new CmdletConfigurationEntry("Get-K2Version", typeof(K2Version), ""),
                        new CmdletConfigurationEntry("Get-K2ConnectionString", typeof(K2ConnectionString), ""),
                        new CmdletConfigurationEntry("Get-DorveRenDirectory", typeof(DorveRenDirectory), ""),
                        new CmdletConfigurationEntry("Get-K2SystemReport", typeof(K2SystemReport), ""),
                        new CmdletConfigurationEntry("Get-K2DatabaseReport", typeof(K2DatabaseReport), ""),

                        new CmdletConfigurationEntry("Get-K2Variables", typeof(K2Variables), ""),
                        new CmdletConfigurationEntry("Get-K2Variable", typeof(GetK2Variable), ""),
                        new CmdletConfigurationEntry("Get-AvailableK2Variables", typeof(GetAvailableK2Variables), ""),
                        new CmdletConfigurationEntry("Set-K2Variable", typeof(SetK2Variable), ""),
                        new CmdletConfigurationEntry("Get-K2Action", typeof(GetK2Action), ""),
                        new CmdletConfigurationEntry("Invoke-K2Action", typeof(InvokeK2Action), ""),

                        new CmdletConfigurationEntry("Show-K2Logo", typeof(K2Logo), ""),
                        new CmdletConfigurationEntry("Get-InstallLog", typeof(DorveRenLog), ""),
                        new CmdletConfigurationEntry("Get-EnvironmentVariables", typeof(EnvironmentVariables), ""),
                        new CmdletConfigurationEntry("Update-VariableStore", typeof(UpdateVariableStore), ""),
                        new CmdletConfigurationEntry("Get-Machinekey", typeof(GetMachineKey), ""),
                        new CmdletConfigurationEntry("Get-InstallPackage", typeof(GetInstallPackage), ""),
                        new CmdletConfigurationEntry("Update-LicenseKey", typeof(UpdateLicenseKey), ""),
                        new CmdletConfigurationEntry("Confirm-CurrentUserIsAdmin", typeof(ConfirmCurrentUserIsAdmin), ""),
                        new CmdletConfigurationEntry("Get-K2ServerStatus", typeof(GetK2ServerStatus), "")
                    };
                }

                // Returns the cached collection, so any entries a caller adds to it stay visible
                // on later reads.
                return _cmdlets;
            }
        }

        /// <summary>
        /// Gets the providers defined by this snapin.
        /// </summary>
        public override Collection<ProviderConfigurationEntry> Providers
        {
            get
            {
                // No providers are defined, so an empty collection is created once and then
                // reused.
                if (this._Providers == null)
                {
                    this._Providers = new Collection<ProviderConfigurationEntry>();
                }

                return this._Providers;
            }
        }

        /// <summary>
        /// Gets the types defined by this snapin.
        /// </summary>
        public override Collection<TypeConfigurationEntry> Types
        {
            get
            {
                // Empty as well: no extended type data is supplied with the snap-in.
                if (this._types == null)
                {
                    this._types = new Collection<TypeConfigurationEntry>();
                }

                return this._types;
            }
        }

        /// <summary>
        /// Gets the formats defined by this snapin.
        /// </summary>
        public override Collection<FormatConfigurationEntry> Formats
        {
            get
            {
                // Empty as well: output formatting falls back to PowerShell's defaults for the
                // returned objects.
                if (this._formats == null)
                {
                    this._formats = new Collection<FormatConfigurationEntry>();
                }

                return this._formats;
            }
        }
    }
}
