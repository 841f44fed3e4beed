#region Usings

using System;

#endregion

namespace SourceCode.SmartObjects.Services.DocuSign
{
    /// <summary>
    /// Guard helpers that throw ArgumentNullException naming the argument, so callers can check
    /// inputs in one line.
    /// </summary>
    public static class Require
    {

        /// <summary>
        /// Argument cannot be null
        /// </summary>
        /// <param name="argumentName">Name of the argument.</param>
        /// <param name="argumentValue">The argument value.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public static void Argument(string argumentName, object argumentValue)
        {
            // Only null fails; empty strings and default values pass, use StringValue for text.
            if (argumentValue == null)
                throw new ArgumentNullException(argumentName);
        }

        /// <summary>
        /// StringValue
        /// </summary>
        /// <param name="argumentName">Name of the argument.</param>
        /// <param name="argumentValue">The argument value.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public static void StringValue(string argumentName, string argumentValue)
        {
            // Null and empty both fail with the same exception type, but whitespace-only text
            // passes.
            if (string.IsNullOrEmpty(argumentValue))
                throw new ArgumentNullException(argumentName, string.Format(Properties.Errors.StringNullOrEmptyException, argumentName));
        }
    }
}
