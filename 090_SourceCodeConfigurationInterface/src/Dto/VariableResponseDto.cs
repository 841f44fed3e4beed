namespace SourceCode.Configuration.Interfaces.Dto
{
    /// <summary>
    /// A representation of a variable
    /// </summary>
    public class VariableResponseDto
    {
        /// <summary>
        /// The token representing the variable
        /// </summary>
        public string Token;

        /// <summary>
        /// The value of the variable
        /// </summary>
        public string Value;

        /// <summary>
        /// Token and Value are public fields and can still be reassigned after construction.
        /// </summary>
        public VariableResponseDto(string token, string value)
        {
            Token = token;
            Value = value;
        }
    }
}
