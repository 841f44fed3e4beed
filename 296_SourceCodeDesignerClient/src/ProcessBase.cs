using System;
using System.Data;

namespace SourceCode.Designer.Client
{
	/// <summary>
	/// Process Base
	/// </summary>
	[Serializable()]
	public class ProcessBase : IProcessInfo
	{
		/// <summary>
		/// Process full name 
		/// </summary>
		public string FullName { get; set; }
		/// <summary>
		/// Unique Process ID
		/// </summary>
		public int ProcessID { get; set; }
		/// <summary>
		/// Process version number
		/// </summary>
		public int VersionNumber { get; set; }
		/// <summary>
		/// Date created
		/// </summary>
		public DateTime DateCreated { get; set; }
		/// <summary>
		/// Owner of the process
		/// </summary>
		public string Owner { get; set; }

		/// <summary>
		/// Return lock owner of the process (Empty / Owner / Checked Out by Someone)
		/// </summary>
		public string CheckedOutBy { get; set; }

		/// <summary>
		/// FileID
		/// </summary>
		public Guid JsonId { get; set; }

		/// <summary>
		/// Id
		/// </summary>
		public Int32 Id { get; set; }

		/// <summary>
		/// Client identifier
		/// </summary>
		public Guid ClientIdentifier { get; set; }

		/// <summary>
		/// Designer Version
		/// </summary>
		public int DesignerVersion { get; set; }

		/// <summary>
		/// JSON
		/// </summary>
		public string Json { get; set; }

		/// <summary>
		/// Date the process was saved
		/// </summary>
		public DateTime DateModified { get; set; }

		/// <summary>
		/// SavedBy
		/// </summary>
		public string ModifiedBy { get; set; }

		/// <summary>
		/// Process Category Id
		/// </summary>
		public int CategoryId { get; set; }

		/// <summary>
		/// Process Category Name
		/// </summary>
		public string CategoryFullPath { get; set; }

		/// <summary>
		/// Major Number
		/// </summary>
		public int MajorNo { get; set; }

		/// <summary>
		/// MinorNo
		/// </summary>
		public int MinorNo { get; set; }

		/// <summary>
		/// Version information
		/// </summary>
		public string Version
		{
			get
			{
				// For example MajorNo 2 and MinorNo 5 give "2.5".
				return $"{MajorNo}.{MinorNo}";
			}
			set
			{
				string val = value;
				// Null, empty, or text without exactly one dot, such as "1.2.3", leaves MajorNo
				// and MinorNo unchanged.
				if (string.IsNullOrEmpty(val) == false)
				{
					var arr = val.Split('.');
					if (arr.Length == 2)
					{
						// Int32.Parse throws on text such as "a.b"; if the first part parses and
						// the second does not, MajorNo is already updated.
						MajorNo = Int32.Parse(arr[0]);
						MinorNo = Int32.Parse(arr[1]);
					}
				}
			}
		}

		/// <summary>
		/// Does this have a specific column
		/// </summary>
		/// <param name="columnName">column name</param>
		/// <param name="reader">reader</param>
		/// <returns>bool</returns>
		internal static bool HasColumn(string columnName, IDataReader reader)
		{
			if (reader == null)
			{
				return false;
			}

			// The column name is matched ignoring case, so a row with "procid" satisfies a request
			// for "ProcId".
			for (int i = 0; i < reader.FieldCount; i++)
			{
				if (reader.GetName(i).Equals(columnName, StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Get a reader column value. 
		/// </summary>
		/// <typeparam name="T">C# Type to return as</typeparam>
		/// <param name="reader">reader</param>
		/// <param name="columnName">column name</param>
		/// <param name="defaultValue">default value to to return</param>
		/// <returns>value of type requested; if column doesn't exist, is null/DBNull or can't be converted, defaultValue.</returns>
		internal static T GetReaderColumnValue<T>(IDataReader reader, string columnName, T defaultValue = default(T))
		{
			// Each lookup scans every column, so reading many fields from a wide row costs one
			// scan per field.
			if (reader == null || !HasColumn(columnName, reader))
			{
				return defaultValue;
			}
			object ordinal = reader[columnName];
			// A database NULL comes back as DBNull, not null, so both are checked before
			// converting.
			if (ordinal == DBNull.Value || ordinal == null)
			{
				return defaultValue;
			}
			else
			{
				return ConvertValue<T>(ordinal, defaultValue);
			}
		}

		/// <summary>
		/// Convert value
		/// </summary>
		/// <typeparam name="T">Type</typeparam>
		/// <param name="value">value object</param>
		/// <param name="defaultValue">default value</param>
		/// <returns>converted value</returns>
		private static T ConvertValue<T>(object value, T defaultValue)
		{
			// Any conversion failure returns defaultValue instead of throwing, so a bad value
			// looks the same as a missing column.
			try
			{
				var type = typeof(T);

				// Handle enum types
				if (type.IsEnum)
				{
					return (T)Enum.ToObject(type, value);
				}

				// Direct Guid check before Nullable handling
				if (type == typeof(Guid))
				{
					// Guid and DateTime are parsed from their text form because Convert.ChangeType
					// cannot produce a Guid.
					return (T)(object)new Guid(value.ToString());
				}

				// Direct DateTime check before Nullable handling
				if (type == typeof(DateTime))
				{
					return (T)(object)DateTime.Parse(value.ToString());
				}

				if (type == typeof(string))
				{
					return (T)(object)value.ToString();
				}

				// Handle direct int conversion
				if (type == typeof(int))
				{
					return (T)(object)Convert.ToInt32(value);
				}

				// Handle direct bool conversion
				if (type == typeof(bool))
				{
					return (T)(object)Convert.ToBoolean(value);
				}

				// Handle nullable types
				if (Nullable.GetUnderlyingType(type) != null)
				{
					// Convert.ChangeType cannot target a Nullable type directly, so the value is
					// converted to the underlying type, e.g. int for int?.
					return (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(type));
				}

				// Default conversion
				return (T)Convert.ChangeType(value, type);
			}
			catch
			{
				return defaultValue;
			}
		}
	}
}
