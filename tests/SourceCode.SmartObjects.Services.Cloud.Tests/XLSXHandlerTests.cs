/*
 * Builds a one-sheet workbook in memory, stored the way spreadsheet programs store one, and checks
 * that XLSXHandler.Parse gives each value the field named at the top of its column. The header row
 * names the fields through shared-string indexes. The data row mixes a shared string, an inline
 * number, a styled cell with no value and an absent cell, so the Description assertion fails if
 * values are placed by position in the row rather than by cell reference.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using SourceCode.SmartObjects.Services.Translation;
using SourceCode.SmartObjects.Services.Translation.Parser;
using Xunit;

namespace SourceCode.SmartObjects.Services.Cloud.Tests
{
    public class XLSXHandlerTests
    {
        [Fact]
        public void A_sheet_saved_by_a_spreadsheet_program_keeps_its_values_in_their_columns()
        {
            // As spreadsheet programs save: text in the shared string table, numbers inline, an
            // empty cell left out (D2) and a formatted one without a value (C2).
            var strings = new[] { "Key", "Value", "Locale", "Source", "Description", "Greeting", "Title" };
            var stream = new MemoryStream();
            // The document must be disposed before stream.ToArray so that the package is written
            // into the MemoryStream; Parse only reads the bytes after the using block.
            using (var document = SpreadsheetDocument.Create(stream, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook))
            {
                WorkbookPart workbook = document.AddWorkbookPart();
                workbook.Workbook = new Workbook(new Sheets());
                workbook.AddNewPart<SharedStringTablePart>().SharedStringTable = new SharedStringTable(strings.Select(s => new SharedStringItem(new DocumentFormat.OpenXml.Spreadsheet.Text(s))));
                WorksheetPart sheet = workbook.AddNewPart<WorksheetPart>();
                // Shared("A2", 5) gives a cell whose value is the index 5, which the string table
                // resolves to "Greeting".
                Cell Shared(string reference, int index) => new Cell { CellReference = reference, DataType = CellValues.SharedString, CellValue = new CellValue(index.ToString()) };
                sheet.Worksheet = new Worksheet(new SheetData(
                    new Row(Shared("A1", 0), Shared("B1", 1), Shared("C1", 2), Shared("D1", 3), Shared("E1", 4)),
                    new Row(Shared("A2", 5), new Cell { CellReference = "B2", CellValue = new CellValue("42") }, new Cell { CellReference = "C2", StyleIndex = 1 }, Shared("E2", 6))));
                workbook.Workbook.Sheets.Append(new Sheet { Id = workbook.GetIdOfPart(sheet), SheetId = 1, Name = "Sheet1" });
            }

            // Parse gets an empty list. Assert.Single passes only if the first row is taken as
            // field names and only the second row becomes an entry.
            TranslationEntry entry = Assert.Single(new XLSXHandler().Parse(stream.ToArray(), new List<string>()));

            // The valueless C2 and the missing D2 both come back as empty strings, not null, and
            // B2's inline 42 is read as text.
            Assert.Equal(("Greeting", "42", "", "", "Title"), (entry.Key, entry.Value, entry.Locale, entry.Source, entry.Description));
        }
    }
}
