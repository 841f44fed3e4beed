/*
 * Argument guards that throw ArgumentException or ArgumentNullException with a message built from
 * SR.GetString and formatted with the parameter name; each Check method tests one condition and
 * hands off to the matching throwing method.
 */
using System;

namespace SourceCode.Forms.Controls.Web.SDK
{
	internal static class ThrowHelper
	{
		/// <summary>
		/// For a non-nullable value type T the comparison with null is always false, so only
		/// references and nullable values can fail this check.
		/// </summary>
		public static void CheckNull<T>(string parameterName, T argument)
		{
			if (argument == null)
			{
				ThrowHelper.ArgumentNull(parameterName);
			}
		}

		public static void CheckEmpty(string parameterName, Guid argument)
		{
			if (Guid.Empty.Equals(argument))
			{
				ThrowHelper.ArgumentEmpty(parameterName);
			}
		}

		/// <summary>
		/// Only the exact empty string matches; null passes this check, unlike CheckNullOrEmpty.
		/// </summary>
		public static void CheckEmpty(string parameterName, string argument)
		{
			if (String.Empty.Equals(argument))
			{
				ThrowHelper.ArgumentEmpty(parameterName);
			}
		}

		public static void CheckEmpty(string parameterName, Array argument)
		{
			if (argument.Length == 0)
			{
				ThrowHelper.ArgumentEmpty(parameterName);
			}
		}

		public static void CheckNullOrEmpty(string parameterName, string argument)
		{
			if (String.IsNullOrEmpty(argument))
			{
				ThrowHelper.ArgumentNullOrEmpty(parameterName);
			}
		}

		public static void ArgumentEmpty(string parameterName)
		{
			throw new ArgumentException(String.Format(SR.GetString("ErrorArgumentEmpty"), parameterName), parameterName);
		}

		public static void ArgumentNull(string parameterName)
		{
			throw new ArgumentNullException(parameterName, String.Format(SR.GetString("ErrorArgumentNull"), parameterName));
		}

		public static void ArgumentNullOrEmpty(string parameterName)
		{
			throw ArgumentNullOrEmptyException(parameterName);
		}

		/// <summary>
		/// Returns the exception rather than throwing it, so callers can throw it themselves, as
		/// ArgumentNullOrEmpty does.
		/// </summary>
		public static Exception ArgumentNullOrEmptyException(string parameterName)
		{
			return new ArgumentException(String.Format(SR.GetString("ErrorArgumentNullOrEmpty"), parameterName), parameterName);
		}

		public static void ArgumentInvalid(string parameterName)
		{
			throw new ArgumentException(String.Format(SR.GetString("ErrorArgumentInvalid"), parameterName), parameterName);
		}
	}
}
