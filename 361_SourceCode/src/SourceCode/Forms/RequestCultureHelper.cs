/*
 * Sets a thread's formatting culture and UI culture for a request through ICultureWrapper;
 * ThreadWrapper applies it to a Thread. A non-empty override culture wins. Otherwise a designer
 * request with designer translations off gets an en-US UI culture. Otherwise the browser's first
 * language may set the UI culture. A neutral current culture is replaced by its specific form.
 */
using System;
using System.Globalization;
using SourceCode.Forms.Client;
using System.Threading;

namespace SourceCode.Forms
{
    public static class RequestCultureHelper
    {
        /// <summary>
        /// The override check comes before the designer check, so an override still sets the
        /// formatting culture on designer requests.
        /// </summary>
        public static void SetCultureFromRequestLanguage(ICultureWrapper wrapper, string overrideCulture, string[] userLanguages, bool isDesigner)
        {
            if (!string.IsNullOrEmpty(overrideCulture))
            {
                OverrideTranslations(overrideCulture, wrapper, isDesigner);
                return;
            }

            if (!Features.DesignerTranslationsEnabled() && isDesigner)
            {
                SetDesignTranslationDisabledTranslations(overrideCulture, wrapper);
                return;
            }

            SetTranslations(userLanguages, wrapper);
        }

        /// <summary>
        /// Only the first entry of userLanguages is used. A null or empty array leaves
        /// primaryLanguage empty, so only the neutral-culture step can act.
        /// </summary>
        private static void SetTranslations(string[] userLanguages, ICultureWrapper wrapper)
        {
            var primaryLanguage = string.Empty;
            if (userLanguages != null && userLanguages.Length > 0)
            {
                primaryLanguage = userLanguages[0];
            }
            var currentCulture = wrapper.GetCurrentCulture();
            // A neutral culture such as "fr" becomes its specific form, e.g. "fr-FR", and the
            // method returns without changing the UI culture.
            if (currentCulture.IsNeutralCulture)
            {
                wrapper.SetCurrentCulture(CultureInfo.CreateSpecificCulture(currentCulture.Name));
                return;
            } 

            // This is a substring test: primary "en-GB" against UI culture "en" counts as a match
            // and leaves the UI culture alone.
            if (!string.IsNullOrEmpty(primaryLanguage) && !primaryLanguage.Contains(wrapper.GetCurrentUICulture().Name))
            {
                wrapper.SetCurrentUICulture(CultureInfoEx.Create(primaryLanguage));
            }
        }

        /// <summary>
        /// The formatting culture always takes the override. The UI culture takes it too, except on
        /// designer requests with translations off, which get en-US. An unknown culture name makes
        /// new CultureInfo throw.
        /// </summary>
        private static void OverrideTranslations(string overrideCulture, ICultureWrapper wrapper, bool isDesigner)
        {
            wrapper.SetCurrentCulture(new CultureInfo(overrideCulture));
            if (!Features.DesignerTranslationsEnabled() && isDesigner)
            {
                SetUiCultureToFallbackCulture(wrapper);
                return;
            }

            wrapper.SetCurrentUICulture(new CultureInfo(overrideCulture));
        }

        private static void SetDesignTranslationDisabledTranslations(string overrideCulture, ICultureWrapper wrapper)
        {   
            SetUiCultureToFallbackCulture(wrapper);
            if (!string.IsNullOrEmpty(overrideCulture))
            {
                wrapper.SetCurrentCulture(new CultureInfo(overrideCulture));
                return;
            }

            var currentCulture = wrapper.GetCurrentCulture();
            if (currentCulture.IsNeutralCulture)
            {
                wrapper.SetCurrentCulture(CultureInfo.CreateSpecificCulture(currentCulture.Name));
            }
        }


        private static void SetUiCultureToFallbackCulture(ICultureWrapper wrapper)
        {
            wrapper.SetCurrentUICulture(CultureInfoEx.CreateWithSpecificCulture("en-US"));
        }

    }

    /// <summary>
    /// Reads and writes CurrentCulture and CurrentUICulture directly on the Thread given at
    /// construction.
    /// </summary>
    public class ThreadWrapper : ICultureWrapper
    {
        private readonly Thread _thread;
        public ThreadWrapper(Thread thread)
        {
            _thread = thread;
        }

        public void SetCurrentCulture(CultureInfo cultureInfo)
        {
            _thread.CurrentCulture = cultureInfo;
        }

        public void SetCurrentUICulture(CultureInfo cultureInfo)
        {
             _thread.CurrentUICulture = cultureInfo;
        }

        public CultureInfo GetCurrentCulture()
        {
            return _thread.CurrentCulture;
        }

        public CultureInfo GetCurrentUICulture()
        {
            return _thread.CurrentUICulture;
        }

    }
   

}
