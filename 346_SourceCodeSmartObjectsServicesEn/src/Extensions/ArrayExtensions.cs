/*
 * Treats a null array and a zero-length array alike, so callers can test both with one call.
 */
namespace SourceCode.SmartObjects.Services.Endpoints.Common.Extensions
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    public static class ArrayExtensions
    {
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "We allow array to be null."), SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "We allow array to be null.")]
        public static bool IsNullOrEmpty(this Array array)
        {
            // Length is never negative, so the negated test means Length is zero.
            return (array == null || !(array.Length > 0));
        }
    }
}
