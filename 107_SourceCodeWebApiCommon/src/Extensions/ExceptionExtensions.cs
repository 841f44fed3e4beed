using System;
using System.Security;

namespace SourceCode.Web.Api.Common.Extensions
{
	/// <summary>
	/// Extensions for any Exception occuring in the Web API solution
	/// </summary>
	public static class ExceptionExtensions
	{
		/// <summary> Checks if the SecurityException exception is an Authorization failure. </summary>
		public static bool IsAuthorizationFailure(this SecurityException exception)
		{
			// A null exception is treated as an authorization failure.
			if (exception == null)
			{
				return true;
			}
			// Matches "Authorization Failed" anywhere in the message, ignoring case.
			return !(exception.Message.IndexOf("Authorization Failed", StringComparison.CurrentCultureIgnoreCase) == -1);
		}
	}
}
