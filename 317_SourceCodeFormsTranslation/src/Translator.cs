/*
 * Translates display text for forms by hashing the source text, or a template key, and looking the
 * hash up in a per-locale dictionary. Dictionaries come from two translation sources, one system
 * and one form. GetTranslationsWithFallback lays a locale's entries over the default locale's, and
 * for form lookups GetTranslations then lays form entries over system entries. Built dictionaries
 * are kept through caller-supplied get and set delegates, with static per-key lock objects
 * guarding the per-source builds. The public Translate methods parse JSON control settings,
 * translate chosen string values and reserialize only when a value changed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using System.Text;
using SourceCode.Forms.Translation.Models;

namespace SourceCode.Forms.Translation
{
    internal class Translator
    {
        public const string LogCategory = "Translator";

        private readonly string _defaultLocale;
        /// <summary>
        /// Treated as returning null on a miss; every caller here checks for null before using the
        /// result.
        /// </summary>
        private readonly Func<string, Dictionary<string, string>> _getCache;
        private readonly Action<string, Dictionary<string, string>> _setCache;
        private readonly ITranslationSource _systemTranslationSource;
        private readonly ITranslationSource _translationSource;

        /// <summary>
        /// Static, so every instance shares one lock object per cache key; this class adds entries
        /// but never removes them.
        /// </summary>
        private static readonly ConcurrentDictionary<string, object> _cacheLocks = new ConcurrentDictionary<string, object>();
        public static bool TranslateParameters { get; set; } = false;

        public Translator(
            ITranslationSource systemTranslationSource,
            ITranslationSource translationSource,
            string defaultLocale,
            Func<string, Dictionary<string, string>> getCache,
            Action<string, Dictionary<string, string>> setCache)
        {
            _systemTranslationSource = systemTranslationSource;
            _translationSource = translationSource;
            _defaultLocale = defaultLocale;
            _getCache = getCache;
            _setCache = setCache;
        }

        /// <summary>
        /// With isSystem true, only the system source is used. Otherwise form entries win over
        /// system entries for shared hashes, and both sets are kept. Example: system {a:"Hello",
        /// c:"OK"}, form {a:"Hi", b:"Bye"} gives {a:"Hi", c:"OK", b:"Bye"}.
        /// </summary>
        public Dictionary<string, string> GetTranslations(bool isSystem, string locale)
        {
            var translations = new Dictionary<string, string>();

            if (isSystem)
            {
                translations = GetTranslationsWithFallback(_systemTranslationSource, locale);
            }
            else
            {
                // The merged form dictionary is cached under the bare locale, apart from the
                // "{locale}_{source}" keys used per source. No lock is taken here, so two callers
                // that miss together may both build and store it.
                var cache = _getCache(locale);
                if (cache != null)
                {
                    translations = cache;
                }
                else
                {
                    var mainTranslations = GetTranslationsWithFallback(_translationSource, locale);
                    var systemTranslations = GetTranslationsWithFallback(_systemTranslationSource, locale);

                    var newTranslations = new Dictionary<string, string>();

                    // Override a system translation with a form translation where both exist
                    foreach (var kvp in systemTranslations)
                    {
                        if (mainTranslations.ContainsKey(kvp.Key))
                        {
                            newTranslations.Add(kvp.Key, mainTranslations[kvp.Key]);
                        }
                        else
                        {
                            newTranslations.Add(kvp.Key, systemTranslations[kvp.Key]);
                        }
                    }

                    // Carry across all additional form translations
                    foreach (var kvp in mainTranslations)
                    {
                        if (!newTranslations.ContainsKey(kvp.Key))
                        {
                            newTranslations.Add(kvp.Key, mainTranslations[kvp.Key]);
                        }
                    }

                    // Stored before returning, so later form lookups for this locale skip both
                    // source reads.
                    _setCache(locale, newTranslations);
                    translations = newTranslations;
                }
            }

            return translations;
        }

        /// <summary>
        /// Expects a JSON array of StaticItem and translates each Display. The input string comes
        /// back as is when it is empty, when no Display changed, or when parsing or translating
        /// throws, because the catch swallows every exception.
        /// </summary>
        public string TranslateStaticListItems(string fixedListItems, bool isSystem, string locale)
        {
            if (!string.IsNullOrEmpty(fixedListItems))
            {
                try
                {
                    var items = JsonConvert.DeserializeObject<List<StaticItem>>(fixedListItems);

                    var changed = false;
                    foreach (var item in items)
                    {
                        var translated = this.Translate(item.Display, isSystem, locale);
                        if (translated != item.Display)
                        {
                            changed = true;
                            item.Display = translated;
                        }
                    }

                    if (changed)
                    {
                        // Reserializing can change the text's formatting, so it is done only when
                        // a value actually changed.
                        fixedListItems = JsonConvert.SerializeObject(items);
                    }
                }
                catch
                {
                }
            }

            return fixedListItems;
        }

        /// <summary>
        /// Every lookup key has this form: SHA-256 over the UTF-8 bytes, Base64-encoded, so any
        /// input yields a 44-character string ending in "=". Encoding.GetBytes throws on null,
        /// which is why callers check for empty first.
        /// </summary>
        public static string GetHash(string value)
        {
            string result;
            using (SHA256Managed sha = new SHA256Managed())
            {
                result = Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(value)));
            }

            return result;
        }

        /// <summary>
        /// Null or empty text is returned unchanged. Text with no entry for its hash is also
        /// returned unchanged, so untranslated strings pass through as is.
        /// </summary>
        public string Translate(string key, bool isSystem, string locale)
        {
            if (!string.IsNullOrEmpty(key))
            {
                Dictionary<string, string> translations = this.GetTranslations(isSystem, locale);
                string hashkey = Translator.GetHash(key);
                // The initial value is discarded; TryGetValue always assigns the out value.
                string value = string.Empty;
                if (translations.TryGetValue(hashkey, out value))
                {
                    return value;
                }
            }

            return key;
        }

        /// <summary>
        /// A template is looked up by its key, not by its text, so the same text in two templates
        /// can translate differently. A key with no translation gives the value back.
        /// </summary>
        public string TranslateTemplate(string templateKey, string value, bool isSystem, string locale)
        {
            string translated;
            if (!string.IsNullOrEmpty(templateKey) && !string.IsNullOrEmpty(value)
                && this.GetTranslations(isSystem, locale).TryGetValue(Translator.GetHash(templateKey), out translated))
            {
                return translated;
            }

            return value;
        }

        public string TranslateGenericListItem(string jsonConfig, bool isSystem, string locale)
        {
            var isChanged = false;
            if (string.IsNullOrEmpty(jsonConfig))
            {
                return jsonConfig;
            }

            dynamic config = JsonConvert.DeserializeObject(jsonConfig);

            // The lambda captures isChanged, so its writes are seen by the check after both calls.
            // A missing path gives a null token and is skipped. A non-string value reads as null,
            // Translate returns that null, and the value stays untouched.
            Action<JToken> translateProperty = (targetProperty) =>
            {
                if (targetProperty != null && targetProperty is JValue)
                {
                    var jvalue = targetProperty as JValue;
                    var originalValue = jvalue.Value as string;
                    var newValue = this.Translate(originalValue, isSystem, locale);

                    if (newValue != originalValue)
                    {
                        jvalue.Value = newValue;
                        isChanged = true;
                    }
                }
            };

            // Only these two fixed paths are translated; all other properties in the settings are
            // left alone.
            JToken displayNameProperty = config.SelectToken("Property1.Template.Default.Template");
            translateProperty(displayNameProperty);

            JToken tooltipProperty = config.SelectToken("Property2.Template.Default.Template");
            translateProperty(tooltipProperty);

            if (isChanged)
            {
                jsonConfig = JsonConvert.SerializeObject(config);
            }

            return jsonConfig;
        }

        /// <summary>
        /// Expects a JSON array of column objects. Enumerating a JSON object yields JProperty
        /// items, so the loop stops at once and an object input comes back unchanged.
        /// </summary>
        public string TranslateSerializationGridColumns(string jsonConfig, bool isSystem, string locale)
        {
            var isChanged = false;
            if (string.IsNullOrEmpty(jsonConfig))
            {
                return jsonConfig;
            }

            dynamic config = JsonConvert.DeserializeObject(jsonConfig);

            if (config != null)
            {
                foreach (var column in config)
                {
                    if (column is JProperty)
                    {
                        break;
                    }

                    // Only a real JSON boolean true counts; a string such as "true" is not a bool
                    // and the column is skipped.
                    var visible = column.Visible?.Value as bool?;
                    if (visible.HasValue && visible.Value)
                    {
                        // Fall back to the column name when no display name is set
                        if (string.IsNullOrEmpty((string)column.DisplayName?.Value))
                        {
                            if (!string.IsNullOrEmpty((string)column.ColumnName?.Value))
                            {
                                column.DisplayName = new JValue((string)column.ColumnName.Value);
                            }
                        }

                        if (!string.IsNullOrEmpty((string)column.DisplayName?.Value))
                        {
                            var displayName = column.DisplayName.Value as string;
                            var translatedDisplayName = this.Translate(displayName, isSystem, locale);

                            if (translatedDisplayName != displayName)
                            {
                                column.DisplayName.Value = translatedDisplayName;
                                isChanged = true;
                            }
                        }
                    }
                }
            }

            if (isChanged)
            {
                jsonConfig = JsonConvert.SerializeObject(config);
            }

            return jsonConfig;
        }

        #region Private

        /// <summary>
        /// Example: locale "fr-FR", default "en-US", source Name "Forms" gives keys "fr-FR_Forms"
        /// and "en-US_Forms". The default dictionary is loaded first because the locale dictionary
        /// is built on top of it.
        /// </summary>
        private Dictionary<string, string> GetTranslationsWithFallback(ITranslationSource _source, string locale)
        {
            string cacheKey = $"{locale}_{_source.Name}";
            string fallbackCacheKey = $"{_defaultLocale}_{_source.Name}";
            var cache = _getCache(cacheKey);

            if (cache != null)
            {
                return cache;
            }

            var cacheLockDefault = _cacheLocks.GetOrAdd(fallbackCacheKey, _ => new object());
            // Read again inside the lock, so a thread that waited on it reuses what another thread
            // just stored instead of querying the source a second time.
            Dictionary<string, string> translationsDefault = _getCache(fallbackCacheKey);

            if (translationsDefault == null)
            {
                lock (cacheLockDefault)
                {
                    translationsDefault = _getCache(fallbackCacheKey);
                    if (translationsDefault == null)
                    {
                        // A null from the source becomes an empty dictionary. The cached value is
                        // then non-null, so later calls do not query the source again.
                        translationsDefault = _source.GetTranslations(_defaultLocale) ?? new Dictionary<string, string>();
                        _setCache(fallbackCacheKey, translationsDefault);
                    }
                }
            }

            // For the default locale, the default dictionary is the whole answer, and no second
            // cache entry is made.
            if (locale.Equals(_defaultLocale))
            {
                return translationsDefault;
            }

            var cacheLock = _cacheLocks.GetOrAdd(cacheKey, _ => new object());
            // Checked again because another thread may have stored this locale while the default
            // was loading.
            cache = _getCache(cacheKey);          
            if (cache != null)
            {
                return cache;
            }

            // Same double check as for the default, but using this locale's own lock, so different
            // locales build in parallel.
            lock (cacheLock)
            {
                cache = _getCache(cacheKey);
                if (cache != null)
                {
                    return cache;
                }

                var mainTranslations = _source.GetTranslations(locale) ?? new Dictionary<string, string>();
                var translations = new Dictionary<string, string>();

                // Locale values override default values for the same hash, and locale-only hashes
                // are then appended. Example: default {h1:"Name", h2:"Date"} with locale
                // {h1:"Nom", h3:"Extra"} gives {h1:"Nom", h2:"Date", h3:"Extra"}.
                foreach (var translation in translationsDefault)
                {
                    if (mainTranslations.ContainsKey(translation.Key))
                    {
                        translations.Add(translation.Key, mainTranslations[translation.Key]);
                    }
                    else
                    {
                        translations.Add(translation.Key, translationsDefault[translation.Key]);
                    }
                }

                foreach (var translation in mainTranslations)
                {
                    if (!translations.ContainsKey(translation.Key))
                    {
                        translations.Add(translation.Key, mainTranslations[translation.Key]);
                    }
                }

                _setCache(cacheKey, translations);
                return translations;
            }
        }

        #endregion Private
    }
}
