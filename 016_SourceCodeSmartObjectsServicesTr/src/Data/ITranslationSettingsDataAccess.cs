/*
 * Contract for loading translation settings for a userFQN and saving them.
 */
namespace SourceCode.SmartObjects.Services.Translation.Data
{
    public interface ITranslationSettingsDataAccess
    {
        TranslationSettingsEntry Load(string userFQN);

        void Save(TranslationSettingsEntry translationSettingsEntry);
    }
}
