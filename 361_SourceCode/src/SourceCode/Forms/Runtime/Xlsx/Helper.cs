/*
 * Builds an in-memory Excel workbook with one worksheet from a JSON row definition and returns the
 * stream, rewound for reading. CreateXlsxStream sets up the workbook, a fixed stylesheet and the
 * sheet, then parses the JSON through Document and turns each parsed cell into a sheet cell. The
 * three helper methods supply what each cell needs: its column letters, its cell data type and its
 * style index. The last two are both keyed on the same datatype text. The style indexes only make
 * sense against the order in which the stylesheet appends its cell formats.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace SourceCode.Forms.Runtime.Xlsx
{
    public static class Helper
    {
        /// <summary>
        /// Leading characters that make Excel read a text cell as a formula.
        /// </summary>
        private static string[] ExcelSpecialChars = { "+", "-", "=", "@" };
        public static Stream CreateXlsxStream(string listXlsxData)
        {
            // The stream outlives the document and is returned to the caller, who owns it;
            // disposing the SpreadsheetDocument at the end of the using block saves the package
            // into it.
            Stream xlsStream = new MemoryStream();
            using (var document = SpreadsheetDocument.Create(xlsStream, SpreadsheetDocumentType.Workbook))
            {
                var workbookPart = document.AddWorkbookPart();
                workbookPart.Workbook = new Workbook();

                var workbookStylesPart = workbookPart.AddNewPart<WorkbookStylesPart>();
                #region Styles.xml defaults
                var stylesheet = new Stylesheet();

                stylesheet.Fonts = new Fonts();
                var font = new Font();
                stylesheet.Fonts.AppendChild<Font>(font);
                // Count is set from the actual number of children. Fonts, fills and borders each
                // hold one default entry, so font, fill and border id 0 all refer to it.
                stylesheet.Fonts.Count = UInt32Value.FromUInt32((uint)stylesheet.Fonts.ChildElements.Count);

                stylesheet.Fills = new Fills();
                var fill = new Fill();
                stylesheet.Fills.AppendChild<Fill>(fill);
                stylesheet.Fills.Count = UInt32Value.FromUInt32((uint)stylesheet.Fills.ChildElements.Count);

                stylesheet.Borders = new Borders();
                var border = new Border();
                stylesheet.Borders.AppendChild<Border>(border);
                stylesheet.Borders.Count = UInt32Value.FromUInt32((uint)stylesheet.Borders.ChildElements.Count);

                stylesheet.CellFormats = new CellFormats();
                //0 - general
                var cellFormat0 = new CellFormat()
                {
                    NumberFormatId = 0,
                    ApplyNumberFormat = true,
                    FontId = 0,
                    FillId = 0,
                    BorderId = 0,
                    FormatId = 0,
                    ApplyFont = true
                };
                stylesheet.CellFormats.AppendChild<CellFormat>(cellFormat0);
                // Cell formats are appended in order, and each one's position is the StyleIndex a
                // cell uses, so GetCellStyleIndex depends on this order: 0 general, 1 number, 2
                // decimal, 3 date, 4 time, 5 datetime. Count is refreshed after each append and
                // ends at 6.
                stylesheet.CellFormats.Count = UInt32Value.FromUInt32((uint)stylesheet.CellFormats.ChildElements.Count);

                //1 - number
                var cellFormat1 = new CellFormat()
                {
                    NumberFormatId = 1,
                    ApplyNumberFormat = true,
                    FontId = 0,
                    FillId = 0,
                    BorderId = 0,
                    FormatId = 0,
                    ApplyFont = true
                };
                stylesheet.CellFormats.AppendChild<CellFormat>(cellFormat1);
                stylesheet.CellFormats.Count = UInt32Value.FromUInt32((uint)stylesheet.CellFormats.ChildElements.Count);

                //2 - decimal
                var cellFormat2 = new CellFormat()
                {
                    NumberFormatId = 2,
                    ApplyNumberFormat = true,
                    FontId = 0,
                    FillId = 0,
                    BorderId = 0,
                    FormatId = 0,
                    ApplyFont = true
                };
                stylesheet.CellFormats.AppendChild<CellFormat>(cellFormat2);
                stylesheet.CellFormats.Count = UInt32Value.FromUInt32((uint)stylesheet.CellFormats.ChildElements.Count);

                //3 - date
                var cellFormat3 = new CellFormat()
                {
                    NumberFormatId = 14,
                    ApplyNumberFormat = true,
                    FontId = 0,
                    FillId = 0,
                    BorderId = 0,
                    FormatId = 0,
                    ApplyFont = true
                };
                stylesheet.CellFormats.AppendChild<CellFormat>(cellFormat3);
                stylesheet.CellFormats.Count = UInt32Value.FromUInt32((uint)stylesheet.CellFormats.ChildElements.Count);

                //4 - time
                var cellFormat4 = new CellFormat()
                {
                    NumberFormatId = 19,
                    ApplyNumberFormat = true,
                    FontId = 0,
                    FillId = 0,
                    BorderId = 0,
                    FormatId = 0,
                    ApplyFont = true
                };
                stylesheet.CellFormats.AppendChild<CellFormat>(cellFormat4);
                stylesheet.CellFormats.Count = UInt32Value.FromUInt32((uint)stylesheet.CellFormats.ChildElements.Count);

                //5 - datetime
                var cellFormat5 = new CellFormat()
                {
                    NumberFormatId = 22,
                    ApplyNumberFormat = true,
                    FontId = 0,
                    FillId = 0,
                    BorderId = 0,
                    FormatId = 0,
                    ApplyFont = true
                };
                stylesheet.CellFormats.AppendChild<CellFormat>(cellFormat5);
                stylesheet.CellFormats.Count = UInt32Value.FromUInt32((uint)stylesheet.CellFormats.ChildElements.Count);

                workbookStylesPart.Stylesheet = stylesheet;
                #endregion

                var worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
                // The sheet is registered through this part's relationship id; the worksheet built
                // below later replaces this one on the same part.
                worksheetPart.Worksheet = new Worksheet(new SheetData());

                var sheets = document.WorkbookPart.Workbook.AppendChild(new Sheets());
                var sheet = new Sheet()
                {
                    Id = document.WorkbookPart.GetIdOfPart(worksheetPart),
                    SheetId = 1,
                    Name = "Sheet1"
                };
                sheets.Append(sheet);

                var worksheet = new Worksheet();
                var sheetData = new SheetData();


                // Caches column letters per column number, so each number is converted only once
                // across all rows.
                var updatedColumName = new Dictionary<int, string>();
                var xlsxDocument = new Document(listXlsxData);
                foreach (var xlsxRow in xlsxDocument.Rows)
                {
                    var sheetRow = new DocumentFormat.OpenXml.Spreadsheet.Row();

                    foreach (var xlsxColumn in xlsxRow.Cells)
                    {
                        var colName = string.Empty;
                        if (updatedColumName.ContainsKey(xlsxColumn.ColumnNumber))
                        {
                            colName = updatedColumName[xlsxColumn.ColumnNumber];
                        }
                        else
                        {
                            colName = GetColumnNameFromNumber(xlsxColumn.ColumnNumber);
                            updatedColumName.Add(xlsxColumn.ColumnNumber, colName);
                        }

                        //excel considers fields starting with certain charcters as formula and shows error message
                        //prefixing it with single quote fixes it
                        var cellValue = xlsxColumn.Display?.Trim();
                        // Datatype must be non-null, since both helpers call ToUpperInvariant on
                        // it.
                        var celllType = GetProperCellDataType(xlsxColumn.Datatype);
                        // Only text cells are prefixed: a string cell showing "=SUM(A1)" is
                        // written as "'=SUM(A1)", while a number cell starting with "-" is left as
                        // it is.
                        if (celllType == CellValues.String
                            && !string.IsNullOrWhiteSpace(cellValue)
                            && ExcelSpecialChars.Any(m => cellValue.StartsWith(m)))
                        {
                            cellValue = "'" + cellValue;
                        }

                        // The reference joins the letters and the row number, so column 2 in row 3
                        // gives "B3"; the value is the trimmed display text.
                        var newColumn = new DocumentFormat.OpenXml.Spreadsheet.Cell
                        {
                            CellReference = colName + xlsxColumn.RowNumber.ToString(),
                            DataType = celllType,
                            StyleIndex = GetCellStyleIndex(xlsxColumn.Datatype),
                            CellValue = new CellValue(cellValue)
                        };

                        sheetRow.Append(newColumn);
                    }

                    sheetData.Append(sheetRow);
                }

                worksheet.Append(sheetData);
                worksheetPart.Worksheet = worksheet;
            }

            // Rewinding lets the caller read the saved package from its first byte.
            xlsStream.Position = 0;
            return xlsStream;
        }

        /// <summary>
        /// Converts a 1-based column number to letters by repeated base-26 steps with no zero
        /// digit. For 28, the modulus is 1, giving "B", and the dividend becomes 1; the next
        /// modulus is 0, giving "A", and the dividend becomes 0, so the result is "AB". 26 gives
        /// just "Z", and zero or a negative number returns an empty string.
        /// </summary>
        public static string GetColumnNameFromNumber(int number)
        {
            var dividend = number;
            var columnName = string.Empty;
            while (dividend > 0)
            {
                var modulus = (dividend - 1) % 26;
                columnName = Convert.ToChar(65 + modulus).ToString() + columnName;
                dividend = (int)((dividend - modulus) / 26);
            }
            return columnName;
        }

        /// <summary>
        /// Maps the datatype text case-insensitively: number, autonumber and decimal become Number,
        /// yesno becomes Boolean, date, datetime and time become Date, and anything else stays
        /// String. A null argument throws from ToUpperInvariant.
        /// </summary>
        public static CellValues GetProperCellDataType(string datatypeString)
        {
            var cellDataType = CellValues.String;
            switch (datatypeString.ToUpperInvariant())
            {
                case "NUMBER":
                case "AUTONUMBER":
                case "DECIMAL":
                    cellDataType = CellValues.Number;
                    break;
                case "YESNO":
                    cellDataType = CellValues.Boolean;
                    break;
                case "DATE":
                case "DATETIME":
                case "TIME":
                    cellDataType = CellValues.Date;
                    break;
            }

            return cellDataType;
        }

        /// <summary>
        /// Returns the position of the matching cell format built in CreateXlsxStream, so "Decimal"
        /// gives 2; yesno and unknown types fall back to 0, the general format.
        /// </summary>
        public static UInt32Value GetCellStyleIndex(string datatypeString)
        {
            var styleIndex = 0;
            switch (datatypeString.ToUpperInvariant())
            {
                case "NUMBER":
                case "AUTONUMBER":
                    styleIndex = 1;
                    break;
                case "DECIMAL":
                    styleIndex = 2;
                    break;
                case "DATE":
                    styleIndex = 3;
                    break;
                case "TIME":
                    styleIndex = 4;
                    break;
                case "DATETIME":
                    styleIndex = 5;
                    break;
            }

            return UInt32Value.FromUInt32((uint)styleIndex);
        }
    }
}
