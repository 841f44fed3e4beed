using System;
using System.Collections.Generic;
using System.Text;
using SourceCode.Serialization;
using SourceCode.SmartObjects.Client.BaseClasses;

namespace SourceCode.SmartObjects.Client
{
    /// <summary>
    /// Execute List Options class.
    /// </summary>
    [Serializable]
    public class ExecuteListOptions : ExecuteOptions
    {
        /// <summary>
        /// Gets or sets the execution data hint.
        /// </summary>
        /// <value>The execution data hint.</value>
        public string ExecutionData { get; set; }

        /// <summary>
        /// Gets or sets the page number.
        /// </summary>
        /// <value>The page number.</value>
        public int PageNumber { get; set; }
        
        /// <summary>
        /// Gets or sets the size of the page that is executed in the method.
        /// </summary>
        /// <value>The size of the page.</value>
        public int PageSize { get; set; }

        /// <summary>
        /// Loads the specified ax.
        /// </summary>
        /// <param name="ax">The ax.</param>
        internal override void Load(ArchiveX ax)
        {
            // Fields are read in the order Save writes them, before the base fields; both methods
            // must keep the same order.
            ExecutionData = ax.GetString();
            PageNumber = ax.GetInt32();
            PageSize = ax.GetInt32();

            // The base field comes last in the stream because Save also writes it last.
            base.Load(ax);
        }

        /// <summary>
        /// Saves the specified ax.
        /// </summary>
        /// <param name="ax">The ax.</param>
        internal override void Save(ArchiveX ax)
        {
            // Write order must match Load: execution data, page number, page size, then the base
            // field.
            ax.AddString(ExecutionData);
            ax.AddInt32(PageNumber);
            ax.AddInt32(PageSize);

            base.Save(ax);
        }
    }
}
