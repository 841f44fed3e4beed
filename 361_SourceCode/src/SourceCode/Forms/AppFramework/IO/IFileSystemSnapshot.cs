namespace SourceCode.Forms.AppFramework.IO
{
    using System;

    /// <summary>
    /// Contract for a file system state snapshot.
    /// </summary>
    public interface IFileSystemSnapshot : IDisposable
    {
        /// <summary>
        /// Takes a snapshot of the file system state.
        /// </summary>
        void Take();

        /// <summary>
        /// Verifies whether the file system state changed since the last snapshot, may be a false positive.
        /// </summary>
        /// <returns>True if there are detected changes, false otherwise.</returns>
        bool HasChanged();
    }
}
