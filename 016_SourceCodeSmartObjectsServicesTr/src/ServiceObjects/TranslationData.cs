/*
 * Exposes, as a list method, the places where a translation key is used. The parameterless
 * constructor binds the default data access, while the other accepts any ITranslationDataAccess.
 * GetKeyUsages reads the Key property set by the caller, queries usages for it and copies each
 * result's six fields into a new TranslationData, so an empty query result gives an empty array.
 */
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.Translation.Data;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.SmartObjects.Services.Translation.ServiceObjects
{
    [ServiceObject("TranslationData", "TranslationData", "TranslationData")]
    public class TranslationData
    {
        private readonly ITranslationDataAccess _db;

        public TranslationData()
        {
            _db = new TranslationDataAccess();
        }

        public TranslationData(ITranslationDataAccess translationDatabase)
        {
            _db = translationDatabase;
        }

        [Property("DisplayName", SoType.Text, "DisplayName", "DisplayName")]
        public string DisplayName { get; set; }

        [Property("ID", SoType.Text, "ID", "ID")]
        public string ID { get; set; }

        [Property("Name", SoType.Text, "Name", "Name")]
        public string Name { get; set; }

        [Property("Source", SoType.Text, "Source", "Source")]
        public string Source { get; set; }

        [Property("Type", SoType.Text, "Type", "Type")]
        public string Type { get; set; }

        [Property("Key", SoType.Text, "Key", "Key")]
        public string Key { get; set; }

        /// <summary>
        /// Key is the one required input; each returned row carries the six listed properties.
        /// </summary>
        [Method("GetKeyUsages", MethodType.List, "Get Key Usages", "Get Key Usages", new[] { "Key" }, new[] { "Key" }, new[] { "Name", "DisplayName", "Key", "Source", "ID", "Type" })]
        public TranslationData[] GetKeyUsages()
        {
            var keyExports = new List<TranslationData>();
            foreach (var export in _db.GetUsages(Key))
            {
                // Each result comes from the parameterless constructor, so it builds its own data
                // access object even though only its properties are read.
                keyExports.Add(new TranslationData()
                {
                    DisplayName = export.DisplayName,
                    Name = export.Name,
                    Source = export.Source,
                    Key = export.Key,
                    ID = export.ID,
                    Type = export.Type
                });
            }

            return keyExports.ToArray();
        }
    }
}
