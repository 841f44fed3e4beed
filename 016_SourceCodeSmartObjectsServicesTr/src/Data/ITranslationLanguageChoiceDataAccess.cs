/*
 * Contract for loading the language choice lists for three places: the designer, the runtime and
 * the management workspace.
 */
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.Translation.Data
{
    public interface ITranslationLanguageChoiceDataAccess
    {
        List<TranslationLanguageChoiceEntry> LoadDesignerLanguage();

        List<TranslationLanguageChoiceEntry> LoadRuntimeLanguage();

        List<TranslationLanguageChoiceEntry> LoadManagementWorkspaceLanguage();
    }
}
