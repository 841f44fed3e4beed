using SourceCode.Forms.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SourceCode.Forms.AppFramework.IO
{
    /// <summary>
    /// The FileWatcherStrategyBase class is the base class that can be inherited by implemented classes
    /// that utilize the <see cref="IFileWatcherStrategy{T}"/>
    /// </summary>
    /// <typeparam name="T">Generic type that represents the result type of processing changes</typeparam>
    public abstract class FileWatcherStrategyBase<T> : IFileWatcherStrategy<T>
    {
        /// <summary>
        /// Matched case-insensitively as an include folder entry, it lets every changed path pass
        /// the include check.
        /// </summary>
        internal const string AllDirectoriesIdentifier = "all";
        private IEnumerable<string> _includeDirectories;
        private IEnumerable<string> _excludeDirectories;
        private IEnumerable<string> _includeExtensions;
        private IEnumerable<string> _excludeExtensions;
        private bool _folderEventsEnabled;

        /// <summary>
        /// Processes the file changes and returns the results of type T
        /// </summary>
        /// <param name="changes">file system event args that represent the files which have changed</param>
        /// <returns>The result of the processed file changes</returns>
        public abstract IEnumerable<T> ProcessChanges(IEnumerable<FileSystemEventArgs> changes);

        /// <summary>
        /// All filter lists start empty rather than null, so the Any() checks in WillProcessChange
        /// work before any setter runs, and an empty list means no filtering.
        /// </summary>
        protected FileWatcherStrategyBase()
        {
            this._excludeDirectories = new List<string>();
            this._includeDirectories = new List<string>();
            this._includeExtensions = new List<string>();
            this._excludeExtensions = new List<string>();
            this._folderEventsEnabled = true;
        }

        public IEnumerable<string> ExcludeDirectories
        {
            get { return this._excludeDirectories; }
            set
            {
                this._excludeDirectories = value;
                // Strip whitespace as well as a trailingcharacter
                if (this._excludeDirectories != null)
                {
                    // The projection is lazy, so it runs again on each enumeration over whatever
                    // sequence the caller passed in.
                    this._excludeDirectories = this._excludeDirectories
                        .Select(d => d.Trim().TrimEnd(Path.DirectorySeparatorChar));
                }

            }
        }

        public IEnumerable<string> IncludeDirectories
        {

            get { return this._includeDirectories; }
            set
            {
                this._includeDirectories = value;
                // Strip whitespace as well as a trailingcharacter
                if (this._includeDirectories != null)
                {
                    // The projection is lazy, so it runs again on each enumeration over whatever
                    // sequence the caller passed in.
                    this._includeDirectories = this._includeDirectories
                        .Select(d => d.Trim().TrimEnd(Path.DirectorySeparatorChar));
                }

            }
        }

        /// <summary>
        /// Entries are compared exactly with Path.GetExtension output, so they need the leading
        /// dot, such as ".less", and must match the case.
        /// </summary>
        public IEnumerable<string> IncludeExtensions
        {
            get { return this._includeExtensions; }
            set
            {
                this._includeExtensions = value;
            }
        }

        public IEnumerable<string> ExcludeExtensions
        {
            get { return this._excludeExtensions; }
            set
            {
                this._excludeExtensions = value;
            }
        }

        public bool FolderEventsEnabled
        {
            get { return this._folderEventsEnabled; }
            set
            {
                this._folderEventsEnabled = value;
            }
        }

        /// <summary>
        /// Filters run in a fixed order: folder events, then extensions, then include folders, then
        /// exclude folders. The first rejection returns false and logs why.
        /// </summary>
        public virtual bool WillProcessChange(FileSystemEventArgs toCheck)
        {
            if (!this.FolderEventsEnabled)
            {
                // With folder events disabled, a path without an extension counts as a folder and
                // is dropped. A file that has no extension is dropped too.
                if (!Path.HasExtension(toCheck.FullPath))
                {
                    return false;
                }
            }

            // First check to see if changed item is in the list of included and exlcuded file extensions
            string extension = Path.GetExtension(toCheck.Name);
            // Changes without an extension skip both extension lists, so they reach the folder
            // checks even when IncludeExtensions is set.
            if (!string.IsNullOrWhiteSpace(extension))
            {
                if (this.IncludeExtensions.Any() && !this.IncludeExtensions.Contains(extension))
                {
                    Logging.Instance.WriteToLog(LoggingCategoryType.FileWatcherStrategy, $"Change with extension '{extension}' not in included extensions", LogType.Debug);
                    return false;
                }
                if (this.ExcludeExtensions.Any() && this.ExcludeExtensions.Contains(extension))
                {
                    Logging.Instance.WriteToLog(LoggingCategoryType.FileWatcherStrategy, $"Change with extension '{extension}' is in excluded extensions", LogType.Debug);
                    return false;
                }
            }

            // Determine if change is in an included directory
            var anyIncludeDirectoryMatch = !this.IncludeDirectories.Any();
            foreach (var includeDirectory in this.IncludeDirectories)
            {
                // Strip any whitespace as well as a trailing directory separator
                string cleanInclude = includeDirectory?.Trim().TrimEnd(Path.DirectorySeparatorChar);

                if (string.IsNullOrWhiteSpace(cleanInclude))
                {
                    continue;
                }

                // The match is sticky: once an entry matches, later entries cannot undo it. An
                // empty include list starts the flag as true, so every folder passes.
                var anyPreviousMatch = anyIncludeDirectoryMatch;
                // An entry that starts with a separator matches anywhere after the first
                // character, so "\Styles" matches "C:\site\Styles\a.less". Any other entry must be
                // a prefix of the full path.
                anyIncludeDirectoryMatch = anyPreviousMatch ||
                                    cleanInclude.Equals(AllDirectoriesIdentifier, StringComparison.InvariantCultureIgnoreCase) ||
                                    (cleanInclude.StartsWith(Path.DirectorySeparatorChar.ToString()) && toCheck.FullPath.IndexOf(cleanInclude, StringComparison.InvariantCultureIgnoreCase) > 0) ||
                                    toCheck.FullPath.StartsWith(cleanInclude, StringComparison.InvariantCultureIgnoreCase);
            }

            if (!anyIncludeDirectoryMatch)
            {
                Logging.Instance.WriteToLog(LoggingCategoryType.FileWatcherStrategy, $"Change folder '{Path.GetDirectoryName(toCheck.FullPath)}' not in included folders", LogType.Debug);
                return false;
            }

            // If there are any subdirectories, to exclude
            foreach (var excludeDirectory in this.ExcludeDirectories)
            {
                // Strip any whitespace as well as a trailing directory separator
                string cleanExclude = excludeDirectory?.Trim().TrimEnd(Path.DirectorySeparatorChar);

                // Blank entries are skipped. Whitespace-only entries are already empty after
                // trimming.
                if (string.IsNullOrEmpty(cleanExclude))
                {
                    continue;
                }

                // This uses the same matching rules as the include check. One matching exclude
                // entry rejects the change even when an include entry matched.
                if ((cleanExclude.StartsWith(Path.DirectorySeparatorChar.ToString()) && toCheck.FullPath.IndexOf(cleanExclude, StringComparison.InvariantCultureIgnoreCase) > 0)
                    || toCheck.FullPath.StartsWith(cleanExclude, StringComparison.InvariantCultureIgnoreCase))
                {
                    Logging.Instance.WriteToLog(LoggingCategoryType.FileWatcherStrategy, $"Change folder '{Path.GetDirectoryName(toCheck.FullPath)}' is in excluded folders", LogType.Debug);
                    return false;
                }
            }

            Logging.Instance.WriteToLog(LoggingCategoryType.FileWatcherStrategy, $"Change with path '{toCheck.FullPath}' will be processed", LogType.Debug);
            return true;
        }
    }

}
