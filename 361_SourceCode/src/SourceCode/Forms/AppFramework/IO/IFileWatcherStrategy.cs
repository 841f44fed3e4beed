namespace SourceCode.Forms.AppFramework.IO
{
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// Contract for a file watcher strategy.
    /// </summary>
    /// <typeparam name="T">The result data type.</typeparam>
    internal interface IFileWatcherStrategy<T>
    {
        /// <summary>
        /// Gets or sets the collection of extensions to include.
        /// </summary>
        IEnumerable<string> IncludeExtensions { get; set; }

        /// <summary>
        /// Gets or sets the collection of extensions to exclude.
        /// </summary>
        IEnumerable<string> ExcludeExtensions { get; set; }

        /// <summary>
        /// Gets or sets the collection of directories to exclude.
        /// </summary>
        IEnumerable<string> ExcludeDirectories { get; set; }

        /// <summary>
        /// Gets or sets the collection of directories to include.
        /// </summary>
        IEnumerable<string> IncludeDirectories { get; set; }

        /// <summary>
        /// Gets or sets a value whether to observe folder changes.
        /// </summary>
        bool FolderEventsEnabled { get; set; }

        /// <summary>
        /// Verifies whether a file system event will require processing.
        /// </summary>
        /// <param name="args">The file system event args.</param>
        /// <returns><c>True</c> if it should be processed, <c>false</c> otherwise.</returns>
        bool WillProcessChange(FileSystemEventArgs args);

        /// <summary>
        /// Processes as a batch the incoming change events.
        /// </summary>
        /// <param name="changes">The change events.</param>
        /// <returns>An enumerable of the data type.</returns>
        IEnumerable<T> ProcessChanges(IEnumerable<FileSystemEventArgs> changes);
    }
}
