// Stand-in for SourceCode.Expressions' parse error.
namespace SourceCode.Expressions
{
    public class ParseError
    {
        public string ErrorNumber { get; set; }

        public object[] MessageArguments { get; set; }

        public string DefaultMessage { get; set; }
    }
}
