/*
 * Reads and writes translation entries as Excel workbooks through the Open XML SDK. Parsing
 * flattens every worksheet into rows of cell text. It then treats the first row as column headers
 * and sets each later cell on the TranslationEntry property named by that column's header. Saving
 * writes one sheet with a fixed header row followed by one row per entry, as plain string cells,
 * which the reader maps back by header name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using SourceCode.SmartObjects.Services.Translation.Properties;

namespace SourceCode.SmartObjects.Services.Translation.Parser
{
    public class XLSXHandler : IFileHandler
    {
        /// <summary>
        /// Works in two passes: GetRows turns the workbook into rows of text, then MapEntries
        /// applies the header row to build the entries.
        /// </summary>
        public List<TranslationEntry> Parse(byte[] raw, List<string> errors)
        {
            var rows = GetRows(raw);

            return MapEntries(rows);
        }

        public byte[] Save(List<TranslationEntry> entries)
        {
            MemoryStream memoryStream = new MemoryStream();
            using (SpreadsheetDocument spreadsheetDocument = SpreadsheetDocument.Create(memoryStream, SpreadsheetDocumentType.Workbook))
            {
                WorkbookPart workbookPart = spreadsheetDocument.AddWorkbookPart();
                workbookPart.Workbook = new Workbook();

                WorksheetPart worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
                worksheetPart.Worksheet = new Worksheet(new SheetData());
                // A single sheet named Sheet1 is linked to the worksheet part through the part's
                // relationship ID.
                Sheets sheets = spreadsheetDocument.WorkbookPart.Workbook.AppendChild(new Sheets());
                Sheet sheet = new Sheet()
                {
                    Id = spreadsheetDocument.WorkbookPart.GetIdOfPart(worksheetPart),
                    SheetId = 1,
                    Name = "Sheet1"
                };
                sheets.Append(sheet);

                // This worksheet replaces the empty one assigned above once all rows have been
                // added.
                Worksheet worksheet = new Worksheet();

                SheetData sheetData = new SheetData();

                // Header texts must equal the names MapEntries recognises for a saved file to load
                // again; columns are matched by name, so their order is free.
                Row headerRow = CreateRow(
                    "Key",
                    "Value",
                    "Locale",
                    "Source",
                    "Description",
                    "TemplateValue",
                    "TemplateDescription"
                );
                sheetData.Append(headerRow);

                foreach (var entry in entries)
                {
                    Row row = CreateRow(
                        entry.Key,
                        entry.Value,
                        entry.Locale,
                        entry.Source,
                        entry.Description,
                        entry.TemplateValue,
                        entry.TemplateDescription
                    );
                    sheetData.Append(row);
                }

                worksheet.Append(sheetData);
                worksheetPart.Worksheet = worksheet;
            }

            // Bytes are taken after the using block because the package is only completely written
            // to the stream once the SpreadsheetDocument is disposed.
            memoryStream.Position = 0;
            return memoryStream.ToArray();
        }

        /// <summary>
        /// Collects every row of every worksheet, in part order, into one list of cell texts; only
        /// the first row overall later serves as the header, so rows from later sheets are read as
        /// data.
        /// </summary>
        private static List<List<string>> GetRows(byte[] raw)
        {
            var document = new List<List<string>>();
            using (SpreadsheetDocument spreadsheetDocument = SpreadsheetDocument.Open(new MemoryStream(raw), false))
            {
                WorkbookPart workbookPart = spreadsheetDocument.WorkbookPart;
                // When a shared string table exists, cells typed as shared strings are looked up
                // in it by index.
                SharedStringTablePart sharedStringTable = workbookPart.GetPartsOfType<SharedStringTablePart>().FirstOrDefault();
                foreach (WorksheetPart worksheetPart in workbookPart.WorksheetParts)
                {
                    foreach (Row row in worksheetPart.Worksheet.Descendants<Row>())
                    {
                        var list = new List<string>();
                        // Empty cells may be absent from the row, so the cell reference is used to
                        // keep later values in their columns.
                        foreach (Cell cell in row.Elements<Cell>())
                        {
                            // Example: a row holding only A1 and C1 gives ["a", "", "c"], since C
                            // is index 2 and one empty string pads index 1. Cells without a
                            // reference get -1 and are appended in order.
                            int columnIndex = GetColumnIndex(cell.CellReference);
                            while (columnIndex > list.Count)
                            {
                                list.Add(string.Empty);
                            }

                            string text;
                            // Inline-string cells keep their text outside CellValue, so they also
                            // read as empty here.
                            if (cell.CellValue == null)
                            {
                                text = string.Empty;
                            }
                            else if (sharedStringTable != null && cell.DataType != null && cell.DataType.Value == CellValues.SharedString)
                            {
                                // The cell holds an index into the shared string table; InnerText
                                // joins all text runs of that item.
                                int sharedStringItemIndex = int.Parse(cell.CellValue.Text);
                                text = sharedStringTable.SharedStringTable.ChildElements[sharedStringItemIndex].InnerText;
                            }
                            else
                            {
                                // Numbers, booleans and plain string cells yield their raw stored
                                // text, without number formatting.
                                text = cell.CellValue.Text;
                            }

                            list.Add(text);
                        }

                        document.Add(list);
                    }
                }
            }
            return document;
        }

        /// <summary>
        /// Turns the letters of a reference into a zero-based column: "B7" gives 2 - 1 = 1, and
        /// "AA3" gives 1*26 + 1 = 27, minus 1 = 26. The first non-letter ends the scan, and a
        /// missing reference returns -1.
        /// </summary>
        private static int GetColumnIndex(StringValue cellReference)
        {
            if (cellReference == null || cellReference.Value == null)
            {
                return -1;
            }

            int index = 0;
            foreach (char c in cellReference.Value)
            {
                if (!char.IsLetter(c))
                {
                    break;
                }

                index = index * 26 + (char.ToUpperInvariant(c) - 'A' + 1);
            }

            return index - 1;
        }

        /// <summary>
        /// Maps each data row onto a TranslationEntry by header name; an empty rows list makes
        /// rows[0] throw.
        /// </summary>
        private static List<TranslationEntry> MapEntries(List<List<string>> rows)
        {
            Dictionary<string, Action<TranslationEntry, string>> mapping = new Dictionary<string, Action<TranslationEntry, string>>
        {
            { "Key", (t, value) => t.Key = value },
            { "Value", (t, value) => t.Value = value },
            { "Locale", (t, value) => t.Locale = value },
            { "Source", (t, value) => t.Source = value },
            { "Description", (t, value) => t.Description = value },
            { "TemplateValue", (t, value) => t.TemplateValue = value },
            { "TemplateDescription", (t, value) => t.TemplateDescription = value }
        };

            List<TranslationEntry> list = new List<TranslationEntry>();
            List<string> columnHeaders = rows[0];

            // Every header cell, blank ones included, must exactly match a known name,
            // case-sensitively. Known columns may be absent, and their properties then stay null.
            bool validColumns = columnHeaders.All((string h) => mapping.Keys.Contains(h));
            if (!validColumns)
            {
                throw new TranslationParserException(Resources.Error_InvalidColumns);
            }

            // Line starts at 1 for the first row after the header and advances for skipped blank
            // rows too, so it counts stored rows.
            int line = 1;
            foreach (var list2 in rows.Skip(1))
            {
                int num = 0;
                TranslationEntry translationEntry = new TranslationEntry
                {
                    Line = line++
                };
                // Rows whose cells are all blank or whitespace produce no entry.
                if (list2.All((string e) => string.IsNullOrWhiteSpace(e)))
                {
                    continue;
                }

                foreach (var text in list2)
                {
                    // Cells map by position onto the headers. A short row leaves its trailing
                    // properties unset, while a row with more cells than headers makes
                    // columnHeaders[num] throw.
                    mapping[columnHeaders[num]](translationEntry, text);
                    num++;
                }

                list.Add(translationEntry);
            }

            return list;
        }

        private Cell CreateCell(string text)
        {
            Cell cell = new Cell();
            // Written as string-typed cells with no cell reference, so GetRows reads them in
            // sequence through its plain-text branch.
            cell.DataType = CellValues.String;
            cell.CellValue = new CellValue(text);
            return cell;
        }

        /// <summary>
        /// Appends seven cells in the same fixed order as the header row; the two template
        /// arguments default to null.
        /// </summary>
        private Row CreateRow(string key, string value, string locale, string source, string description, string templateValue = null, string templateDescription = null)
        {
            Row row = new Row();

            row.Append(CreateCell(key));
            row.Append(CreateCell(value));
            row.Append(CreateCell(locale));
            row.Append(CreateCell(source));
            row.Append(CreateCell(description));
            row.Append(CreateCell(templateValue));
            row.Append(CreateCell(templateDescription));

            return row;
        }
    }
}
