using System;
using SourceCode.Install.Package.Actions;

namespace SourceCode.Install.Package.Repositories
{
    /// <summary>
    /// Kinds of history item recorded against a repository entry; only target execution is tracked.
    /// </summary>
    public enum EntryHistoryItemType
    {
        TargetExecuted
    }
    /// <summary>
    /// Records what happens during a package run, eg success or failure of a target or component.
    /// The recorded information is used to carry out during-package-execution decisions, eg whether a target should execute,
    /// based on information gathered from previous executions.
    /// 
    /// Important: Mind that repositories on the fly are changed by the package execution mechanism.
    /// </summary>
    public interface IRepository
    {
        /// <summary>
        /// Can be an arbitrary location for this data. Can be a file location for XML implementations, 
        /// and can be a URL for an API based implementation, etc.
        /// </summary>
        string Location { get; set; }

        /// <summary>
        /// Saves the repository to this.Location.
        /// </summary>
        void Save();

        /// <summary>
        /// Loads a previously populated repository from this.Location.
        /// </summary>
        void Load();

        /// <summary>
        /// Records the completion of a target.
        /// </summary>
        void TargetCompleted(object sender, EventArgs e);

        /// <summary>
        /// Paired with target IDs in TargetHasRun, so a changed version can make a target count as
        /// not yet run.
        /// </summary>
        string Version { get; set; }

        /// <summary>
        /// For a given target ID and version, it determines if the target has run/executed during a previous installation.
        /// If it has run and <see cref="TargetAttribute">attribute</see> is configured so, the target will not be executed again during this install.
        /// </summary>
        /// <param name="iD"></param>
        /// <param name="version"></param>
        /// <returns>true if the target has EXECUTED (run) during a previous install, based on ID and version provided; otherwise false.</returns>
        bool TargetHasRun(string iD, string version);

        /// <summary>
        /// Adds an owner to an entry
        /// </summary>
        /// <param name="entryId">entry Guid</param>
        /// <param name="ownerName">RepositoryEntry/Name (Component Name)</param>
        void AddOwner(string entryId, string ownerName);

        /// <summary>
        /// Determines if the entry identified by 'entryId' can be unininstalled/deleted
        /// </summary>
        /// <param name="entryId">Entry ID for a RepositoryEntry.</param>
        /// <param name="ownerName">RepositoryEntry/Name (Component Name) for the component requesting removal.</param>
        /// <returns>true if the entry can be uninstalled; otherwise false</returns>
        bool CanUninstall(string entryId, string ownerName);
    }
}
