// Stand-in for SourceCode.Expressions' parse result: the expression's return type and its errors.
using System;
using System.Collections.Generic;

namespace SourceCode.Expressions
{
    public class ParseResult
    {
        public Type ReturnType { get; set; }

        public IList<ParseError> Errors { get; } = new List<ParseError>();
    }
}
