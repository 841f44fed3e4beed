namespace SourceCode.Client;

using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;

/// <summary>A collection of "Like" specific string extensions.</summary>
public static class StringExtensions
{
    /// <summary>
    /// A case insensitive contains.
    /// </summary>
    /// <param name="self">The container.</param>
    /// <param name="containing">The "containg".</param>
    /// <returns><c>true</c> if <paramref name="self" /> contains <paramref name="containing" />.</returns>
    public static bool Like(this string self, string containing) =>
        System.Globalization.CultureInfo.CurrentCulture.CompareInfo.IndexOf(self, containing, System.Globalization.CompareOptions.OrdinalIgnoreCase) >= 0;
}
