namespace SourceCode.Client;

using System;
using System.Collections.Generic;

/// <summary>An IQueryable <code>Expression</code>-type helper for analyzing / determining types.
/// <para />
/// Originally from example code at: http://msdn.microsoft.com/en-us/library/bb546158.aspx.</summary>
internal static class TypeSystem
{
    /// <summary>Gets the type of the element.</summary>
    /// <param name="seqType">The sequence type.</param>
    /// <returns>The element type.</returns>
    public static Type GetElementType(this Type seqType)
    {
        var ienum = FindIEnumerable(seqType);
        if (ienum is null)
            return seqType;
        else
            return ienum.GetGenericArguments()[0];
    }

    /// <summary>Tries to find the IEnumerable interface.</summary>
    /// <param name="seqType">The sequence type.</param>
    /// <returns></returns>
    public static Type FindIEnumerable(this Type seqType)
    {
        // String is excluded, so it is treated as a single value and not as a sequence of
        // characters.
        if (seqType is null || seqType == typeof(string))
            return null;

        if (seqType.IsArray)
            return typeof(IEnumerable<>).MakeGenericType(seqType.GetElementType());

        // For a generic type, each type argument T is tested as IEnumerable<T>; for example,
        // List<int> matches IEnumerable<int>.
        if (seqType.IsGenericType)
        {
            foreach (var arg in seqType.GetGenericArguments())
            {
                var ienum = typeof(IEnumerable<>).MakeGenericType(arg);
                if (ienum.IsAssignableFrom(seqType))
                    return ienum;
            }
        }
        // The interfaces are searched next, returning the first match found.
        foreach (var iface in seqType.GetInterfaces())
        {
            var ienum = FindIEnumerable(iface);
            if (ienum is not null)
                return ienum;
        }

        // The search recurses up the base types and stops at object; when nothing matches, null is
        // returned and GetElementType falls back to the type itself.
        if (seqType.BaseType is not null && seqType.BaseType != typeof(object))
            return FindIEnumerable(seqType.BaseType);

        return null;
    }
}
