/*
 * Reads and writes simple comma-separated text. ParseRecords splits text into records on ';'.
 * ParseRecord splits one record into fields, removes double-quote escaping and stops at the first
 * carriage return or line feed outside a quoted field. BuildRecord joins fields with commas and
 * quotes only fields that contain a comma or a quote.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace SourceCode.Forms.Runtime
{
    internal class CsvHelper
    {
        static char[] _recordSeperators = new char[] { ';' };
        const String SEPARATOR = ",";

        internal static String[] ParseRecords(String records)
        {
            if (String.IsNullOrEmpty(records))
            {
                throw new ArgumentException("Records cannot be empty or null", "records");
            }

            // Empty records are dropped: "a;;b" gives "a" and "b".
            List<String> data = new List<String>(
                records.Split(_recordSeperators, StringSplitOptions.RemoveEmptyEntries)
            );

            return data.ToArray();
        }

        internal static String[] ParseRecord(String record)
        {
            if (String.IsNullOrEmpty(record))
            {
                throw new ArgumentException("Record cannot be empty or null", "record");
            }

            List<String> fields = new List<String>();
            int startIdx = 0;
            int endIdx, nextEscapedValueIdx;
            while (startIdx < record.Length)
            {
                String data;
                // A quoted field runs to a closing quote that is not followed by another quote; a
                // pair of quotes is an escaped quote inside the field.
                if (record[startIdx] == '\"')
                {
                    endIdx = startIdx + 1;
                    endIdx = record.IndexOf('\"', endIdx);
                    // Trace for "a""b",c: the first quote found is at index 2, index 3 is also a
                    // quote, so the search resumes at 4 and stops at 5, which is followed by a
                    // comma.
                    while (endIdx >= 0 && endIdx < record.Length - 1
                        && record[endIdx + 1] == '\"' && record[endIdx + 1] != ',')
                    {
                        endIdx = record.IndexOf('\"', endIdx + 2);
                    }

                    if (endIdx == -1)
                    {
                        throw new ArgumentException("Unclosed escaped CSV field found", "record");
                    }

                    data = record.Substring(startIdx + 1, endIdx - startIdx - 1);
                    // Doubled quotes collapse to one, so the trace above yields a"b.
                    data = data.Replace(@"""""", @"""");
                    fields.Add(data);

                    if (endIdx + 1 < record.Length && (record[endIdx + 1] == '\r' || record[endIdx + 1] == '\n'))
                    {
                        break;
                    }

                    // Steps over the closing quote and the one character after it, taken as the
                    // separator; in the trace startIdx becomes 7, the start of c.
                    startIdx = endIdx + 2;
                    
                    if (startIdx >= record.Length) // final escaped CSV field found
                    {
                        continue;
                    }
                    if (record[startIdx] == '\r' || record[startIdx] == '\n')
                    {
                        break;
                    }

                    continue; // skip to next CSV field
                }

                // find next field seperator
                endIdx = record.IndexOf(',', startIdx);

                // find next CRLF marker
                nextEscapedValueIdx = record.IndexOfAny(new char[]{'\r', '\n'}, startIdx);
                // Whichever comes first, the next comma or the next line break, ends an unquoted
                // field.
                if (nextEscapedValueIdx > 0 && (endIdx == -1 || nextEscapedValueIdx < endIdx))
                    endIdx = nextEscapedValueIdx;

                // No comma and no line break ahead: the rest of the record is the last field.
                if (endIdx == -1)
                {
                    fields.Add(record.Substring(startIdx));
                    startIdx = record.Length;
                }
                else
                {
                    data = record.Substring(startIdx, endIdx - startIdx);
                    fields.Add(data);
                    startIdx = endIdx + 1;
                }

                // True when the field just ended at a line break, so the rest of the text is not
                // parsed.
                if (startIdx == nextEscapedValueIdx + 1) // x0D
                {
                    break;
                }
            }

            // A trailing comma leaves the loop without producing its empty field, so one is added:
            // "a," gives "a" and "".
            if (record.EndsWith(SEPARATOR))
            {
                fields.Add(string.Empty);
            }

            return fields.ToArray();
        }

        internal static String BuildRecord(IEnumerable<String> fields, String nullToken = null)
        {
            StringBuilder record = new StringBuilder();

            // A null sequence gives an empty string.
            if (fields != null)
            {
                Boolean first = true;
                foreach (String field in fields)
                {
                    if (!first)
                        record.Append(SEPARATOR);
                    else
                        first = false;

                    // Null fields become nullToken, or nothing when it is null, and are never
                    // quoted; with "NULL" as nullToken, "a", "b,c" and null give a,"b,c",NULL.
                    if (field == null)
                    {
                        record.Append(nullToken ?? String.Empty);
                    }
                    else if (IsEscapingRequired(field))
                    {
                        record.Append(EscapeValue(field));
                    }
                    else
                    {
                        record.Append(field);
                    }
                }
            }

            return record.ToString();
        }

        internal static String BuildRecord<T>(IEnumerable<T> fields, String nullToken = null)
        {
            StringBuilder record = new StringBuilder();

            if (fields != null)
            {
                Boolean first = true;
                foreach (T field in fields)
                {
                    if (!first)
                        record.Append(SEPARATOR);
                    else
                        first = false;

                    // The cast lets null be tested for any T; value types are never null here.
                    if ((Object)field == null)
                    {
                        record.Append(nullToken ?? String.Empty);
                        continue;
                    }

                    // Each non-null field is written as its ToString text and then escaped by the
                    // same rule as the string overload.
                    String fieldString = field.ToString();

                    if (IsEscapingRequired(fieldString))
                    {
                        record.Append(EscapeValue(fieldString));
                    }
                    else
                    {
                        record.Append(fieldString);
                    }
                }
            }

            return record.ToString();
        }

        static private String EscapeValue(String value)
        {
            // Wraps the value in quotes and doubles any inner quote: say "hi" becomes "say
            // ""hi""".
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }

        static private Boolean IsEscapingRequired(String value)
        {
            // Only commas and double quotes trigger quoting.
            return value.IndexOf(',') > -1 || value.IndexOf('\"') > -1;
        }
    }
}
