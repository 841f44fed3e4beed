/*
 * Parses a JSON definition string into a list of spreadsheet rows. The constructor starts an empty
 * row list and calls FromJson, which rejects a null or empty string, advances the reader to the
 * first token and passes control to ReadJson.
 */
using System;
using System.Collections.Generic;
using SourceCode.Json;

namespace SourceCode.Forms.Runtime.Xlsx
{
    internal class Document
    {
        internal List<Row> Rows { get; set; }

        internal Document(string definition)
        {
            Rows = new List<Row>();
            FromJson(definition);
        }

        private void FromJson(string definition)
        {
            if (string.IsNullOrEmpty(definition))
                throw new ArgumentException("definition");

            using (var reader = new JsonReader(definition))
            {
                if (reader.Read())
                    ReadJson(reader);
            }
        }

        private void ReadJson(JsonReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            reader.ReadStartObject();

            while (reader.JsonType != JsonReaderTypes.EndObject)
            {
                // Member names are upper-cased so that "rows" and "Rows" both match; only the rows
                // member is handled.
                var name = reader.ReadName().ToUpperInvariant();
                switch (name)
                {
                    case "ROWS":
                        reader.ReadStartArray();

                        var rowNumber = 0;

                        while (reader.JsonType != JsonReaderTypes.EndArray)
                        {
                            // Rows are numbered from 1 in array order, so the third array item
                            // becomes row 3, and each Row is built with its number.
                            rowNumber++;
                            var row = new Row(reader, rowNumber);
                            Rows.Add(row);
                        }
                        reader.ReadEndArray();
                        break;
                }
            }

            reader.ReadEndObject();
        }
    }
}
