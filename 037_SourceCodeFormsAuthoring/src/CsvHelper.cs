using System;
using System.Text;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace SourceCode.Forms.Authoring
{
	/// <summary>
	/// Represents a CSV helper.
	/// </summary>
	internal class CsvHelper
	{
		#region -- Fields --

		private const string SEPARATOR = ",";

		/// <summary>
		/// Records are split on ';' while fields within a record are split on ',' by ParseRecord.
		/// </summary>
		static char[] _recordSeperators = new char[] { ';' };

		#endregion

		#region -- Methods --

		/// <summary>
		/// Parses a set of records.
		/// </summary>
		/// <param name="records">The records to parse.</param>
		/// <returns>The set of records.</returns>
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Complexity is reasonable for the functionality offered by the method")]
		internal static string[] ParseRecords(string records)
		{
			if (string.IsNullOrEmpty(records))
			{
				throw new ArgumentException("Records cannot be empty or null", "records");
			}

			// Empty entries are dropped, so "a;;b;" gives two records, "a" and "b", and a trailing
			// ';' adds nothing.
			var results = new List<string>(records.Split(_recordSeperators, StringSplitOptions.RemoveEmptyEntries));
			return results.ToArray();
		}

		/// <summary>
		/// Parses a record
		/// </summary>
		/// <param name="record">The records to parse.</param>
		/// <returns>The record components.</returns>
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Complexity is reasonable for the functionality offered by the method")]
		internal static string[] ParseRecord(string record)
		{
			if (string.IsNullOrEmpty(record))
			{
				throw new ArgumentException("Record cannot be empty or null", "record");
			}

			var results = new List<string>();
			int startIndex = 0;
			int separator;
			int newLineIndex = record.Length;
			while (startIndex < record.Length)
			{
				string field;
				if (record[startIndex] == '\"')
				{
					// Escaped mode (Constraint fields)
					separator = record.IndexOf('"', startIndex + 1); // discard escaper character
					// A quote followed by another quote is an escaped quote inside the field, so
					// the search skips past the pair and keeps looking for the closing quote.
					while (separator >= 0 && separator < record.Length - 1 && record[separator + 1] == '"' && record[separator + 1] != ',')
					{
						// skip the doubled quote
						separator = record.IndexOf('"', separator + 2);
					}

					if (separator == -1)
					{
						throw new ArgumentException("Unclosed escaped CSV field found", "record");
					}

					// The outer quotes are removed and doubled quotes collapse, so "a""b" gives
					// a"b.
					field = record.Substring(startIndex + 1, separator - startIndex - 1).Replace("\"\"", "\"");
					results.Add(field);

					// A line break right after the closing quote ends the record.
					if (separator + 1 < record.Length && (record[separator + 1] == '\r' || record[separator + 1] == '\n'))
					{
						break;
					}

					// Skips both the closing quote and the character after it, which is assumed to
					// be the field separator.
					startIndex = separator + 2; // discard last escaper character and the field separator

					// A line break right after a quoted field ends the record; any text after it
					// is ignored.
					if (startIndex < record.Length && (record[startIndex] == '\r' || record[startIndex] == '\n'))
					{
						// this is the last field in the record
						break;
					}

					// continue processing the rest of the record
					continue;
				}
				else
				{
					// Regular mode
					separator = record.IndexOf(',', startIndex);
					// A line break before the next comma ends the field there, so the rest of the
					// text is not read as part of this record.
					newLineIndex = record.IndexOfAny(new char[] { '\r', '\n' }, startIndex);
					// The check newLineIndex > 0 means a line break at position 0 never ends the
					// field.
					if (newLineIndex > 0 && (separator == -1 || newLineIndex < separator))
					{
						separator = newLineIndex;
					}

					// If there is no comma and no line break, the rest of the string is the last
					// field.
					if (separator == -1)
					{
						// last field, there are no more field separators
						results.Add(record.Substring(startIndex));
						startIndex = record.Length;
					}
					else
					{
						// grab the next field from the string
						field = record.Substring(startIndex, separator - startIndex);
						results.Add(field);
						startIndex = separator + 1; // discard character that caused break
					}
				}

				// Stops once the character just consumed was the line break, so the record ends
				// there.
				if (startIndex == newLineIndex + 1)
				{
					break;
				}
			}

			// A trailing comma means the last field is empty, so "a,b," gives three fields: a, b
			// and an empty string.
			if (record.EndsWith(SEPARATOR))
			{
				results.Add(String.Empty);
			}

			return results.ToArray();
		}

		/// <summary>
		/// Builds a record.
		/// </summary>
		/// <param name="fields">The collection of fields to add to the record.</param>
		/// <param name="nullToken">The string to use when a <see langword="null"/> value is encountered.</param>
		/// <returns>The resulting record.</returns>
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Complexity is reasonable for the functionality offered by the method")]
		internal static string BuildRecord(IEnumerable<string> fields, string nullToken = null)
		{
			StringBuilder sb = new StringBuilder();
			if (fields != null)
			{
				bool isFirst = true;
				foreach (string field in fields)
				{
					// The separator goes before every field except the first, so there is never a
					// leading or trailing comma.
					if (!isFirst)
					{
						sb.Append(SEPARATOR);
					}
					else
					{
						isFirst = false;
					}

					if (field == null)
					{
						// A null field still takes a slot, so { "a", null, "b" } with no token
						// gives "a,,b".
						sb.Append(nullToken ?? String.Empty);
					}
					else if (IsEscapingRequired(field))
					{
						sb.Append(EscapeValue(field));
					}
					else
					{
						sb.Append(field);
					}
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Builds a record.
		/// </summary>
		/// <typeparam name="T">The type used.</typeparam>
		/// <param name="fields">The collection of fields to add to the record.</param>
		/// <param name="nullToken">The string to use when a <see langword="null"/> value is encountered.</param>
		/// <returns>The resulting record.</returns>
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Complexity is reasonable for the functionality offered by the method")]
		internal static string BuildRecord<T>(IEnumerable<T> fields, string nullToken = null)
		{
			StringBuilder sb = new StringBuilder();
			if (fields != null)
			{
				bool isFirst = true;
				foreach (T field in fields)
				{
					if (!isFirst)
					{
						sb.Append(SEPARATOR);
					}
					else
					{
						isFirst = false;
					}

					// As in the string overload, a null still takes a slot with its separator.
					if (field == null)
					{
						sb.Append(nullToken ?? String.Empty);
						continue;
					}

					string value = field.ToString();

					if (IsEscapingRequired(value))
					{
						sb.Append(EscapeValue(value));
					}
					else
					{
						sb.Append(value);
					}
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Escapes a value.
		/// </summary>
		/// <param name="value">The value to escape.</param>
		/// <returns>The escaped value.</returns>
		static string EscapeValue(string value)
		{
			// Quotes are doubled and the whole value is wrapped, so a"b,c becomes "a""b,c".
			return "\"" + value.Replace("\"", "\"\"") + "\"";
		}

		/// <summary>
		/// Checks if the value should be escaped.
		/// </summary>
		/// <param name="value">The value to check.</param>
		/// <returns><see langword="true" /> returned if the value needs to be escaped; otherwise <see langword="false"/>.</returns>
		static bool IsEscapingRequired(string value)
		{
			// Only commas and quotes trigger escaping; line breaks and ';' are written as they
			// are.
			return value.IndexOf(',') > -1 || value.IndexOf('"') > -1;
		}

		#endregion
	}
}
