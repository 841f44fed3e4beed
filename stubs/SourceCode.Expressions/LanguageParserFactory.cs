// Stand-in for SourceCode.Expressions' parser factory: the expression languages' parsers are an engine no part holds,
// so a parser refuses to parse.
using System;

namespace SourceCode.Expressions
{
    public static class LanguageParserFactory
    {
        public static ILanguageParser GetParser(string language)
        {
            return new LanguageParser(language);
        }

        private class LanguageParser : ILanguageParser
        {
            private readonly string _language;

            public LanguageParser(string language)
            {
                _language = language;
            }

            public ParseResult Parse(string expression)
            {
                throw new NotSupportedException("The expression language '" + _language + "' has no parser here.");
            }
        }
    }
}
