/*
 * Exports, imports and checks stored translations and clears the forms cache. Export reads all
 * translations, writes them through the parser in the requested format or XLSX, and wraps the
 * bytes with a timestamped name via FileHelper. Import unwraps that same XML, parses it by the
 * type inferred from the name, keeps only entries with a usable value, stores them and requests a
 * cache clear. When the parser reports errors they are returned in Errors and nothing is stored.
 */
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.Translation.Cache;
using SourceCode.SmartObjects.Services.Translation.Data;
using SourceCode.SmartObjects.Services.Translation.Parser;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace SourceCode.SmartObjects.Services.Translation.ServiceObjects
{
    [ServiceObject("TranslationManagement", "TranslationManagement", "TranslationManagement")]
    public class TranslationManagement
    {
        private readonly IFormsCacheManager _cacheManager;
        private readonly ITranslationDataAccess _db;
        private readonly ITranslationParser _parser;
        private const FileType _defaultType = Parser.FileType.XLSX;

        /// <summary>
        /// Uses local time in sortable format with colons replaced: an export at 14:05:09 ends in
        /// T14_05_09 followed by .csv or .xlsx.
        /// </summary>
        public Func<FileType, String> GetFileName = (f) => $"TranslationExport-{DateTime.Now.ToString("s").Replace(":", "_")}.{GetExtension(f)}";

        public TranslationManagement()
        {
            _db = new TranslationDataAccess();
            _parser = new TranslationParser(_db);
            _cacheManager = new FormsCacheManager();
        }

        public TranslationManagement(
            ITranslationDataAccess translationDatabase,
            ITranslationParser translationParser,
            IFormsCacheManager cacheManager)
        {
            _db = translationDatabase;
            _parser = translationParser;
            _cacheManager = cacheManager;
        }

        [Property("Errors", SoType.Text, "Errors", "Errors")]
        public string Errors { get; set; }

        [Property("File", SoType.File, "File", "File")]
        public String File { get; set; }

        [Property("FileType", SoType.Text, "FileType", "FileType")]
        public String FileType { get; set; }

        [Property("HasTranslations", SoType.YesNo, "HasTranslations", "HasTranslations")]
        public Boolean HasTranslations { get; set; }

        [Method("ClearTranslationCaches", MethodType.Execute, "Clear Translation Cache", "Clear Translation Cache", new string[] { }, new string[] { }, new[] { "Errors" })]
        public TranslationManagement ClearTranslationCaches()
        {
            try
            {
                // A failure here is reported through Errors rather than thrown.
                _cacheManager.RequestFormCacheClear();
            }
            catch (Exception e)
            {
                this.Errors = e.Message;
            }
            return this;
        }

        [Method("ExportTranslations", MethodType.Execute, "Export Translations", "Export Translations", new string[] { }, new[] { "FileType" }, new[] { "File" })]
        public TranslationManagement ExportTranslations()
        {
            var translations = _db.GetAllTranslations();
            var exportFileType = _defaultType;

            if (!String.IsNullOrEmpty(this.FileType))
            {
                // The text must name a FileType member, such as XLSX or CSV, with matching case;
                // an unknown name throws ArgumentException, which is not caught.
                exportFileType = (FileType)Enum.Parse(typeof(FileType), this.FileType);
            }

            this.File = FileHelper.FormatFile(this.GetFileName(exportFileType), this._parser.WriteData(translations, exportFileType));
            return this;
        }

        [Method("HasTranslations", MethodType.Execute, "Has Translations", "Return if there are any translations that can be exported.", new string[] { }, new string[] { }, new[] { "HasTranslations" })]
        public TranslationManagement HasExistingTranslations()
        {
            this.HasTranslations = _db.HasTranslations();
            return this;
        }

        [Method("ImportTranslations", MethodType.Execute, "Import Translations", "Import Translations", new[] { "File" }, new[] { "File" }, new[] { "Errors" })]
        public TranslationManagement ImportTranslations()
        {
            // File must hold the XML built by FileHelper.FormatFile; First throws if the name or
            // content element is missing.
            var xDoc = XDocument.Parse(this.File);
            var fileName = xDoc.Descendants("name").First().Value;

            List<String> errors = new List<String>();
            List<TranslationEntry> entries = new List<TranslationEntry>();

            var fileBytes = Convert.FromBase64String(xDoc.Descendants("content").First().Value);
            entries = _parser.Parse(fileBytes, _parser.GetDataTypeFromFileName(fileName), errors);

            if (errors.Count == 0)
            {
                // Non-template entries stay when Value has text; template entries, whose Key
                // parses as a GUID, stay when TemplateValue has text. A GUID key with a blank
                // TemplateValue is dropped even if Value is set.
                entries = entries.Where(entry => (!String.IsNullOrWhiteSpace(entry.Value) && !entry.IsTemplate()) ||
                    (!String.IsNullOrWhiteSpace(entry.TemplateValue) && entry.IsTemplate())).ToList();
                _db.AddEntries(entries);
                // Runs only after a successful import, and an exception here propagates, unlike in
                // ClearTranslationCaches.
                this._cacheManager.RequestFormCacheClear();
            }
            else
            {
                this.Errors = String.Join("\n", errors).Trim();
            }
            return this;
        }

        /// <summary>
        /// Any type other than CSV gets the xlsx extension.
        /// </summary>
        private static String GetExtension(FileType fileType) => fileType == Parser.FileType.CSV ? "csv" : "xlsx";
    }
}
