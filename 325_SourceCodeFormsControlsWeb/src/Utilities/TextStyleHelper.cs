/*
 * Maps a text style name to the HTML tag and CSS class used to render it. Every result starts as a
 * span with an empty class. The switch overwrites one or both entries for known names, so an
 * unknown or null style keeps the defaults.
 */
using System.Collections.Generic;
using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Controls.Web.SDK.Attributes;

namespace SourceCode.Forms.Controls.Web.Utilities
{
    [ClientScript("SourceCode.Forms.Controls.Web.Utilities.TextStyleHelper.js")]
    public class TextStyleHelper
    {
        public static Dictionary<string, string> GetTextStyleMetaData(string textStyle)
        {
            var metaData = new Dictionary<string, string>();

            metaData.Add("TagName", "span");
            metaData.Add("ClassName", "");

            // Matching is case-sensitive: "pagetitle" gives h1 with class page-title, while
            // "PageTitle" stays a span. The heading and paragraph styles change only the tag and
            // keep the empty class.
            switch (textStyle)
            {
                case "inputlabel":
                    metaData["TagName"] = "label";
                    metaData["ClassName"] = "input-label";
                    break;
                case "pagetitle":
                    metaData["TagName"] = "h1";
                    metaData["ClassName"] = "page-title";
                    break;
                case "heading1":
                    metaData["TagName"] = "h1";
                    break;
                case "pagesubtitle":
                    metaData["TagName"] = "h2";
                    metaData["ClassName"] = "page-subtitle";
                    break;
                case "heading2":
                    metaData["TagName"] = "h2";
                    break;
                case "heading3":
                    metaData["TagName"] = "h3";
                    break;
                case "heading4":
                    metaData["TagName"] = "h4";
                    break;
                case "description":
                    metaData["TagName"] = "p";
                    metaData["ClassName"] = "description";
                    break;
                case "paragraph":
                    metaData["TagName"] = "p";
                    break;
            }

            return metaData;
        }
    }
}
