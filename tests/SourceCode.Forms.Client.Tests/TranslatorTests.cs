/*
 * Tests Translator with one in-memory ITranslationSource for the system side and one for the form
 * side. Each source maps Translator.GetHash of a text to its translation and records every locale
 * it is asked for. Create gives the translator en-US as its default locale and backs the get and
 * set cache delegates with a dictionary, so repeated calls can be checked to reuse tables instead
 * of asking the sources again.
 */
using System.Collections.Generic;
using SourceCode.Forms.Translation;
using Xunit;

namespace SourceCode.Forms.Client.Tests
{
    public class TranslatorTests
    {
        private sealed class Source : ITranslationSource
        {
            /// <summary>
            /// Maps each locale to a table from text hash to translation.
            /// </summary>
            private readonly Dictionary<string, Dictionary<string, string>> _locales = new Dictionary<string, Dictionary<string, string>>();

            public Source(string name) { Name = name; }

            public string Name { get; }

            /// <summary>
            /// Every locale passed to GetTranslations, in call order and including repeats, so a
            /// test can count how often the source was asked.
            /// </summary>
            public List<string> Asked { get; } = new List<string>();

            public Source With(string locale, string text, string translation)
            {
                if (!_locales.ContainsKey(locale))
                    _locales[locale] = new Dictionary<string, string>();
                // Keys go through Translator.GetHash, the same hash the translator looks up, so a
                // table keyed by the plain text would never match.
                _locales[locale][Translator.GetHash(text)] = translation;
                return this;
            }

            public Dictionary<string, string> GetTranslations(string locale)
            {
                Asked.Add(locale);
                // A locale without a table yields null rather than an empty table.
                return _locales.TryGetValue(locale, out var table) ? table : null;
            }
        }

        private static Translator Create(Source system, Source form)
        {
            var cache = new Dictionary<string, Dictionary<string, string>>();
            // The cache lives only as long as this translator, and keys are stored exactly as the
            // translator passes them.
            return new Translator(system, form, "en-US", key => cache.TryGetValue(key, out var t) ? t : null, (key, t) => cache[key] = t);
        }

        [Fact]
        public void TranslateTakesTheLocaleOverTheDefaultAndTheFormOverTheSystem()
        {
            var system = new Source("System").With("en-US", "Save", "Save").With("fr-FR", "Save", "Enregistrer").With("en-US", "Cancel", "Cancel");
            var form = new Source("Form").With("fr-FR", "Save", "Sauver").With("en-US", "Leave", "Leave (default)");
            Translator translator = Create(system, form);

            // Trace: Save has a form entry for fr-FR, Sauver. With true, the system's Enregistrer
            // is used instead. Leave has no fr-FR entry and falls back to the form's en-US text.
            // Cancel exists only in the system's en-US table. Untranslated is found nowhere and
            // comes back unchanged.
            Assert.Equal("Sauver", translator.Translate("Save", false, "fr-FR"));
            Assert.Equal("Enregistrer", translator.Translate("Save", true, "fr-FR"));
            Assert.Equal("Leave (default)", translator.Translate("Leave", false, "fr-FR"));
            Assert.Equal("Cancel", translator.Translate("Cancel", false, "fr-FR"));
            Assert.Equal("Untranslated", translator.Translate("Untranslated", false, "fr-FR"));

            // The tables are cached: each source is asked once for each locale.
            translator.Translate("Save", false, "fr-FR");
            // After six fr-FR translations, the form source must have been asked only for en-US
            // and then fr-FR, once each.
            Assert.Equal(new[] { "en-US", "fr-FR" }, form.Asked);
        }

        [Fact]
        public void ListAndGridConfigsChangeOnlyTheTextsThatHaveTranslations()
        {
            // Only the form source has tables, and only for de-DE; the system source is asked and
            // returns null.
            Translator translator = Create(new Source("System"), new Source("Form").With("de-DE", "Yes", "Ja").With("de-DE", "Days", "Tage"));

            Assert.Equal("[{\"display\":\"Ja\",\"value\":\"1\",\"isDefault\":true}]",
                translator.TranslateStaticListItems("[{\"display\":\"Yes\",\"value\":\"1\",\"isDefault\":true}]", false, "de-DE"));
            // Nothing to translate, or text that is no list, comes back as it was given.
            const string untouched = "[ {\"display\": \"No\", \"value\": \"0\"} ]";
            // Assert.Same requires the very same string instance, so spacing such as "[ {"
            // survives when no display text has a translation.
            Assert.Same(untouched, translator.TranslateStaticListItems(untouched, false, "de-DE"));
            Assert.Equal("not json", translator.TranslateStaticListItems("not json", false, "de-DE"));

            // Visible columns only; a column without a display name is shown by its column name.
            Assert.Equal("[{\"Visible\":true,\"DisplayName\":\"Tage\",\"ColumnName\":\"Days\"},{\"Visible\":false,\"DisplayName\":\"Yes\"}]",
                translator.TranslateSerializationGridColumns("[{\"Visible\":true,\"DisplayName\":\"\",\"ColumnName\":\"Days\"},{\"Visible\":false,\"DisplayName\":\"Yes\"}]", false, "de-DE"));
            // This column has no DisplayName key, so one is added after ColumnName, holding the
            // translated column name.
            Assert.Equal("[{\"Visible\":true,\"ColumnName\":\"Days\",\"DisplayName\":\"Tage\"}]",
                translator.TranslateSerializationGridColumns("[{\"Visible\":true,\"ColumnName\":\"Days\"}]", false, "de-DE"));

            // Only the innermost Template value is translated; the enclosing Property1, Template
            // and Default keys stay as they were.
            Assert.Equal("{\"Property1\":{\"Template\":{\"Default\":{\"Template\":\"Ja\"}}}}",
                translator.TranslateGenericListItem("{\"Property1\":{\"Template\":{\"Default\":{\"Template\":\"Yes\"}}}}", false, "de-DE"));
        }
    }
}
