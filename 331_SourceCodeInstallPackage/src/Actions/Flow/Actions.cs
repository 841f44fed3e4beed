using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;

// ReSharper disable once CheckNamespace
namespace SourceCode.Install.Package.Actions.Flow
{
    /// <summary>
    /// Action Group for the Initialization Phase
    /// </summary>
    public class InitializationGroup : ActionGroup
    {
        /// <summary>
        /// Creates a new instance of InitializationGroup.
        /// </summary>
        public InitializationGroup()
        {
            // 0 gives this group the lowest sort order of the groups defined in this file.
            SortOrder = 0;
        }
    }

    /// <summary>
    /// Action Group for the AfterFileActions Phase
    /// </summary>
    public class AfterFileActionsGroup : ActionGroup
    {
    }

    /// <summary>
    /// Action Group for the InstallFile Phase
    /// </summary>
    public class InstallFileGroup : ActionGroup
    {
    }

    /// <summary>
    /// Action Group for the MainFile Phase
    /// </summary>
    public class MainFileGroup : ActionGroup
    {
    }

    /// <summary>
    /// Action Group for the SqlScripts Phase
    /// </summary>
    public class SqlScriptsGroup : ActionGroup
    {
    }

    /// <summary>
    /// Action Group for the AfterScripts Phase
    /// </summary>
    public class AfterScriptsGroup : ActionGroup
    {
    }

    /// <summary>
    /// Action Group for the BeforeServerStarts Phase
    /// </summary>
    public class BeforeServerStartsGroup : ActionGroup
    {
    }

    /// <summary>
    /// Action Group for the StartServer Phase
    /// </summary>
    public class StartServerGroup : ActionGroup
    {
    }

    /// <summary>
    /// Action Group for the AfterServerStarted Phase
    /// </summary>
    public class AfterServerStartedGroup : ActionGroup
    {
    }

    /// <summary>
    /// Action Group for the SilentConfig Phase
    /// </summary>
    public class SilentConfigGroup : ActionGroup
    {
    }

    /// <summary>
    /// Action Group for the Preserve Phase
    /// </summary>
    public class PreserveGroup : ActionGroup
    {
    }

    /// <summary>
    /// Action Group for the Restore Phase
    /// </summary>
    public class RestoreGroup : ActionGroup
    {
    }

    /// <summary>
    /// Action Group for the DBAction Phase
    /// </summary>
    public class DBActionGroup : ActionGroup
    {
    }

    /// <summary>
    /// Action Group for the SqlAction Phase
    /// </summary>
    public class SqlActionGroup : ActionGroup
    {
    }

    /// <summary>
    /// Action Group for the Finalization Phase
    /// </summary>
    public class FinalizationGroup : ActionGroup
    {
        /// <summary>
        /// Creates a new instance of FinalizationGroup.
        /// </summary>
        public FinalizationGroup()
        {
            // int.MaxValue is the highest possible sort order, so no other group can sort after
            // this one.
            SortOrder = int.MaxValue;
        }
    }

    /// <summary>
    /// Action Group for the CALRELIO Admin Site Configuration Phase
    /// </summary>
    public class K2SiteConfigGroup : ActionGroup
    {
    }

    /// <summary>
    /// Action Group for the CALRELIO Designer Site Configuration Phase
    /// </summary>
    public class BeltaTiaConfigGroup : ActionGroup
    {
    }

    /// <summary>
    /// Action Group for the CALRELIO Runtime Site Configuration Phase
    /// </summary>
    public class K2RuntimeConfigGroup : ActionGroup
    {
    }

    /// <summary>
    /// Action Group for the ServiceUninstall Phase
    /// </summary>
    public class ServiceUninstallGroup : ActionGroup
    {
    }
}
