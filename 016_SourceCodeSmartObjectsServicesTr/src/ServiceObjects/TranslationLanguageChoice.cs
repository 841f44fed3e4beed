/*
 * Offers three list methods that return language choices for management and workspace, for the
 * designer and for runtime. Each projects the rows its data access loads into new objects carrying
 * only Name and LocalCode. None of the methods takes input, so property values on the instance
 * play no part in the result. The parameterless constructor uses the default data access; the
 * other accepts an injected one.
 */
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.Translation.Data;
using System.Linq;

namespace SourceCode.SmartObjects.Services.Translation.ServiceObjects
{
    [ServiceObject("TranslationLanguageChoice", "TranslationLanguageChoice", "TranslationLanguageChoice")]
    public class TranslationLanguageChoice
    {
        private readonly ITranslationLanguageChoiceDataAccess _db;

        public TranslationLanguageChoice()
        {
            _db = new TranslationLanguageChoiceDataAccess();
        }

        public TranslationLanguageChoice(ITranslationLanguageChoiceDataAccess translationSettingDatabase)
        {
            _db = translationSettingDatabase;
        }

        /// <summary>
        /// LocalCode and Name are filled only on the returned objects; no method here reads them.
        /// </summary>
        [Property("LocalCode", SoType.Text, "LocalCode", "LocalCode")]
        public string LocalCode { get; set; }

        [Property("Name", SoType.Text, "Name", "Name")]
        public string Name { get; set; }

        [Method("GetManagementWorkspaceLanguage", MethodType.List, "GetManagementWorkspaceLanguage", "Get Management and Workspace Translation Language Choices", new string[] { }, new string[] { }, new[] { "LocalCode", "Name" })]
        public TranslationLanguageChoice[] GetManagementWorkspaceLanguage()
        {
            // The projected objects come from the parameterless constructor, so each creates its
            // own data access instance, which the caller never uses.
            return _db.LoadManagementWorkspaceLanguage().Select(c => new TranslationLanguageChoice
            {
                Name = c.Name,
                LocalCode = c.LocalCode
            }).ToArray();
        }

        [Method("GetDesignerLanguageChoices", MethodType.List, "GetDesignerLanguageChoices", "Get Designer Translation Language Choices", new string[] { }, new string[] { }, new[] { "LocalCode", "Name" })]
        public TranslationLanguageChoice[] GetDesignerLanguageChoices()
        {
            // Same projection over the designer choices; the order follows the data access result.
            return _db.LoadDesignerLanguage().Select(c => new TranslationLanguageChoice
            {
                Name = c.Name,
                LocalCode = c.LocalCode
            }).ToArray();
        }

        [Method("GetRuntimeLanguageChoices", MethodType.List, "GetRuntimeLanguageChoices", "Get Runtime Translation Language Choices", new string[] { }, new string[] { }, new[] { "LocalCode", "Name" })]
        public TranslationLanguageChoice[] GetRuntimeLanguageChoices()
        {
            return _db.LoadRuntimeLanguage().Select(c => new TranslationLanguageChoice
            {
                Name = c.Name,
                LocalCode = c.LocalCode
            }).ToArray();
        }
    }
}
