/*
 * Static helpers for SharePoint pages: a breadcrumb trail built from the current web up to the
 * site's root web, a return URL, a JavaScript alert block, drop-down filling, ending an
 * SPLongOperation with a browser-dependent path, global resource lookup and HTML stripping. The
 * breadcrumb builder reads SPContext.Current and emits its anchors and text through AddHRefControl
 * and AddTextControl, so it only works inside a request with SharePoint context. The two- and
 * one-argument StripHTML overloads delegate to the three-argument form. The other methods share no
 * state.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Utilities;

using System.IO;
using System.Text.RegularExpressions;
using System.Collections;
using System.Collections.Generic;

using System.Web;
using System.Text;

namespace SourceCode.SharePoint.Utilities
{
    public class PageFunctions
    {
        #region Custom Breadcrumb Path Functions

        public static void BuildBreadCrumbPanel(Panel pnlParent, string[] parents, string currentPageTitle)
        {
            // ht maps each ancestor title to its URL, while sitenames keeps the order, which a
            // Hashtable does not; two ancestors with the same title make ht.Add throw
            // ArgumentException.
            Hashtable ht = new Hashtable();
            List<string> sitenames = new List<string>();

            SPWeb parentWeb = SPContext.Current.Site.RootWeb;
            SPWeb subWeb = SPContext.Current.Web.ParentWeb;

            if (subWeb != null)
            {
                // Climbs from the parent of the current web, recording each ancestor nearest first
                // and stopping at the root web, which is emitted separately below.
                while (parentWeb.ServerRelativeUrl != subWeb.ServerRelativeUrl)
                {
                    ht.Add(subWeb.Title, subWeb.ServerRelativeUrl);
                    sitenames.Add(subWeb.Title);
                    subWeb = subWeb.ParentWeb;
                }
            }

            pnlParent.Controls.Add(AddHRefControl(parentWeb.Title, parentWeb.ServerRelativeUrl));

            // Walks sitenames backwards so the trail reads from root to current: for webs /a/b/c,
            // sitenames is [b, a] and the crumbs come out as a then b.
            for (int i = (ht.Count - 1); i >= 0; i--)
            {
                pnlParent.Controls.Add(AddTextControl(" > "));
                pnlParent.Controls.Add(AddHRefControl(sitenames[i], ht[sitenames[i]].ToString()));
            }

            // The current web gets its own crumb unless its server-relative URL is "/", where the
            // root anchor above already stands for it.
            if (!SPContext.Current.Web.ServerRelativeUrl.Equals("/"))
            {
                pnlParent.Controls.Add(AddTextControl(" > "));
                pnlParent.Controls.Add(AddHRefControl(SPContext.Current.Web.Title, SPContext.Current.Web.ServerRelativeUrl));
            }

            if (parents.Length > 0)
            {
                string[] itms = new string[2];
                foreach (string expl in parents)
                {
                    // Each parents entry has the form "text#url", for example
                    // "Settings#/_layouts/settings.aspx"; an entry with no '#' leaves itms with
                    // one element and itms[1] throws IndexOutOfRangeException, and any text after
                    // a second '#' is ignored.
                    itms = expl.Split('#');

                    pnlParent.Controls.Add(AddTextControl(" > "));
                    pnlParent.Controls.Add(AddHRefControl(itms[0], itms[1]));
                }
            }

            pnlParent.Controls.Add(AddTextControl(" > "));
            pnlParent.Controls.Add(AddTextControl(currentPageTitle));
        }

        internal static HtmlAnchor AddHRefControl(string text, string link)
        {
            HtmlAnchor crumb = new HtmlAnchor();

            crumb.Attributes.Add("class", "ms-sitemapdirectional");
            crumb.HRef = link;
            crumb.InnerText = text;

            return crumb;
        }

        internal static HtmlGenericControl AddTextControl(string text)
        {
            // A default HtmlGenericControl renders as a span, so separators and the page title are
            // plain text, not links.
            HtmlGenericControl crumb = new HtmlGenericControl();

            crumb.InnerText = text;

            return crumb;
        }

        #endregion

        #region URL's and Querystring Functions

        public static string GetReturnURL(K2SPContext context, string page)
        {
            Uri currentURI = new Uri(context.Web.Url);

            // The page argument is appended with no separator, so it must carry any leading slash
            // it needs; UrlDecode turns percent-escapes in the web URL back into plain characters.
            return HttpUtility.UrlDecode(currentURI.AbsoluteUri) + page;
        }

        #endregion

        #region Manage SPWeb Functions

        /// <summary>
        /// Appends the given web and then every ancestor up to the top into the caller's list,
        /// nearest first, and returns that same list.
        /// </summary>
        private static List<SPWeb> GetWebs(SPWeb web, List<SPWeb> webs)
        {
            webs.Add(web);

            while (web.ParentWeb != null)
            {
                webs.Add(web.ParentWeb);
                web = web.ParentWeb;
            }

            return webs;
        }

        #endregion

        #region JavaScript Helper Functions

        public static string GetAlertScript(string message)
        {
            StringBuilder alertscript = new StringBuilder();

            alertscript.Append("<script language='javascript'>");
            // ScriptEncode keeps quotes in the message from closing the single-quoted literal; a
            // null message concatenates as empty, giving alert('').
            alertscript.Append("alert('" + (message != null ? SPEncode.ScriptEncode(message) : message) + "');");
            alertscript.Append("</script>");

            return alertscript.ToString();
        }

        #endregion

        #region MISC

        public static void FillDropDownList(DropDownList dropDownList, string[] items, string selectedItem)
        {
            // Sorts the caller's array in place, and appends to the list without clearing existing
            // items.
            Array.Sort(items);

            foreach (string item in items)
            {
                dropDownList.Items.Add(new ListItem(item, item));
            }

            // FindByText returns null when no item matches; IndexOf then gives -1, which leaves no
            // item selected.
            dropDownList.SelectedIndex = dropDownList.Items.IndexOf(dropDownList.Items.FindByText(selectedItem));
        }

        #endregion


        #region Browser Helper Functions
        //---------------------------------------------
        // Utility to end long operations and
        // return a result.

        public static void EndSPLongOperation(Page currentPage, SPLongOperation pageSPLongOperation, string strRedirectPage)
        {
            // Browsers reported as IE get version-specific handling. For any other browser the
            // long operation is ended with the redirect.
            if (currentPage.Request.Browser.Browser == "IE" && currentPage.Request.Browser.MajorVersion < 7)
            {
                pageSPLongOperation.Dispose();
                // In this branch strRedirectPage is emitted as a script body wrapped in script
                // tags, so it must hold JavaScript; the else branch hands it to End as a redirect
                // target.
                currentPage.ClientScript.RegisterStartupScript(currentPage.GetType(),
            "InvokeWindowClose", strRedirectPage, true);
            }
            else
                pageSPLongOperation.End(strRedirectPage);
        }

        /// <summary>
        /// Ends a long operation running in a modal popup and passes a value back to the opener.
        /// </summary>
        /// <param name="currentPage"></param>
        /// <param name="pageSPLongOperation"></param>
        /// <param name="strRedirectPage"></param>
        public static void EndModalPopupSPLongOperation(Page currentPage, SPLongOperation pageSPLongOperation, string strRedirectPage, string modalReturnValue)
        {
            if (currentPage.Request.Browser.Browser == "IE" && currentPage.Request.Browser.MajorVersion < 7)
            {
                pageSPLongOperation.Dispose();
                currentPage.ClientScript.RegisterStartupScript(currentPage.GetType(),
            "InvokeWindowClose", strRedirectPage, true);
            }
            else
            {
                //Page will be closed when returning from modal popup (window.close())
                HttpContext context = HttpContext.Current;
                // Encoding keeps the return value from breaking out of the single-quoted
                // JavaScript string written below.
                String scriptEncodedResult = SPEncode.ScriptEncode(modalReturnValue);

                context.Response.Write("<script type='text/javascript'>window.returnValue = '" + scriptEncodedResult + "';window.close();</script>");
                context.Response.Flush();
                context.Response.End();
                pageSPLongOperation.Dispose();
            }
        }
        #endregion

        #region Return Resource Functions

        [ObsoleteAttribute("Please use the GetResource method in SourceCode.Web.ResourceHelper class")]
        public static string GetSPResource(string classKey, string resourceKey)
        {
            string strReturn = string.Empty;
            try
            {
                // A missing key makes GetGlobalResourceObject return null and ToString throw; that
                // and any other failure are caught and give "N/A".
                strReturn = HttpContext.GetGlobalResourceObject(classKey, resourceKey).ToString();
            }
            catch { strReturn = "N/A"; }
            return strReturn;
        }

        #endregion

        #region Minimize HTML for performance tuning

        public static string StripHTML(string htmlString)
        {
            return StripHTML(htmlString, "", true);
        }

        public static string StripHTML(string htmlString, string htmlPlaceHolder)
        {
            return StripHTML(htmlString, htmlPlaceHolder, true);
        }

        public static string StripHTML(string htmlString, string htmlPlaceHolder, bool stripExcessSpaces)
        {
            // Matches any tag lazily, including across newlines, plus complete HTML comments and a
            // lone unclosed "<!--"; every match becomes the placeholder, so "<b>Hi</b>&nbsp;there"
            // with "" becomes "Hi there".
            string pattern = @"<(.|\n)*?>|<!--.*?-->|<!--";
            string html = Regex.Replace(htmlString, pattern, htmlPlaceHolder);
            html = html.Replace("&nbsp;", " ");
            // Only &nbsp; and &amp; are decoded. Other entities stay encoded.
            html = html.Replace("&amp;", "&");

            if (stripExcessSpaces)
            {
                char[] delimiter = new char[] { ' ' };
                // Only spaces are collapsed: empty pieces are dropped and the rest rejoined with
                // one space, so "a   b  c " becomes "a b c", while tabs and newlines stay.
                string[] arr = html.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);

                StringBuilder s = new StringBuilder();
                foreach (string val in arr)
                {
                    s.Append(val);
                    s.Append(" ");
                }
                return s.ToString().Trim();
            }
            else
            {
                return html;
            }

        }

        #endregion
    }
}
