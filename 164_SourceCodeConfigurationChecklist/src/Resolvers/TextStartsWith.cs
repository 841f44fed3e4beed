/*
 * Resolves to lower-case "true" or "false": true when every value after the first, trimmed and
 * lower-cased, starts with the first value treated the same way. With zero or one values the
 * result is "true".
 */
using System;

namespace SourceCode.Configuration.Checklist.Resolvers
{
    public class TextStartsWith : Resolver
    {
        protected override string GetValue()
        {
#pragma warning disable SA1312 // Variable names should begin with lower-case letter
            bool supported = true;
#pragma warning restore SA1312 // Variable names should begin with lower-case letter

            if (Count > 0)
            {
                string testValue = this[0].Trim().ToLowerInvariant();

                for (int i = 1; i < Count && supported; i++)
                {
                    string baseValue = this[i]?.Trim()?.ToLowerInvariant();
                    // Whitespace-only values trim to empty and fail here; e.g. prefix " Ab" with
                    // "abc" passes, but with " " it fails.
                    if (string.IsNullOrEmpty(baseValue))
                    {
                        supported = false;
                        continue;
                    }

                    supported &= baseValue.StartsWith(testValue);
                }
            }

            if (!supported)
            {
                return Boolean.FalseString.ToLowerInvariant();
            }

            return Boolean.TrueString.ToLowerInvariant();
        }
    }
}
