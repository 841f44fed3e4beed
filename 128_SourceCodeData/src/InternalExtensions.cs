/*
 * Adds an exception extension, Suppress, whose body is empty.
 */
namespace SourceCode.Data
{
    using System;

    internal static class InternalExtensions
    {
        public static void Suppress(this Exception ex, string justification)
        {
        }
    }
}
