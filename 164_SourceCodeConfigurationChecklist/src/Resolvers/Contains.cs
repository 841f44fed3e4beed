/*
 * With exactly two values, resolves to "True" or "False" (Boolean.ToString casing) by whether the
 * first contains the second; any other count throws ArgumentException.
 */
using System;

namespace SourceCode.Configuration.Checklist.Resolvers
{
    class Contains : Resolver
    {
        protected override string GetValue()
        {
            bool supported;

            if (Count == 2)
            {
                supported = this[0].Contains(this[1]);
            }
            else
            {
                throw new ArgumentException($"{GetType().FullName}.{nameof(GetValue)} - The contains resolver needs to be supplied with two values.");
            }

            return supported.ToString();
        }
    }
}
