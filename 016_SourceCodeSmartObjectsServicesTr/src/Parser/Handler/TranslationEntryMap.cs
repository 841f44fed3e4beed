/*
 * Tells CsvHelper which TranslationEntry properties map to CSV columns; the five core columns are
 * required, while TemplateValue and TemplateDescription may be missing from the file.
 */
using CsvHelper.Configuration;

namespace SourceCode.SmartObjects.Services.Translation.Parser.Handler
{
    public sealed class TranslationEntryMap : ClassMap<TranslationEntry>
    {
        public TranslationEntryMap()
        {
            Map(m => m.Key);
            Map(m => m.Locale);
            Map(m => m.Value);
            Map(m => m.Source);
            Map(m => m.Description);
            Map(m => m.TemplateValue).Optional();
            Map(m => m.TemplateDescription).Optional();
        }
    }
}
