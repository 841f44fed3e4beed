namespace SourceCode.Forms.Runtime.Xlsx
{
    using System;
    using SourceCode.Json;

    /// <summary>
    /// Represents a worksheet cell (id/display pair).
    /// </summary>
    internal class Cell
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Cell" /> class.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="columnNumber">The column number.</param>
        /// <param name="rowNumber">The row number.</param>
        internal Cell(JsonReader reader, int columnNumber, int rowNumber)
        {
            this.ColumnNumber = columnNumber;
            this.RowNumber = rowNumber;

            ReadJson(reader);
        }

        /// <summary>
        /// Gets or sets the display.
        /// </summary>
        internal string Display { get; set; }

        /// <summary>
        /// Gets or sets the datatype.
        /// </summary>
        internal string Datatype { get; set; }

        /// <summary>
        /// Gets or sets the number of the column in the table.
        /// </summary>
        /// <value>
        /// The number of the column.
        /// </value>
        internal int ColumnNumber { get; set; }

        /// <summary>
        /// Gets or sets the number of the row in the table.
        /// </summary>
        /// <value>
        /// The number of the row.
        /// </value>
        internal int RowNumber { get; set; }

        /// <summary>
        /// Reads the <see cref="Cell" /> from the specified <paramref name="reader"/>.
        /// </summary>
        /// <param name="reader">The <see cref="JsonReader"/> used to read the <see cref="Cell"/>.</param>
        private void ReadJson(JsonReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }
            reader.ReadStartObject();

            // Reads name/value pairs until the end of the object; names are matched
            // case-insensitively.
            while (reader.JsonType != JsonReaderTypes.EndObject)
            {
                var name = reader.ReadName();

                switch (name.ToUpperInvariant())
                {
                    case "DISPLAY":
                        this.Display = reader.ReadString();
                        break;
                    case "DATATYPE":
                        this.Datatype = reader.ReadString();
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }

            reader.ReadEndObject();
        }
    }
}
