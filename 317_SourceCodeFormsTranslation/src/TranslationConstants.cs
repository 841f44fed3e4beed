/*
 * Shared string constants for translation: dotted runtime setting keys, a default locale, property
 * names and two short labels, gathered in one place so every reference uses the same text.
 */
namespace SourceCode.Forms.Translation
{
    public static class TranslationConstants
    {
        public const string FallbackTranslationSetting = "Forms.Runtime.FallbackTranslationCulture";

        public const string BlockedTranslationsSetting = "Forms.Runtime.BlockedTranslations";

        public const string BlockedSystemTranslationsSetting = "Forms.Runtime.BlockedSystemTranslations";

        /// <summary>
        /// Unlike the setting constants above, this holds a culture name itself, not the key of a
        /// setting.
        /// </summary>
        public const string FallbackTranslationLocale = "en-US";

        public const string StaticListPropertyName = "FixedListItems";

        public const string GenericItemPropertyName = "JSONConfig";

        public const string SerializationGridPropertyName = "SmartObjectColumnsConfig";

        /// <summary>
        /// Plain labels, not dotted setting paths.
        /// </summary>
        public const string System = "System";

        public const string User = "User";
    }
}
