/*
 * Pads a list of translation entries so that each key has an entry for every requested locale.
 * Entries are grouped by key and kept as they are. For each requested locale a group lacks, a new
 * entry is added with an empty Value and TemplateValue. Its Source, Description and
 * TemplateDescription are copied from the group's default-language entry, or from the group's
 * first entry when the default language is absent.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.SmartObjects.Services.Translation.Data
{
    public class TranslationInjection
    {
        /// <summary>
        /// Example: key K has en and fr entries and locales is {en, fr, de}, so the result holds
        /// both existing entries followed by a new de entry. Keys come out in order of their first
        /// occurrence.
        /// </summary>
        public List<TranslationEntry> FillMissingTranslations(
            List<TranslationEntry> translations,
            HashSet<string> locales,
            string defaultLanguage)
        {
            // Group translations by key
            var groupedTranslations = translations
                .GroupBy(t => t.Key)
                .ToList();

            var updatedTranslations = new List<TranslationEntry>();

            foreach (var group in groupedTranslations)
            {
                string key = group.Key;
                var existingLocales = group.Select(t => t.Locale).ToHashSet();

                // Get the default translation object
                var defaultTranslation = group.FirstOrDefault(t => t.Locale == defaultLanguage) ?? group.FirstOrDefault();

                if (defaultTranslation == null)
                {
                    throw new Exception($"No default translation found for key '{key}' and default language '{defaultLanguage}'");
                }

                // Entries whose locale is outside the requested set are kept too, so the result is
                // never shorter than the input.
                updatedTranslations.AddRange(group);

                // Add missing translations for all locales
                foreach (var locale in locales)
                {
                    if (!existingLocales.Contains(locale))
                    {
                        updatedTranslations.Add(new TranslationEntry(
                            key,
                            string.Empty,          // Empty value for missing translations
                            locale,                // Locale for the missing translation
                            defaultTranslation.Source,
                            defaultTranslation.Description,
                            string.Empty,          // No template value for new locales
                            defaultTranslation.TemplateDescription
                        ));
                    }
                }
            }

            return updatedTranslations.ToList();
        }
    }
}
