/*
 * Argument checks that throw ArgumentNullException or ArgumentException with a localized message
 * from SR into which the parameter name is formatted; each void Argument method always throws, so
 * a check returns normally only when its argument passes.
 */
using System;

namespace SourceCode.Forms.Client
{
    internal static class ThrowHelper
    {
        public static void CheckNull<T>(string parameterName, T argument)
        {
            // For a non-nullable value type T this comparison is always false, so such arguments
            // never throw; a Nullable T without a value does.
            if (argument == null)
                ArgumentNull(parameterName);
        }

        public static void CheckEmpty(string parameterName, Guid argument)
        {
            if (Guid.Empty.Equals(argument))
                ArgumentEmpty(parameterName);
        }

        public static void CheckEmpty(string parameterName, string argument)
        {
            // Only an empty string fails; a null string passes, unlike CheckNullOrEmpty below.
            if (string.Empty.Equals(argument))
                ArgumentEmpty(parameterName);
        }

        public static void CheckEmpty(string parameterName, Array argument)
        {
            // Length is read directly, so the array must be non-null when this is called.
            if (argument.Length == 0)
                ArgumentEmpty(parameterName);
        }

        public static void CheckNullOrEmpty(string parameterName, string argument)
        {
            if (string.IsNullOrEmpty(argument))
                ArgumentNullOrEmpty(parameterName);
        }

        public static void ArgumentEmpty(string parameterName)
        {
            throw new ArgumentException(string.Format(SR.GetString("ErrorArgumentEmpty"), parameterName), parameterName);
        }

        public static void ArgumentNull(string parameterName)
        {
            throw new ArgumentNullException(parameterName, string.Format(SR.GetString("ErrorArgumentNull"), parameterName));
        }

        public static void ArgumentNullOrEmpty(string parameterName)
        {
            throw ArgumentNullOrEmptyException(parameterName);
        }

        /// <summary>
        /// Builds the exception without throwing it; ArgumentNullOrEmpty throws the result.
        /// </summary>
        public static Exception ArgumentNullOrEmptyException(string parameterName)
        {
            return new ArgumentException(string.Format(SR.GetString("ErrorArgumentNullOrEmpty"), parameterName), parameterName);
        }

        public static void ArgumentInvalid(string parameterName)
        {
            throw new ArgumentException(string.Format(SR.GetString("ErrorArgumentInvalid"), parameterName), parameterName);
        }
    }
}
