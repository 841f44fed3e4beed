/*
 * Expands named placeholders such as "{Total}" or "{Total CURRENCY}" with a single-pass character
 * state machine. The public Format maps each name to an argument index through indexLookup, and
 * the private overload turns friendly format words into .NET format specifiers before formatting
 * with the current culture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;

namespace SourceCode
{
	/// <summary>
	/// Provides a mechanism for formatting string in a friendly way (e.g. {0}, {1}). Takes
	/// a base format and an array of arguments to replace instances of {#}.
	/// </summary>
	public static class FriendlyStringFormat
	{
		/// <summary>
		/// Takes a base format and an array of arguments to replace instances of {#}.
		/// </summary>
		/// <param name="format">The string format.</param>
		/// <param name="args">The arguments to replace variables with.</param>
		/// <returns>A formatted string.</returns>
		public static string Format(string format, IDictionary<string, int> indexLookup, params object[] args)
		{
			if (string.IsNullOrEmpty(format)) return format;

			StringBuilder sbBuffer = new StringBuilder(format.Length);
			StringBuilder sbName = new StringBuilder(8);
			StringBuilder sbFormat = new StringBuilder(8);

			// Mode 0 copies plain text, mode 1 follows an opening brace, mode 2 collects the
			// placeholder name and mode 3 collects format text after the first space.
			int mode = 0;

			foreach (char c in format)
			{
				// Normal text
				if (mode == 0)
				{
					if (c == '{')
						mode = 1;
					else
						sbBuffer.Append(c);
				}
				// Prefix opening brace
				else if (mode == 1)
				{
					// "{{" is an escape that emits one "{", and "{}" is kept literally.
					if (c == '{')
					{
						sbBuffer.Append(c);
						mode = 0;
					}
					else if (c == '}')
					{
						sbBuffer.Append("{}");
						mode = 0;
					}
					else
					{
						sbName.Append(c);
						mode = 2;
					}
				}
				// Inline placeholder
				else if (mode == 2 || mode == 3)
				{
					// Only the first space splits name from format; later spaces stay in the
					// format text, so "{When LONG DATE}" has format "LONG DATE".
					if (c == ' ' && mode == 2)
						mode = 3;
					else if (c == '}')
					{
						string name = sbName.ToString();
						sbName.Remove(0, sbName.Length);
						string format2 = sbFormat.ToString();
						sbFormat.Remove(0, sbFormat.Length);

						if (string.IsNullOrEmpty(name))
						{
							sbBuffer.Append('{');
							sbBuffer.Append(name);
							if (!string.IsNullOrEmpty(format2))
							{
								sbBuffer.Append(' ');
								sbBuffer.Append(format2);
							}
							sbBuffer.Append('}');
						}
						else
						{
							// An empty format becomes null so the private Format skips word
							// mapping and uses default formatting.
							if (string.IsNullOrEmpty(format2)) format2 = null;

							int index;

							// Lookup the index
							if (indexLookup.TryGetValue(name, out index))
							{
								// An index beyond args or a null argument becomes
								// Resources.Friendly_Null, and a Func<object> argument is invoked
								// so its value is computed only when the placeholder is used.
								object value = null;

								// Look for the arg
								if (index < args.Length)
									value = args[index] ?? Resources.Friendly_Null;
								else
									value = Resources.Friendly_Null;

								// If this is a function, execute it.
								if (value is Func<object>)
									value = ((Func<object>)value)() ?? Resources.Friendly_Null;

								// Replace with actual value
								IFormattable formattable = value as IFormattable;
								sbBuffer.Append(Format(formattable, value, format2));
							}
							else
							{
								// A name missing from indexLookup is written back unchanged,
								// format included, so unknown placeholders stay visible.
								sbBuffer.Append('{');
								sbBuffer.Append(name);
								if (!string.IsNullOrEmpty(format2))
								{
									sbBuffer.Append(' ');
									sbBuffer.Append(format2);
								}
								sbBuffer.Append('}');
							}

						}

						mode = 0;
					}
					else
					{
						if (mode == 3)
							sbFormat.Append(c);
						else
							sbName.Append(c);
					}
				}
			}

			return sbBuffer.ToString();
		}

		private static string Format(IFormattable formattable, object value, string f)
		{
			if (f != null)
			{
				// For example "{Total CURRENCY}" with Total mapped to index 0 and args of 12.5m
				// maps to "c" and prints currency in the current culture.
				switch (Type.GetTypeCode(value.GetType()))
				{
					case TypeCode.Boolean:
						// Booleans ignore the format text and print the resource words for true
						// and false.
						return ((bool)value) ? Resources.Friendly_True : Resources.Friendly_False;

					case TypeCode.DateTime:
						switch (f.ToUpperInvariant())
						{
							case "SHORTDATE": f = "d"; break;
							case "LONGDATE": f = "D"; break;
							case "SHORTTIME": f = "t"; break;
							case "LONGTIME": f = "T"; break;
							case "FULLDATESHORTTIME": f = "f"; break;
							case "FULLDATELONGTIME": f = "F"; break;
							case "SHORTDATEANDTIME": f = "g"; break;
							case "LONGDATEANDTIME": f = "G"; break;
						}
						return formattable.ToString(f, CultureInfo.CurrentCulture);

					case TypeCode.SByte:
					case TypeCode.Byte:
					case TypeCode.Int16:
					case TypeCode.UInt16:
					case TypeCode.Int32:
					case TypeCode.UInt32:
					case TypeCode.Int64:
					case TypeCode.UInt64:
					case TypeCode.Single:
					case TypeCode.Double:
					case TypeCode.Decimal:
						switch (f.ToUpperInvariant())
						{
							case "CURRENCY": f = "c"; break;
							// "d" only suits integer types, so floating and decimal values get
							// "g".
							case "DECIMAL": f = (value is float || value is double || value is decimal) ? "g" : "d"; break;
							case "EXPOTENTIAL":
							case "SCIENTIFIC": f = "e"; break;
							case "FIXEDPOINT": f = "f"; break;
							case "GENERAL": f = "g"; break;
							case "NUMBER": f = "n"; break;
							case "%":
							case "PERCENT": f = "p"; break;
						}
						return formattable.ToString(f, CultureInfo.CurrentCulture);
				}
			}

			// Unrecognised words pass through as custom format strings; values that aren't
			// IFormattable use ToString and drop the format.
			if (formattable == null)
				return value.ToString();
			else
				return formattable.ToString(f, CultureInfo.CurrentCulture);
		}
	}
}
