using System;
using System.Collections.Generic;
using System.IO;
using SourceCode.Runtime;

namespace SourceCode.ComponentModel.Design
{
    /// <summary>
    /// Represents a mechanism to track model changes in memory.
    /// </summary>
    public interface IChangesetManagerService: IServiceProvider, IDisposable, IEnumerable<IModelChange>
    {
        /// <summary>
        /// Creates the changeset given a descritpion/name message.
        /// </summary>
        /// <param name="description">The description.</param>
        /// <returns></returns>
        IModelChangeset Create(string description);

        /// <summary>
        /// Commits the changeset.
        /// </summary>
        /// <param name="changeset">The changeset to commit.</param>
        void Commit(IModelChangeset changeset);

        /// <summary>
        /// Reverts to the defined version starting
        /// from the current version.
        /// </summary>
        /// <param name="toVersion">To version.</param>
        ICollection<IModelChangeset> Revert(uint toVersion);

        /// <summary>
        /// Applies the changeset to the model
        /// by incrementing the version and applying
        /// each instruction
        /// </summary>
        /// <param name="toVersion">To version.</param>
        ICollection<IModelChangeset> Apply(uint toVersion);

        /// <summary>
        /// Gets all the changesets from the specified version
        /// </summary>
        /// <param name="fromVersion"></param>
        ICollection<IModelChangeset> GetChangesets(uint fromVersion);

        /// <summary>
        /// Gets the changesets.
        /// </summary>
        /// <param name="fromVersion">From version.</param>
        /// <param name="toVersion">To version.</param>
        /// <returns></returns>
        ICollection<IModelChangeset> GetChangesets(uint fromVersion, uint toVersion);

        /// <summary>
        /// Gets the changes for the item with the given id.
        /// </summary>
        /// <param name="itemId">The item identifier.</param>
        /// <returns>An instance of ICollection containing IModelChange instances</returns>
        ICollection<IModelChange> GetChanges(uint itemId);

        /// <summary>
        /// Gets the changes.
        /// </summary>
        /// <param name="itemId">The item identifier.</param>
        /// <param name="fromVersion">From version.</param>
        /// <param name="toVersion">To version.</param>
        /// <returns></returns>
        ICollection<IModelChange> GetChanges(uint itemId, uint fromVersion, uint toVersion);

        /// <summary>
        /// Import the changes to the model
        /// </summary>
        /// <param name="changesets">The change sets.</param>
        /// <param name="status">The status.</param>
        bool Import(IEnumerable<IModelChangeset> changesets, out InstructionResult[] status);

        /// <summary>
        /// Gets the latest version, which equals
        /// the number of changesets
        /// </summary>
        uint LatestVersion { get; }

        /// <summary>
        /// Gets the current version.
        /// </summary>
        uint CurrentVersion { get; }

        /// <summary>
        /// Subscribes the specified subscriber.
        /// </summary>
        /// <param name="subscriber">The subscriber.</param>
        void Subscribe(IChangesetEvents subscriber);

        /// <summary>
        /// Unsubscribes the specified subscriber.
        /// </summary>
        /// <param name="subscriber">The subscriber.</param>
        void Unsubscribe(IChangesetEvents subscriber);

        /// <summary>
        /// Save changesets to the stream.
        /// </summary>
        /// <param name="stream"></param>
        void Save(Stream stream);

        /// <summary>
        /// Load changesets from the stream and add them to the end.
        /// </summary>
        /// <param name="stream"></param>
        void Load(Stream stream);
    }
}
