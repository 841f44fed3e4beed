/*
 * Returns the cached Angular template set for a requested language, building the shared template
 * cache on first use.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web.Http;
using SourceCode.BeltaTia.Helpers;
using SourceCode.BeltaTia.TemplateCaching;
using SourceCode.WebDesigner.Logging;
using Logger = SourceCode.WebDesigner.Logging.Logger;

#endregion

namespace SourceCode.BeltaTia.Controllers {
    public class TemplatesController:ApiController {
        /// <summary>
        /// Gets the templates.
        /// </summary>
        /// <param name="language">The language.</param>
        /// <returns>Dictionary.</returns>
        [HttpGet]
        [Route("api/templates/gettemplates")]
        [ActionName("GetTemplates")]
        [Description("Gets all angular templates")]
        public Dictionary<string, TemplateFileItem> GetTemplates(string language = null) {
            Dictionary<string, TemplateFileItem> templates = null;
            try {
                // Check that the language passed in exists in our structure, if not use 'en-US'
                if(string.IsNullOrEmpty(language)) {
                    language = "en-US";
                }

                // SupportedCultures is a semicolon-separated list matched case-insensitively. For
                // example, "fr-xx" missing from it falls back to en-US, while a match keeps
                // language in the casing the caller sent.
                var retArray = Utilities.SupportedCultures.Split(';');
                var foundLocale = retArray.Where(x => x.ToUpper() == language.ToUpper()).FirstOrDefault();
                if(string.IsNullOrEmpty(foundLocale)) {
                    language = "en-US";
                }

                // First see if templates are updated, if not re-generate the template cache
                if(!TemplateCacheGenerator.IsTemplatesUpdated) {
                    // The static IsTemplatesUpdated flag means the cache is built only while the
                    // flag is unset; later calls go straight to the lookup.
                    var templateCacheGenerator = new TemplateCacheGenerator();
                    templateCacheGenerator.EnsureTemplateCache();
                    TemplateCacheGenerator.IsTemplatesUpdated = true;
                }

                // The lookup uses the possibly replaced language; a failure here is caught below
                // like any earlier one.
                templates = TemplateCacheGenerator.TemplateCache[language];

            } catch(Exception ex) {
                // Failures are logged, not rethrown, so the client gets a null result instead of
                // an error.
                var logger = Logger.GetLogger();
                logger.LogException(ex, "Failed to load template cache", new SessionLogInfo(), "GetTemplates");
            }
            return templates;
        }
    }
}
