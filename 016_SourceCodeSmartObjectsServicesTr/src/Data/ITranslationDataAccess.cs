/*
 * Contract for translation storage: bulk import of entries, reads of all entries or default-locale
 * entries, the selected and default locales, a presence check, and key usage lookups.
 */
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.Translation.Model;

namespace SourceCode.SmartObjects.Services.Translation.Data
{
    public interface ITranslationDataAccess
    {
        void AddEntries(List<TranslationEntry> translationEntries);

        List<TranslationEntry> GetAllKeysForDefaultLocale();

        HashSet<string> GetAllSelectedLocales();

        List<TranslationEntry> GetAllTranslations();

        bool HasTranslations();

        string GetDefaultLocale();

        List<TranslationUsage> GetUsages(string value);
    }
}
