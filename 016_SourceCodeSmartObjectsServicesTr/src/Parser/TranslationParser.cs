/*
 * Turns an uploaded translation file into validated entries and writes entries back out, passing
 * the file format to a CSV or XLSX handler chosen by FileType. Parsing reads the file and checks
 * each entry's locale against the selected locales. It then rejects duplicate key/locale pairs and
 * requires every key to have a default-locale translation in the database or in the same file. A
 * failed check throws TranslationParserException; only a missing CSV column is reported through
 * the errors list instead.
 */
using CsvHelper;
using DocumentFormat.OpenXml;
using SourceCode.SmartObjects.Services.Translation.Data;
using SourceCode.SmartObjects.Services.Translation.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using static SourceCode.SmartObjects.Services.Translation.Properties.Resources;

namespace SourceCode.SmartObjects.Services.Translation.Parser
{
    public class TranslationParser : ITranslationParser
    {
        private readonly ITranslationDataAccess _db;
        /// <summary>
        /// One handler per supported FileType; any other type makes the dictionary indexer throw
        /// KeyNotFoundException.
        /// </summary>
        private Dictionary<FileType, IFileHandler> _handlers;

        public TranslationParser(ITranslationDataAccess db)
        {
            _db = db;
            _handlers = new Dictionary<FileType, IFileHandler>()
                {
                    { FileType.CSV, new CSVHandler() },
                    { FileType.XLSX, new XLSXHandler() }
                };
        }

        /// <summary>
        /// Matches only the last extension, ignoring case: "data.CSV" gives CSV, while
        /// "data.xlsx.bak" is rejected.
        /// </summary>
        public FileType GetDataTypeFromFileName(string name)
        {
            var extension = Path.GetExtension(name);
            if (extension.Equals(".csv", StringComparison.InvariantCultureIgnoreCase))
            {
                return FileType.CSV;
            }
            else if (extension.Equals(".xlsx", StringComparison.InvariantCultureIgnoreCase))
            {
                return FileType.XLSX;
            }
            else
                throw new TranslationParserException(Resources.Error_UnsupportedFormat);
        }

        /// <summary>
        /// Checks run in order and stop at the first failure: locale and key per entry, then
        /// duplicates, then default-locale keys. The errors list is handed to the file handler. It
        /// also receives CsvHelper's missing-field message, in which case an empty list is
        /// returned.
        /// </summary>
        public List<TranslationEntry> Parse(byte[] raw, FileType type, List<string> errors)
        {
            try
            {
                var validLocales = _db.GetAllSelectedLocales();
                var translationEntries = _handlers[type].Parse(raw, errors);
                foreach (var item in translationEntries)
                {
                    EntryValid(validLocales, item);
                }

                CheckDuplicates(translationEntries);
                TranslationsHaveMatchingDefaultKeys(translationEntries);

                return translationEntries;
            }
            catch (CsvHelper.MissingFieldException e)
            {
                errors.Add(e.Message);
                return new List<TranslationEntry>();
            }
            catch (Exception)
            {
                // Other exceptions, TranslationParserException included, propagate unchanged.
                throw;
            }
        }

        public byte[] WriteData(List<TranslationEntry> entries)
        {
            // Exports default to the XLSX format.
            return WriteData(entries, FileType.XLSX);
        }

        public byte[] WriteData(List<TranslationEntry> entries, FileType type)
        {
            return _handlers[type].Save(entries);
        }

        /// <summary>
        /// The locale is checked before the key, so a row with both problems reports the locale;
        /// both messages include entry.Line to locate the row.
        /// </summary>
        private static void EntryValid(HashSet<string> validLocales, TranslationEntry entry)
        {
            // Locale
            if (!validLocales.Contains(entry.Locale))
            {
                throw new TranslationParserException(string.Format(Error_LocaleNotSelected, entry.Locale, entry.Line));
            }

            // Empty Key
            if (string.IsNullOrWhiteSpace(entry.Key))
            {
                throw new TranslationParserException(string.Format(Error_EmptyKey, entry.Line));
            }
        }

        /// <summary>
        /// Collects every duplicated Key/Locale pair before throwing, so one exception lists them
        /// all, one per line. Matching is case-sensitive because anonymous types compare their
        /// string members with the default ordinal comparer.
        /// </summary>
        private void CheckDuplicates(List<TranslationEntry> translationEntries)
        {
            // check for duplicates in file
            var duplicates = translationEntries
                .GroupBy(entry => new { entry.Key, entry.Locale })
                .Where(group => group.Count() > 1)
                .Select(group => group.ToList());

            List<string> duplicatingEntries = new List<string>();
            foreach (List<TranslationEntry> entries in duplicates)
            {
                TranslationEntry firstEntry = entries.First();
                TranslationEntry lastEntry = entries.Last();
                // For a pair that appears three times only the first and last line numbers are
                // named.
                var errorMessage = string.Format(Error_DuplicateKeyAndLocale, firstEntry.Key, firstEntry.Locale, firstEntry.Line, lastEntry.Line);
                duplicatingEntries.Add(errorMessage);
            }
            if (duplicatingEntries.Count > 0)
            {
                throw new TranslationParserException(string.Join(Environment.NewLine, duplicatingEntries));
            }
        }

        /// <summary>
        /// Example: the default locale is en-US, the database has key A, and the file has (B,
        /// en-US), (B, fr-FR) and (C, fr-FR). A and B are known, so C is reported as unmatched. An
        /// empty file skips both database calls.
        /// </summary>
        private void TranslationsHaveMatchingDefaultKeys(List<TranslationEntry> translationEntries)
        {
            if (translationEntries.Count > 0)
            {
                // Every key in the file must exist for the default locale, either in the database or in the file
                var defaultLocale = _db.GetDefaultLocale();

                var translationsTable = _db.GetAllKeysForDefaultLocale();
                var allKeysForDefaultLocale = translationsTable.Select(defaultEntry => defaultEntry.Key).ToHashSet();

                var defaultLanguageInCurrentFile = translationEntries
                    .Where(entry => entry.Locale == defaultLocale)
                    .Select(entry => entry.Key);

                foreach (var key in defaultLanguageInCurrentFile)
                {
                    allKeysForDefaultLocale.Add(key);
                }

                // Except yields distinct keys, so a key repeated across several locales is listed
                // once in the message.
                var unmatchedKeys = translationEntries.Select(entry => entry.Key).Except(allKeysForDefaultLocale).ToList();
                if (unmatchedKeys.Count > 0)
                {
                    throw new TranslationParserException(string.Format(Error_UnmatchedKeys, defaultLocale, string.Join(", ", unmatchedKeys)));
                }
            }
        }
    }
}
