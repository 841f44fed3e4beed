using System;

namespace SourceCode.Forms.Authoring
{
	/// <summary>
	/// Internal class containing static methods that do a throw for specific reasons. 
	/// This aids in faster execution of the code because the JIT doesn't have to determine which exception object to create and which resource string to load.
	/// </summary>
	internal static class ThrowHelper
	{
		#region -- Methods --

		/// <summary>
		/// Determines whether the specified value is <see langword="null"/> and if so creates and throws an <see cref="System.ArgumentNullException"/>.
		/// </summary>
		/// <typeparam name="T">Specifies the type of the argument.</typeparam>
		/// <param name="parameterName">Specifies the name of the parameter being checked.</param>
		/// <param name="argument">Specifies the argument value being checked.</param>
		public static void CheckNull<T>(string parameterName, T argument)
		{
			// Compared against null directly, so for a value type T this is never true and no
			// exception is thrown.
			if (argument == null)
			{
				// The thrown ArgumentNullException carries the parameter name, so callers see
				// which argument failed.
				ArgumentNull(parameterName);
			}
		}

		/// <summary>
		/// Determines whether the specified value is a Guid.Empty object and if so creates and throws an <see cref="System.ArgumentException"/>.
		/// </summary>
		/// <param name="parameterName">Specifies the name of the parameter being checked.</param>
		/// <param name="argument">Specifies the argument value being checked.</param>
		public static void CheckEmpty(string parameterName, System.Guid argument)
		{
			// Only the all-empty Guid fails here; any other value passes, including one never
			// assigned on purpose.
			if (System.Guid.Empty.Equals(argument))
			{
				ArgumentEmpty(parameterName);
			}
		}

		/// <summary>
		/// Determines whether the specified value is <see cref="string.Empty"/> and if so creates and throws an <see cref="System.ArgumentException"/>.
		/// </summary>
		/// <param name="parameterName">Specifies the name of the parameter being checked.</param>
		/// <param name="argument">Specifies the argument value being checked.</param>
		public static void CheckEmpty(string parameterName, string argument)
		{
			// A null string is not treated as empty here; use CheckNullOrEmpty when null must also
			// be rejected.
			if (string.Empty.Equals(argument))
			{
				ArgumentEmpty(parameterName);
			}
		}

		/// <summary>
		/// Determines whether the specified value has no elemets and if so creates and throws an <see cref="System.ArgumentException"/>.
		/// </summary>
		/// <param name="parameterName">Specifies the name of the parameter being checked.</param>
		/// <param name="argument">Specifies the argument value being checked.</param>
		public static void CheckEmpty(string parameterName, System.Array argument)
		{
			// The array must not be null: Length is read directly, so a null argument raises
			// NullReferenceException, not ArgumentException.
			if (argument.Length == 0)
			{
				ArgumentEmpty(parameterName);
			}
		}

		/// <summary>
		/// Determines whether the specified value is <see langword="null"/> or <see cref="string.Empty"/> and if so creates and throws an <see cref="System.ArgumentException"/>.
		/// </summary>
		/// <param name="parameterName">Specifies the name of the parameter being checked.</param>
		/// <param name="argument">Specifies the argument value being checked.</param>
		public static void CheckNullOrEmpty(string parameterName, string argument)
		{
			// Null and the empty string are both rejected, and both raise the same
			// ArgumentException rather than ArgumentNullException.
			if (string.IsNullOrEmpty(argument))
			{
				ArgumentNullOrEmpty(parameterName);
			}
		}

		/// <summary>
		/// Creates and throws an <see cref="System.ArgumentException"/> indicating that the value of a parameter is not valid.
		/// </summary>
		/// <param name="parameterName">Specifies the name of the parameter being checked.</param>
		public static void ArgumentEmpty(string parameterName)
		{
			// The message is formatted with the current culture, and the parameter name fills the
			// resource string's placeholder.
			throw new System.ArgumentException(string.Format(System.Globalization.CultureInfo.CurrentCulture, SR.GetString("ErrorArgumentEmpty"), parameterName), parameterName);
		}

		/// <summary>
		/// Creates and throws an <see cref="System.ArgumentNullException"/> indicating that the value of a parameter is null.
		/// </summary>
		/// <param name="parameterName">Specifies the name of the parameter being checked.</param>
		public static void ArgumentNull(string parameterName)
		{
			// The parameter name comes first here, unlike the ArgumentException calls, which take
			// the message first.
			throw new System.ArgumentNullException(parameterName, string.Format(System.Globalization.CultureInfo.CurrentCulture, SR.GetString("ErrorArgumentNull"), parameterName));
		}

		/// <summary>
		/// Creates and throws an <see cref="System.ArgumentException"/> indicating that the value of a parameter is null or empty.
		/// </summary>
		/// <param name="parameterName">Specifies the name of the parameter being checked.</param>
		public static void ArgumentNullOrEmpty(string parameterName)
		{
			// The exception is built by ArgumentNullOrEmptyException, so callers that must throw
			// themselves get the same message.
			throw ArgumentNullOrEmptyException(parameterName);
		}

		/// <summary>
		/// Returns <see cref="System.ArgumentException"/> indicating that the value of a parameter is null or empty.
		/// </summary>
		/// <param name="parameterName">Specifies the name of the parameter being checked.</param>
		public static Exception ArgumentNullOrEmptyException(string parameterName)
		{
			// The exception is returned, not thrown, so a caller can write "throw" where the
			// compiler needs to see that the path ends.
			return new ArgumentException(string.Format(System.Globalization.CultureInfo.CurrentCulture, SR.GetString("ErrorArgumentNullOrEmpty"), parameterName), parameterName);
		}

		/// <summary>
		/// Creates and throws an <see cref="System.ArgumentException"/> indicating that the value of a parameter is not valid.
		/// </summary>
		/// <param name="parameterName">Specifies the name of the parameter being checked.</param>
		public static void ArgumentInvalid(string parameterName)
		{
			// This uses the same message pattern as the other helpers but looks up the
			// ErrorArgumentInvalid resource.
			throw new System.ArgumentException(string.Format(System.Globalization.CultureInfo.CurrentCulture, SR.GetString("ErrorArgumentInvalid"), parameterName), parameterName);
		}

		#endregion
	}
}
