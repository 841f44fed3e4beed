using System;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace SourceCode.Logging
{
    /// <summary>
    /// Static helper that masks password-like settings in log text before it is written, and
    /// reports each redaction through the logger.
    /// </summary>
    public static class Security
    {
        //these regex will search for queries that are connecting with a user and password.
        private static Regex passwordRegEx =
            new Regex(@"(password|pass|pwd|pword)(\s)*(\=|\:)(\s)*([^;\r\n]+)", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        internal const string RedactedMessage = "[Redacted Password]";
        internal const string LoggingErrorMessageForRedaction = "Logging message was found to contain sensitive data and was therefore redacted. StackTrace: ";
        internal static string RedactSensitiveInfo(string message, ILogger logger)
        {
            // Null or empty input is returned unchanged, and the logger is not touched.
            if (string.IsNullOrEmpty(message))
            {
                return message;
            }
            // Find any passwords, if any are found replace them with RedactedMessage and write a notice to the logs
            var matches = passwordRegEx.Matches(message);
            bool sensativeDataFound = false;
            foreach (Match m in matches)
            {
                sensativeDataFound = true;
                // Group 5 is the value after "=" or ":", up to a semicolon or line end. Replace
                // swaps every occurrence of that text anywhere in the message, not only at the
                // match position.
                message = message.Replace(m.Groups[5].Value, RedactedMessage);
            }
            if (sensativeDataFound)
            {
                // Passing true asks for file and line info where symbols exist.
                var stackTrace = new StackTrace(true);
                logger.LogErrorMessage(nameof(Logging), $"{LoggingErrorMessageForRedaction} {stackTrace}");
            }

            return message;
        }
    }
}
