/*
 * Separates translation-file validation failures from other exceptions; the constructors only pass
 * the message and inner exception on to Exception.
 */
using System;

namespace SourceCode.SmartObjects.Services.Translation.Parser
{
    public class TranslationParserException : Exception
    {
        public TranslationParserException()
        {
        }

        public TranslationParserException(string message) : base(message)
        {
        }

        public TranslationParserException(string message, Exception innerException) : base(message, innerException)
        {

        }
    }
}
