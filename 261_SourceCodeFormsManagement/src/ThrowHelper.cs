/*
 * Checks arguments and throws ArgumentException or ArgumentNullException with a localized message
 * whose format receives the parameter name.
 */
using System;

namespace SourceCode.Forms.Management
{
    static class ThrowHelper
    {
        public static void CheckNull<T>(string parameterName, T argument)
        {
            // For a value-type T the argument is boxed and never null, so this never throws.
            if (argument == null)
            {
                ArgumentNull(parameterName);
            }
        }

        public static void CheckEmpty(string parameterName, Guid argument)
        {
            var g = Guid.Empty;
            if (g.Equals(argument))
            {
                ArgumentEmpty(parameterName);
            }
        }

        public static void CheckEmpty(string parameterName, string argument)
        {
            // Only an exact empty string throws; null passes this check.
            if (string.Empty.Equals(argument))
            {
                ArgumentEmpty(parameterName);
            }
        }

        public static void CheckEmpty(string parameterName, Array argument)
        {
            // A null array is not handled here and makes Length throw NullReferenceException.
            if (argument.Length == 0)
            {
                ArgumentEmpty(parameterName);
            }
        }

        public static void CheckNullOrEmpty(string parameterName, string argument)
        {
            if (string.IsNullOrEmpty(argument))
            {
                ArgumentNullOrEmpty(parameterName);
            }
        }

        public static void ArgumentEmpty(string parameterName)
        {
            // The parameter name appears both in the formatted message and in ParamName.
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
        /// Returns instead of throwing, so a caller can write throw
        /// ThrowHelper.ArgumentNullOrEmptyException(...) at the call site; ArgumentNullOrEmpty
        /// throws the same exception.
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
