using System;
using System.Collections.Generic;
using System.Data;
using SourceCode.WebDesigner.Management.Extensions;

namespace SourceCode.WebDesigner.Management
{
	/// <summary>
	/// Represents information about a single process track and trace history instance.
	/// </summary>
	[Serializable]
	public class ProcessHistoryInfo : ProcessInfoBase, Interfaces.IProcessHistoryInfo
	{
		/// <summary>
		/// Comment as to history instance creation
		/// </summary>
		public string Comment { get; set; }

		/// <summary>
		/// ID (in tracking tables) of the history instance.
		/// </summary>
		public int HistoryId { get; set; }

		/// <summary>
		/// The process definition in its JSON format.
		/// </summary>
		public string Json { get; set; }

		/// <summary>
		/// Creates object from data reader.
		/// </summary>
		/// <param name="reader">The IDataReader object.</param>
		/// <returns>A list of Webdesigner process history objects.</returns>
		public static List<ProcessHistoryInfo> Create(IDataReader reader)
		{
			// A null reader is rejected up front rather than failing on the first Read call.
			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}

			List<ProcessHistoryInfo> returnListInfo = new List<ProcessHistoryInfo>();

			while (reader.Read())
			{

				// Columns missing from the result set fall back to the type default, so one reader
				// shape can serve several queries. Version is assigned after MajorNo and MinorNo
				// and overwrites them when it parses.
				ProcessHistoryInfo info = new ProcessHistoryInfo
				{
					CreatedBy = GetReaderColumnValue<string>(reader, "CreatedBy"),
					CreatedDate = GetReaderColumnValue<DateTime>(reader, "CreatedDate"),
					Id = GetReaderColumnValue<Int32>(reader, "Id"),
					Json = GetReaderColumnValue<string>(reader, "Json"),
					HistoryId = GetReaderColumnValue<Int32>(reader, "HistoryId"),
					ModifiedBy = GetReaderColumnValue<string>(reader, "ModifiedBy"),
					ModifiedDate = GetReaderColumnValue<DateTime>(reader, "ModifiedDate"),
					Name = GetReaderColumnValue<string>(reader, "Name"),
					Type = GetReaderColumnValue<string>(reader, "Type").Parse<ProcessInfoType>(),
					MajorNo = GetReaderColumnValue<Int32>(reader, "MajorNo"),
					MinorNo = GetReaderColumnValue<Int32>(reader, "MinorNo"),
					IsLocked = GetReaderColumnValue<bool>(reader, "IsLocked"),
					LockedBy = GetReaderColumnValue<string>(reader, "LockedBy"),
					ShareType = GetReaderColumnValue<ShareType>(reader, "ShareType"),
					Description = GetReaderColumnValue<string>(reader, "Description"),
					Status = GetReaderColumnValue<string>(reader, "Status"),
					Legacy = false,
					Comment = GetReaderColumnValue<string>(reader, "Comment"),
				};

				string version = GetReaderColumnValue<string>(reader, "Version");
				if (version != null)
				{
					info.Version = version;
				}

				returnListInfo.Add(info);
			}

			return returnListInfo;
		}
	}
}
