/*
 * Reads one spreadsheet row from JSON, keeping its row number and the cells listed under its cells
 * member. Member names are compared upper-cased, and only CELLS is handled.
 */
using System;
using System.Collections.Generic;
using SourceCode.Json;

namespace SourceCode.Forms.Runtime.Xlsx
{
    internal class Row
    {
        internal List<Cell> Cells { get; set; }
        internal int Number { get; set; }

        internal Row(JsonReader reader, int number)
        {
            Cells = new List<Cell>();
            Number = number;
            ReadJson(reader);
        }

        private void ReadJson(JsonReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            reader.ReadStartObject();

            while (reader.JsonType != JsonReaderTypes.EndObject)
            {
                var name = reader.ReadName().ToUpperInvariant();
                switch (name)
                {
                    case "CELLS":
                        reader.ReadStartArray();
                        // Cells are numbered from 1 in array order, and each is built with both
                        // its own position and the row number; the second cell of row 4, for
                        // example, gets 2 and 4.
                        var cellNumber = 0;
                        while (reader.JsonType != JsonReaderTypes.EndArray)
                        {
                            cellNumber++;
                            var cell = new Cell(reader, cellNumber, Number);
                            Cells.Add(cell);
                        }
                        reader.ReadEndArray();
                        break;
                }
            }

            reader.ReadEndObject();
        }
    }
}
