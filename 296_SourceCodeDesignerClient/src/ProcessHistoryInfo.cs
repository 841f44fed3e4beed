/*
 * Turns each row of a data reader into a history record by reading named columns through the base
 * class helpers, which give defaults when a column is missing, null or unconvertible. Records are
 * yielded one per row, so the reader must stay open while the result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace SourceCode.Designer.Client
{
	/// <summary>
	/// Process Information
	/// </summary>
	[Serializable()]
	public class ProcessHistoryInfo : ProcessBase, IProcessHistoryInfo
	{
		/// <summary>
		/// HistoryID in _design_history table
		/// </summary>
		public int HistoryId { get; set; }

		/// <summary>
		/// Comment in _design_history
		/// </summary>
		public string Comment { get; set; }

		/// <summary>
		/// Create Process records
		/// </summary>
		/// <param name="reader">Data reader</param>
		/// <returns>Process Records</returns>
		public static IEnumerable<ProcessHistoryInfo> Create(IDataReader reader)
		{
			// Because the method is an iterator, this check runs only when enumeration starts, not
			// when Create is called.
			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}

			while (reader.Read())
			{
				// SaveDate is also the created date when CreatedDate is not available
				var saveDate = GetReaderColumnValue<DateTime>(reader, "SaveDate");

				// Initializers run in order, so Version, set after MajorNo and MinorNo, wins when
				// it holds two dot-separated parts: MajorNo 1, MinorNo 0 and Version "2.5" give
				// 2.5, while a missing or null Version leaves 1.0.
				yield return new ProcessHistoryInfo
				{
					FullName = GetReaderColumnValue<string>(reader, "Name"),
					ProcessID = GetReaderColumnValue<int>(reader, "ProcId"),
					DesignerVersion = GetReaderColumnValue<int>(reader, "DesignerVersion"),
					DateCreated = GetReaderColumnValue<DateTime>(reader, "CreatedDate", saveDate),
					DateModified = saveDate,
					Owner = GetReaderColumnValue<string>(reader, "Owner"),
					CheckedOutBy = GetReaderColumnValue<string>(reader, "CheckedOutBy"),
					ModifiedBy = GetReaderColumnValue<string>(reader, "SavedBy"),
					JsonId = GetReaderColumnValue<Guid>(reader, "JsonId"),
					Id = GetReaderColumnValue<int>(reader, "Id"),
					HistoryId = GetReaderColumnValue<int>(reader, "HistoryId"),
					ClientIdentifier = GetReaderColumnValue<Guid>(reader, "ClientIdentifier"),
					Json = GetReaderColumnValue<string>(reader, "Json"),
					MajorNo = GetReaderColumnValue<int>(reader, "MajorNo"),
					MinorNo = GetReaderColumnValue<int>(reader, "MinorNo"),
					Version = GetReaderColumnValue<string>(reader, "Version"),
					Comment = GetReaderColumnValue<string>(reader, "Comment")
				};
			}
		}
	}
}
