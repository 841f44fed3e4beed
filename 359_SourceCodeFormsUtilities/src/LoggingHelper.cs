/*
 * Turns a format argument array into strings for WriteToLog, which passes the resulting string[]
 * to string.Format as the whole argument list.
 */
namespace SourceCode.Forms.Utilities
{
    /// <summary>
    /// Helper methods for logging.
    /// </summary>
    public class LoggingHelper
    {
        /// <summary>
        /// Converts the arguments to strings.
        /// </summary>
        /// <param name="arguments">The arguments.</param>
        /// <returns>string[].</returns>
        public static string[] ConvertToStrings(object[] arguments)
        {
            // A null array stays null rather than becoming empty.
            if (arguments == null)
            {
                return null;
            }
            var stringArguments = new string[arguments.Length];
            for (int i = 0; i < arguments.Length; i++)
            {
                if (arguments[i] == null)
                {
                    // Null items become the literal text "null", so they show in the message
                    // instead of as an empty gap.
                    stringArguments[i] = "null";
                }
                else if (arguments[i] is string)
                {
                    stringArguments[i] = (string)arguments[i];
                }
                else
                {
                    stringArguments[i] = arguments[i].ToString();
                }
            }
            return stringArguments;
        }
    }

}
