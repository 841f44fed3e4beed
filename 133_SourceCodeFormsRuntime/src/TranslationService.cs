/*
 * Translates forms and views in place into a requested locale, using one shared service instance
 * exposed by TranslationServiceManager. Init must run first: it stores the user and system enable
 * flags, refreshes the cache and creates the FormsStore that the lazy Translator and Languages
 * properties read from. Translate(Form) skips blocked forms and forms with no translations.
 * Otherwise it resolves the locale and rewrites controls, rule actions, expressions, parameters
 * and templates, then repeats the process for each view. The Translator keeps per-locale
 * dictionaries in _translationCache. RefreshCache empties that cache and drops the translator and
 * language list so the next access rebuilds them from the store.
 */
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Globalization;
using SourceCode.Forms.Client;
using SourceCode.Forms.Client.StyleEngine;
using SourceCode.Forms.Runtime.Extensions;
using SourceCode.Forms.Runtime.Eventing;
using SourceCode.Forms.Runtime.Helpers;
using SourceCode.Forms.Translation;
using Action = SourceCode.Forms.Runtime.Eventing.Action;
using SourceCode.Forms.Runtime.Expressions;
using System.Xml.XPath;
using System.Text.RegularExpressions;
using System.Diagnostics.CodeAnalysis;

namespace SourceCode.Forms.Runtime
{
    public static class TranslationServiceManager
    {
        /// <summary>
        /// Every caller shares this single instance, created in the static field initializer.
        /// </summary>
        public static TranslationService Instance { get { return _service; } }
        private static TranslationService _service = new TranslationService();
    }

    public class TranslationService
    {
        private readonly object _initialization = new object();

        private readonly string _fallbackLocale;

        internal FormsStore _store;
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
            // The fallback is used only when the store reports no default locale.
            _fallbackLocale = ConfigurationManager.AppSettings["Forms.Runtime.FallbackTranslationCulture"] ?? "en-US";

            // Entries are comma-separated, and IsBlocked uses each one as a regex pattern. A
            // missing setting gives an empty list, which blocks nothing.
            _blockedTranslations = (ConfigurationManager.AppSettings["Forms.Runtime.BlockedTranslations"] ?? string.Empty)
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            _blockedSystemTranslations = (ConfigurationManager.AppSettings["Forms.Runtime.BlockedSystemTranslations"] ?? string.Empty)
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();

            // Entries expire after CacheTimeout seconds. The supplied loader produces an empty
            // entry list, so locale dictionaries come only from what the translator adds.
            _translationCache = new Cache<string, Dictionary<string, string>>(TimeSpan.FromSeconds(Configuration.Settings.CacheTimeout)
                                                        , () => (new List<CacheEntry<string, Dictionary<string, string>>>()
                                                        )
                                                        , false);

            _ruleFilters = new RuleFilteringFunctions();
        }

        /// <summary>
        /// Called before each add, so an expired cache is refreshed before new locale values are
        /// stored in it.
        /// </summary>
        internal void EnsureTranslationCache()
        {
            if (_translationCache.IsExpired) _translationCache.Refresh();
        }

        /// <summary>
        /// Built on first access and reads _store, so Init must have run unless a translator was
        /// injected. Its delegates read and write the per-locale dictionaries in _translationCache.
        /// </summary>
        internal Translator Translator
        {
            get
            {
                if (_translator == null)
                {
                    string defaultLocale = _store.GetDefaultLocale();

                    if (string.IsNullOrEmpty(defaultLocale))
                        defaultLocale = _fallbackLocale;

                    _translator = new Translator(new DatabaseTranslationSource(_store, true), new DatabaseTranslationSource(_store, false),
                        defaultLocale,
                        (locale) =>
                        {
                            return _translationCache[locale];
                        },
                        (locale, values) =>
                        {
                            EnsureTranslationCache();
                            _translationCache.Add(locale, values);
                        });
                }
                return _translator;
            }
        }

        /// <summary>
        /// Loaded once from the store and kept until RefreshCache clears it.
        /// </summary>
        internal List<string> Languages
        {
            get
            {
                if (_languages == null)
                {
                    _languages = _store.GetTranslationLanguages();
                }

                return _languages;
            }
        }

        /// <summary>
        /// Must be called before using this service to ensure the service is fully
        /// populated with values and settings.
        /// </summary>
        /// <param name="userTranslationEnabled"></param>
        /// <param name="systemTranslationEnabled"></param>
        public void Init(bool userTranslationEnabled, bool systemTranslationEnabled)
        {
            // Double-checked locking: the outer check avoids taking the lock after loading, and
            // the inner check stops two threads from both initializing. Once the service is
            // loaded, later calls with different flags change nothing, so only RefreshCache can
            // update the flags.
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

        public bool IsLoaded()
        {
            return _isLoaded;
        }

        /// <summary>
        /// The injected values are assigned before Init and are assigned even when the service is
        /// already loaded. A non-null translator and language list mean those lazy properties never
        /// query the store.
        /// </summary>
        internal void Init(Translator translator, bool userTranslationEnabled, bool systemTranslationEnabled, List<string> userBlockList, List<string> systemBlockList, List<string> languages)
        {
            _translator = translator;
            _blockedSystemTranslations = systemBlockList;
            _blockedTranslations = userBlockList;
            _languages = languages;

            Init(userTranslationEnabled, systemTranslationEnabled);
        }

        /// <summary>
        /// The store is kept. The translator and language list are rebuilt lazily from it on next
        /// use, with the new flags.
        /// </summary>
        public void RefreshCache(bool userEnabled, bool systemEnabled)
        {
            _translationCache.Refresh();

            _translator = null;
            _languages = null;

            _userEnabled = userEnabled;
            _systemEnabled = systemEnabled;
        }

        internal void Translate(Form form, string locale)
        {
            // A blocked form, or one without translations, is itself skipped, but its views are
            // still visited below.
            if (!IsBlocked(form.Name, form.IsSystem) && HasTranslations(form))
            {
                var resolvedLocale = ResolveLocale(locale, form.IsSystem);
                // The conditional operator binds more loosely than &&, so system forms depend only
                // on the system flag, while user forms need both the user flag and
                // AllowTranslations.
                if (form.IsSystem ? _systemEnabled : _userEnabled && form.AllowTranslations)
                {
                    TranslateControls(form, form.IsSystem, resolvedLocale);
                    TranslateStates(form.States, form.IsSystem, resolvedLocale);
                    TranslateExpressions(form.Expressions, form.IsSystem, resolvedLocale);
                    TranslateParameters(form.Parameters, form.IsSystem, resolvedLocale);
                    TranslateTemplates(form.Translations, form.IsSystem, resolvedLocale);
                }
            }

            // Each view receives the original locale and resolves it for itself.
            foreach (var view in form.Views)
                Translate(view, locale);
        }

        internal void Translate(View view, string locale)
        {
            if (!IsBlocked(view.Name, view.IsSystem) && HasTranslations(view))
            {
                var resolvedLocale = ResolveLocale(locale, view.IsSystem);
                if ((view.IsSystem ? _systemEnabled : (_userEnabled && view.AllowTranslations)))
                {
                    TranslateControls(view, view.IsSystem, resolvedLocale);
                    TranslateStates(view.States, view.IsSystem, resolvedLocale);
                    TranslateExpressions(view.Expressions, view.IsSystem, resolvedLocale);
                    TranslateParameters(view.Parameters, view.IsSystem, resolvedLocale);
                    TranslateTemplates(view.Translations, view.IsSystem, resolvedLocale);
                }
            }
        }

        /// <summary>
        /// GetCultureInfo throws for a culture name it does not know. As an example, "fr-CA" for a
        /// user form returns "fr-CA" if that language exists. Otherwise it returns "fr-FR" if that
        /// exists, then the first language starting with "fr-" such as "fr-BE", and finally
        /// "fr-FR". A system form always gets the specific culture of the two-letter code, here
        /// "fr-FR".
        /// </summary>
        private string ResolveLocale(string locale, bool isSystem)
        {
            string languageFamilyCode = System.Globalization.CultureInfo.GetCultureInfo(locale).TwoLetterISOLanguageName;
            string updatedLocale;

            //Admin translations are based on two-letter language code (i.e. neutral cultures in .NET), and not specific cultures
            if (isSystem)
            {
                updatedLocale = GetSpecificLocale(languageFamilyCode);
                return updatedLocale;
            }

            //user translations require some additional casing, language-family resolution before returning
            if (!CultureInfo.GetCultureInfo(locale).IsNeutralCulture)
            {
                //if the language exists in the available translations, that's our best outcome, otherwise progress
                if (Languages.Contains(locale))
                {
                    return locale;
                }
            }

            // For a specific culture this returns the same name and repeats the check above. For a
            // neutral one such as "de" it tries "de-DE".
            updatedLocale = GetSpecificLocale(locale);
            if (Languages.Contains(updatedLocale))
                return updatedLocale;

            updatedLocale = GetSpecificLocale(languageFamilyCode);
            if (Languages.Contains(updatedLocale))
                return updatedLocale;

            // The prefix match is case-insensitive, and the first match in the language list wins.
            string resolvedLocale = Languages.FirstOrDefault(l => l.StartsWith($"{languageFamilyCode}-", StringComparison.InvariantCultureIgnoreCase));

            return resolvedLocale ?? updatedLocale;
        }

        /// <summary>
        /// Turns a neutral culture into its default specific culture, for example "de" into
        /// "de-DE". Specific cultures pass through unchanged.
        /// </summary>
        private string GetSpecificLocale(string locale)
        {
            if (System.Globalization.CultureInfo.GetCultureInfo(locale).IsNeutralCulture)
                return System.Globalization.CultureInfo.CreateSpecificCulture(locale).Name;

            return locale;
        }

        private void TranslateActionParameters(bool isSystem, string locale, Action handlerAction)
        {
            // These two checks exclude the whole action, so none of its parameters are translated.
            if (_ruleFilters.IsNonTranslatableSmartObject(handlerAction) || _ruleFilters.IsNavigateAction(handlerAction))
                return;

            foreach (var actionParam in handlerAction.Parameters)
            {
                // The delegate gives the control's translatable property IDs in lowercase, or an
                // empty list when the control type has none, which makes the control-property
                // filter skip the mapping.
                if (!_ruleFilters.IsNonTranslatableControlPropertyMapping(actionParam, (Control x) => GetTranslatableProperties(x)?.Keys.Select((k) => k.ToLowerInvariant()).ToList() ?? new List<string>())
                    && !_ruleFilters.IsNonTranslatableShowMessageTarget(actionParam)
                    && !_ruleFilters.IsNonTranslatableControlMethodTarget(actionParam)
                    && !_ruleFilters.IsNonTranslatablePanelPropertyTarget(actionParam)
                    && !_ruleFilters.IsNonTranslatableTarget(actionParam))
                {
                    // A value starting with "<Source " is XML markup. It is wrapped in a root
                    // element because it may hold several sibling elements.
                    if (actionParam.SourceValue?.StartsWith("<Source ") == true)
                    {
                        XDocument doc = XDocument.Parse(string.Format("<Wrapper>{0}</Wrapper>", actionParam.SourceValue));
                        var text = "";
                        var elements = doc.Descendants("Source");


                        // A single Source element has its text translated and keeps its markup in
                        // the stored value.
                        if (elements.Count() == 1)
                        {
                            var element = elements.FirstOrDefault();
                            element.Value = Translator.Translate(element.Value, isSystem, locale);
                            text = element.ToString();

                            actionParam.SourceValue = text;
                        }
                        else if (elements.All(c => c.Attributes().All(a => a.Value == "Value")))
                        {
                            foreach (var ele in elements)
                            {
                                text += string.IsNullOrEmpty(ele.Value) ? "\n" : ele.Value;
                            }

                            actionParam.SourceValue = XmlHelper.XmlEncode(Translator.Translate(text, isSystem, locale));
                        }
                    }
                    else
                    {
                        // A null value becomes an empty string. The result is re-encoded only if
                        // decoding changed the text, e.g. "a &amp; b" is translated as "a & b" and
                        // then stored encoded again.
                        var encodedValue = actionParam.SourceValue ?? string.Empty;
                        var decodedValue = XmlHelper.XmlDecode(actionParam.SourceValue) ?? string.Empty;

                        actionParam.SourceValue = Translator.Translate(decodedValue, isSystem, locale);
                        if (decodedValue != encodedValue)
                        {
                            actionParam.SourceValue = XmlHelper.XmlEncode(actionParam.SourceValue);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the Heading of shown messages and prompts, and the Heading and Message of popups,
        /// are translated. Empty values are skipped.
        /// </summary>
        private void TranslateActionProperties(bool isSystem, string locale, Action action)
        {
            // Translate the message properties found on action types that support it.
            if (action.ActionType == ActionType.ShowMessage || action.ActionType == ActionType.Prompt)
            {
                var titleProp = action.Properties.Get("Heading");

                if (titleProp != null && !string.IsNullOrEmpty(titleProp.Value))
                {
                    titleProp.Value = Translator.Translate(titleProp.Value, isSystem, locale);
                }
            }
            else if (action.ActionType == ActionType.Popup)
            {
                var titleProp = action.Properties.Get("Heading");

                if (titleProp != null && !string.IsNullOrEmpty(titleProp.Value))
                {
                    titleProp.Value = Translator.Translate(titleProp.Value, isSystem, locale);
                }

                var msgProp = action.Properties.Get("Message");

                if (msgProp != null && !string.IsNullOrEmpty(msgProp.Value))
                {
                    msgProp.Value = Translator.Translate(msgProp.Value, isSystem, locale);
                }
            }
        }

        /// <summary>
        /// Returns null when the control has no type or no property list. Keys are property IDs,
        /// and only properties whose "translatable" value converts to true are included.
        /// </summary>
        private Dictionary<string, string> GetTranslatableProperties(Control control)
        {
            return control.ControlType?.ControlTypeProperties?.Where(ctp => Convert.ToBoolean(ctp.Values["translatable"])).ToDictionary(ctp => ctp.ID, ctp => ctp.Value);
        }

        private static bool HasTranslations(Form form)
        {
            // System forms always count as translatable. User forms need at least one stored
            // translation.
            return form.IsSystem || form.Translations.Count > 0;
        }

        private static bool HasTranslations(View view)
        {
            return view.IsSystem || view.Translations.Count > 0;
        }

        /// <summary>
        /// An unnamed item counts as blocked. Regex.IsMatch is unanchored, so a pattern "Test"
        /// blocks "MyTestForm" as well.
        /// </summary>
        private bool IsBlocked(string name, bool isSystem)
        {
            if (string.IsNullOrEmpty(name))
                return true;

            var blockedList = isSystem ? _blockedSystemTranslations : _blockedTranslations;
            if (blockedList == null)
                return false;

            return blockedList.Any(r => Regex.IsMatch(name, r));
        }

        /// <summary>
        /// The three list-style property names use dedicated translator methods, whatever the
        /// control type says. Any other property is translated only when its lowercased name is
        /// among the type's translatable IDs.
        /// </summary>
        private void TranslateControls(IControlContainer container, bool isSystem, string locale)
        {
            foreach (var control in container.Controls)
            {
                var propMap = GetTranslatableProperties(control);

                var translatableProperty = propMap?.Select((KeyValuePair<string, string> t) => t.Key.ToLowerInvariant()).ToList();

                foreach (var p in control.Properties)
                {
                    if (p.Name == "FixedListItems")
                    {
                        p.Value = Translator.TranslateStaticListItems(p.Value, isSystem, locale);
                    }
                    else if (p.Name == "JSONConfig")
                    {
                        p.Value = Translator.TranslateGenericListItem(p.Value, isSystem, locale);
                    }
                    else if (p.Name == "SmartObjectColumnsConfig")
                    {
                        p.Value = Translator.TranslateSerializationGridColumns(p.Value, isSystem, locale);
                    }
                    else if (propMap != null && translatableProperty.Contains(p.Name.ToLowerInvariant()))
                    {
                        p.Value = Translator.Translate(p.Value, isSystem, locale);
                        // remove the property name from the dictionary to avoid dual translatation.
                        propMap.Remove(p.Name.ToLowerInvariant());
                    }
                }
            }
        }


        private void TranslateExpressions(ControlExpressionCollection expressions, bool isSystem, string locale)
        {
            // Each expression gets two delegates, one for plain text and one for templates keyed
            // by the expression's source template ID.
            foreach (var expression in expressions)
                expression.Translate((value) => Translator.Translate(value, isSystem, locale), (value) => Translator.TranslateTemplate(expression.GetSourceTemplateId(), value, isSystem, locale));
        }

        private void TranslateFilters(bool isSystem, string locale, Action handlerAction)
        {
            // The filter is XML. Only Item elements with SourceType Value and non-empty text are
            // translated, and the document is saved back without formatting.
            var filter = handlerAction.Properties["Filter"];
            if (filter != null)
            {
                var f = XDocument.Parse(filter);

                foreach (var item in f.XPathSelectElements("//Item[@SourceType='Value' and text() != '']"))
                {
                    item.Value = Translator.Translate(item.Value, isSystem, locale);
                }

                handlerAction.Properties["Filter"] = f.ToString(SaveOptions.DisableFormatting);
            }
        }
        private void TranslateOutputMappings(bool isSystem, string locale, Action handlerAction)
        {
            // Only literal-value result mappings are changed. They are decoded before translation
            // and always re-encoded afterwards.
            foreach (var map in handlerAction.Results)
            {
                if (map.SourceType == MappingSourceType.Value)
                {
                    map.SourceValue = XmlHelper.XmlEncode(Translator.Translate(XmlHelper.XmlDecode(map.SourceValue), isSystem, locale));
                }
            }
        }

        private void TranslateParameters(FormParameterCollection parameters, bool isSystem, string locale)
        {
            // This setting lives on the translator, so it applies to every form and view.
            if (!Translator.TranslateParameters) // skip if form parameter translation is disabled in settings.
            {
                return;
            }

            // Only Text parameters have their default value translated.
            foreach (var parameter in parameters)
            {
                if (parameter.DataType == ParameterDataType.Text)
                    parameter.DefaultValue = Translator.Translate(parameter.DefaultValue, isSystem, locale);
            }
        }

        private void TranslateParameters(ViewParameterCollection parameters, bool isSystem, string locale)
        {
            // Same rule as the form overload, applied to view parameters.
            if (!Translator.TranslateParameters) // skip if form parameter translation is disabled in settings.
            {
                return;
            }

            foreach (var parameter in parameters)
            {
                if (parameter.DataType == ParameterDataType.Text)
                    parameter.DefaultValue = Translator.Translate(parameter.DefaultValue, isSystem, locale);
            }
        }

        private void TranslateStates(StateCollection states, bool isSystem, string locale)
        {
            // Each user action found is translated in place by four passes: parameters, message
            // properties, filters and output mappings.
            states.FindUserActions((action) =>
            {
                TranslateActionParameters(isSystem, locale, action);
                TranslateActionProperties(isSystem, locale, action);
                TranslateFilters(isSystem, locale, action);
                TranslateOutputMappings(isSystem, locale, action);

                return false;
            }, null);
        }

        private void TranslateTemplates(TranslationCollection translations, bool isSystem, string locale)
        {
            // Templates with an empty value are skipped. The description is translated, under the
            // key plus "_TemplateDescription", only when the value itself changed.
            foreach (var translation in translations.Where(t => !string.IsNullOrEmpty(t.TemplateValue)))
            {
                var translated = Translator.TranslateTemplate(translation.Key, translation.TemplateValue, isSystem, locale);
                if (translated != translation.TemplateValue)
                {
                    translation.TemplateValue = translated;
                    translation.TemplateDescription = Translator.TranslateTemplate(translation.Key + "_TemplateDescription", translation.TemplateDescription, isSystem, locale);
                }
            }
        }
    }
}
