using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

// Stand-in (see the project file): a conservative minifier. Style sheets lose their comments (all kept with
// CssComment.All, the /*! ones with Important) and the white space around their punctuation; scripts lose blank
// lines, the indenting of each line and the comments that stand on lines of their own (the /*! ones kept when
// important comments are preserved). Nothing is renamed, so what it gives runs as the source did.
namespace Microsoft.Ajax.Utilities
{
    public class Minifier
    {
        private static readonly Regex CssCommentPattern = new Regex(@"/\*.*?\*/", RegexOptions.Singleline);
        private static readonly Regex CssSpace = new Regex(@"\s+");
        private static readonly Regex CssPunctuation = new Regex(@"\s*([{};:,>])\s*");

        public ICollection<object> ErrorList { get; } = new List<object>();

        public string MinifyStyleSheet(string source, CssSettings settings)
        {
            CssComment mode = settings?.CommentMode ?? CssComment.Important;
            string css = CssCommentPattern.Replace(source ?? String.Empty, match =>
                mode == CssComment.All || (mode == CssComment.Important && match.Value.StartsWith("/*!")) ? match.Value : String.Empty);
            css = CssSpace.Replace(css, " ");
            css = CssPunctuation.Replace(css, "$1");
            return css.Replace(";}", "}").Trim();
        }

        public string MinifyJavaScript(string source, CodeSettings settings)
        {
            bool keepImportant = settings?.PreserveImportantComments ?? true;
            var output = new StringBuilder();
            bool inComment = false;
            bool keepComment = false;
            foreach (string rawLine in (source ?? String.Empty).Split('\n'))
            {
                string line = rawLine.Trim();
                if (!inComment && line.StartsWith("/*"))
                {
                    inComment = !line.Contains("*/");
                    keepComment = keepImportant && line.StartsWith("/*!");
                    if (keepComment)
                        output.Append(line).Append('\n');
                    continue;
                }
                if (inComment)
                {
                    inComment = !line.Contains("*/");
                    if (keepComment)
                        output.Append(line).Append('\n');
                    continue;
                }
                if (line.Length == 0 || line.StartsWith("//"))
                    continue;
                output.Append(line).Append('\n');
            }
            return output.ToString();
        }
    }
}
