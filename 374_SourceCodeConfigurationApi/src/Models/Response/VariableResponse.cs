/*
 * An immutable pair of a variable token and its value, set once in the constructor and only read
 * afterwards by callers.
 */
namespace SourceCode.Configuration.Api.Models.Response
{
    public class VariableResponse
    {
        public VariableResponse(string variableToken, string variableValue)
        {
            VariableToken = variableToken;
            VariableValue = variableValue;
        }

        public string VariableToken { get; }

        public string VariableValue { get; }
    }
}
