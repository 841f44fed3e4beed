using System;
using SourceCode.Serialization;
using SourceCode.SmartObjects.Client.BaseClasses;

namespace SourceCode.SmartObjects.Client
{
    /// <summary>
    /// Execute options class.
    /// </summary>
    [Serializable]
    public abstract class ExecuteOptions
    {
        /// <summary>
        /// Gets or sets the transfer records.
        /// </summary>
        /// <value>The transfer records.</value>
        public int TransferRecords { get; set; }

        /// <summary>
        /// Loads the specified ax.
        /// </summary>
        /// <param name="ax">The ax.</param>
        internal virtual void Load(ArchiveX ax)
        {
            // Subclasses read their own fields first and call this last, so this value sits at the
            // end of the stream.
            TransferRecords = ax.GetInt32();
        }

        /// <summary>
        /// Saves the specified ax.
        /// </summary>
        /// <param name="ax">The ax.</param>
        internal virtual void Save(ArchiveX ax)
        {
            // Written after any subclass fields; Load reads it in the same position.
            ax.AddInt32(TransferRecords);
        }
    }
}
