/*
 * Guard extensions that throw an ArgumentException carrying the shared required-empty message and
 * the parameter name when a required reference is null, or when a string is null, empty or
 * whitespace.
 */
namespace SourceCode.SmartObjects.Services.Endpoints.Salesforce.Extensions
{
    using System;
    using SourceCode.SmartObjects.Services.Endpoints.Salesforce.Properties;

    internal static class ValidationExtensions
    {
        internal static void ThrowIfNull<T>(this T param, string name)
            where T : class
        {
            if (param == null)
            {
                throw new ArgumentException(Resources.ErrorRequiredEmpty, name);
            }
        }

        internal static void ThrowIfNullOrWhiteSpace(this string value, string name)
        {
            // Whitespace-only input such as "  " is rejected the same way as null.
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException(Resources.ErrorRequiredEmpty, name);
            }
        }
    }
}
