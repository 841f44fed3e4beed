using System;
using SourceCode.Serialization;
using SourceCode.SmartObjects.Client.BaseClasses;

namespace SourceCode.SmartObjects.Client
{
    /// <summary>
    /// Execute SQL query options.
    /// </summary>
    [Serializable]
    public class ExecuteSQLQueryOptions : ExecuteOptions
    {
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ExecuteSQLQueryOptions"/> is AutoAlias override.
        /// </summary>
        /// <value><c>true</c> if auto alias; otherwise, <c>false</c>.</value>
        public bool AutoAlias { get; set; }

        /// <summary>
        /// Gets or sets the maximum records.
        /// </summary>
        /// <value>The maximum records.</value>
        public int MaxRecords { get; set; }

        /// <summary>
        /// Gets or sets the start record.
        /// </summary>
        /// <value>The start record.</value>
        public int StartRecord { get; set; }

        /// <summary>
        /// Loads the specified ax.
        /// </summary>
        /// <param name="ax">The ax.</param>
        internal override void Load(ArchiveX ax)
        {
            // Read order must match Save: auto alias, maximum records, start record, then the base
            // field.
            AutoAlias = ax.GetBool();
            MaxRecords = ax.GetInt32();
            StartRecord = ax.GetInt32();

            base.Load(ax);
        }

        /// <summary>
        /// Saves the specified ax.
        /// </summary>
        /// <param name="ax">The ax.</param>
        internal override void Save(ArchiveX ax)
        {
            // Fields are written before the base field to match the order in Load.
            ax.AddBool(AutoAlias);
            ax.AddInt32(MaxRecords);
            ax.AddInt32(StartRecord);

            base.Save(ax);
        }
    }
}
