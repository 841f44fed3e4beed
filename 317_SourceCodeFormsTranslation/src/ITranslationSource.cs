/*
 * Contract for a named provider that returns key-to-text translations for one locale.
 */
using System.Collections.Generic;

namespace SourceCode.Forms.Translation
{
    public interface ITranslationSource
    {
        string Name { get; }

        Dictionary<string, string> GetTranslations(string locale);
    }
}
