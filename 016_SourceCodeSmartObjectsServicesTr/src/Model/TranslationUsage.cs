/*
 * Holds one usage of a translation key: its name, display name, key, source, ID and type, all
 * strings set by the constructor and still publicly settable.
 */
namespace SourceCode.SmartObjects.Services.Translation.Model
{
    public class TranslationUsage
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Key { get; set; }
        public string Source { get; set; }
        public string ID { get; set; }
        public string Type { get; set; }
        public TranslationUsage(string name, string displayName, string key, string source, string id, string type)
        {
            Name = name;
            DisplayName = displayName;
            Key = key;
            Source = source;
            ID = id;
            Type = type;
        }
    }
}
