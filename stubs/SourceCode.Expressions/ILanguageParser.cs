// Stand-in for SourceCode.Expressions' language parser.
namespace SourceCode.Expressions
{
    public interface ILanguageParser
    {
        ParseResult Parse(string expression);
    }
}
