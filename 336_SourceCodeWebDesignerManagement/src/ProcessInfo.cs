using System;
using System.Collections.Generic;
using System.Data;
using SourceCode.WebDesigner.Management.Extensions;

namespace SourceCode.WebDesigner.Management
{
	/// <summary>
	/// Represents information about a single process track and trace instance.
	/// </summary>
	[Serializable]
	public class ProcessInfo : ProcessInfoBase
	{
		internal ProcessInfo() { }

		/// <summary>
		/// Creates a list of records from a processes data reader
		/// </summary>
		/// <param name="reader">processes data reader</param>
		/// <returns>records list</returns>
		[System.Obsolete("Use PopulateVersionList instead")]
		public static List<ProcessInfo> Create(IDataReader reader)
		{
			// Obsolete. Unlike PopulateVersionList it has no null check, and every column must be
			// present, since indexers and casts throw on missing or DBNull values.
			List<ProcessInfo> returnListInfo = new List<ProcessInfo>();

			while (reader.Read())
			{
				ProcessInfo info = new ProcessInfo
				{
					CreatedBy = reader["CreatedBy"] as string,
					CreatedDate = Convert.ToDateTime(reader["CreatedDate"]),
					Id = Convert.ToInt32(reader["Id"]),
					ModifiedBy = reader["ModifiedBy"] as string,
					ModifiedDate = Convert.ToDateTime(reader["ModifiedDate"]),
					Name = reader["Name"] as string,
					Type = (reader["Type"] as string).Parse<ProcessInfoType>(),
					Version = reader["Version"].ToString(),
					IsLocked = Convert.ToBoolean(reader["IsLocked"]),
					LockedBy = reader["LockedBy"] as string,
					ShareType = (ShareType)reader["ShareType"],
					Description = reader["Description"] as string,
					Status = reader["Status"] as string,
					Legacy = false
				};

				returnListInfo.Add(info);
			}
			
			return returnListInfo;
		}

		/// <summary>
		/// This function creates a list of the specified process along with its all versions.
		/// </summary>
		/// <param name="reader">This is data reader coming from SQL having the entire (or specified subset for third filter) set of versions for the specified process.</param>
		/// <returns>List of webdesigner processes having all their versions, if the specified process exists.</returns>
		public static List<ProcessInfo> PopulateVersionList(IDataReader reader)
		{
			List<ProcessInfo> returnListInfo = new List<ProcessInfo>();

			// The list is created first, but a null reader still throws before it is used.
			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}

			while (reader.Read())
			{
				// Version comes after MajorNo and MinorNo, so a parsable Version string overrides
				// those column values.
				ProcessInfo info = new ProcessInfo
				{
					CreatedBy = GetReaderColumnValue<string>(reader, "CreatedBy"),
					CreatedDate = GetReaderColumnValue<DateTime>(reader, "CreatedDate"),
					Id = GetReaderColumnValue<Int32>(reader, "Id"),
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
