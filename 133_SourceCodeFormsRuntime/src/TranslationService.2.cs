/*
 * Translates the text of forms and their views in place for a requested locale. It uses a lazily
 * built Translator backed by database translation sources and a per-locale cache. Init must run
 * before translation, since it creates the store that the Translator and the language list read
 * from. Translate walks a form's controls, rule states, expressions and parameters, then each of
 * its views. Block lists, the presence of translations and the user and system enable flags decide
 * what gets changed. RefreshCache drops the translator and the language list so they rebuild on
 * next use.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Xml.XPath;
using SourceCode.Forms.Runtime.Eventing;
using SourceCode.Forms.Translation;
using Action = SourceCode.Forms.Runtime.Eventing.Action;

namespace SourceCode.Forms.Runtime
{
    /// <summary>
    /// Exposes one shared TranslationService, created with the static field when the class is first
    /// used.
    /// </summary>
    public static class TranslationServiceManager
    {
        public static TranslationService Instance => _service;

        private static TranslationService _service = new TranslationService();
    }

    public class TranslationService
    {
        /// <summary>
        /// Lock object that lets only one thread at a time run Init's setup.
        /// </summary>
        private readonly object _initialization = new object();
        /// <summary>
        /// Used as the default locale when the store reports none.
        /// </summary>
        private readonly string _fallbackLocale;
        private FormsStore _store;
        private readonly Cache<string, Dictionary<string, string>> _translationCache;
        private bool _systemEnabled;
        private Translator _translator;
        private bool _userEnabled;
        private bool _isLoaded;
        private RuleFilteringFunctions _ruleFilters;
        private List<string> _blockedTranslations;
        private List<string> _blockedSystemTranslations;
        private List<string> _languages;

        public TranslationService()
        {
            // "en-US" is the fallback when the setting is absent.
            _fallbackLocale = ConfigurationManager.AppSettings["Forms.Runtime.FallbackTranslationCulture"] ?? "en-US";
            // Each comma-separated entry is a regular expression that IsBlocked matches against
            // names. Empty entries are dropped, so an absent setting gives an empty list.
            _blockedTranslations = (ConfigurationManager.AppSettings["Forms.Runtime.BlockedTranslations"] ?? string.Empty)
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .ToList();
            _blockedSystemTranslations = (ConfigurationManager.AppSettings["Forms.Runtime.BlockedSystemTranslations"] ?? string.Empty)
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .ToList();

            // Entries expire after the configured cache timeout. The supplied delegate yields an
            // empty entry list.
            _translationCache = new Cache<string, Dictionary<string, string>>(
                                                    TimeSpan.FromSeconds(Configuration.Settings.CacheTimeout),
                                                    () => new List<CacheEntry<string, Dictionary<string, string>>>());

            _ruleFilters = new RuleFilteringFunctions();
        }

        /// <summary>
        /// Refreshes the cache only after it has expired. The Translator's store callback calls
        /// this before adding a locale's values.
        /// </summary>
        internal void EnsureTranslationCache()
        {
            if (_translationCache.IsExpired)
            {
                _translationCache.Refresh();
            }
        }

        internal Translator Translator
        {
            get
            {
                // Built on first use from _store, so Init must have run first. The default locale
                // comes from the store, or from the fallback when the store's value is null or
                // empty.
                if (_translator == null)
                {
                    string defaultLocale = _store.GetDefaultLocale();
                    defaultLocale = !string.IsNullOrEmpty(defaultLocale) ? defaultLocale : _fallbackLocale;

                    // The two sources differ only in their boolean flag. The lookup delegate reads
                    // a locale's cached dictionary, and the store delegate refreshes an expired
                    // cache before adding.
                    _translator = new Translator(new DatabaseTranslationSource(_store, true), new DatabaseTranslationSource(_store, false), defaultLocale,
                                                 locale => _translationCache[locale],
                                                 (locale, values) =>
                                                 {
                                                     EnsureTranslationCache();
                                                     _translationCache.Add(locale, values);
                                                 });
                }
                return _translator;
            }
        }

        internal List<string> Languages
        {
            get
            {
                // Read once from the store and kept until RefreshCache clears it.
                if (_languages == null)
                {
                    _languages = _store.GetTranslationLanguages();
                }

                return _languages;
            }
        }

        public void Init(bool systemTranslationEnabled, bool userTranslationEnabled)
        {
            // Double-checked locking: the outer test skips the lock once loading is done, and the
            // inner test stops racing threads from both creating a store. Flags passed to later
            // calls are ignored; RefreshCache changes them.
            if (!_isLoaded)
            {
                lock (_initialization)
                {
                    if (!_isLoaded)
                    {
                        _systemEnabled = systemTranslationEnabled;
                        _userEnabled = userTranslationEnabled;
                        _translationCache.Refresh();
                        _store = new FormsStore(Configuration.Settings.Data.ConnectionString, Configuration.Settings.Data.CommandTimeout);
                        _isLoaded = true;
                    }
                }
            }
        }

        public bool IsLoaded() => _isLoaded;

        /// <summary>
        /// Injects the translator, block lists and languages. Translator and Languages only load
        /// when their fields are null, so these values replace the store's. If the service is
        /// already loaded, the enable flags passed here are not applied.
        /// </summary>
        internal void Init(Translator translator,
                           bool systemTranslationEnabled, bool userTranslationEnabled,
                           List<string> userBlockList, List<string> systemBlockList,
                           List<string> languages)
        {
            _translator = translator;
            _blockedSystemTranslations = systemBlockList;
            _blockedTranslations = userBlockList;
            _languages = languages;
            Init(systemTranslationEnabled, userTranslationEnabled);
        }

        /// <summary>
        /// Leaves _isLoaded and the store as they are. The translator and the language list rebuild
        /// lazily on next access.
        /// </summary>
        public void RefreshCache(bool userEnabled, bool systemEnabled)
        {
            _translationCache.Refresh();
            _translator = null;
            _languages = null;
            _userEnabled = userEnabled;
            _systemEnabled = systemEnabled;
        }

        /// <summary>
        /// Form content is translated only when its name isn't blocked, it has translations (system
        /// forms always count), and either user translation is on or it is a system form with
        /// system translation on. Views are always visited, and each applies its own checks.
        /// </summary>
        internal void Translate(Form form, string locale)
        {
            if (!IsBlocked(form.Name, form.IsSystem) && HasTranslations(form))
            {
                string internalLocale = ResolveLocale(locale, form.IsSystem);
                if (_userEnabled || (_systemEnabled && form.IsSystem))
                {
                    TranslateControls(form, form.IsSystem, internalLocale);
                    TranslateStates(form.States, form.IsSystem, internalLocale);
                    TranslateExpressions(form.Expressions, form.IsSystem, internalLocale);
                    TranslateParameters(form.Parameters, form.IsSystem, internalLocale);
                }
            }

            foreach (var view in form.Views)
            {
                Translate(view, locale);
            }
        }

        internal void Translate(View view, string locale)
        {
            if (!IsBlocked(view.Name, view.IsSystem) && HasTranslations(view))
            {
                string internalLocale = ResolveLocale(locale, view.IsSystem);
                if (_userEnabled || (_systemEnabled && view.IsSystem))
                {
                    TranslateControls(view, view.IsSystem, internalLocale);
                    TranslateStates(view.States, view.IsSystem, internalLocale);
                    TranslateExpressions(view.Expressions, view.IsSystem, internalLocale);
                    TranslateParameters(view.Parameters, view.IsSystem, internalLocale);
                }
            }
        }

        /// <summary>
        /// Chooses the locale whose translations are used. System items get the specific culture of
        /// their language family. User items try these in order: the locale itself if it is
        /// specific and listed, then its specific culture, then the family's specific culture, then
        /// the first listed locale starting with the family and a dash. Example: "fr-CA" with only
        /// "fr-BE" listed misses on "fr-CA" and "fr-FR", then matches "fr-BE". If nothing matches,
        /// the family's specific culture is returned unlisted.
        /// </summary>
        private string ResolveLocale(string locale, bool isSystem)
        {
            string family = CultureInfo.GetCultureInfo(locale).TwoLetterISOLanguageName;

            if (isSystem)
            {
                return GetSpecificLocale(family);
            }

            if (CultureInfo.GetCultureInfo(locale).IsNeutralCulture == false && Languages.Contains(locale))
            {
                return locale;
            }            

            var culture = GetSpecificLocale(locale);
            if (Languages.Contains(culture))
            {
                return culture;
            }

            culture = GetSpecificLocale(family);
            if (Languages.Contains(culture))
            {
                return culture;
            }

            string match = Languages.FirstOrDefault(l => l.StartsWith(string.Format("{0}-", family), StringComparison.InvariantCultureIgnoreCase));
            if (match != null)
            {
                return match;
            }

            return culture;
        }

        /// <summary>
        /// Neutral cultures such as "fr" become their default specific culture, here "fr-FR".
        /// Specific cultures are returned unchanged.
        /// </summary>
        private string GetSpecificLocale(string locale)
        {
            return CultureInfo.GetCultureInfo(locale).IsNeutralCulture ? CultureInfo.CreateSpecificCulture(locale).Name : locale;
        }

        /// <summary>
        /// Fixed-list SmartObject calls and navigation actions are skipped entirely. Otherwise each
        /// parameter mapping that passes all five filters has its source value translated.
        /// </summary>
        private void TranslateActionParameters(bool isSystem, string locale, SourceCode.Forms.Runtime.Eventing.Action handlerAction)
        {
            if (_ruleFilters.IsNonTranslatableSmartObject(handlerAction)
                || _ruleFilters.IsNavigateAction(handlerAction))
            {
                return;
            }

            foreach (Mapping actionParam in handlerAction.Parameters)
            {
                // The control-property filter gets the control's translatable property IDs in
                // lower case, or an empty list when the control has none.
                if (!_ruleFilters.IsNonTranslatableControlPropertyMapping(actionParam, x => GetTranslatableProperties(x)?.Keys.Select(k => k.ToLowerInvariant()).ToList() ?? new List<string>())
                    && !_ruleFilters.IsNonTranslatableShowMessageTarget(actionParam)
                    && !_ruleFilters.IsNonTranslatablePanelPropertyTarget(actionParam)
                    && !_ruleFilters.IsNonTranslatableControlMethodTarget(actionParam)
                    && !_ruleFilters.IsNonTranslatableTarget(actionParam))
                {
                    // A value starting with a Source element is XML. Its text is translated, and
                    // the value replaced by the element's markup, only when exactly one Source
                    // element exists. In every case the plain-text translation below is skipped.
                    if (actionParam.SourceValue?.StartsWith("<Source ") ?? false)
                    {
                        // Wrap the xml in a root element so that it can be properly loaded
                        var xmlDoc = XDocument.Parse($"<Wrapper>{actionParam.SourceValue}</Wrapper>");
                        string innerValue = "";
                        var nodes = xmlDoc.Descendants("Source");
                        if (nodes.Count() == 1)
                        {
                            foreach (var node in nodes)
                            {
                                // node.ToString keeps the element markup and its attributes around
                                // the translated text.
                                node.Value = Translator.Translate(node.Value, isSystem, locale);
                                innerValue += node.ToString();
                            }
                            actionParam.SourceValue = innerValue;
                        }
                        continue;
                    }

                    actionParam.SourceValue = Translator.Translate(actionParam.SourceValue, isSystem, locale);
                }
            }
        }

        /// <summary>
        /// Only the Heading of show-form and submit-form actions, and the Heading and Message of
        /// notifications, are translated. Missing or empty properties are left alone.
        /// </summary>
        private void TranslateActionProperties(bool isSystem, string locale, SourceCode.Forms.Runtime.Eventing.Action action)
        {

            if (action.ActionType == ActionType.ShowForm || action.ActionType == ActionType.SubmitForm)
            {
                var heading = action.Properties.Get("Heading");
                if (heading != null && !string.IsNullOrEmpty(heading.Value))
                {
                    heading.Value = Translator.Translate(heading.Value, isSystem, locale);
                }
            }
            else if (action.ActionType == ActionType.ShowNotification)
            {
                var heading = action.Properties.Get("Heading");
                if (heading != null && !string.IsNullOrEmpty(heading.Value))
                {
                    heading.Value = Translator.Translate(heading.Value, isSystem, locale);
                }

                var message = action.Properties.Get("Message");
                if (message != null && !string.IsNullOrEmpty(message.Value))
                {
                    message.Value = Translator.Translate(message.Value, isSystem, locale);
                }
            }
        }

        /// <summary>
        /// System forms count as having translations even when none are attached.
        /// </summary>
        private static bool HasTranslations(Form form) => form.IsSystem || form.Translations.Count > 0;

        private static bool HasTranslations(View view) => view.IsSystem || view.Translations.Count > 0;

        /// <summary>
        /// A null or empty name counts as blocked. Otherwise the name is blocked if any pattern in
        /// the system or user list matches anywhere in it; for example, "^Test" blocks "TestForm".
        /// </summary>
        private bool IsBlocked(string name, bool isSystem)
        {
            if (String.IsNullOrEmpty(name))
            {
                return true;
            }

            var blockedNames = isSystem ? _blockedSystemTranslations : _blockedTranslations;
            if (blockedNames == null)
            {
                return false;
            }

            return blockedNames.Any(r => Regex.IsMatch(name, r));
        }

        private void TranslateControls(IControlContainer container, bool isSystem, string locale)
        {
            foreach (Control control in container.Controls)
            {
                // translatable maps each property ID to its default value. cacheKeys is a
                // lowercased snapshot of those IDs, so removals below don't change the first-pass
                // check.
                var translatable = GetTranslatableProperties(control);
                var cacheKeys = translatable?.Select(t => t.Key.ToLowerInvariant())
                                            .ToList();

                // First pass; translate the properties we know it has from the ToolboxControlTypeProperty translatable property
                foreach (Property property in control.Properties)
                {
                    // These three structured properties use dedicated translators whether or not
                    // they are flagged translatable.
                    if (property.Name == "FixedListItems")
                    {
                        property.Value = Translator.TranslateStaticListItems(property.Value, isSystem, locale);
                    }
                    else  if (property.Name == "JSONConfig")
                    {
                        property.Value = Translator.TranslateGenericListItem(property.Value, isSystem, locale);
                    }
                    else if (property.Name == "SmartObjectColumnsConfig")
                    {
                        property.Value = Translator.TranslateSerializationGridColumns(property.Value, isSystem, locale);
                    }
                    else if (translatable != null && cacheKeys.Contains(property.Name.ToLowerInvariant()))
                    {
                        property.Value = Translator.Translate(property.Value, isSystem, locale);
                        // An entry is removed only when its key equals the lowercased property
                        // name exactly. Any leftover entry is still skipped in the second pass,
                        // because the control has that property.
                        translatable.Remove(property.Name.ToLowerInvariant());
                    }
                }

                // Second pass; attempt a translation of the remaining, unclaimed translatable properties known but not on the control
                // These generally are dynamically determined (i.e in client-side javascript) so we have no way of knowing which properties will be related to translations on the client side.
                if (translatable?.Count > 0)
                {
                    // Each remaining translatable property that the control lacks and whose
                    // default value is not empty is added with its translated default.
                    foreach (KeyValuePair<string, string> ctp in translatable)
                    {
                        if (!control.Properties.Contains(ctp.Key) && !string.IsNullOrEmpty(ctp.Value))
                        {
                            control.Properties.Add(ctp.Key, Translator.Translate(ctp.Value, isSystem, locale));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the control type's properties flagged translatable, keyed by ID, with their
        /// default values. Returns null when the control has no type or no property list. A null
        /// flag converts to false.
        /// </summary>
        private Dictionary<string, string> GetTranslatableProperties(Control control)
        {
            var controlType = control.ControlType;

            if (controlType == null)
                return null;

            var properties = controlType.ControlTypeProperties;

            if (properties == null)
                return null;

            var translatableProperties = properties.Where(ctp => Convert.ToBoolean(ctp.Values["translatable"]));

            if (translatableProperties == null)
                return null;

            return translatableProperties.ToDictionary(ctp => ctp.ID, ctp => ctp.Value);
        }

        private void TranslateExpressions(ControlExpressionCollection expressions, bool isSystem, string locale)
        {
            foreach (ControlExpression expression in expressions)
            {
                // Each expression receives a callback that translates with this item's system flag
                // and locale.
                expression.Translate(value => Translator.Translate(value, isSystem, locale));
            }
        }

        /// <summary>
        /// The Filter property holds XML. Only Item elements with SourceType Value and non-empty
        /// text are translated, and the document is written back unformatted. A null filter leaves
        /// the action unchanged.
        /// </summary>
        private void TranslateFilters(bool isSystem, string locale, SourceCode.Forms.Runtime.Eventing.Action handlerAction)
        {
            string filterXml = handlerAction.Properties["Filter"];
            if (filterXml != null)
            {
                var filterDoc = XDocument.Parse(filterXml);
                foreach (var text in filterDoc.XPathSelectElements("//Item[@SourceType='Value' and text() != '']"))
                {
                    text.Value = Translator.Translate(text.Value, isSystem, locale);
                }

                handlerAction.Properties["Filter"] = filterDoc.ToString(SaveOptions.DisableFormatting);
            }
        }

        private void TranslateOutputMappings(bool isSystem, string locale, SourceCode.Forms.Runtime.Eventing.Action handlerAction)
        {
            foreach (Mapping outputMapping in handlerAction.Results)
            {
                // Only result mappings whose source is literal text are translated.
                if (outputMapping.SourceType == MappingSourceType.Text)
                {
                    outputMapping.SourceValue = Translator.Translate(outputMapping.SourceValue, isSystem, locale);
                }
            }
        }

        private void TranslateParameters(FormParameterCollection parameters, bool isSystem, string locale)
        {
            // Skipped when the Translator has parameter translation turned off. Only text
            // parameters have their default value translated.
            if (!Translator.TranslateParameters)
            {
                return;
            }

            foreach (FormParameter parameter in parameters)
            {
                if (parameter.DataType == ParameterDataType.Text)
                {
                    parameter.DefaultValue = Translator.Translate(parameter.DefaultValue, isSystem, locale);
                }
            }
        }

        private void TranslateParameters(ViewParameterCollection parameters, bool isSystem, string locale)
        {
            // Same rule as for form parameters: text defaults only, and only when parameter
            // translation is on.
            if (!Translator.TranslateParameters)
            {
                return;
            }

            foreach (ViewParameter parameter in parameters)
            {
                if (parameter.DataType == ParameterDataType.Text)
                {
                    parameter.DefaultValue = Translator.Translate(parameter.DefaultValue, isSystem, locale);
                }
            }
        }

        /// <summary>
        /// Runs all four action translators on every user action in the states. The callback
        /// returns false so the search never stops early.
        /// </summary>
        private void TranslateStates(StateCollection states, bool isSystem, string locale)
        {
            states.FindUserActions(action =>
                {
                    TranslateActionParameters(isSystem, locale, action);
                    TranslateActionProperties(isSystem, locale, action);
                    TranslateFilters(isSystem, locale, action);
                    TranslateOutputMappings(isSystem, locale, action);

                    // Returning false to get all the actions
                    return false;
                });
        }
    }
}
