namespace SourceCode.Data
{
    using System;
    using System.Collections.Generic;
    using System.Data;

    /// <summary>
    /// Describes a bulk copy of rows into a database table, as run by <see cref="Dac.CopyRows"/>.
    /// </summary>
    public sealed class RowCopyInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RowCopyInfo"/> class.
        /// </summary>
        /// <param name="sourceData">The rows to copy.</param>
        /// <param name="destinationTableName">The name of the table to copy the rows into.</param>
        public RowCopyInfo(DataTable sourceData, string destinationTableName)
        {
            if (sourceData == null)
                throw new ArgumentNullException("sourceData");

            if (string.IsNullOrEmpty(destinationTableName))
                throw new ArgumentNullException("destinationTableName");

            this.SourceData = sourceData;
            this.DestinationTableName = destinationTableName;
        }

        /// <summary>
        /// Gets the rows to copy.
        /// </summary>
        public DataTable SourceData { get; private set; }

        /// <summary>
        /// Gets the name of the table to copy the rows into.
        /// </summary>
        public string DestinationTableName { get; private set; }

        /// <summary>
        /// Gets or sets the options of the copy.
        /// </summary>
        public RowCopyOptions Behaviors { get; set; }

        /// <summary>
        /// Gets or sets the number of seconds the copy may take; zero or less leaves the provider's default.
        /// </summary>
        public int Timeout { get; set; }

        /// <summary>
        /// Gets or sets how source columns map to destination columns, or <see langword="null"/> to map them by position.
        /// </summary>
        public IEnumerable<ColumnMapping> ColumnMappings { get; set; }
    }
}
