using System;

namespace SourceCode.SmartObjects.Services.K2Management.Extensions
{
    /// <summary>
    /// Extension methods to procress String objects.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Trys to covert a <paramref name="value"/> into an Int32?.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>Int32?</returns>
        public static int? ConvertToNullableInt32(this string value)
        {
            int result;
            // Null, empty or non-numeric text returns null rather than throwing.
            return int.TryParse(value, out result) ? result : (int?)null;
        }

        /// <summary>
        /// Converts to nullable GUID.
        /// <para>
        /// Returns null if not convertable.
        /// </para>
        /// </summary>
        /// <param name="value">The string type value to be converted into a <see cref="Guid? "/> type.</param>
        /// <returns>Returns a formatted Unique ID.</returns>
        public static Guid? ConvertToNullableGuid(this string value)
        {
            Guid result;
            // Any text Guid.TryParse rejects, including null, returns null.
            return Guid.TryParse(value, out result) ? result : (Guid?)null;
        }
    }
}
