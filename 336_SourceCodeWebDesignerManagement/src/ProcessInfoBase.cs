using System;
using System.Data;
using System.Text.RegularExpressions;
using SourceCode.WebDesigner.Management.Extensions;

namespace SourceCode.WebDesigner.Management
{
	/// <summary>
	/// Generic summary information for deployable user defined event/form elements.
	/// </summary>
	[Serializable]
	public class ProcessInfoBase : Interfaces.IProcessInfo
	{
		private string _name;

		/// <summary>
		/// The identity that created the element.
		/// </summary>
		public string CreatedBy { get; set; }

		/// <summary>
		/// The date on which the element was created.
		/// </summary>
		public DateTime CreatedDate { get; set; }

		/// <summary>
		/// The unique ID of the element.
		/// </summary>
		public Int32 Id { get; set; }

		/// <summary>
		/// Indicates whether the element is locked for editing (use the LockedBy property for the identity that locked the element)
		/// </summary>
		public bool IsLocked { get; set; }

		/// <summary>
		/// The identity holding a lock on the element.
		/// </summary>
		public string LockedBy { get; set; }

		/// <summary>
		/// The identity that last modified the element.
		/// </summary>
		public string ModifiedBy { get; set; }

		/// <summary>
		/// The date on which the element was last modified.
		/// </summary>
		public DateTime ModifiedDate { get; set; }

		/// <summary>
		/// The name of the element.
		/// </summary>
		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				// Null and empty names are both rejected, so a row with no Name column throws
				// instead of defaulting.
				if (String.IsNullOrEmpty(value))
				{
					throw new ArgumentException("Name cannot be empty.");
				}

				_name = value;
			}
		}

		/// <summary>
		/// The share type for this element.
		/// </summary>
		public ShareType ShareType { get; set; }

		/// <summary>
		/// The element type.
		/// </summary>
		public ProcessInfoType Type { get; set; }

		/// <summary>
		/// Represents the user-defined description of the process. Not used for SmartObjects, subprocesses, or WorkList Items.
		/// </summary>
		public string Description { get; set; }

		/// <summary>
		/// The element's status. Values can include "None", "Deployed", and "Locked".
		/// </summary>
		public string Status { get; set; }

		/// <summary>
		/// Identifies this process as being Legacy
		/// </summary>
		public bool Legacy { get; set; }

		/// <summary>
		/// The process major version number.
		/// </summary>
		public Int32 MajorNo { get; set; }

		/// <summary>
		/// The process minor version number.
		/// </summary>
		public Int32 MinorNo { get; set; }

		/// <summary>
		/// Gets or sets the element version number.
		/// </summary>
		public string Version
		{
			// The version is always rebuilt from MajorNo and MinorNo, e.g. 3 and 12 give "3.12";
			// no separate string is stored.
			get
			{
				return String.Format("{0}.{1}", MajorNo, MinorNo);
			}
			set
			{
				// Accepts a bare integer or integers separated by '.' or ','. "2", "2.5" and
				// "2,5,7" match, "2." and "a.1" do not.
				const string VersionFormatPattern = "^((\\d+)|((\\d+[\\.,])+(\\d+)))$";

				string inVer = value;

				if (String.IsNullOrEmpty(inVer))
				{
					throw new ArgumentException("Version cannot be null or empty.");
				}

				Regex versionReg = new Regex(VersionFormatPattern, RegexOptions.Compiled);

				if (versionReg.IsMatch(inVer))
				{
					int major = 0;
					int minor = 0;

					// For "2,5,7" this gives three parts; only the first two are used, so the
					// result is major 2, minor 5.
					string[] verStr = inVer.Split(new char[] { '.', ',' });

					// A single part sets the minor number to 0. A value that matches but overflows
					// Int32 falls through and leaves both numbers unchanged, with no error.
					if (verStr.Length == 1 && Int32.TryParse(inVer, out major))
					{
						MajorNo = major;
						MinorNo = minor;
						return;
					}

					if (Int32.TryParse(verStr[0], out major) && Int32.TryParse(verStr[1], out minor))
					{
						MajorNo = major;
						MinorNo = minor;
						return;
					}
				}
				else
				{
					// Only a failed pattern match throws. Null or empty input was already rejected
					// above.
					throw new ArgumentException("Invalid version format. Expected format is 'major.minor'");
				}
			}
		}

		/// <summary/>
		internal static bool HasColumn(string columnName, IDataReader reader)
		{
			if (reader == null) return false;
			for (int i = 0; i < reader.FieldCount; i++)
			{
				// Column names are compared without regard to case.
				if (reader.GetName(i).Equals(columnName, StringComparison.OrdinalIgnoreCase)) return true;
			}

			return false;
		}

		/// <summary/>
		internal static T GetReaderColumnValue<T>(IDataReader reader, string columnName, T defaultValue = default(T))
		{
			// An absent column, a null reader and DBNull all return defaultValue rather than
			// throwing.
			if (reader == null || !HasColumn(columnName, reader))
				return defaultValue;

			var value = reader[columnName];

			if (value == DBNull.Value || value == null)
				return defaultValue;

			return ConvertValue(value, defaultValue);
		}

		/// <summary/>
		private static T ConvertValue<T>(object value, T defaultValue)
		{
			// Any conversion failure is swallowed and returns defaultValue, so bad data shows up
			// as default values rather than as errors.
			try
			{
				if (typeof(T).IsEnum)
				{
					// Enums are built from the raw underlying value, so the column must hold a
					// number, not a name.
					return (T)Enum.ToObject(typeof(T), value);
				}

				if (typeof(T) == typeof(Guid))
				{
					return (T)(object)new Guid(value.ToString());
				}

				if (typeof(T) == typeof(DateTime))
				{
					// DateTime values are round-tripped through their string form and parsed with
					// the current culture.
					return (T)(object)DateTime.Parse(value.ToString());
				}

				if (typeof(T) == typeof(string))
				{
					return (T)(object)value.ToString();
				}

				if (typeof(T) == typeof(Int32))
				{
					return (T)(object)Convert.ToInt32(value);
				}

				if (typeof(T) == typeof(bool))
				{
					return (T)(object)Convert.ToBoolean(value);
				}

				// Handle Nullable<T> types
				if (Nullable.GetUnderlyingType(typeof(T)) != null)
				{
					// A Nullable target converts to its underlying type, since ChangeType cannot
					// target Nullable<T> directly.
					return (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)));
				}

				return (T)Convert.ChangeType(value, typeof(T));
			}
			catch
			{
				return defaultValue;
			}
		}

	}
}
