using System;

namespace SourceCode.Forms
{
    /// <summary>
    /// Argument guards that throw standard argument exceptions. Their messages are read from SR by
    /// key and formatted with the parameter name.
    /// </summary>
    internal static class ThrowHelper
    {
        /// <summary>
        /// For a non-nullable value type T the comparison with null is always false, so only
        /// reference and nullable types can throw.
        /// </summary>
        public static void CheckNull<T>(string parameterName, T argument)
        {
            if (argument == null)
                ArgumentNull(parameterName);
        }

        public static void CheckEmpty(string parameterName, Guid argument)
        {
            var empty = Guid.Empty;
            if (empty.Equals(argument))
                ArgumentEmpty(parameterName);
        }

        /// <summary>
        /// Only the empty string throws; a null argument passes, because string.Empty.Equals(null)
        /// is false.
        /// </summary>
        public static void CheckEmpty(string parameterName, string argument)
        {
            if (string.Empty.Equals(argument))
                ArgumentEmpty(parameterName);
        }

        /// <summary>
        /// The array must not be null; only a zero-length array raises the argument exception.
        /// </summary>
        public static void CheckEmpty(string parameterName, Array argument)
        {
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
		/// Returns the exception without throwing it, so the caller can throw it, as
		/// ArgumentNullOrEmpty does.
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
