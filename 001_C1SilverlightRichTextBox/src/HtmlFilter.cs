/*
 * Writes each top-level block as a p element holding its runs, each run wrapped in b, i and u by
 * its weight, style and decorations. Reads HTML back by scanning it with one regular expression
 * into tags, comments and text. Reading keeps counters of open bold, italic and underline tags and
 * a current paragraph. Block tags close that paragraph, so the next text opens a new one, and a
 * document always comes out with at least one paragraph.
 */
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using C1.Silverlight.RichTextBox.Documents;

namespace C1.Silverlight.RichTextBox
{
    /// <summary>
    /// Turns a document into HTML and back, keeping its blocks as paragraphs and the bold, italic
    /// and underlined text of its runs; other markup is left out.
    /// </summary>
    public static class HtmlFilter
    {
        /// <summary>
        /// Matches one of three things. The first is a start, end or self-closing tag: group 1 is
        /// an end tag's slash, group 2 the name, group 3 a self-closing slash. The second is a
        /// comment, and the third is text up to the next angle bracket. Singleline lets a comment
        /// span lines.
        /// </summary>
        private static readonly Regex Token = new Regex(@"<(/?)\s*([a-zA-Z0-9]+)[^>]*?(/?)>|<!--.*?-->|[^<]+", RegexOptions.Singleline);

        public static string ConvertFromDocument(C1Document document)
        {
            var html = new StringBuilder();
            foreach (C1TextElement block in document.Children)
            {
                html.Append("<p>");
                foreach (C1Run run in block.EnumerateSubtree().OfType<C1Run>())
                {
                    bool bold = run.FontWeight == FontWeights.Bold;
                    bool italic = run.FontStyle == FontStyles.Italic;
                    bool underline = run.TextDecorations == C1TextDecorations.Underline;
                    html.Append(bold ? "<b>" : "").Append(italic ? "<i>" : "").Append(underline ? "<u>" : "");
                    // Encoding comes before newlines become br tags, so the inserted tags are not
                    // escaped.
                    html.Append(WebUtility.HtmlEncode(run.Text).Replace("\n", "<br/>"));
                    // Tags close in reverse order of opening, so they nest.
                    html.Append(underline ? "</u>" : "").Append(italic ? "</i>" : "").Append(bold ? "</b>" : "");
                }
                html.Append("</p>");
            }
            return html.ToString();
        }

        /// <summary>
        /// A paragraph for each p, div, list item or header and each line break; a run for each
        /// piece of text, bold inside b or strong, italic inside i or em, underlined inside u.
        /// Script and style contents are dropped.
        /// </summary>
        public static C1Document ConvertToDocument(string html)
        {
            var document = new C1Document();
            C1Paragraph paragraph = null;
            // These are counters rather than flags, so bold inside strong stays bold until both
            // have closed.
            int bold = 0, italic = 0, underline = 0;
            string skip = null;
            foreach (Match match in Token.Matches(html ?? string.Empty))
            {
                string tag = match.Groups[2].Value.ToLowerInvariant();
                bool closing = match.Groups[1].Value == "/";
                // While skipping, everything is dropped up to the end tag of the same name.
                if (skip != null)
                {
                    if (closing && tag == skip)
                    {
                        skip = null;
                    }
                    continue;
                }
                if (match.Value.StartsWith("<!--"))
                {
                    continue;
                }
                if (tag.Length == 0)
                {
                    string text = WebUtility.HtmlDecode(Regex.Replace(match.Value, @"\s+", " "));
                    // Whitespace-only text before any paragraph is dropped, so spacing between
                    // block tags creates no empty paragraphs; inside a paragraph it becomes a
                    // one-space run.
                    if (text.Trim().Length == 0 && paragraph == null)
                    {
                        continue;
                    }
                    if (paragraph == null)
                    {
                        paragraph = new C1Paragraph();
                        document.Children.Add(paragraph);
                    }
                    var run = new C1Run { Text = text };
                    if (bold > 0) run.FontWeight = FontWeights.Bold;
                    if (italic > 0) run.FontStyle = FontStyles.Italic;
                    if (underline > 0) run.TextDecorations = C1TextDecorations.Underline;
                    paragraph.Children.Add(run);
                    continue;
                }
                // Step is -1 for an end tag, 0 for a self-closing one and 1 for a start tag. For
                // example, b then /b moves bold from 0 to 1 and back, and a stray /b is held at 0
                // by Max.
                int step = closing ? -1 : match.Groups[3].Value == "/" ? 0 : 1;
                switch (tag)
                {
                    case "script":
                    case "style":
                        if (!closing && step != 0) skip = tag;
                        break;
                    case "b":
                    case "strong":
                        bold = System.Math.Max(0, bold + step);
                        break;
                    case "i":
                    case "em":
                        italic = System.Math.Max(0, italic + step);
                        break;
                    case "u":
                        underline = System.Math.Max(0, underline + step);
                        break;
                    case "br":
                    case "p":
                    case "div":
                    case "li":
                    case "tr":
                    case "h1":
                    case "h2":
                    case "h3":
                    case "h4":
                    case "h5":
                    case "h6":
                        // A br with no open paragraph adds an empty one, so text, br, br, text
                        // gives three paragraphs: text, empty, text.
                        if (tag == "br" && paragraph == null)
                        {
                            document.Children.Add(new C1Paragraph());
                        }
                        paragraph = null;
                        break;
                }
            }
            if (document.Children.Count == 0)
            {
                document.Children.Add(new C1Paragraph());
            }
            return document;
        }
    }
}
