using System.Xml.XPath;
using SourceCode.Install.Package.Components;
using SourceCode.Install.Package.Repositories;
using SourceCode.Install.VariableStore;

namespace SourceCode.Install.Package.Targets
{
    /// <summary>
    /// How a target behaves relative to earlier runs and removal. Values are distinct numbers, not
    /// flags, so only one applies per target.
    /// </summary>
    public enum TargetAttribute
    {
        None = 0,
        AlwaysRemove = 1,
        Skip = 2,
        /// <summary>
        /// Intended for updating existing installs.
        /// </summary>
        UpdateOnly = 3,
        /// <summary>
        /// The Target will never ever get removed. Typically used for Database tabels, upgrades have a installer/remove pair.
        /// Or special targets that we don't want customers to be able remove:
        /// eg, VS Web templates because we don't allow customer to be able to uninstall the web templates we delievered to VS.
        /// Those templates may have been changed by a customer later, which should not be uninstalled.
        /// </summary>
        NeverRemove = 4,
        /// <summary>
        /// Runs even if TargetHasRun reports an earlier execution.
        /// </summary>
        AlwaysExecute = 5,
        AlwaysInclude = 6,
        /// <summary>
        /// The target is kept but its file is not installed.
        /// </summary>
        DoNotInstall = 7,
        /// <summary>
        /// The target is left out: its file is not packed and it does not run.
        /// </summary>
        Exclude = 8,
        /// <summary>
        /// The target installs the setup's own source (the deployment package): a reconfigure
        /// leaves it where it is.
        /// </summary>
        Source = 9,
    }
}
