using System;
using Ganss.XSS;

namespace SourceCode.Forms.Utilities
{

    /// <summary>
    /// HtmlSanitizerHelper singleton
    /// </summary>
    public class HtmlSanitizerHelper : IHtmlSanitizer
    {
        /// <summary>
        /// One HtmlSanitizer is shared by every caller of Instance.
        /// </summary>
        static HtmlSanitizer sanitizer;
        static HtmlSanitizerHelper instance;

        HtmlSanitizerHelper()
        {
            sanitizer = new HtmlSanitizer(null,
                null,
                null,
                null,
                null);
        }
        /// <summary>
        /// A singleton instance of HtmlSanitizerHelper
        /// </summary>
        public static HtmlSanitizerHelper Instance
        {
            get
            {
                if (instance == null)
                {
                    // The instance and the shared sanitizer are both created on first access to
                    // Instance.
                    instance = new HtmlSanitizerHelper();
                }
                return instance;
            }
        }
        /// <summary>
        /// sanitizes html from malicious scripts
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public string Sanitize(string text)
        {
            // Every call goes through the single sanitizer set up in the constructor, so any
            // change to its settings applies to all callers.
            return sanitizer.Sanitize(text,String.Empty, null);
        }
    }
}
