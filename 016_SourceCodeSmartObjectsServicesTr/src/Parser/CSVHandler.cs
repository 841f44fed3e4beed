/*
 * Converts translation entries to and from UTF-8 CSV text with CsvHelper. Parse decodes the bytes,
 * reads records through TranslationEntryMap with headers lowercased before matching, numbers each
 * record and turns header and missing-field errors into TranslationParserException with resource
 * messages. Save writes the records with the invariant culture and encodes the text as UTF-8.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CsvHelper;
using CsvHelper.Configuration;
using System.IO;
using Resx = SourceCode.SmartObjects.Services.Translation.Properties.Resources;
using CsvHelper.Configuration.Attributes;
using SourceCode.SmartObjects.Services.Translation.Parser.Handler;
using CsvHelper.TypeConversion;
using System.Globalization;

namespace SourceCode.SmartObjects.Services.Translation.Parser
{
    public class CSVHandler : IFileHandler
    {
        /// <inheritdoc cref="IFileHandler.Parse(Byte[], List{String})"/>
        public List<TranslationEntry> Parse(Byte[] raw, List<String> errors)
        {
            try
            {
                var config = new CsvConfiguration(CultureInfo.InvariantCulture)
                {
                    NewLine = Environment.NewLine,
                    PrepareHeaderForMatch = (args) => args.Header.ToLower()
                };

                var rawString = Encoding.UTF8.GetString(raw);
                var parsedCSV = new List<TranslationEntry>();
                using (var stringReader = new StringReader(rawString))
                using (var csv = new CsvReader(stringReader, config, false))
                {
                    csv.Context.RegisterClassMap<TranslationEntryMap>();
                    parsedCSV = csv.GetRecords<TranslationEntry>().ToList();
                }
                // Line is the 1-based position in the record list, not the file row: the first
                // data record gets 1, the second 2, and the header is not counted.
                parsedCSV.Select((entry, index) => new { entry, index }).ToList().
                    ForEach(e => e.entry.Line = e.index + 1);
                return parsedCSV;
            }
            catch (HeaderValidationException hex)
            {
                throw new TranslationParserException(Resx.Error_InvalidColumns, hex);
            }
            catch (CsvHelper.MissingFieldException ex)
            {
                // The message takes the column name first and the parser's row second.
                throw new TranslationParserException(String.Format(Resx.Error_InvalidRowColumns,
                    GetExceptionColumn(ex), GetExceptionRow(ex)), ex);
            }
        }

        /// <summary>
        /// Looks up the header name at the reader's current field index, so it depends on a header
        /// record having been read.
        /// </summary>
        private static String GetExceptionColumn(CsvHelper.MissingFieldException ex) =>
            ex.Context.Reader.HeaderRecord[ex.Context.Reader.CurrentIndex];

        private static Int32 GetExceptionRow(CsvHelper.MissingFieldException ex) =>
            ex.Context.Parser.Row;

        /// <inheritdoc cref="IFileHandler.Save(List{TranslationEntry})"/>
        public byte[] Save(List<TranslationEntry> entries)
        {
            var outputString = string.Empty;
            using (var stringWriter = new StringWriter()) 
            using (var csv = new CsvWriter(stringWriter, CultureInfo.InvariantCulture, false))
            {
                csv.WriteRecords<TranslationEntry>(entries);
               // The text is taken while the writer is still open, inside the using block.
               outputString = stringWriter.ToString();
            }

            return Encoding.UTF8.GetBytes(outputString);
        }
    }
}
