/*
 * Holds a value string with an optional URL; the one-argument constructor leaves Url null.
 */
namespace SourceCode.Runtime.Services.WebDesigner
{
    public class EnvironmentFieldPart
    {
        public string Value { get; set; }
        public string Url { get; set; }

        public EnvironmentFieldPart(string value, string url)
        {
            Value = value;
            Url = url;
        }
        /// <summary>
        /// Url stays null on this path.
        /// </summary>
        public EnvironmentFieldPart(string value)
        {
            Value = value;
        }
    }
}
