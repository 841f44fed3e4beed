using System.Security;
using System.Text.RegularExpressions;

namespace SourceCode.Workflow.Common
{
    /// <summary>
    /// Encodes the values that a regular expression finds in an XML string: the expression's first
    /// group is the value, and the rest of each match stays as it is.
    /// </summary>
    public class RegexXmlEncode
    {
        private readonly string _xml;
        private readonly Regex _regex;

        public RegexXmlEncode(string xml, string regularExpression)
        {
            _xml = xml;
            _regex = new Regex(regularExpression);
            EncodedXml = xml;
        }

        /// <summary>
        /// The XML string with its values encoded once Execute has run.
        /// </summary>
        public string EncodedXml { get; private set; }

        public string Execute()
        {
            EncodedXml = _regex.Replace(_xml, match =>
            {
                Group value = match.Groups[1];
                int start = value.Index - match.Index;
                return match.Value.Substring(0, start) + SecurityElement.Escape(value.Value) + match.Value.Substring(start + value.Length);
            });
            return EncodedXml;
        }
    }
}
