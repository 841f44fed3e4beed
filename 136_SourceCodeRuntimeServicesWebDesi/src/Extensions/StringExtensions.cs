namespace SourceCode.Runtime.Services.WebDesigner.Extensions
{
	using System;
	using System.Text;
	using SourceCode.ComponentModel;

	/// <summary>
	/// String Extensions
	/// </summary>
	public static class StringExtensions
	{
		/// <summary>
		/// Removes any [] from the value and wraps it in []
		/// </summary>
		/// <param name="value">string</param>
		/// <returns>string wrapped in []</returns>
		public static string InsertBrackets(this string value)
		{
			// Every bracket is stripped before wrapping, so "[a]b]" becomes "[ab]" and the result
			// always has exactly one pair.
			var builder = new StringBuilder(value);
			var result = builder.Replace("[", string.Empty).Replace("]", string.Empty);

			result.Append("]");
			result.Insert(0, "[");
			return result.ToString();
		}

		/// <summary>
		/// Parses the into enum.
		/// </summary>
		/// <typeparam name="T">Type that will be returned</typeparam>
		/// <param name="value">value</param>
		/// <returns>Type</returns>
		public static T Parse<T>(this string value)
		{
			// Matching ignores case; an unknown name or a non-enum T throws rather than returning
			// a default.
			return (T)Enum.Parse(typeof(T), value, true);
		}

		public static string CreateNamespace(this ComplexType ct)
		{
			if (ct == null)
			{
				throw new ArgumentNullException("ct");
			}

			// Name is appended as the last segment of the parsed namespace.
			return new FormalNamespace(FormalNamespace.Parse(ct.Namespace), ct.Name).ToString();
		}
	}
}
