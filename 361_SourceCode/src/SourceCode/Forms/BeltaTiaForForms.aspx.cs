/*
 * Records the category a request points to in the user's recent categories, then loads the
 * workflow designer page into an iframe and passes it the incoming query string. Page_Load opens a
 * forms connection and resolves a category from categoryid, or else from a numeric id or a
 * systemname. It hands that category's id to the designer framework and disposes the connection
 * before building the URL. It then reparses the query string, rewrites values that hold %u
 * escapes, re-encodes every pair and appends them after hosted, culture and env.
 */
using System;
using System.Text;
using System.Linq;
using System.Collections.Specialized;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using SourceCode.Forms.AppFramework;
using SourceCode.Forms.Management;
using SourceCode.Forms.Utilities;

namespace SourceCode.Forms
{
    /// <summary>
    /// CALRELIO Designer IFRAME Page
    /// </summary>
    public partial class BeltaTiaForForms : Page
    {
        protected HtmlIframe IframeK2D4SF;

        protected void Page_Load(object sender, EventArgs e)
        {
            using (FormsManager fManager = ConnectionClass.GetFormsManager())
            {
                CategoryHelper catHelper = new CategoryHelper(fManager.Connection);
                CategoryHelper.Category category = null;

                //
                // Recent Processes content
                //
                DesignerFramework framework = new DesignerFramework();

                // categoryid takes precedence over id and systemname; a value that fails to parse
                // leaves categoryId at 0, which is still passed to GetCategory.
                if (!string.IsNullOrEmpty(Request.QueryString["categoryid"]))
                {
                    int categoryId = 0;
                    int.TryParse(Request.QueryString["categoryid"], out categoryId);

                    category = catHelper.GetCategory(categoryId);
                }
                else if (!string.IsNullOrEmpty(Request.QueryString["id"]) || !string.IsNullOrEmpty(Request.QueryString["systemname"]))
                {
                    int processId = 0;
                    // A missing or non-numeric id leaves processId at 0, so the lookup falls
                    // through to systemname; with neither usable, category stays null and nothing
                    // is recorded.
                    int.TryParse(Request.QueryString["id"], out processId);

                    if (processId > 0)
                    {
                        category = catHelper.GetProcessCategory(processId);
                    }
                    else if (!string.IsNullOrEmpty(Request.QueryString["systemname"]))
                    {
                        // Load the Process using the System Name
                        category = catHelper.GetProcessCategory(Request.QueryString["systemname"]);
                    }
                }

                if (category != null)
                {
                    framework.UpdateRecentUserCategories(category.Id);
                }
            }

            string env = (string.IsNullOrEmpty(Request.QueryString["spsitename"]) ? "smartForms" : "sharePoint15");

            NameValueCollection parsedQueryString = HttpUtility.ParseQueryString(Request.QueryString.ToString());

            // Values are read by position and replaced by key; replacing an existing key does not
            // change Count, so the loop bounds stay valid.
            for (int i = 0; i < parsedQueryString.Count; i++)
            {
                string key = parsedQueryString.GetKey(i);
                string value = parsedQueryString.Get(i);
                if (!string.IsNullOrEmpty(value) && value.IndexOf("%u", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    // The rewritten value is URL-encoded again below, so its % signs reach the
                    // iframe URL as %25.
                    parsedQueryString[key] = FixLegacyUnicode(value);
                }
            }

            var queryString = new StringBuilder();
            // A key that appears several times yields one pair whose value is its values joined by
            // commas, for example a=1&a=2 becomes a=1%2c2.
            foreach (var qsKey in parsedQueryString.AllKeys)
            {
                var refinedKey = HttpUtility.UrlEncode(qsKey);
                var refinedValue = HttpUtility.UrlEncode(parsedQueryString[qsKey]);

                queryString.AppendFormat("{0}={1}&", refinedKey, refinedValue);
            }

            // Remove trailing & or whatever it is
            if (queryString.Length > 0)
                queryString.Length -= 1;

            // UrlEncode writes spaces as + and encodes a literal + as %2B, so this Replace turns
            // only spaces into %20; culture is the current UI culture's name, such as en-US.
            IframeK2D4SF.Src = string.Format("K2Workflow/beltaTia.aspx?hosted=true&culture={0}&env={1}&{2}", System.Globalization.CultureInfo.CurrentUICulture, env, queryString).Replace("+", "%20");
        }

        /// <summary>
        /// Fixes any set of escaped characters using the %uXXXX syntax by converting them into UTF-8 byte sequences.
        /// If no such characters are present, the input is returned unchanged.
        /// </summary>
        /// <param name="input">Input</param>
        /// <returns>Encoded output</returns>
        private static string FixLegacyUnicode(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }

            // Each run of %uXXXX becomes the UTF-8 bytes of those UTF-16 units; for example %u00E9 becomes
            // %C3%A9. A lone surrogate value such as %uD800 is encoded as U+FFFD.
            return System.Text.RegularExpressions.Regex.Replace(input, @"(?:%u([0-9A-Fa-f]{4}))+", match =>
                string.Concat(
                    Encoding.UTF8
                        .GetBytes(
                            match.Groups[1].Captures.Cast<System.Text.RegularExpressions.Capture>()
                                .Select(c => (char)int.Parse(c.Value, System.Globalization.NumberStyles.HexNumber))
                                .ToArray()
                        )
                        .Select(b => string.Format("%{0:X2}", b))
                        .ToArray())
                );
        }

        /// <summary>
        /// Returns rtl when the current thread's UI culture writes right to left, such as ar-SA,
        /// otherwise ltr.
        /// </summary>
        public string HtmlDirectionality()
        {
            bool isRightToLeft = System.Threading.Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft;
            if (!isRightToLeft)
            {
                return "ltr";
            }

            return "rtl";
        }
    }
}
