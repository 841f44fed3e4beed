/*
 * Keeps the help context attributes that designers add as name/value pairs, and opens help by
 * keyword or by URL. With no keyword given, ShowHelpFromKeyword uses the value of the last
 * attribute named "keyword". It then puts that keyword into HelpUrlFormat and hands the result to
 * ShowHelpFromUrl. Local contexts are separate instances that copy the format at creation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics;

namespace SourceCode.MelneLin.Environment.Services
{
    /// <summary>
    /// The studio's help service: keeps the help context attributes that designers set, and opens help by keyword
    /// (the keyword of the most recent "keyword" attribute when none is given) or by URL.
    /// </summary>
    public class HelpServiceBase : IHelpService
    {
        /// <summary>
        /// Pairs are kept in the order added, and duplicates are allowed; the keyword type passed
        /// in is not stored.
        /// </summary>
        private readonly List<KeyValuePair<string, string>> _attributes = new List<KeyValuePair<string, string>>();
        private readonly List<HelpServiceBase> _localContexts = new List<HelpServiceBase>();

        /// <summary>
        /// A format string whose {0} receives the escaped keyword; while it is null or empty,
        /// keyword help opens nothing.
        /// </summary>
        public string HelpUrlFormat { get; set; }

        public void AddContextAttribute(string name, string value, HelpKeywordType keywordType)
        {
            _attributes.Add(new KeyValuePair<string, string>(name, value));
        }

        public void ClearContextAttributes()
        {
            _attributes.Clear();
        }

        public IHelpService CreateLocalContext(HelpContextType contextType)
        {
            // The child copies the current format string, so a later change to this property does
            // not reach contexts already created.
            HelpServiceBase context = new HelpServiceBase { HelpUrlFormat = HelpUrlFormat };
            _localContexts.Add(context);
            return context;
        }

        public void RemoveContextAttribute(string name, string value)
        {
            // List.Remove drops only the first pair whose name and value both match exactly.
            _attributes.Remove(new KeyValuePair<string, string>(name, value));
        }

        public void RemoveLocalContext(IHelpService localContext)
        {
            _localContexts.Remove(localContext as HelpServiceBase);
        }

        public void ShowHelpFromKeyword(string helpKeyword)
        {
            if (string.IsNullOrEmpty(helpKeyword))
            {
                // The last match wins and the name test ignores case: with ("keyword","A") then
                // ("Keyword","B"), the keyword is B; with none, nothing opens.
                int index = _attributes.FindLastIndex(a => string.Equals(a.Key, "keyword", StringComparison.OrdinalIgnoreCase));
                if (index < 0) return;
                helpKeyword = _attributes[index].Value;
            }
            // The keyword is data-escaped before formatting, so "a b" goes into {0} as "a%20b".
            if (!string.IsNullOrEmpty(HelpUrlFormat)) ShowHelpFromUrl(string.Format(HelpUrlFormat, Uri.EscapeDataString(helpKeyword)));
        }

        public void ShowHelpFromUrl(string helpUrl)
        {
            Process.Start(helpUrl);
        }
    }
}
