/*
 * Builds ProcessInfo objects from the rows of a data reader, one per row, reading each column by
 * name with a fallback value. Rows are produced lazily as the caller enumerates, so the reader
 * must stay open until enumeration ends.
 */
using static SourceCode.Categories.Client.CategoryServer;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Management;
using System;
using System.Collections.Generic;
using System.Data;

namespace SourceCode.Designer.Client
{
    /// <summary>
    /// Process Manager info.
    /// </summary>
    [Serializable]
    public class ProcessInfo: ProcessBase
    {
        /// <summary>
        /// Creates the specified <paramref name="reader"/>.
        /// </summary>
        /// <param name="reader">The <see cref="IDataReader" />.</param>
        /// <returns>
        /// The <see cref="ProcessInfo" />.
        /// </returns>
        /// <exception cref="ArgumentNullException">reader</exception>
        public static IEnumerable<ProcessInfo> Create(IDataReader reader)
        {
            // Because the method is an iterator, this check runs when enumeration starts, not when
            // Create is called.
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            // Each Read advances the forward-only reader. The reader is never closed here, so the
            // caller keeps ownership of it.
            while (reader.Read())
            {
                // Read once and used twice, as DateModified and as the fallback for DateCreated,
                // so a row without a creation date reports its save date.
                DateTime saveDate = GetReaderColumnValue(reader, "SaveDate", default(DateTime));
                yield return new ProcessInfo
                {
                    FullName = GetReaderColumnValue(reader, "Name", (string)null),
                    ProcessID = GetReaderColumnValue(reader, "ProcId", 0),
                    DesignerVersion = GetReaderColumnValue(reader, "DesignerVersion", 0),
                    DateCreated = GetReaderColumnValue(reader, "CreatedDate", saveDate),
                    DateModified = saveDate,
                    Owner = GetReaderColumnValue(reader, "Owner", (string)null),
                    CheckedOutBy = GetReaderColumnValue(reader, "CheckedOutBy", (string)null),
                    ModifiedBy = GetReaderColumnValue(reader, "SavedBy", (string)null),
                    JsonId = GetReaderColumnValue(reader, "JsonId", Guid.Empty),
                    Id = GetReaderColumnValue(reader, "Id", 0),
                    ClientIdentifier = GetReaderColumnValue(reader, "ClientIdentifier", Guid.Empty),
                    Json = GetReaderColumnValue(reader, "Json", (string)null),
                    MajorNo = GetReaderColumnValue(reader, "MajorNo", 0),
                    MinorNo = GetReaderColumnValue(reader, "MinorNo", 0),
                    Version = GetReaderColumnValue(reader, "Version", (string)null)
                };
            }
        }
    }
}
