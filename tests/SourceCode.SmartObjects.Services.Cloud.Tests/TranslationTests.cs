/*
 * Tests the translation service in two ways. Through BrokerHost, ImportTranslations reads an
 * uploaded CSV and fails when it reaches the database. Used directly, TranslationParser runs over
 * a faked ITranslationDataAccess. The fake reports en-US and fr-FR as the selected locales and
 * en-US as the default, with Greeting as the only key in it. The parser checks every entry it
 * reads against those three answers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SourceCode.Security.UserRoleManager.Tests;
using SourceCode.SmartObjects.Services.Management.Tests;
using SourceCode.SmartObjects.Services.Translation;
using SourceCode.SmartObjects.Services.Translation.Data;
using SourceCode.SmartObjects.Services.Translation.Parser;
using Xunit;

namespace SourceCode.SmartObjects.Services.Cloud.Tests
{
    /// <summary>
    /// The translation service (016): its objects described through the service broker, and its
    /// file parser over a fake of the translation store.
    /// </summary>
    public class TranslationTests
    {
        static string CsvFile(string name, string csv)
        {
            // Builds the same file XML shape, a name plus Base64 UTF-8 content.
            return "<file><name>" + name + "</name><content>" + Convert.ToBase64String(Encoding.UTF8.GetBytes(csv)) + "</content></file>";
        }

        [Fact]
        public void ImportTranslations_ReadsTheUploadedFile_UpToTheTranslationDatabase()
        {
            var host = new BrokerHost(typeof(Translation.Service));
            var instance = host.Describe(new Dictionary<string, string>());
            // Describing the service yields exactly these four objects, in this order.
            Assert.Equal(new[] { "TranslationManagement", "TranslationSettings", "TranslationLanguageChoice", "TranslationData" },
                instance.Element("serviceobject").Element("objects").Elements("object").Select(o => (string)o.Attribute("name")));

            var file = CsvFile("strings.csv", "Key,Locale,Value,Source,Description\r\nGreeting,en-US,Hello,Form,Title\r\n");
            // The file is read, and the call then fails at the database connection, so no rows
            // come back.
            Assert.Null(host.Execute("TranslationManagement", "ImportTranslations", new Dictionary<string, string> { ["File"] = file }, "Errors"));
            Assert.Contains("Snix_Connect", host.Messages);
        }

        static TranslationParser Parser()
        {
            // Any other call on the fake returns null.
            var db = Fake<ITranslationDataAccess>.Create((name, args) =>
            {
                switch (name)
                {
                    case "GetAllSelectedLocales": return new HashSet<string> { "en-US", "fr-FR" };
                    case "GetDefaultLocale": return "en-US";
                    case "GetAllKeysForDefaultLocale": return new List<TranslationEntry> { new TranslationEntry("Greeting", "Hello", "en-US", "Form", null) };
                    default: return null;
                }
            });
            return new TranslationParser(db);
        }

        [Fact]
        public void Parser_ReadsBackTheSpreadsheetItWrites_AndMatchesCsvHeadersWithoutCase()
        {
            var parser = Parser();
            var entries = new List<TranslationEntry>
            {
                new TranslationEntry("Greeting", "Bonjour", "fr-FR", "Form", "Title"),
                new TranslationEntry("Farewell", "Goodbye", "en-US", "View", null, "Bye", "Template")
            };
            // The entries are written as XLSX and parsed back. The file type is taken from a name
            // whose extension is upper case.
            var read = parser.Parse(parser.WriteData(entries, FileType.XLSX), parser.GetDataTypeFromFileName("export.XLSX"), new List<string>());
            // Each entry is joined with "|". A null description, template value or template
            // description comes back empty, so the first entry ends with two empty fields.
            Assert.Equal(new[] { "Greeting|Bonjour|fr-FR|Form|Title||", "Farewell|Goodbye|en-US|View||Bye|Template" },
                read.Select(e => string.Join("|", e.Key, e.Value, e.Locale, e.Source, e.Description, e.TemplateValue, e.TemplateDescription)));

            // The headers KEY and locale match in another letter case, and LF line endings are
            // accepted.
            var csv = parser.Parse(Encoding.UTF8.GetBytes("KEY,locale,Value,Source,Description\nGreeting,fr-FR,Salut,Form,Title\n"), FileType.CSV, new List<string>());
            Assert.Equal("Salut", Assert.Single(csv).Value);
        }

        [Fact]
        public void Parser_RejectsUnselectedLocales_DuplicateRows_KeysWithoutADefault_AndOtherFileTypes()
        {
            var parser = Parser();
            // Prepends the standard header to the given rows and returns the message of the
            // exception the parse throws.
            Func<string, string> fails = rows => Assert.Throws<TranslationParserException>(() =>
                parser.Parse(Encoding.UTF8.GetBytes("Key,Locale,Value,Source,Description\n" + rows), FileType.CSV, new List<string>())).Message;

            // de-DE is not among the selected locales.
            Assert.Equal("No \"Locale\" selected on entry \"de-DE\".", fails("Greeting,de-DE,Hallo,Form,Title\n"));
            // The same key and locale appear on two rows.
            Assert.Equal("Duplicate \"Key\" and \"Locale\" found. Key: \"Greeting\", Locale: \"fr-FR\"", fails("Greeting,fr-FR,Salut,Form,\nGreeting,fr-FR,Bonjour,Form,\n"));
            // Unknown has no entry in the default locale, en-US.
            Assert.Equal("Could not find \"Key\" in \"en-US\"", fails("Unknown,fr-FR,Inconnu,Form,\n"));
            // A .txt name has no supported file type.
            Assert.Equal("Unsupported format", Assert.Throws<TranslationParserException>(() => parser.GetDataTypeFromFileName("strings.txt")).Message);
        }
    }
}
