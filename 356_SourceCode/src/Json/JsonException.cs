/*
 * Base exception from which the reader and writer exceptions derive.
 */
using System;

namespace SourceCode.Json
{
    [Serializable]
    public class JsonException : Exception
    {
        public JsonException()
        {
        }

        public JsonException(string message) : base(message)
        {
        }
    }
}
